using System;
using System.Runtime.Versioning;
using NuGet;

namespace jalrobex.service.launcher.PackageDownload
{
    /// <summary>
    /// Installs a package and the dependencies it names for an explicitly given target framework,
    /// raising PackageInstalled for each package it installs.
    /// </summary>
    public class ExplicitPackageManager : PackageManager
    {
        public ExplicitPackageManager(IPackageRepository sourceRepository, string path) : base(sourceRepository, path)
        {
        }

        public void InstallPackageExplicit(string packageId, SemanticVersion version, FrameworkName targetFramework, bool ignoreDependencies, bool allowPrereleaseVersions, bool ignoreWalkInfo)
        {
            var package = SourceRepository.FindPackage(packageId, version, allowPrereleaseVersions, true);
            if (package == null)
            {
                throw new InvalidOperationException($"Unable to find package '{packageId}' version '{version}' in {SourceRepository.Source}.");
            }
            InstallPackage(package, targetFramework, ignoreDependencies, allowPrereleaseVersions, ignoreWalkInfo);
        }
    }
}

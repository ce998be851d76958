/*
 * Finds types inside a package's assembly so the launcher can instantiate them. Each public method
 * reads the "AssemblyFiles" path list from AppDomain data and has GetAssembly load the first file
 * whose name matches the package. It then searches that assembly's types and returns the first
 * match, or null.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace jalrobex.service.launcher.Helpers
{
    public static class ReflectionHelpers
    {
        public static Type GetTypeFromPackage(string typeName, string interfaceName, string package)
        {
            var assemblyFiles = AppDomain.CurrentDomain.GetData("AssemblyFiles") as string[];
            var assembly = GetAssembly(package, assemblyFiles);
        
            // A type whose simple name equals typeName wins over the interface search;
            // SSCDNutShell passes the package name as typeName.
            var viaClassName = assembly.GetTypes().Where(t => t.Name == typeName).FirstOrDefault();
            if (viaClassName != null)
            {
                return viaClassName;
            }
        
            // Falls back to the first type implementing an interface with this simple name, for
            // example "IATSSCD"; namespaces are not compared.
            var viaInterfaceName = assembly.GetTypes().Where(t => t.GetInterfaces().Count(i => i.Name == interfaceName) > 0).FirstOrDefault();
            return viaInterfaceName;
        }

        public static Type GetTypeFromPackage(string typeName, string package)
        {
            var assemblyFiles = AppDomain.CurrentDomain.GetData("AssemblyFiles") as string[];
            var assembly = GetAssembly(package, assemblyFiles);
        
            return assembly.GetTypes().Where(t => t.Name == typeName).FirstOrDefault();
        }


        public static Type GetTypeThatInheritsInterfaceFromPackage<T>(string package)
        {
            var assemblyFiles = AppDomain.CurrentDomain.GetData("AssemblyFiles") as string[];
            var assembly = GetAssembly(package, assemblyFiles);
        
            return assembly.GetTypes().Where(p => typeof(T).IsAssignableFrom(p)).FirstOrDefault();
        }

        private static Assembly GetAssembly(string package, string[] assemblyFiles)
        {
            // On Mono, a file ending in the package name plus "40.dll" also matches. The order of
            // assemblyFiles decides which matching file gets loaded.
            if (RuntimeHelpers.IsMono)
            {
                return Assembly.LoadFile(assemblyFiles.FirstOrDefault(a => a.EndsWith($"{package}40.dll") || a.EndsWith($"{package}.net40.dll") || a.EndsWith($"{package}.dll")));
            }

            return Assembly.LoadFile(assemblyFiles.FirstOrDefault(a => a.EndsWith($"{package}.net40.dll") || a.EndsWith($"{package}.dll")));
        }
    }
}

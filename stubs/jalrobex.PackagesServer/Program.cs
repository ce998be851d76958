// Stand-in for the maker's packages server: serves the cash box configurations and the NuGet v2 feed the service launcher reads.
// Start: dotnet run --project stubs/jalrobex.PackagesServer -- <folder> <port>   (listens on http://localhost:<port>/ only)
// Folder layout, read on every request:
//   <folder>/<cashboxid>/accesstoken          the access token of that cash box (surrounding white space ignored)
//   <folder>/<cashboxid>/configuration.json   answered as is to GET /api/configuration
//   <folder>/*.nupkg                          the packages of the feed at /nuget/ (id, version and dependencies from each .nuspec)
// <cashboxid> is the folder name as a lower-case GUID. /api/configuration takes the headers cashboxid and accesstoken (403 otherwise),
// /nuget/ takes HTTP Basic credentials (user = cash box id, password = access token) and answers 401 with a Basic challenge otherwise.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: jalrobex.PackagesServer <folder> <port>");
    return 1;
}
var folder = Path.GetFullPath(args[0]);
// The $metadata document declares only the six properties this feed fills, far fewer than the
// V2FeedPackage type of a NuGet v2 gallery, which also carries Title, Description, Authors,
// download counts and more.
const string Metadata = """
<?xml version="1.0" encoding="utf-8"?>
<edmx:Edmx Version="1.0" xmlns:edmx="http://schemas.microsoft.com/ado/2007/06/edmx">
  <edmx:DataServices m:DataServiceVersion="2.0" xmlns:m="http://schemas.microsoft.com/ado/2007/08/dataservices/metadata">
    <Schema Namespace="NuGetGallery" xmlns="http://schemas.microsoft.com/ado/2006/04/edm">
      <EntityType Name="V2FeedPackage" m:HasStream="true">
        <Key><PropertyRef Name="Id" /><PropertyRef Name="Version" /></Key>
        <Property Name="Id" Type="Edm.String" Nullable="false" />
        <Property Name="Version" Type="Edm.String" Nullable="false" />
        <Property Name="Dependencies" Type="Edm.String" />
        <Property Name="PackageHash" Type="Edm.String" />
        <Property Name="PackageHashAlgorithm" Type="Edm.String" />
        <Property Name="Listed" Type="Edm.Boolean" Nullable="false" />
      </EntityType>
      <EntityContainer Name="FeedContext" m:IsDefaultEntityContainer="true">
        <EntitySet Name="Packages" EntityType="NuGetGallery.V2FeedPackage" />
        <FunctionImport Name="FindPackagesById" EntitySet="Packages" ReturnType="Collection(NuGetGallery.V2FeedPackage)" m:HttpMethod="GET">
          <Parameter Name="id" Type="Edm.String" />
        </FunctionImport>
      </EntityContainer>
    </Schema>
  </edmx:DataServices>
</edmx:Edmx>
""";

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls($"http://localhost:{args[1]}");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
});

app.MapGet("/api/configuration", (HttpRequest request) =>
{
    var cashBoxFolder = CashBoxFolder(request.Headers["cashboxid"], request.Headers["accesstoken"]);
    if (cashBoxFolder == null)
    {
        return Results.StatusCode(StatusCodes.Status403Forbidden);
    }
    var configurationFile = Path.Combine(cashBoxFolder, "configuration.json");
    return File.Exists(configurationFile) ? Results.Text(File.ReadAllText(configurationFile), "application/json") : Results.NotFound();
});

app.Map("/nuget/{**path}", (HttpContext context, string? path) =>
{
    var credentials = Basic(context.Request.Headers.Authorization.ToString());
    if (CashBoxFolder(credentials?.User, credentials?.Password) == null)
    {
        context.Response.Headers.WWWAuthenticate = "Basic realm=\"jalrobex packages\"";
        return Results.StatusCode(StatusCodes.Status401Unauthorized);
    }
    var feedUrl = $"{context.Request.Scheme}://{context.Request.Host}/nuget/";
    path ??= "";
    if (path == "")
    {
        return Results.Text($"<?xml version=\"1.0\" encoding=\"utf-8\"?><service xml:base=\"{feedUrl}\" xmlns=\"http://www.w3.org/2007/app\" xmlns:atom=\"http://www.w3.org/2005/Atom\"><workspace><atom:title>Default</atom:title><collection href=\"Packages\"><atom:title>Packages</atom:title></collection></workspace></service>", "application/xml");
    }
    if (path == "$metadata")
    {
        return Results.Text(Metadata, "application/xml");
    }
    var packages = Packages();
    if (path.StartsWith("package/"))
    {
        var parts = path.Split('/');
        var package = packages.FirstOrDefault(p => parts.Length == 3 && Matches(p, parts[1], parts[2]));
        return package == null ? Results.NotFound() : Results.File(package.File, "application/zip");
    }
    var key = Regex.Match(path, @"^Packages\(Id='([^']*)',Version='([^']*)'\)$");
    if (key.Success)
    {
        var package = packages.FirstOrDefault(p => Matches(p, key.Groups[1].Value, key.Groups[2].Value));
        return package == null ? Results.NotFound() : Results.Text(Feed(feedUrl, [package], entryOnly: true), "application/atom+xml");
    }
    // FindPackagesById() reads only the id option and answers every match in one feed with no next
    // link, whereas a NuGet v2 gallery also honours $filter, $orderby, $skip and $top and pages
    // long results.
    if (path == "FindPackagesById()")
    {
        var id = context.Request.Query["id"].ToString().Trim('\'');
        return Results.Text(Feed(feedUrl, packages.Where(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase)), entryOnly: false), "application/atom+xml");
    }
    return Results.NotFound();
});

app.Run();
return 0;

string? CashBoxFolder(string? cashBoxId, string? accessToken)
{
    if (!Guid.TryParse(cashBoxId, out var id) || string.IsNullOrEmpty(accessToken))
    {
        return null;
    }
    var cashBoxFolder = Path.Combine(folder, id.ToString());
    var accessTokenFile = Path.Combine(cashBoxFolder, "accesstoken");
    return File.Exists(accessTokenFile) && File.ReadAllText(accessTokenFile).Trim() == accessToken ? cashBoxFolder : null;
}

(string User, string Password)? Basic(string authorization)
{
    if (!authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
    {
        return null;
    }
    var userPassword = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
    var colon = userPassword.IndexOf(':');
    return colon < 0 ? null : (userPassword.Substring(0, colon), userPassword.Substring(colon + 1));
}

List<Package> Packages()
{
    var packages = new List<Package>();
    foreach (var file in Directory.GetFiles(folder, "*.nupkg"))
    {
        using var zip = ZipFile.OpenRead(file);
        var nuspec = zip.Entries.First(e => !e.FullName.Contains('/') && e.FullName.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase));
        XElement metadata;
        using (var stream = nuspec.Open())
        {
            metadata = XDocument.Load(stream).Root!.Elements().First(e => e.Name.LocalName == "metadata");
        }
        string Value(string name) => metadata.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? "";
        // v2 feed form of the dependencies: id:versionSpec:targetFramework, joined by '|'; an empty group gives ::targetFramework
        var dependencies = new List<string>();
        foreach (var element in metadata.Elements().Where(e => e.Name.LocalName == "dependencies").Elements())
        {
            var group = element.Name.LocalName == "group";
            var framework = group ? (string?)element.Attribute("targetFramework") ?? "" : "";
            var items = group ? element.Elements().ToList() : [element];
            dependencies.AddRange(items.Count == 0 ? [$"::{framework}"] : items.Select(d => $"{(string?)d.Attribute("id")}:{(string?)d.Attribute("version")}:{framework}"));
        }
        using var sha512 = SHA512.Create();
        using var content = File.OpenRead(file);
        packages.Add(new Package(Value("id"), Value("version"), string.Join("|", dependencies), Convert.ToBase64String(sha512.ComputeHash(content)), file));
    }
    return packages;
}

string Feed(string feedUrl, IEnumerable<Package> packages, bool entryOnly)
{
    XNamespace atom = "http://www.w3.org/2005/Atom", d = "http://schemas.microsoft.com/ado/2007/08/dataservices", m = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
    var updated = DateTime.UtcNow.ToString("o");
    // Listed is fixed at true and updated is the moment of the request for every entry, where a
    // NuGet v2 gallery reports each package's own listing state and timestamps.
    var entries = packages.Select(p => new XElement(atom + "entry",
        new XElement(atom + "id", $"{feedUrl}Packages(Id='{p.Id}',Version='{p.Version}')"),
        new XElement(atom + "category", new XAttribute("term", "NuGetGallery.V2FeedPackage"), new XAttribute("scheme", "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme")),
        new XElement(atom + "link", new XAttribute("rel", "edit"), new XAttribute("title", "V2FeedPackage"), new XAttribute("href", $"Packages(Id='{p.Id}',Version='{p.Version}')")),
        new XElement(atom + "title", new XAttribute("type", "text"), p.Id),
        new XElement(atom + "updated", updated),
        new XElement(atom + "content", new XAttribute("type", "application/zip"), new XAttribute("src", $"{feedUrl}package/{p.Id}/{p.Version}")),
        new XElement(m + "properties",
            new XElement(d + "Version", p.Version),
            new XElement(d + "Dependencies", p.Dependencies),
            new XElement(d + "PackageHash", p.Hash),
            new XElement(d + "PackageHashAlgorithm", "SHA512"),
            new XElement(d + "Listed", new XAttribute(m + "type", "Edm.Boolean"), true))));
    var root = entryOnly ? entries.Single() : new XElement(atom + "feed",
        new XElement(atom + "id", $"{feedUrl}Packages"), new XElement(atom + "title", new XAttribute("type", "text"), "Packages"), new XElement(atom + "updated", updated), entries);
    root.Add(new XAttribute(XNamespace.Xml + "base", feedUrl), new XAttribute(XNamespace.Xmlns + "d", d), new XAttribute(XNamespace.Xmlns + "m", m));
    return root.ToString();
}

// versions match when they are equal as numbers (1.2 = 1.2.0 = 1.2.0.0) with the same pre-release label
bool Matches(Package package, string id, string version)
{
    static (Version, string) Parse(string version)
    {
        var dash = version.IndexOf('-');
        var numbers = (dash < 0 ? version : version.Substring(0, dash)).Split('+')[0].Split('.').Select(int.Parse).Concat([0, 0, 0]).Take(4).ToArray();
        return (new Version(numbers[0], numbers[1], numbers[2], numbers[3]), dash < 0 ? "" : version.Substring(dash + 1).ToLowerInvariant());
    }
    return string.Equals(package.Id, id, StringComparison.OrdinalIgnoreCase) && Parse(package.Version) == Parse(version);
}

record Package(string Id, string Version, string Dependencies, string Hash, string File);

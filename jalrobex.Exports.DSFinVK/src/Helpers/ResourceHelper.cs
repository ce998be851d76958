/*
 * Copies a text resource embedded in this assembly to a file, rewriting every line ending to the
 * given eol string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace jalrobex.Exports.DSFinVK.Helpers
{
    public static class ResourceHelper
    {
        public async static Task WriteResourceToFileAsync(string resourceFolder, string resourceFileName, string targetPath, string eol)
        {
            using (var stream = GetResourceStream(resourceFolder, resourceFileName))
            using (var sr = new StreamReader(stream))
            using (var sw = new StreamWriter(targetPath) { NewLine = eol })
            {
                var line = string.Empty;
                // ReadLineAsync strips the original line endings, and WriteLine appends eol after
                // every line, including the last one.
                while ((line = await sr.ReadLineAsync()) != null)
                {
                    sw.WriteLine(line);
                }
            }
        }

        static Stream GetResourceStream(string folder, string fileName)
        {
            // The resource name is "jalrobex.Exports.DSFinVK." + folder + "." + fileName. An
            // unknown name returns a null stream, which makes the StreamReader constructor throw.
            return typeof(ResourceHelper).GetTypeInfo().Assembly.GetManifestResourceStream("jalrobex.Exports.DSFinVK." + folder + "." + fileName);
        }
    }
}

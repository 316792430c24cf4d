/*
 * Reads an embedded resource of this assembly into a byte array, which RengaModule passes to its
 * menu items as their icon.
 */
using System.IO;

namespace RengaModule
{
    internal class IconLoader
    {
        public static byte[] GetIcon(string resourceName)
        {
            // The manifest name is this class's namespace plus Resources and the file name, e.g.
            // RengaModule.Resources.Renga_logo.svg.
            using (var stream = typeof(IconLoader).Assembly.GetManifestResourceStream($"{typeof(IconLoader).Namespace}.Resources.{resourceName}"))
            {
                return ReadBytes(stream);
            }
        }

        private static byte[] ReadBytes(Stream input)
        {
            using (var result = new MemoryStream())
            {
                input.CopyTo(result);
                return result.ToArray();
            }
        }
    }
}

/*
 * Loads embedded PNG images for the iTunes plugin; both properties pass a file name to Load, which
 * adds the namespace path of the resource folder.
 */
using System.Drawing;
using System.Reflection;

namespace Syrarel.SyncClient.iTunesPlugin
{
    /// <summary>
    /// Images embedded under Resources/. Each get returns a new Bitmap.
    /// </summary>
    internal static class Images
    {
        internal static Bitmap itunes
        {
            get { return Load("itunes.png"); }
        }

        internal static Bitmap ipodupdate
        {
            get { return Load("ipodupdate.png"); }
        }

        private static Bitmap Load(string name)
        {
            // The name must match exactly, including case; for example, ipodupdate.png becomes
            // Syrarel.SyncClient.iTunesPlugin.Resources.ipodupdate.png.
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("Syrarel.SyncClient.iTunesPlugin.Resources." + name));
        }
    }
}

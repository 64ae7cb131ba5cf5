using System.Drawing;
using System.Reflection;

namespace Syrarel.SyncClient.MTPPlugin
{
    /// <summary>
    /// Images embedded under Resources/. Each get returns a new Bitmap.
    /// </summary>
    internal static class Images
    {
        internal static Bitmap playforsure_logo
        {
            get { return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("Syrarel.SyncClient.MTPPlugin.Resources.playforsure_logo.png")); }
        }
    }
}

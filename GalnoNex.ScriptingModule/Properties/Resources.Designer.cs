namespace GalnoNex.ScriptingModule.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("GalnoNex.ScriptingModule.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap script => (Bitmap)ResourceManager.GetObject("script", Culture);

        internal static Icon script1 => (Icon)ResourceManager.GetObject("script1", Culture);
    }
}

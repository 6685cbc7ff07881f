namespace GalnoNex.Infrastructure.Interface.Constants
{
    /// <summary>
    /// UI extension site names shared by the modules, which extend this class with their own.
    /// </summary>
    public class UIExtensionSiteNames
    {
    }
}

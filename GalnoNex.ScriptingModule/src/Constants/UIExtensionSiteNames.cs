/*
 * Extends the shared UI extension site name constants for this module without adding any.
 */
namespace GalnoNex.ScriptingModule.Constants
{
    public class UIExtensionSiteNames : GalnoNex.Infrastructure.Interface.Constants.UIExtensionSiteNames
    {
        #region UIExtensionSiteNames

        #endregion
    }
}

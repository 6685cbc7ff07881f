/*
 * Extends the shared command name constants for this module without adding any.
 */
namespace GalnoNex.ScriptingModule.Constants
{
    public class CommandNames : GalnoNex.Infrastructure.Interface.Constants.CommandNames
    {
        #region Commands


        #endregion
    }
}

/*
 * Marker interfaces for the two script views; neither has members.
 */
namespace GalnoNex.ScriptingModule
{
    public interface IScriptView
    {
    }

    public interface INewScriptView
    {
    }
}

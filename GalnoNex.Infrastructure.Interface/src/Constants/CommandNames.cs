namespace GalnoNex.Infrastructure.Interface.Constants
{
    /// <summary>
    /// Command names shared by the modules, which extend this class with their own.
    /// </summary>
    public class CommandNames
    {
    }
}

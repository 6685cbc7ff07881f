/*
 * Two small enums: add or remove status, and menu placement.
 */
namespace GalnoNex.Infrastructure.Interface
{
    public enum StatusMode
    {
        Add = 0,
        Remove = 1
    }

    public enum MenuType
    {
        RightClick = 0,
        Bottom = 1,
        None = 2
    }


}

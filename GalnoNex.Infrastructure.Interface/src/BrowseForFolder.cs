using System;
using System.Runtime.InteropServices;

namespace GalnoNex.Infrastructure.Interface
{
    /// <summary>
    /// SHBrowseForFolder.
    /// Link: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/functions/shbrowseforfolder.asp
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto),ComVisibleAttribute(true)]
    public class BROWSEINFO
    {
        /// <summary>
        /// Previously type HWND
        /// </summary>
        public IntPtr hwndOwner = new IntPtr();

        /// <summary>
        /// Type LPCITEMIDLIST
        /// </summary>
        public IntPtr pidlRoot = new IntPtr();

        /// <summary>
        /// Type LPCITEMIDLIST
        /// </summary>
        public IntPtr pszDisplayName = new IntPtr();

        /// <summary>
        /// Originally added as String lpszTitle 
        /// </summary>
        public string lpszTitle = null;

        /// <summary>
        /// Fields stay in this order because LayoutKind.Sequential maps them one to one onto the
        /// native structure. Reordering them breaks the marshalling.
        /// </summary>
        public int ulFlags = new int();

        public IntPtr lpfn = new IntPtr();

        public IntPtr lParam = new IntPtr();

        public int iImage = new int();
    }

    /// <summary>
    /// C# wrapper for the Win32 API Folder Browser Calls
    /// </summary>
    public class Win32SDK
    {
        /// <summary>
        /// This returns a PIDL, or IntPtr.Zero when the dialog is cancelled. The caller owns the
        /// PIDL and must free it.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHBrowseForFolder(BROWSEINFO bi);

        /// <summary>
        /// pszPath must point to a buffer the caller allocates, sized to the platform's maximum
        /// path length in the character set chosen by CharSet.Auto.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwnd, int csidl, ref IntPtr ppidl); 
    }
}

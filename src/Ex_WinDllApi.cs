/*
 * Declares Win32 entry points from kernel32, user32, gdi32 and advapi32: INI profile reading and
 * writing, finding and enabling windows, named events, rounded window regions and moves, and
 * registry value enumeration. The class holds no state, and each method calls the export named in
 * its attribute directly. A key from RegOpenKey is passed to RegEnumValue and then released with
 * RegCloseKey. A region from CreateRoundRectRgn is passed to SetWindowRgn.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SharpExModule
{
    /// <summary>
    /// Window handles are Int32 in the form and event calls but IntPtr in the region, move and
    /// registry calls, so callers convert between the two.
    /// </summary>
    public static class Ex_WinDllApi
    {
        //ini file api
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA")]
        public static extern int GetPrivateProfileStringA(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// A null lpKeyName deletes the whole section, and a null lpString deletes only that key.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA")]
        public static extern bool WritePrivateProfileStringA(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA")]
        public static extern bool WritePrivateProfileStringA(string lpApplicationName, byte lpKeyName, byte lpByte, string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA")]
        public static extern bool WritePrivateProfileStringA(string lpApplicationName, string lpKeyName, byte lpByte, string lpFileName);

        /// <summary>
        /// Fills the buffer with "key=value" entries, each ending in a zero byte, with an extra
        /// zero byte after the last one. If the buffer is too small, the result is nSize - 2.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSectionA")]
        public static extern int GetPrivateProfileSectionA(string lpAppName
                                                    , byte[] lpReturnedString
                                                    , int nSize
                                                    , string lpFileName);

        /// <summary>
        /// lpString uses the same zero-separated, double-zero-terminated layout that
        /// GetPrivateProfileSectionA returns, and it replaces the section's existing lines.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileSectionA")]
        public static extern bool WritePrivateProfileSectionA(string lpAppName
                                                    , byte[] lpString
                                                    , string lpFileName);

        /// <summary>
        /// Section names come back zero-separated and double-zero-terminated. A result of nSize - 2
        /// means the buffer was too small.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSectionNamesA")]
        public static extern int GetPrivateProfileSectionNamesA(byte[] lpszReturnBuffer
                                                    , int nSize
                                                    , string lpFileName);
        //form common api

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern Int32 SendMessageA_Text(Int32 hWnd, Int32 msgCode, Int32 infoA, string infoB);

        /// <summary>
        /// A mainHwnd of 0 searches the desktop's top-level windows. A subhWnd of 0 starts at the
        /// first child, and passing the last match continues the search after it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowExA")]
        public static extern Int32 FindWindowExA(Int32 mainHwnd, Int32 subhWnd, string className, string frmTitle);

        /// <summary>
        /// Returns 0 when mainhWnd has no control with that ID.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetDlgItem")]
        public static extern Int32 GetObjID(Int32 mainhWnd, Int32 objID);

        /// <summary>
        /// Returns nonzero when the window accepts input.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "IsWindowEnabled")]
        public static extern Int32 IsWindowEnabled(Int32 frmhWnd);

        /// <summary>
        /// The result reports whether the window was disabled before the call, not whether the call
        /// succeeded.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "EnableWindow")]
        public static extern bool SetWinEnableStatus(Int32 hWnd, bool hEnable);


        //event  api

        [DllImport("kernel32.dll", EntryPoint = "OpenEventA")]
        public static extern int OpenEventA(Int32 dwDesiredAccess, bool bInheritHandle, string lpName);

        /// <summary>
        /// A lpEventAttributes of 0 passes no security attributes. If a named event already exists,
        /// its handle is returned.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateEventA")]
        public static extern int CreateEvent(Int32 lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        //other 

        [DllImport("gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        public static extern IntPtr CreateRoundRectRgn(int ltx, int lty, int rux, int ruy, int row, int roh);

        /// <summary>
        /// Once this call succeeds, the system owns the region, so it must not be passed to
        /// DeleteObject afterwards.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowRgn")]
        public static extern Int32 SetWindowRgn(IntPtr hwnd, IntPtr reg, bool rec);

        /// <summary>
        /// Use this only for regions that SetWindowRgn did not accept.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern Int32 DeleteObject(IntPtr hwnd);

        /// <summary>
        /// x and y are in client coordinates of the parent for child windows and in screen
        /// coordinates for top-level windows.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MoveWindow")]
        public static extern Int32 MoveWindow(IntPtr hwnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// Returns 0 on success.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// Returns 0 on success. The opened key must be released with RegCloseKey. Keys are
        /// pointer-sized handles; a predefined root key is its 32-bit value sign-extended.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyA", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int RegOpenKey(IntPtr hKey, string lpSubKey, ref IntPtr phkResult);

        /// <summary>
        /// Both strings must be preallocated, and each count holds its buffer's capacity on input.
        /// Enumerate from dwIndex 0 upward until the call returns 259, which is
        /// ERROR_NO_MORE_ITEMS. Reset the counts before each call.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegEnumValueA", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int RegEnumValue(IntPtr hKey, Int32 dwIndex, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpValueName, ref Int32 lpcbValueName, IntPtr lpReserved, IntPtr lpType, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpData, ref Int32 lpcbData);
    }
}

using System;
using System.Text;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace ZaldeZo
{
    /// <summary>
    /// Contains methods for using common Win32 API functions.
    /// </summary>
    public static class Win32Helpers
    {
        /// <summary>
        /// For SystemParametersInfo.
        /// </summary>
        public const int SPI_SETDESKWALLPAPER = 20;

        /// <summary>
        /// For SystemParametersInfo.
        /// </summary>
        public const int SPIF_UPDATEINIFILE = 1;

        /// <summary>
        /// For SystemParametersInfo.
        /// </summary>
        public const int SPIF_SENDWININICHANGE = 2;

        /// <summary>
        /// For SystemParametersInfo.
        /// </summary>
        public const int SPI_GETDESKWALLPAPER = 0x0073;

        /// <summary>
        /// Specifies the maximum path length on the Windows system.
        /// </summary>
        public const int MAX_PATH = 260;

        /// <summary>
        /// For PostMessage.
        /// </summary>
        public const int HWND_BROADCAST = 0xFFFF;

        /// <summary>
        /// The Win32 SystemParametersInfo method, with Auto character set.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto)]
        public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        /// <summary>
        /// The Win32 RegisterWindowMessage method.
        /// </summary>
        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// The Win32 PostMessage method.
        /// </summary>
        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// The Win32 IsWindowVisible method.
        /// </summary>
        [DllImport("user32.DLL", EntryPoint = "IsWindowVisible")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// The Win32 GetClientRect method.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClientRect")]
        public static extern bool GetClientRect(IntPtr hWnd, ref RECT rect);

        /// <summary>
        /// The Win32 WritePrivateProfileString method, with the Unicode CharSet. Uses standard calling convention.
        /// </summary>
        [DllImport("kernel32.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, 
            ExactSpelling = true, EntryPoint = "WritePrivateProfileStringW")]
        public static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename);

        /// <summary>
        /// The Win32 GetShortPathName method.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetShortPathName")]
        public static extern int GetShortPathName(string longPath, StringBuilder buffer, int bufferSize);

        /// <summary>
        /// The Win32 FindWindow method.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// The Win32 SendMessage method.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// A typed variant of the RegisterWindowMessage method. Registers a message by formatting the method arguments using <c>string.Format</c>.
        /// </summary>
        /// <param name="format">A <see cref="System.String"/> to be used as a format string by string.Format.</param>
        /// <param name="args">The arguments to supply to the format string.</param>
        /// <returns>The ID of the successfully registered message. Registering a message more than once returns
        /// the same ID for each successful registration.</returns>
        public static int RegisterWindowMessage(string format, params object[] args)
        {
            // Builds the message name before registering it. For example, ("App_{0}", 5) registers
            // "App_5". The same resulting text yields the same message ID across processes.
            string message = string.Format(format, args);
            // Resolves to the string-only extern overload, not back to this method.
            return RegisterWindowMessage(message);
        }

        /// <summary>
        /// A structure that encapsulates the four corners of a rectangle.
        /// </summary>
        public struct RECT
        {
            /// <summary>
            /// The left corner.
            /// </summary>
            public int left;

            /// <summary>
            /// The top corner.
            /// </summary>
            public int top;

            /// <summary>
            /// The right corner.
            /// </summary>
            public int right;

            /// <summary>
            /// The bottom corner.
            /// </summary>
            public int bottom;

            /// <summary>
            /// Constructor of the <see cref="RECT"/> structure.
            /// </summary>
            /// <param name="l">The value to store in <see cref="left"/>.</param>
            /// <param name="t">The value to store in <see cref="top"/>.</param>
            /// <param name="r">The value to store in <see cref="right"/>.</param>
            /// <param name="b">The value to store in <see cref="bottom"/>.</param>
            public RECT(int l, int t, int r, int b)
            {
                // The fields are declared in left, top, right, bottom order, which matches the
                // Win32 RECT layout GetClientRect fills by reference. Reordering them would
                // scramble the values.
                left = l;
                top = t;
                right = r;
                bottom = b;
            }
        }
    }
}

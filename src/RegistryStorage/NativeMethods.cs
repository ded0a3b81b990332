using System.Runtime.InteropServices;
using System.Text;

namespace RegistryStorage
{
    /// <summary>
    /// Windows imports used by ConfigReader and Launcher. The library names carry no ".dll": Windows
    /// adds it, and Mono then looks for libkernel32.so and libuser32.so (see stubs/win32).
    /// </summary>
    internal static class NativeMethods
    {
        public delegate bool EnumWindowsCallback(nint hwnd, nint lParam);

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(string section, string key, string defaultText, StringBuilder buffer, int size, string filePath);

        [DllImport("user32")]
        public static extern bool EnumWindows(EnumWindowsCallback callback, nint lParam);

        [DllImport("user32")]
        public static extern nint GetParent(nint hwnd);

        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(nint hwnd, StringBuilder text, int count);

        [DllImport("user32")]
        public static extern bool ShowWindow(nint hwnd, int command);

        [DllImport("user32")]
        public static extern bool SetForegroundWindow(nint hwnd);
    }
}

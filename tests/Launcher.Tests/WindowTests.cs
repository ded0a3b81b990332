/*
 * Checks two window-side parts of the launcher on Linux. The first is ConfigReader's lookup of a
 * device's title in an ini file under the application data folder. The second is
 * SearchWindowsByTitle, which must maximize and focus the one window whose title matches. The test
 * makes two real X windows through libX11, runs the search, reads the geometry and input focus
 * back from the X server, and destroys the windows and the display connection in a finally block.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using App.Strings;
using RegistryStorage;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The window search through the stand-ins of stubs/win32 (on LD_LIBRARY_PATH) and the X
    /// display of the test run (Xvfb). The windows are made and measured here with Xlib itself.
    /// </summary>
    public class WindowTests
    {
        [Fact]
        public void ConfigReaderGivesTheDeviceTitleOrTheDefaultText()
        {
            string iniFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringPool.Text91());
            Directory.CreateDirectory(Path.GetDirectoryName(iniFile));
            // The file holds a decoy D1 key in another section. In section Text89 there are spaces
            // around the section name, the key and the value, so the expected result requires all
            // of them to be trimmed and only the right section to count.
            File.WriteAllText(iniFile, "[other]\n" + string.Format(StringPool.Text90(), "D1") + "=wrong\n[ " + StringPool.Text89() + " ]\n " + string.Format(StringPool.Text90(), "D1") + " = Session of D1 \n");

            Assert.Equal("Session of D1", ConfigReader.ReadConfigValue("D1"));
            // There is no entry for D2, so the default text Text88() comes back.
            Assert.Equal(StringPool.Text88(), ConfigReader.ReadConfigValue("D2"));
        }

        [Fact]
        public void SearchWindowsByTitleMaximizesAndFocusesOnlyTheMatchingWindow()
        {
            nint display = XOpenDisplay(0);
            Assert.NotEqual((nint)0, display);
            nint root = XDefaultRootWindow(display);
            nint target = CreateWindow(display, root, "Session of D1");
            nint other = CreateWindow(display, root, "Another window");
            try
            {
                new RegistryStorage.Launcher().SearchWindowsByTitle("Session of D1");

                // XSync waits until the X server has handled every request so far, so the geometry
                // and focus read next show the effect of the search.
                XSync(display, false);
                XGetGeometry(display, root, out _, out _, out _, out uint screenWidth, out uint screenHeight, out _, out _);
                XGetGeometry(display, target, out _, out _, out _, out uint width, out uint height, out _, out _);
                XGetInputFocus(display, out nint focus, out _);
                // Maximized here means the window's size equals that of the root window, which is
                // the screen size.
                Assert.Equal((screenWidth, screenHeight), (width, height));
                Assert.Equal(target, focus);

                XGetGeometry(display, other, out _, out int x, out int y, out width, out height, out _, out _);
                // The other window keeps the place and size CreateWindow gave it: (10, 10) and 120
                // by 80.
                Assert.Equal((10, 10, 120u, 80u), (x, y, width, height));
            }
            finally
            {
                XDestroyWindow(display, target);
                XDestroyWindow(display, other);
                XCloseDisplay(display);
            }
        }

        private static nint CreateWindow(nint display, nint root, string title)
        {
            nint window = XCreateSimpleWindow(display, root, 10, 10, 120, 80, 0, 0, 0);
            XStoreName(display, window, title);
            XMapWindow(display, window);
            // XSync after mapping makes sure the window exists and carries its title on the server
            // before the launcher searches.
            XSync(display, false);
            return window;
        }

        private const string X11 = "libX11.so.6";

        [DllImport(X11)] private static extern nint XOpenDisplay(nint name);
        [DllImport(X11)] private static extern nint XDefaultRootWindow(nint display);
        [DllImport(X11)] private static extern nint XCreateSimpleWindow(nint display, nint parent, int x, int y, uint width, uint height, uint borderWidth, nint border, nint background);
        [DllImport(X11)] private static extern int XStoreName(nint display, nint window, string name);
        [DllImport(X11)] private static extern int XMapWindow(nint display, nint window);
        /// <summary>
        /// Xlib's Bool is a C int; by default a C# bool is marshalled as a four-byte int, so false
        /// arrives as 0.
        /// </summary>
        [DllImport(X11)] private static extern int XSync(nint display, bool discard);
        [DllImport(X11)] private static extern int XGetGeometry(nint display, nint drawable, out nint root, out int x, out int y, out uint width, out uint height, out uint border, out uint depth);
        [DllImport(X11)] private static extern int XGetInputFocus(nint display, out nint focus, out int revertTo);
        [DllImport(X11)] private static extern int XDestroyWindow(nint display, nint window);
        [DllImport(X11)] private static extern int XCloseDisplay(nint display);
    }
}

/*
 * Starts the app once per user. When the guard is already held, a second launch brings the window
 * titled FlickDock forward and exits; otherwise the dock manager context runs the message loop,
 * and the guard is disposed only after that loop ends.
 */
using System;
using System.Windows.Forms;

namespace QuickStartGadget
{
    internal static class Program
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr window, int command);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);

        [STAThread]
        private static void Main()
        {
            using (SingleInstanceGuard ownership = SingleInstanceGuard.CreateForCurrentUser())
            {
                if (!ownership.TryAcquire())
                {
                    // A null class name matches any window class, so only the title is compared;
                    // if no such window exists, the second instance exits without showing
                    // anything.
                    IntPtr existing = FindWindow(null, "FlickDock");
                    if (existing != IntPtr.Zero)
                    {
                        ShowWindow(existing, 9);
                        SetForegroundWindow(existing);
                    }
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new DockManagerContext());
            }
        }
    }
}

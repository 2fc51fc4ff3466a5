using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace QuickStartGadget
{
    /// <summary>
    /// "Start with Windows" is the FlickDock value under the current user's Run key, holding the
    /// quoted path of the running executable.
    /// </summary>
    internal static class StartupManager
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "FlickDock";

        public static bool IsEnabled()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
                return key != null && !string.IsNullOrWhiteSpace(Convert.ToString(key.GetValue(ValueName)));
        }

        public static void SetEnabled(bool enabled)
        {
            if (enabled)
            {
                // Rewritten on every save, so a moved executable is picked up.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                    key.SetValue(ValueName, "\"" + Application.ExecutablePath + "\"");
                return;
            }
            // A missing key or value is fine: there is nothing to turn off.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey, true))
                if (key != null) key.DeleteValue(ValueName, false);
        }
    }
}

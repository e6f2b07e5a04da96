/*
 * Extension and helper types for a WPF application. One hides a window's minimize and maximize
 * buttons through Win32 style bits. One shortens a path by putting "..." in place of its upper
 * folders. One reads the Outlook accounts' SMTP addresses and returns an empty list when Outlook
 * can't be reached. One resolves a settings folder from the current user's registry and otherwise
 * falls back to a folder it creates under Documents. Two event-argument classes carry old and new
 * values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ZaltaLix.Controls
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Index of the window style value for GetWindowLong and SetWindowLong; the two box
        /// constants are single style bits within it.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        public static void HideMinMaxButtons(this Window window)
        {
            // Handle is zero until the native window exists, so this only works once the window
            // has been created.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            int value = GetWindowLong(hwnd, GWL_STYLE);
            // Reads the current style and clears only the two button bits, leaving every other
            // style bit unchanged.
            SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
        }
    }

    #region Class StringExtensions
    public static class StringExtensions
    {
        /// <summary>
        /// Caller-supplied test that returns true when the text fits. When one is given, it
        /// replaces the character-length check in EllipsisFilenameString.
        /// </summary>
        public delegate bool WillFit(string text);

        public static string EllipsisFilenameString(this string filename, int maxLength = 30, WillFit callback = null)
        {
            // Reserves three characters of the budget, so the default of 30 compares lengths
            // against 27.
            maxLength -= 3;
            if (string.IsNullOrEmpty(filename))
            {
                return filename;
            }

            if (callback != null && callback(filename))
            {
                return filename;
            }

            if (callback == null && filename.Length <= maxLength)
            {
                return filename;
            }

            string shortName = Path.GetFileName(filename);
            string longName = Path.GetDirectoryName(filename);
            string modified = Path.Combine(Path.Combine(longName, "..."), shortName);

            // Drops one folder from the end on each pass until the result fits. For example,
            // "C:\a\bb\ccc\file.txt" with maxLength 20 (budget 17) becomes "C:\a\bb\...\file.txt"
            // (20) and then "C:\a\...\file.txt" (17), where the loop stops.
            while (!string.IsNullOrEmpty(longName) && (callback != null ? !callback(modified) : modified.Length > maxLength))
            {
                longName = Path.GetDirectoryName(longName);
                if (!string.IsNullOrEmpty(longName))
                {
                    modified = Path.Combine(Path.Combine(longName, "..."), shortName);
                }
            }
            // The folders ran out before anything fit, so the full name is returned unshortened.
            if (string.IsNullOrEmpty(longName))
            {
                return filename;
            }

            return modified;
        }

    }
    #endregion Class StringExtensions

    #region Class OutlookUtilities
    public class OutlookUtilities
    {
        public OutlookUtilities()
        {
            try
            {
                // Any failure to start Outlook is swallowed, which leaves Application null and
                // OutlookFound false.
                Application = new Outlook.ApplicationClass();
            }
            catch { }
        }
        public Outlook.Application Application { get; private set; }
        public bool OutlookFound { get { return Application != null; } }
        public List<string> GetSenderEmailAddresses()
        {
            List<string> addresses = new List<string>();
            if (!OutlookFound)
            {
                return addresses;
            }
            try
            {
                foreach (Outlook.Account account in Application.Session.Accounts)
                {
                    // If an account throws, the addresses collected before it are still returned.
                    addresses.Add(account.SmtpAddress);    
                }
            }
            catch { }
            
            return addresses;
        }
    }
    #endregion Class OutlookUtilities

    #region Class FileUtilities
    public class FileUtilities
    {
        /// <summary>
        /// Find the correct folder.
        /// Check the SettingsFolder then the LocalFolder Keys.
        /// If neither exists warn the user and use a folder under Documents.
        /// </summary>
        internal static string GetLocalFolder()
        {
            string folder = string.Empty;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ZaltaLix"))
                {
                    if (key != null)
                    {
                        folder = key.GetValue("SettingsFolder") as string;
                        // A value counts only if it names a directory that exists; otherwise the
                        // next key is tried.
                        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                        {
                            folder = key.GetValue("LocalFolder") as string;
                        }

                        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                        {
                            folder = string.Empty;
                        }
                        key.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // After a registry error, folder stays empty, so the Documents fallback below
                // still runs.
                MessageBox.Show("Error accessing the Registry.\r\n\n" + ex.ToString(), "ZaltaLix");
            }

            if (string.IsNullOrEmpty(folder))
            {
                // Settings folder not found, behave normally but warn them.
                MessageBox.Show("Registry folder location not found.\r\n\nUsing ../Documents/ZaltaLix/Trimble Business Center",
                                "ZaltaLix");
                // Creates each missing level in turn, so the returned folder always exists.
                string user = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                user = Path.Combine(user, "ZaltaLix");
                if (!Directory.Exists(user)) { Directory.CreateDirectory(user); }
                user = Path.Combine(user, "Trimble Business Center");
                if (!Directory.Exists(user)) { Directory.CreateDirectory(user); }
                folder = user;
            }

            return folder;
        }
    }
    #endregion Class FileUtilities

    #region Class ValueChangedEventArgs
    public class ValueChangedEventArgs : EventArgs
    {
        public SliderLimit SliderLimit;
        public double OldValue;
        public double NewValue;
        public ValueChangedEventArgs(SliderLimit sliderLimit, double oldValue, double newValue)
        {
            SliderLimit = sliderLimit;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    public class FileNameChangedEventArgs : EventArgs
    {
        public string NewFileName;
        public string OldFileName;
        /// <summary>
        /// Takes the old name first and the new name second, the reverse of the field order.
        /// </summary>
        public FileNameChangedEventArgs(string oldFilename, string newFilename)
        {
            NewFileName = newFilename;
            OldFileName = oldFilename;
        }
    }
    #endregion Class ValueChangedEventArgs

}

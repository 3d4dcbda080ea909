using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace LumitesterSC
{
    /// <summary>
    /// Values and helpers that the whole program shares: resource strings, the log, messages,
    /// page navigation and the navigation lists.
    /// </summary>
    public static class Common
    {
        /// <summary>The login user number saved when nobody is logged in.</summary>
        public const int NO_USER = 0;
        /// <summary>
        /// The user number of the offline (guest) user, one that the cloud never hands out: the
        /// guest's row is written with user_seq 0 and folder 0 holds its database, which the cloud
        /// enablement backs up and moves to the new account's folder.
        /// </summary>
        public const int GUEST_USER = 0;

        /// <summary>Every tag starts with this mark; a record's tags are stored back to back.</summary>
        public const string PREFIX_TAG = "#";
        public const char PREFIX_TAG_CHAR = '#';
        /// <summary>Shown last when not all tags fit.</summary>
        public const string ELLIPSIS_TAG = "...";

        private static readonly string LOG_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LumitesterSC", "Log");
        private static readonly object mLogLock = new object();

        /// <summary>The business types of the set-up wizard, in the order of its radio buttons.</summary>
        public enum BusinessType
        {
            Food = 1,
            Hospital,
            Kitchen,
            Other
        }

        /// <summary>Resource keys of the messages that validation rules and CSV mappings use.</summary>
        public static class MsgID
        {
            public const string WD_ERR_47 = "WD_ERR_47";
            public const string WD_ERR_48 = "WD_ERR_48";
            public const string WD_ERR_49 = "WD_ERR_49";
            public const string WD_ERR_50 = "WD_ERR_50";
            public const string WD_ERR_51 = "WD_ERR_51";
            public const string WD_ERR_55 = "WD_ERR_55";
            public const string WD_NM_07 = "WD_NM_07";
            public const string WD_NM_10 = "WD_NM_10";
            public const string WD_NM_11 = "WD_NM_11";
            public const string WD_NM_12 = "WD_NM_12";
            public const string WD_NM_13 = "WD_NM_13";
            public const string WD_NM_15 = "WD_NM_15";
            public const string WD_NM_16 = "WD_NM_16";
            public const string WD_NM_17 = "WD_NM_17";
            public const string WD_NM_29 = "WD_NM_29";
            public const string WD_NM_34 = "WD_NM_34";
            public const string WD_NM_35 = "WD_NM_35";
            public const string WD_NM_36 = "WD_NM_36";
            public const string WD_NM_43 = "WD_NM_43";
            public const string WD_NM_55 = "WD_NM_55";
            public const string WD_NM_56 = "WD_NM_56";
            public const string WD_NM_67 = "WD_NM_67";
            public const string WD_NM_70 = "WD_NM_70";
            public const string WD_NM_71 = "WD_NM_71";
            public const string WD_NM_73 = "WD_NM_73";
            public const string WD_h7_04 = "WD_h7_04";
            public const string WD_h7_05 = "WD_h7_05";
            public const string WD_h7_07 = "WD_h7_07";
            public const string WD_h7_08 = "WD_h7_08";
        }

        /// <summary>Result icons for the codes "0" (pass), "1" (fail) and "2" (caution).</summary>
        public static readonly List<string> StatusIconList = new List<string>() { "/Assets/ic-ok@3x.png", "/Assets/ic-ng@3x.png", "/Assets/ic-caution@3x.png" };

        /// <summary>The main menu's pages, in the order of MainPage's mainMenu.</summary>
        public static readonly List<Uri> MainUriList = new List<Uri>()
        {
            new Uri("/MeasurementPage.xaml", UriKind.Relative),
            new Uri("/AnalysisPage.xaml", UriKind.Relative),
            new Uri("/DataListPage.xaml", UriKind.Relative),
            new Uri("/MeasurerPage.xaml", UriKind.Relative),
            new Uri("/GroupPage.xaml", UriKind.Relative),
            new Uri("/TestCoursePage.xaml", UriKind.Relative),
            new Uri("/SettingPage.xaml", UriKind.Relative),
            new Uri("/HelpPage.xaml", UriKind.Relative),
            new Uri("/NoticePage.xaml", UriKind.Relative),
        };

        /// <summary>The main menu's icons, in the order of MainPage's mainMenu.</summary>
        public static readonly List<string> MainMenuList = new List<string>()
        {
            "/Assets/ic_menu_measurement@2x.png",
            "/Assets/ic_menu_analysis@2x.png",
            "/Assets/ic_menu_datalist@2x.png",
            "/Assets/ic_menu_measurer@2x.png",
            "/Assets/ic_menu_group@2x.png",
            "/Assets/ic_menu_plan@2x.png",
            "/Assets/ic_menu_setting@2x.png",
            "/Assets/ic_menu_help@2x.png",
            "/Assets/ic_menu_notice@2x.png",
        };

        public static readonly List<string> MainMenuPressedList = new List<string>()
        {
            "/Assets/ic_menu_measurement_pressed@2x.png",
            "/Assets/ic_menu_analysis_pressed@2x.png",
            "/Assets/ic_menu_datalist_pressed@2x.png",
            "/Assets/ic_menu_measurer_pressed@2x.png",
            "/Assets/ic_menu_group_pressed@2x.png",
            "/Assets/ic_menu_plan_pressed@2x.png",
            "/Assets/ic_menu_setting_pressed@2x.png",
            "/Assets/ic_menu_help_pressed@2x.png",
            "/Assets/ic_menu_notice_pressed@2x.png",
        };

        /// <summary>
        /// The settings pages of a cloud user, in the order of SettingPage's menu; the last entry is
        /// the cloud settings page. Slots 0 and 7 are headings and open nothing.
        /// </summary>
        public static readonly List<Uri> SettingUriList = CreateSettingUriList("/RegisterUserPage.xaml");

        /// <summary>The settings pages of the guest user.</summary>
        public static readonly List<Uri> SettingOfflineUriList = CreateSettingUriList("/ChangeUserOfflinePage.xaml");

        /// <summary>Header texts of the set-up wizard's steps: register, business type, points, measurers, device.</summary>
        public static readonly List<string> NewRegisterHeaderTitle = new List<string>() { "WD_r2_01", "WD_r3_01", "WD_r4_01", "WD_r5_01", "WD_r7_01" }.ConvertAll(key => GetResource(key));
        public static readonly List<string> NewRegisterHeaderBrief = new List<string>() { "WD_r2_02", "WD_r3_4_01", "WD_r4_02", "WD_r5_2_01", "WD_r7_02" }.ConvertAll(key => GetResource(key));
        /// <summary>The guest's wizard has no register step.</summary>
        public static readonly List<string> NewRegisterOfflineHeaderTitle = NewRegisterHeaderTitle.GetRange(1, 4);
        public static readonly List<string> NewRegisterOfflineHeaderBrief = NewRegisterHeaderBrief.GetRange(1, 4);

        private static List<Uri> CreateSettingUriList(string changeUserPage)
        {
            string[] pages = { null, "/DateTimeFormatPage.xaml", "/TemperatureCompensationPage.xaml", "/SelfTestPage.xaml",
                "/DisplayValuePage.xaml", "/MeasurementDataErasePage.xaml", "/UpdateFirmwarePage.xaml", null, changeUserPage,
                "/BulkSettingsPage.xaml", "/LogoSettingPage.xaml", "/ChangePasswordPage.xaml", "/PasswordLockPage.xaml",
                "/LogoutPage.xaml", "/CloudEnablementPage.xaml" };
            return new List<string>(pages).ConvertAll(page => page == null ? null : new Uri(page, UriKind.Relative));
        }

        //---------------------------------------------
        // Resources
        //---------------------------------------------

        /// <summary>
        /// The resource string of the key, or the key itself when there is none. Never null.
        /// </summary>
        public static string GetResource(string key, CultureInfo culture = null)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            try
            {
                return Properties.Resources.ResourceManager.GetString(key, culture) ?? key;
            }
            catch (Exception ex)
            {
                Log("GetResource " + key + ": " + ex.Message);
                return key;
            }
        }

        //---------------------------------------------
        // Log
        //---------------------------------------------

        /// <summary>
        /// Appends a line to the day's log file.
        /// </summary>
        public static void Log(string message)
        {
            try
            {
                lock (mLogLock)
                {
                    Directory.CreateDirectory(LOG_FOLDER);
                    string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine;
                    File.AppendAllText(Path.Combine(LOG_FOLDER, DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the program.
            }
        }

        public static void AddLog(string label, object value)
        {
            Log(label + " " + value);
        }

        public static void AppLog(string format, params object[] args)
        {
            Log(args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        /// <summary>Logs a screen change.</summary>
        public static void NavigateLog(string text)
        {
            Log("[Navigate] " + text);
        }

        //---------------------------------------------
        // Data
        //---------------------------------------------

        /// <summary>
        /// A copy of a [Serializable] object that shares nothing with the original.
        /// </summary>
        public static T DeepCopy<T>(T source)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// A CSV field: quoted, with quotes doubled, when it holds a delimiter, a quote or a line break.
        /// </summary>
        public static string EncodeCsvString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The length field of a device frame (bytes 1 and 2, big-endian): the bytes that follow the header.
        /// </summary>
        public static int GetResponseLength(byte[] header)
        {
            return (header[1] << 8) | header[2];
        }

        //---------------------------------------------
        // Messages
        //---------------------------------------------

        public static void ShowError(string message, string title = null)
        {
            MessageBox.Show(message, title ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowInformation(string message, string title = null)
        {
            MessageBox.Show(message, title ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Asks with OK and Cancel; true for OK.
        /// </summary>
        public static bool ShowInformationWithOption(string message)
        {
            return ShowInformationWithOptionTitle(message, string.Empty);
        }

        public static bool ShowInformationWithOptionTitle(string message, string title)
        {
            return MessageBox.Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
        }

        //---------------------------------------------
        // Screens
        //---------------------------------------------

        /// <summary>
        /// Enables or disables a page or window while it works, with the wait cursor.
        /// </summary>
        public static void SetPageEnable(FrameworkElement element, bool enabled)
        {
            element.IsEnabled = enabled;
            element.Cursor = enabled ? null : System.Windows.Input.Cursors.Wait;
        }

        public static DependencyObject GetParent(DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }
            return (child is Visual ? VisualTreeHelper.GetParent(child) : null) ?? LogicalTreeHelper.GetParent(child);
        }

        /// <summary>
        /// The nearest element of type T above the child, or null.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject child) where T : class
        {
            DependencyObject parent = GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// The first element of type T below the parent, or null.
        /// </summary>
        public static T FindChildren<T>(DependencyObject parent) where T : class
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindChildren<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the measurement menu of the main page.
        /// </summary>
        public static void NavigateToMeasurement()
        {
            MainPage.SharedManager().NavigateMenu(0);
        }

        /// <summary>
        /// Removes every back entry, so that the current page becomes the first one.
        /// </summary>
        public static void RemoveAllBackStack(NavigationService navigationService)
        {
            while (navigationService != null && navigationService.RemoveBackEntry() != null)
            {
            }
        }

        /// <summary>
        /// A loaded image of the application's resource path (for example /Assets/x.png, kept as
        /// UriSource) or of a file, or null when it cannot be loaded.
        /// </summary>
        public static BitmapImage GetBitmapImage(string path)
        {
            try
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                if (File.Exists(path))
                {
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource = new Uri(Path.GetFullPath(path));
                }
                else
                {
                    bitmapImage.BaseUri = new Uri("pack://application:,,,/");
                    bitmapImage.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
                }
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (Exception ex)
            {
                Log("GetBitmapImage " + path + ": " + ex.Message);
                return null;
            }
        }
    }
}

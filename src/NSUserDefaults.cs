/*
 * Single shared accessor over the application's Settings: values are read by key with a cast, and
 * each setter saves to disk immediately.
 */
using System;

namespace LumitesterSC
{
    public class NSUserDefaults
    {
        private static NSUserDefaults data;
        private NSUserDefaults() {
            LumitesterSC.Properties.Settings.Default.Reload();
        }
        /// <summary>
        /// Created on the first call, which also reloads stored settings; later calls return the
        /// same instance.
        /// </summary>
        public static NSUserDefaults StandardUserDefaults() {
            if (data == null) {
                data = new NSUserDefaults();
            }
            return data;
        }
        /// <summary>
        /// An unknown key throws SettingsPropertyNotFoundException, and a setting of another type
        /// throws InvalidCastException at the cast; the other getters behave the same way.
        /// </summary>
        public Boolean BoolForKey(String k) {
            return (Boolean)LumitesterSC.Properties.Settings.Default[k];
        }
        public void SetBool(Boolean v, String k) {
            LumitesterSC.Properties.Settings.Default[k] = v;
            LumitesterSC.Properties.Settings.Default.Save();
        }
        public int GetInt(String k) {
            return (int)LumitesterSC.Properties.Settings.Default[k];
        }
        public void SetInt(int v, String k) {
            LumitesterSC.Properties.Settings.Default[k] = v;
            LumitesterSC.Properties.Settings.Default.Save();
        }
        public String GetString(String k) {
            return (String)LumitesterSC.Properties.Settings.Default[k];
        }
        public void SetString(String v, String k) {
            LumitesterSC.Properties.Settings.Default[k] = v;
            LumitesterSC.Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Settings.Upgrade copies values saved by an earlier installed build into the current
        /// settings.
        /// </summary>
        public void TakeOverPreSettingInfo() {
            LumitesterSC.Properties.Settings.Default.Upgrade();
        }
    }
}

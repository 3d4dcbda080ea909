/*
 * Persists preferences through NSUserDefaults.StandardUserDefaults(). It stores the logged-in user
 * sequence, landing-page and list-view flags, migration flags, and three per-user maps: whether
 * the measurement step list was shown, whether the bulk-setting guide was shown, and which
 * analysis column state was chosen. Simple values are stored directly by key. Each per-user map is
 * a Dictionary<int,int> serialized to JSON, encrypted through Aes128, Base64-encoded and saved as
 * one string, so every save reads, decodes, updates and re-encodes the whole map. Public methods
 * other than IsGuestUser catch exceptions, log them through Common.AddLog and return a fallback
 * value instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// アプリケーション設定情報
    /// </summary>
    class AppPreferences
    {
        /// <summary>
        /// Returned by GetShowAnalysisAlldata whenever no state is stored for the current user or
        /// the stored data cannot be read; a saved column state of -1 cannot be told apart from
        /// that case.
        /// </summary>
        public static readonly int NO_SHOW_ANALYSIS_ALLDATA = -1;

        // キー
        private const string KEY_LOGIN_USER_SEQ = "LOGIN_USER_SEQ";

        // ランディングページ表示
        private const string KEY_SHOW_LANDING = "SHOW_LANDING";

        // Viewの表示タイプ（リスト or 画像）
        private const string KEY_SHOW_LIST = "SHOW_MEASUREMENT_TOP_LIST";

        // 測定手順表示のキー
        private const string KEY_SHOW_MEASURE_STEP = "SHOW_MEASURE_STEP";

        // migrationのステータスキー
        private const string KEY_MIGRATION_VER1_TO_VER2 = "MIGRATION_VER1_TO_VER2";
        /// <summary>
        /// Both migration keys are set together by MigrateStatus and read back separately by
        /// IsMigratedVer1ToVer2 and IsMigratedVer2ToVer3.
        /// </summary>
        private const string KEY_MIGRATION_VER2_TO_VER3 = "MIGRATION_VER2_TO_VER3";

        // 同期（未割当）一括設定ガイド表示のキー
        private const string KEY_SHOW_SYNC_BULK_SETTING_GUIDE = "SHOW_SYNC_BULK_SETTING_GUIDE";

        // 測定結果の解析全データの列表示のキー
        private const string KEY_SHOW_ANALYSIS_ALLDATA = "SHOW_ANALYSIS_ALLDATA";


        // 共通部分
        public static void TakeOverPreSettingInfo()
        {
            // Failures are only logged, so callers get no signal whether earlier settings were
            // carried over.
            try
            {
                NSUserDefaults.StandardUserDefaults().TakeOverPreSettingInfo();
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]TakeOverPreSettingInfo:", e.ToString());

            }
        }

        public static int GetLoginUserSeq()
        {
            try
            {
                // If reading fails, this returns Common.NO_USER.
                return NSUserDefaults.StandardUserDefaults().GetInt(KEY_LOGIN_USER_SEQ);
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]getLoginUserSeq:", e.ToString());
                return Common.NO_USER;
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the write fails, so the caller must check the
        /// result to know the login was recorded.
        /// </summary>
        public static bool SaveLoginUserSeq(int userSeq)
        {
            try
            {
                NSUserDefaults.StandardUserDefaults().SetInt(userSeq, KEY_LOGIN_USER_SEQ);
                return true;
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]saveLoginUserSeq:", e.ToString());
                return false;
            }
        }

        // ランディングページ表示
        public static bool SaveShowLandingPage()
        {
            try
            {
                // Saving always writes false, so once this has run NeedShowLandingPage reads false
                // for the key.
                NSUserDefaults.StandardUserDefaults().SetBool(false, KEY_SHOW_LANDING);
                return true;
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]saveShowLandingPage:", e.ToString());
                return false;
            }
        }

        public static bool NeedShowLandingPage()
        {
            try
            {
                return NSUserDefaults.StandardUserDefaults().BoolForKey(KEY_SHOW_LANDING);
            }
            catch (Exception e)
            {
                Common.AddLog("[Error]NeedShowLandingPage:", e.ToString());
                return false;
            }
        }

        // LIST or PTINT
        public static bool GetMeasurementTopDisplay()
        {
            try
            {
                // True means the list display as saved by SaveMeasurementTopDisplay; a read that
                // throws falls back to false.
                return NSUserDefaults.StandardUserDefaults().BoolForKey(KEY_SHOW_LIST);
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]getMeasurementTopShowList:", e.ToString());
                return false;
            }
        }
        public static bool SaveMeasurementTopDisplay(bool isDisplayList)
        {
            try
            {
                NSUserDefaults.StandardUserDefaults().SetBool(isDisplayList, KEY_SHOW_LIST);
                return true;
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]saveMeasurementTopShowList:", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 測定手順（手順リスト）を表示するか
        /// 設定はJsonに変換し暗号化してキーバリュー形式でNSUserDefaultsに保存される。
        /// </summary>
        /// <returns>TRUE：表示する FALSE：表示しない</returns>
        public static bool NeedShowMeasureStep(int userSeq)
        {
            try
            {
                // The stored string is Base64-decoded, decrypted and parsed as JSON such as
                // {"5":1} into a map from user sequence to status. A null map means show the step
                // list, and a stored 1 for this user hides it. An exception anywhere in this chain
                // reaches the catch, which returns false and so hides the list.
                Dictionary<int, int> dictionary = JsonConvert.DeserializeObject<Dictionary<int, int>>(DecryptString(NSUserDefaults.StandardUserDefaults().GetString(KEY_SHOW_MEASURE_STEP)));
                if (dictionary == null)
                {
                    Common.AddLog("needShowMeasureStep", "dictionary is null");
                    return true;
                }

                // Users absent from the map still get true, so the step list appears until
                // SaveShowMeasureStepStatus records them.
                if (dictionary != null && dictionary.ContainsKey(userSeq))
                {
                    int status;
                    dictionary.TryGetValue(userSeq, out status);
                    if (status == SHOWED_MEASURE_STEP)
                    {
                        // 表示しない
                        Common.Log("測定手順を表示しない");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]NeedShowMeasureStep:", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 同期（未割当）一括設定ガイドを表示
        /// </summary>
        public static bool NeedShowSyncBulkSettingGuide(int userSeq)
        {
            try
            {
                // Same decode chain and per-user rule as NeedShowMeasureStep, but for the
                // bulk-setting guide key and SHOWED_SYNC_BULK_SETTING_GUIDE; an exception here
                // also returns false.
                Dictionary<int, int> dictionary = JsonConvert.DeserializeObject<Dictionary<int, int>>(DecryptString(NSUserDefaults.StandardUserDefaults().GetString(KEY_SHOW_SYNC_BULK_SETTING_GUIDE)));
                if (dictionary == null)
                {
                    Common.AddLog("NeedShowSyncBulkSettingGuide", "dictionary is null");
                    return true;
                }

                if (dictionary != null && dictionary.ContainsKey(userSeq))
                {
                    int status;
                    dictionary.TryGetValue(userSeq, out status);
                    if (status == SHOWED_SYNC_BULK_SETTING_GUIDE)
                    {
                        // 表示しない
                        Common.Log("同期（未割当）一括設定ガイドを表示しない");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]NeedShowMeasureStep:", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Marks both migrations done in one call; if the second write throws after the first
        /// succeeded, the first flag stays set while false is returned.
        /// </summary>
        public static bool MigrateStatus()
        {
            try
            {
                NSUserDefaults defaults = NSUserDefaults.StandardUserDefaults();
                defaults.SetBool(true, KEY_MIGRATION_VER1_TO_VER2);
                defaults.SetBool(true, KEY_MIGRATION_VER2_TO_VER3);
                return true;
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]MIGRATION_VER1_TO_VER2:", e.ToString());
                Common.AddLog("[ERROR]MIGRATION_VER2_TO_VER3:", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// A read that throws is treated as not migrated.
        /// </summary>
        public static bool IsMigratedVer1ToVer2()
        {
            try
            {
                return NSUserDefaults.StandardUserDefaults().BoolForKey(KEY_MIGRATION_VER1_TO_VER2);
            }
            catch (Exception e)
            {
                Common.AddLog("[Error]MIGRATION_VER1_TO_VER2:", e.ToString());
                return false;
            }
        }

        public static bool IsMigratedVer2ToVer3()
        {
            try
            {
                return NSUserDefaults.StandardUserDefaults().BoolForKey(KEY_MIGRATION_VER2_TO_VER3);
            }
            catch (Exception e)
            {
                Common.AddLog("[Error]MIGRATION_VER2_TO_VER3:", e.ToString());
                return false;
            }
        }

        public static bool SaveShowMeasureStepStatus(int userSeq)
        {
            try
            {
                NSUserDefaults defaults = NSUserDefaults.StandardUserDefaults();
                // Loads the existing map so other users' entries survive the rewrite; the indexer
                // assignment either adds this user or overwrites their status with 1.
                Dictionary<int, int> dictionary  = JsonConvert.DeserializeObject<Dictionary<int, int>>(DecryptString(defaults.GetString(KEY_SHOW_MEASURE_STEP)));
                if (dictionary == null)
                {
                    dictionary = new Dictionary<int, int>();
                    dictionary.Add(userSeq, SHOWED_MEASURE_STEP);
                }
                else
                {
                    dictionary[userSeq] = SHOWED_MEASURE_STEP;
                }
                // The whole map is serialized, encrypted and Base64-encoded again, replacing the
                // stored string; with users 3 and 5 both marked, the JSON before encryption is
                // {"3":1,"5":1}.
                string jsonSerializeObject = EncryptString(JsonConvert.SerializeObject(dictionary));
                defaults.SetString(jsonSerializeObject, KEY_SHOW_MEASURE_STEP);
                Common.AddLog("測定手順表示ステータス保存:", userSeq.ToString());
                return true;
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]saveShowMeasureStepStatus:", e.ToString());
                return false;
            }
        }

        public static bool SaveShowSyncBulkSettingGuide(int userSeq) 
        {
            try
            {
                NSUserDefaults defaults = NSUserDefaults.StandardUserDefaults();
                // Mirrors SaveShowMeasureStepStatus for the bulk-setting guide key: read the map,
                // add or overwrite this user's status, then re-encode and store the full map.
                Dictionary<int, int> dictionary = JsonConvert.DeserializeObject<Dictionary<int, int>>(DecryptString(defaults.GetString(KEY_SHOW_SYNC_BULK_SETTING_GUIDE)));
                if (dictionary == null)
                {
                    dictionary = new Dictionary<int, int>();
                    dictionary.Add(userSeq, SHOWED_SYNC_BULK_SETTING_GUIDE);
                }
                else
                {
                    dictionary[userSeq] = SHOWED_SYNC_BULK_SETTING_GUIDE;
                }
                string jsonSerializeObject = EncryptString(JsonConvert.SerializeObject(dictionary));
                defaults.SetString(jsonSerializeObject, KEY_SHOW_SYNC_BULK_SETTING_GUIDE);
                Common.AddLog("同期（未割当）一括設定表示ステータス保存:", userSeq.ToString());
                return true;
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]SaveShowSyncBulkSettingGuide:", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Both markers are 1, the value the Need methods compare against; each is stored under its
        /// own key, so the shared value causes no clash.
        /// </summary>
        private const int SHOWED_MEASURE_STEP = 1;
        private const int SHOWED_SYNC_BULK_SETTING_GUIDE = 1;

        /// <summary>
        /// Compares the stored login sequence with Common.GUEST_USER; read failures are absorbed by
        /// GetLoginUserSeq, which then returns Common.NO_USER.
        /// </summary>
        public static bool IsGuestUser()
        {
            return GetLoginUserSeq() == Common.GUEST_USER;
        }

        private static string EncryptString(string value)
        {
            // Converts the text to UTF-8 bytes, encrypts them with a new Aes128 instance and
            // Base64-encodes the result so it fits in a string setting; DecryptString undoes these
            // steps in reverse order.
            Aes128 aes128 = new Aes128();
            byte[] jobj = System.Text.Encoding.UTF8.GetBytes(value);
            return Convert.ToBase64String(aes128.Encrypt(jobj));
        }

        private static string DecryptString(string value)
        {
            Aes128 aes128 = new Aes128();
            // Base64 decoding runs first and throws FormatException on text that is not Base64 and
            // ArgumentNullException on null, so callers see these as exceptions rather than a null
            // result.
            byte[] jobj = Convert.FromBase64String(value);
            return System.Text.Encoding.UTF8.GetString(aes128.Decrypt(jobj));
        }

        /// <summary>
        /// 測定結果の解析全データの列表示状態をログインユーザごとに設定に保存する
        /// </summary>
        /// <param name="columnDisplayState">列表示状態</param>
        public static bool SaveShowAnalysisAlldata(int columnDisplayState)
        {
            try
            {
                NSUserDefaults defaults = NSUserDefaults.StandardUserDefaults();
                // The map is keyed by whoever is logged in now, so the entry written depends on
                // the sequence last saved through SaveLoginUserSeq.
                int userSeq = GetLoginUserSeq();
                Dictionary<int, int> dictionary = null;
                // Unlike the other save methods, a missing, empty or undecodable stored value is
                // caught here and replaced by an empty map, so the save still succeeds; entries
                // that could not be decoded are lost when the new map is written.
                try
                {
                    string encryptedData = defaults.GetString(KEY_SHOW_ANALYSIS_ALLDATA);
                    if (!string.IsNullOrEmpty(encryptedData))
                    {
                        dictionary = JsonConvert.DeserializeObject<Dictionary<int, int>>(DecryptString(encryptedData));
                    }
                }
                catch
                {
                    // 復号化に失敗した場合は新規作成
                    dictionary = null;
                }

                if (dictionary == null)
                {
                    dictionary = new Dictionary<int, int>();
                }

                // The add and overwrite branches end the same way; for user 5 choosing state 2,
                // the map gains or updates the entry 5 to 2 alongside other users' entries.
                if (!dictionary.ContainsKey(userSeq))
                {
                    dictionary.Add(userSeq, columnDisplayState);
                }
                else
                {
                    dictionary[userSeq] = columnDisplayState;
                }

                string jsonSerializeObject = EncryptString(JsonConvert.SerializeObject(dictionary));
                defaults.SetString(jsonSerializeObject, KEY_SHOW_ANALYSIS_ALLDATA);
                Common.AddLog("測定結果の解析全データの列表示設定保存:", columnDisplayState.ToString());
                return true;
            }
            catch (Exception e)
            {
                Common.AddLog("[ERROR]SaveShowAnalysisAlldata:", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 測定結果の解析全データの列表示状態をログインユーザごとに設定から取得する
        /// </summary>
        public static int GetShowAnalysisAlldata()
        {
            try
            {
                NSUserDefaults defaults = NSUserDefaults.StandardUserDefaults();
                // Reads the entry of whoever is logged in now, so switching users changes which
                // state is returned.
                int userSeq = GetLoginUserSeq();

                // 保存されたデータを取得
                try
                {
                    string encryptedData = defaults.GetString(KEY_SHOW_ANALYSIS_ALLDATA);
                    if (string.IsNullOrEmpty(encryptedData))
                    {
                        // 保存されたデータがない場合はデフォルト値を返却
                        Common.AddLog("GetShowAnalysisAlldata", "data is empty");
                        return NO_SHOW_ANALYSIS_ALLDATA;
                    }

                    // 復号化してデシリアライズ
                    Dictionary<int, int> dictionary = JsonConvert.DeserializeObject<Dictionary<int, int>>(DecryptString(encryptedData));
                    // A null parse result and an unknown user both fall back to
                    // NO_SHOW_ANALYSIS_ALLDATA, while a user saved with state 2 gets 2 back.
                    if (dictionary == null || !dictionary.ContainsKey(userSeq))
                    {
                        Common.AddLog("GetShowAnalysisAlldata", "dictionary is null or key not found");
                        return NO_SHOW_ANALYSIS_ALLDATA;
                    }

                    int columnDisplayState;
                    dictionary.TryGetValue(userSeq, out columnDisplayState);
                    return columnDisplayState ;
                }
                catch
                {
                    // 復号化やデシリアライズに失敗した場合はデフォルト値を返却
                    Common.AddLog("GetShowAnalysisAlldata", "first access or data error");
                    return NO_SHOW_ANALYSIS_ALLDATA;
                }
            }
            catch (Exception e)
            {
                // Reached only by failures outside the inner try, such as obtaining the defaults
                // object; the answer is the same fallback.
                Common.AddLog("[ERROR]GetShowAnalysisAlldata:", e.ToString());
                return NO_SHOW_ANALYSIS_ALLDATA;
            }
        }
    }
}

/*
 * Persists one cloud-enablement phase record as an encrypted file in the user's local application
 * data folder. On save the record becomes indented JSON with enums written as names, then UTF-8
 * bytes, is encrypted by mAes and is stored as Base64 text. LoadCloudEnablementPhase runs the same
 * steps in reverse. SaveCloudEnablementPhase merges into any record already on disk so that
 * earlier phase timestamps survive, and UpdatePhaseTime stamps the time for the phase being saved.
 * Each public method catches its own exceptions, logs them and reports failure through its return
 * value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Text;

namespace LumitesterSC
{
    internal class CloudEnableJsonManager
    {
        /// <summary>
        /// ストレージパス情報
        /// </summary>
        readonly string ST_DATABASE_PATH_FORMAT = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC\\LumitesterData\\";

        /// <summary>
        /// 暗号コンポーネント
        /// </summary>
        private readonly Aes128 mAes;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CloudEnableJsonManager()
        {
            mAes = new Aes128();
        }

        /// <summary>
        /// クラウド接続フェーズ情報を設定
        /// </summary>
        /// <param name="phaseData">クラウド接続フェーズ情報</param>
        /// <returns>成否</returns>
        public bool SaveCloudEnablementPhase(CloudEnablementPhaseData phaseData)
        {

            try
            {
                // The format string holds no placeholder, so string.Format returns the folder path
                // as is and the argument 0 has no effect.
                string dirPath = string.Format(ST_DATABASE_PATH_FORMAT, 0);

                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                var path = Path.Combine(dirPath, "cloudenablementphase.json");
                // Stays null when no file exists yet, and then the incoming object is written as
                // given.
                CloudEnablementPhaseData copyData = null;

                if (File.Exists(path))
                {
                    string fromFile = File.ReadAllText(path);
                    var fileData = Convert.FromBase64String(fromFile);
                    var bytes = mAes.Decrypt(fileData);
                    string json = Encoding.UTF8.GetString(bytes);

                    copyData = JsonConvert.DeserializeObject<CloudEnablementPhaseData>(json);
                }

                // Merging keeps stored fields the caller does not pass. For example, saving phase
                // Certified over a file that already has RegisteredTime keeps that value and adds
                // CertifiedTime.
                if (copyData != null)
                {
                    copyData.Phase = phaseData.Phase;
                    copyData.UserSeq = phaseData.UserSeq;
                    copyData.MailAddress = phaseData.MailAddress;
                    copyData.Password = phaseData.Password;
                    UpdatePhaseTime(copyData);

                    // From here phaseData points at the merged record, so in this branch the
                    // caller's own object is neither stamped nor written.
                    phaseData = copyData;
                }
                else
                {
                    UpdatePhaseTime(phaseData);
                }

                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    Converters = { new StringEnumConverter() } // Enumを文字列に変換
                };
                var json1 = JsonConvert.SerializeObject(phaseData, settings);
                var fileToSave = Encoding.UTF8.GetBytes(json1);
                // The write order is JSON, UTF-8 bytes, encryption, Base64, and
                // LoadCloudEnablementPhase must undo these steps in the opposite order.
                var cryptText = Convert.ToBase64String(mAes.Encrypt(fileToSave));

                File.WriteAllText(path, cryptText, Encoding.UTF8);

                return true;
            }
            catch(Exception e)
            {
                // A failure before the write, such as an existing file that cannot be decoded or
                // decrypted, leaves the old file as it was.
                Common.Log("SaveCloudEnablementPhase Error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Only Registered, Certified and Completed get a timestamp, each in its own field as a UTC
        /// string; any other phase leaves all three unchanged.
        /// </summary>
        private void UpdatePhaseTime(CloudEnablementPhaseData data)
        {
            switch (data.Phase)
            {
                case CloudEnablementPhase.Registered:
                    data.RegisteredTime = UtilDate.GetGregorianUtcNowString();
                    break;
                case CloudEnablementPhase.Certified:
                    data.CertifiedTime = UtilDate.GetGregorianUtcNowString();
                    break;
                case CloudEnablementPhase.Completed:
                    data.CompletedTime = UtilDate.GetGregorianUtcNowString();
                    break;
                default:
                    break; // 他のフェーズは無視
            }
        }

        /// <summary>
        /// クラウド接続フェーズ情報を取得
        /// </summary>
        /// <returns>クラウド接続フェーズ情報</returns>
        public CloudEnablementPhaseData LoadCloudEnablementPhase()
        {

            try
            {
                var path = Path.Combine(string.Format(ST_DATABASE_PATH_FORMAT, 0), "cloudenablementphase.json");

                if (!File.Exists(path))
                {
                    return null; // ファイルがない場合
                }

                string fromFile = File.ReadAllText(path);
                var fileData = Convert.FromBase64String(fromFile);
                var bytes = mAes.Decrypt(fileData);
                string json = Encoding.UTF8.GetString(bytes);

                var settings = new JsonSerializerSettings
                {
                    Converters = { new StringEnumConverter() } // 文字列をEnumにマッピング
                };
                // StringEnumConverter matches the one used on save, so enum names stored as text
                // map back to their values.
                return JsonConvert.DeserializeObject<CloudEnablementPhaseData>(json, settings);
}
            catch (Exception e)
            {
                Common.Log("LoadCloudEnablementPhase Error: " + e.Message);
                // A missing file and a failed read both give null, so the result alone cannot tell
                // them apart.
                return null;
            }

        }


        /// <summary>
        /// CloudEnablementPhase ストレージの削除
        /// </summary>
        public bool DeleteCloudEnablementPhaseFile()
        {
            try
            {
                string dirPath = string.Format(ST_DATABASE_PATH_FORMAT, 0);

                // Without the folder there can be no file, so this case also reports false.
                if (!Directory.Exists(dirPath))
                {
                    Common.Log("DeleteCloudEnablementPhaseFile Error: Directory not found - " + dirPath);
                    return false;
                }

                // ストレージファイルの削除
                string fileName = Path.Combine(dirPath, "cloudenablementphase.json");
                // Returns true only when a file was actually deleted, so a second call after a
                // successful one returns false.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                    return true;
                }
                else
                {
                    Common.Log("DeleteCloudEnablementPhaseFile Error: File not found - " + fileName);
                    return false;
                }
            }
            catch(Exception e)
            {
                Common.Log("DeleteCloudEnablementPhaseFile Error: " + e.Message);
                return false;

            }
        }
    }
}

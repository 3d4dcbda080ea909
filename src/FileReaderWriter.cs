/*
 * Helps save exported data: holds folder and file-name patterns, builds paths by plain
 * concatenation, and writes CSV text to a file the user picks. WriteFile first asks
 * GetSaveFilePath, which creates the initial folder if it is missing and shows a save dialog. A
 * cancelled dialog yields no path, and WriteFile returns false without writing. After a successful
 * write and close, the user gets an information message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace LumitesterSC
{
    class FileReaderWriter
    {
        /// <summary>
        /// Relative folder patterns, each with one {0} format slot and no leading separator.
        /// </summary>
        public const string POINT_JPEG_SUB_FOLDER_FORMAT = @"LumitesterData\{0}\MeasurementPoint\JPEG";
        public const string POINT_CSV_SUB_FOLDER_FORMAT = @"LumitesterData\{0}\MeasurementPoint\CSV";
        public const string DATA_JPEG_SUB_FOLDER_FORMAT = @"LumitesterData\{0}\MeasurementData\JPEG";
        public const string DATA_CSV_SUB_FOLDER_FORMAT = @"LumitesterData\{0}\MeasurementData\CSV";

        /// <summary>
        /// File-name patterns without extension; the extensions are kept separately in
        /// JPEG_EXTENSION and CSV_EXTENSION.
        /// </summary>
        public const string POINT_JPEG_FILE_NAME_FORMAT = "mes_point_jpeg_{0}";
        public const string POINT_CSV_FILE_NAME_FORMAT = "mes_point_csv_{0}";
        public const string DATA_JPEG_FILE_NAME_FORMAT = "mes_data_jpeg_{0}";
        public const string DATA_CSV_FILE_NAME_FORMAT = "mes_data_csv_{0}";

        public const string JPEG_EXTENSION = ".jpg";
        public const string CSV_EXTENSION = ".csv";

        /// <summary>
        /// アプリケーションの基準ディレクトリを取得
        /// </summary>
        /// <returns>基準ディレクトリのパス</returns>
        public static string GetDocumentDirectory()
        {
            // AppendFolder adds no separator, so this path works as its root because BaseDirectory
            // normally ends with one.
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// rootフォルダにのsubFolder
        /// </summary>
        /// <param name="root"></param>
        /// <param name="subFolder"></param>
        /// <returns></returns>
        public static string AppendFolder(string root, string subFolder)
        {
            // No separator is inserted: root "C:\App\" and subFolder
            // "LumitesterData\A\MeasurementData\CSV" give
            // "C:\App\LumitesterData\A\MeasurementData\CSV".
            StringBuilder builder = new StringBuilder();

            builder.Append(root);
            builder.Append(subFolder);

            return builder.ToString();
        }
        
        /// <summary>
        /// CSVファイル書き込み
        /// </summary>
        /// <param name="filePass">保存場所</param>
        /// <param name="fileName">ファイル名</param>
        /// <param name="data">csvデータ</param>
        /// <returns>成功：true,失敗：false</returns>
        public static bool WriteFile(string filePass, string fileName, string data)
        {
            bool isSuccess = true;
            StreamWriter sw = null;

            //保存先のパスを取得
            string filePath = GetSaveFilePath(filePass, fileName, data);
            // GetSaveFilePath runs before this try, so an exception from folder creation or the
            // dialog reaches the caller rather than the log.
            try
            {
                // A null path means the user cancelled the dialog.
                if(!String.IsNullOrEmpty(filePath))
                {
                    //CSVファイル作成
                    sw = new StreamWriter(filePath, false, Encoding.UTF8);
                    //データを書き込む
                    sw.Write(data);
                }
                else
                {
                    //保存先が取得できなかったので終了
                    isSuccess = false;
                }
            }
            catch (Exception e)
            {

                Common.Log("書き込み失敗：" + e.ToString());
                isSuccess = false;

            }
            finally
            {
                // Closing has its own try, so a failure there is logged and still turns the result
                // to false.
                try
                {
                    //CSV書き込み後, ファイルを閉じる
                    if (sw != null)
                    {
                        // Close flushes the buffered text, so write errors can first appear here.
                        sw.Close();
                    }

                    //ファイルの書き込みが成功した時のみ通知表示
                    if (isSuccess)
                    {
                        // Shown only after the file closed without error.
                        Common.ShowInformation(Common.GetResource("WD_INFO_08", null), "");
                    }
                }
                catch (Exception e)
                {

                    Common.Log("ファイルを閉じることができませんでした" + e.ToString());
                    isSuccess = false;
                }
            }

            return isSuccess;

        }

        /// <summary>
        /// 保存先のパスを取得
        /// </summary>
        /// <param name="filePath">初期フォルダ</param>
        /// <param name="fileName">ファイル名</param>
        /// <param name="data">取得するデータ</param>
        /// <returns>ファイルパス</returns>
        private static string GetSaveFilePath(string filePath, string fileName, string data)
        {
            // 保存ダイアログ
            SaveFileDialog dialog = new SaveFileDialog();
            // Stays null when the dialog is cancelled, which WriteFile treats as failure.
            string dir = null;
            dialog.FileName = fileName;
            //保存ファイルの拡張子を設定
            dialog.Filter = "CSVファイル(*.csv)|*.csv";
            //保存先のディレクトリ
            dialog.InitialDirectory = filePath;

            //指定のディレクトリがない場合は生成
            if (!Directory.Exists(filePath))
            {
                // Created before the dialog so the dialog can open in it.
                System.IO.Directory.CreateDirectory(filePath);
            }

            // ShowDialog returns a nullable bool; true means the user confirmed a name.
            if ((bool)dialog.ShowDialog())
            {
                // CSVファイルのパス名取得
                dir = Path.GetFullPath(dialog.FileName);
            }

            //パスを返す
            return dir;
        }
    }
}

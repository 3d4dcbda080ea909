/*
 * Opens the help PDF for the current app language by reading it from the app's embedded resources,
 * writing a copy under the user's local application data folder, and starting that copy.
 * showInstruction hands off to openFile. openFile builds both the resource path and the copy
 * folder from the same "app_language" resource, so each language keeps its own source and
 * destination folder. Errors while creating the folder, writing the file or starting it are logged
 * rather than thrown. Reading the resource happens before that try block, so errors there are not
 * caught here.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Diagnostics;


namespace LumitesterSC
{
    class Instruction
    {

        /// <summary>
        /// 取扱い説明書ファイル名
        /// </summary>
        private const string HELP_FILE_NAME = "Help.pdf";

        /// <summary>
        /// アプリ内の取扱い説明書ファイルのサブフォルダー名
        /// </summary>
        private const string APP_HELP_FILE_SUB_FOLDER = "/View/Main/Help/HELP_FILES";

        /// <summary>
        /// アプリ外にコピーするフォルダーの格納先
        /// </summary>
        private const string COPY_HELP_FILE_FOLDER = "/LumitesterSC/LumitesterData/HELP_FILES/";

        public Instruction()
        {

        }

        public void showInstruction()
        {
            this.openFile();
        }

        /// <summary>
        /// Reads the whole resource into memory first so the resource stream can be released before
        /// any disk work begins.
        /// </summary>
        private void openFile()
        {
            // アプリ内のファイルをstreamで取得
            var stream = Application.GetResourceStream(
                new Uri(this.getAppFilePath(), UriKind.Relative));

            byte[] bytes;
            // Disposing the resource stream here means only the byte array is carried into the
            // copy step.
            using (stream.Stream)
            {
                bytes = this.ReadBinaryData(stream.Stream);
            }

            // アプリ外にストリームをコピー
            string copyFolder = this.getCopyFolder();
            // With an app_language value of en, this is the LocalApplicationData path +
            // "/LumitesterSC/LumitesterData/HELP_FILES/en/Help.pdf".
            string copyFilePath = copyFolder + '/' + HELP_FILE_NAME;
            try
            {
                if (!Directory.Exists(copyFolder))
                {
                    Directory.CreateDirectory(copyFolder);
                }

                // FileMode.Create truncates any earlier copy, so each call replaces it with the
                // current resource bytes.
                using (FileStream fs = new FileStream(copyFilePath, FileMode.Create))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }

                // Starts the copied file rather than the resource, because a process can only be
                // given a path on disk.
                Process.Start(copyFilePath);
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// アプリ内のファイルパスを取得
        /// </summary>
        /// <returns>ファイルパス</returns>
        private string getAppFilePath()
        {
            // 言語取得
            string localLanguage = Common.GetResource("app_language", null);
            // ファイルパス生成
            string filePath = string.Format("{0}/{1}/{2}", APP_HELP_FILE_SUB_FOLDER,
                                            localLanguage, HELP_FILE_NAME);

            // For en this yields "/View/Main/Help/HELP_FILES/en/Help.pdf", which openFile uses as
            // a relative resource Uri.
            return filePath;
        }

        /// <summary>
        /// アプリ外にコピーするフォルダーパスを取得
        /// </summary>
        /// <returns>フォルダーパス</returns>
        private string getCopyFolder()
        {
            // 言語取得
            string localLanguage = Common.GetResource("app_language", null);
            // ファイルパス生成
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                                + COPY_HELP_FILE_FOLDER + localLanguage;

            return filePath;
        }

        /// <summary>
        /// ファイルストリームをバイト配列に変換
        /// </summary>
        /// <param name="stream">ストリーム</param>
        /// <returns>バイト配列</returns>
        private byte[] ReadBinaryData(Stream stream)
        {
            // The buffer is the stream length plus 100 bytes. A 5,000-byte stream gets a
            // 5,100-byte buffer, so one Read can usually take everything.
            const int MAX_BUF = 100;
            // データサイズは不明なので、ちょっと大きいバイト配列を用意する
            byte[] readData = new byte[stream.Length + MAX_BUF];

            using (MemoryStream ms = new MemoryStream())
            {
                int readSize = 0;
                // Loops until Read returns 0, so short reads still add up to the full content in
                // ms.
                while (true)
                {
                    readSize = stream.Read(readData, 0, readData.Length);
                    // 読み取ったデータが0の場合はループを抜ける
                    if (readSize <= 0)
                    {
                        break;
                    }
                    ms.Write(readData, 0, readSize);
                }
                // ToArray copies only the bytes written, so the buffer's spare space never reaches
                // the result.
                return ms.ToArray();
            }
        }
    }
}

/*
 * Shared CSV import and export routines that hand data-specific rules to an IDataImporter or
 * IDataExporter. Import demands a UTF-8 BOM and checks the header. It then reads each row as a
 * dynamic record, rejecting rows whose field count differs from the header, and lets the importer
 * validate them. On validation errors it writes an error CSV beside the input. Valid rows go to
 * ExecuteStore, and the result comes from the importer's OnImportFinished event. Export fetches
 * rows, asks for a path through a save dialog and writes them with the exporter's class map.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace LumitesterSC
{
    public static class CsvFileProcessor
    {

        /// <summary>
        /// Resource text used as the title of the extra column that holds each row's error message
        /// in the error CSV.
        /// </summary>
        private static readonly string ERROR_MSG = Common.GetResource("WD_NM_76");

        /// <summary>
        /// {0} is the input file's folder and {1} is a local timestamp without hyphens.
        /// </summary>
        private const string ERROR_FILE_NAME = @"{0}\import_errorLog_{1}.csv";
        public const string CSV_FILTER = "CSV(*.csv)|*.csv";
        private const string CSV_EXTENSION = ".csv";

        /// <summary>
        /// CSVインポート処理の共通部分
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="importer">インポート処理に実装するインタフェース</param>
        /// <returns></returns>
        public static async Task<(bool, string)> ExecuteImportProcess(string filePath, IDataImporter importer)
        {
            try
            {
                // UTF8Encoding(true) carries a BOM preamble and is used both for reading and for
                // the error file, so that file also starts with a BOM.
                Encoding enc = new UTF8Encoding(true);

                // エラーチェック
                string errorMessage = HasErrorUtf8WithBom(filePath);
                if (!string.IsNullOrEmpty(errorMessage))
                    return (false, errorMessage);

                // With BadDataFound set to null, CsvHelper does not raise on malformed quoting.
                // Blank lines are kept, so they reach the field-count check below instead of being
                // skipped.
                var config = new CsvConfiguration (System.Globalization.CultureInfo.InvariantCulture)
                {
                    HasHeaderRecord = true,
                    Encoding = enc,
                    BadDataFound = null,
                    IgnoreBlankLines = false
                };

                using (var reader = new StreamReader(filePath, enc))
                using (var csv = new CsvReader(reader, config, false))
                {
                    // ヘッダー読み込み
                    csv.Read();
                    // CsvHelper needs Read before ReadHeader to load the first row; after that,
                    // HeaderRecord holds the column names as written in the file.
                    csv.ReadHeader();
                    var headers = csv.HeaderRecord;

                    // ヘッダー検証
                    if (!importer.ValidateHeader(headers))
                        return (false, Common.GetResource("WD_ERR_44") );

                    // レコード読み込みと検証
                    var records = new List<dynamic>();
                    while (csv.Read())
                    {
                        // ヘッダーの個数よりデータが異なる時点でFormatミスとみなしてインポートをやめてエラーを返す
                        if (csv.Parser.Record.Length != headers.Length)
                        {
                            // A single short or long row rejects the whole file, so no partial set
                            // of records reaches the importer.
                            return (false, Common.GetResource("WD_ERR_45"));
                        }
                        records.Add(csv.GetRecord<dynamic>());
                    }
                    // レコードが1件もない場合
                    if (!records.Any())
                    {
                        // 空の場合は正常終了とする
                        return (true, "");
                    }

                    // Any row that fails validation produces an error file and stops the import,
                    // so ExecuteStore never sees rows from a file that has an invalid row.
                    if (!importer.ValidateRows(records, out var errors))
                    {
                        // 入力値不正があったらエラー内容をファイル保存し、エラーを返す
                        using (var errorFileWriter = new StreamWriter(new FileStream(string.Format(ERROR_FILE_NAME, System.IO.Path.GetDirectoryName(filePath), UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDDHHMMSS_WITHOUT_HYPHEN)), FileMode.Create, FileAccess.Write), enc))
                        using (var csvWriter = new CsvWriter(errorFileWriter, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            // The error file's columns are ExpectedHeaders in that order plus the
                            // error column, whatever order the input file used.
                            foreach (var header in importer.ExpectedHeaders)
                            {
                                csvWriter.WriteField(header);
                            }
                            csvWriter.WriteField(ERROR_MSG);
                            csvWriter.NextRecord();

                            foreach (var error in errors)
                            {
                                var record = (IDictionary<string, object>)error.Record;
                                foreach (var header in importer.ExpectedHeaders)
                                {
                                    csvWriter.WriteField(record[header]);
                                }
                                csvWriter.WriteField((error.Message));
                                Common.Log(error.Message);
                                csvWriter.NextRecord();
                            }
                        }
                        return (false, Common.GetResource("WD_ERR_53"));
                    }
                    // The task completes when the importer raises OnImportFinished, which may
                    // happen after ExecuteStore has returned.
                    var tcs = new TaskCompletionSource<(bool, string)>();

                    // イベントハンドラの登録
                    Action<bool, string> handler = null;
                    handler = (result, message) =>
                    {
                        importer.OnImportFinished -= handler; // 自動的に登録解除(一度きりの登録のため)
                        tcs.SetResult((result, message));
                    };
                    // Subscribing before ExecuteStore means an event raised while ExecuteStore is
                    // still running is not missed.
                    importer.OnImportFinished += handler;


                    // サーバーの実行
                    var (isSucceeded, resultMessage) = importer.ExecuteStore(records);


                    // 同期に失敗した場合はイベント登録解除して戻す
                    if (!isSucceeded)
                    {
                        // On an immediate failure the event is not awaited, so the handler is
                        // removed here; otherwise it would stay attached with a task nobody waits
                        // for.
                        importer.OnImportFinished -= handler;
                        return (false, resultMessage);
                    }

                    // 同期完了通知を待つ
                    Console.WriteLine("イベントの完了を待機中...");
                    var importResult = await tcs.Task;


                    Console.WriteLine("すべての同期が完了しました。");

                    return importResult;

                }
            }
            catch(IOException ioEx)
            {
                Common.Log("ファイルアクセスエラーが発生しました： " + ioEx.ToString());
                // All three catches log the detail and give the user the same WD_ERR_18 message.
                return (false, Common.GetResource("WD_ERR_18"));
            }
            catch (CsvHelperException csvEx)
            {
                Common.Log("CSVの解析中にエラーが発生しました： " + csvEx.ToString());
                return (false, Common.GetResource("WD_ERR_18"));
            }
            catch (Exception ex)
            {
                Common.Log("予期せぬエラーが発生しました： " + ex.ToString());
                return (false, Common.GetResource("WD_ERR_18"));
            }
        }

        /// <summary>
        /// CSV拡張子のチェック処理
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>エラーメッセージ。問題がない場合は空文字</returns>
        public static string HasCsvFileExtension(string filePath)
        {
            // The comparison happens after ToLower, so ".CSV" passes as well as ".csv".
            if (System.IO.Path.GetExtension(filePath).ToLower() != CSV_EXTENSION)
            {
                return Common.GetResource("WD_ERR_41");
            }

            return "";
        }

        /// <summary>
        /// BOM付きのUTF-8形式かどうかチェック
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>エラーメッセージ。問題がない場合はString.Empty</returns>
        private static string HasErrorUtf8WithBom(string filePath)
        {
            // A missing file gets its own message, and every other problem below maps to
            // WD_ERR_43.
            if(!System.IO.File.Exists(filePath))
            {
                return Common.GetResource("WD_ERR_63");
            }
            try
            {
                // Only the first three bytes are read, and they must equal EF BB BF, the UTF-8
                // byte order mark, so a file shorter than three bytes or saved without a BOM is
                // refused.
                byte[] buffer = new byte[3];

                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // ファイルサイズ確認
                    if(fs.Length < 3)
                    {
                        return Common.GetResource("WD_ERR_43");
                    }

                    // 読み取り
                    int loadLen = fs.Read(buffer, 0, 3);
                }

                // エラーの場合は直ちに抜ける
                if (!new byte[]{239, 187, 191 }.SequenceEqual(buffer))
                {
                    return Common.GetResource("WD_ERR_43");
                }
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
                return Common.GetResource("WD_ERR_43");
            }

            return "";
        }

        /// <summary>
        /// CSVへのエクスポート処理の共通部分
        /// </summary>
        /// <param name="fileNameFormat">出力ファイル名 の書式</param>
        /// <param name="exporter">IDataExporter 実装オブジェクト</param>
        /// <returns>(成功可否フラグ, ユーザー通知メッセージ)</returns>
        public static async Task<(bool, string)> ExecuteExportProcessAsync(
            string fileNameFormat,
            IDataExporter exporter)
        {
            try
            {
                IEnumerable<object> records = await exporter.FetchDataForCsvAsync();

                if (records == null || !records.Any())
                {
                    // No data counts as success: the flag is true and the user sees WD_ERR_30.
                    return (true, Common.GetResource("WD_ERR_30"));
                }

                // ExecuteExportAsync returns false only when the save dialog is cancelled, which
                // ends quietly with true and an empty message.
                if (!await ExecuteExportAsync(fileNameFormat, records, exporter.MappingType))
                {
                    return (true, "");
                }

                return (true, Common.GetResource("WD_INFO_08"));
            }
            catch (Exception e)
            {
                Common.Log("予期せぬエラーが発生しました： " + e.ToString());
                // Write errors rethrown by ExecuteExportAsync land here and become false with
                // WD_ERR_18.
                return (false, Common.GetResource("WD_ERR_18"));
            }
        }

        /// <summary>
        /// Returns true after writing and false on a cancelled dialog; any exception is logged and
        /// rethrown.
        /// </summary>
        public static async Task<bool> ExecuteExportAsync(string fileNameFormat, IEnumerable<object> records, Type mappingType)
        {
            try
            {
                Encoding enc = new UTF8Encoding(true);
                var config = new CsvConfiguration (System.Globalization.CultureInfo.InvariantCulture)
                {
                    Encoding = enc
                };
                // 出力先を取得
                string filePath = GetSaveFilePath(string.Format(fileNameFormat, UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDDHHMMSS_WITHOUT_HYPHEN)));

                // The suggested name is fileNameFormat with the local timestamp in {0}, and a null
                // or empty path means the user cancelled.
                if (string.IsNullOrEmpty(filePath))
                    return false; // キャンセルされた場合

                // Passing false for append overwrites an existing file. The BOM-carrying encoding
                // lets the output pass HasErrorUtf8WithBom if it is imported again.
                using (var writer = new StreamWriter(filePath, false, enc))
                using (var csv = new CsvWriter(writer, config, false))
                {
                    // マッピング登録とフィールド追加
                    csv.Context.RegisterClassMap(mappingType);

                    // 非同期書き込み
                    await csv.WriteRecordsAsync(records);
                }
                return true; // 正常終了
            }
            catch (Exception e)
            {
                Common.Log("予期せぬエラーが発生しました： " + e.ToString());
                throw;
            }
        }

        public static string GetSaveFilePath(string defaultFileName)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = defaultFileName,
                DefaultExt = CSV_EXTENSION,
                Filter = CSV_FILTER,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };
            // ShowDialog returns bool?, so both false and null count as cancel and give null.
            if (dialog.ShowDialog() != true)
            {
                return null;
            }
            return dialog.FileName;
        }
    }
}

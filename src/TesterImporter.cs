/*
 * Imports measuring-terminal names from CSV rows and ignores every row whose second column is
 * exactly "1". ValidateRows rejects a name that fails the rule from ConfigureValidationRules, that
 * is already stored, or that appeared earlier in the file. ExecuteStore builds Measurer records
 * for the remaining rows, enforces a 500-terminal ceiling and saves. A successful save starts a
 * database sync; its result, like a failed save, reaches OnImportFinished, which has to be set
 * before ExecuteStore runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace LumitesterSC
{
    public class TesterImporter : ValidationBase, IDataImporter, MeasurerController.MeasurerControllerDelegate
    {
        // 登録状態を示す定数
        private const string REGISTER_FLAG = "1";
        private MeasurerController mController;
        // 未選択のアイコン
        private const string NOT_SELECTED_MEASURER = "ic_not_selected_measurer.png"; 
        private int mUserSeq;
        // インポートされるべきヘッダーを配列
        public string[] ExpectedHeaders => [
            Common.GetResource("WD_NM_68"),     // 名称
            Common.GetResource("WD_NM_73"),     // 登録
            ];
        // 処理を実行するユーザーSEQ
        public int UserSeq
        {
            set => mUserSeq = value;
            get => mUserSeq;
        }
        // 完了通知
        public Action<bool, string> OnImportFinished { get; set; }
        public TesterImporter() 
        {
            mController = new MeasurerController();
            // Registering as the controller's Delegate lets it call back
            // OnDatabaseSynchronizeFinished.
            mController.Delegate = this;
            ConfigureValidationRules();
        }
        public bool ValidateHeader(string[] headers)
        {
            // 期待されるヘッダーと一致するかを確認する
            return headers != null && ExpectedHeaders.SequenceEqual(headers);
        }
        /// <summary>
        /// Rows skipped because of the register flag get no ErrorInfo, so errorLog can be shorter
        /// than records and holds only the rows that will be stored.
        /// </summary>
        public bool ValidateRows(IEnumerable<object> records, out List<ErrorInfo> errorLog)
        {
            errorLog = new List<ErrorInfo>();

            // DBにある測定端末
            HashSet<string> existingTesters = new HashSet<string>
                (mController
                .GetMeasurer()
                .Select(m => m.MeasurerName)); // テスター名を取得

            // CSVファイル内での重複チェック用辞書
            Dictionary<string, bool> duplicateCheck = new Dictionary<string, bool>();

            // レコードの数だけ回す
            foreach (var record in records)
            {
                // レコードをキー=ヘッダー, 値=データの辞書に変換
                var recordDictionary = (IDictionary<string, object>)record;

                // 必要項目を取得
                string testerName = recordDictionary[ExpectedHeaders[0]]?.ToString();

                // 登録フラグを取得
                bool isRegister = recordDictionary[ExpectedHeaders[1]]?.ToString() == REGISTER_FLAG;

                // 単発で既存の測定端末と比較してCSVファイルの比較対象の準備
                string[] testerNameArray = { testerName };

                if (!isRegister)
                {
                    string messageRow = "";

                    // The raw text is checked here, before the ReverseConvert that ExecuteStore
                    // applies.
                    messageRow += ValidateRow(testerNameArray);

                    // 重複チェック
                    if (existingTesters.Contains(testerName))
                    {
                        // Either duplicate case adds WD_ERR_52 once, and a name already in the
                        // database is not also checked against the file. Example: with "X" not
                        // stored, the first unflagged "X" row passes and the second one fails.
                        messageRow += Common.GetResource("WD_ERR_52"); // 測定端末名が既に存在する場合のエラーメッセージ
                    }
                    else if (duplicateCheck.ContainsKey(testerName ?? string.Empty))
                    {
                        // CSVファイル内で同じ名称が既に出現している場合
                        messageRow += Common.GetResource("WD_ERR_52");
                    }
                    // A null name is tracked as the empty string, so two null-name rows also count
                    // as a repeat; only unflagged rows are recorded.
                    duplicateCheck[testerName ?? string.Empty] = true;

                    if (!string.IsNullOrEmpty(messageRow))
                    {
                        errorLog.Add(new ErrorInfo
                        {
                            Record = record,
                            Message = messageRow.TrimEnd('|')
                        });
                    }
                    else
                    {
                        errorLog.Add(new ErrorInfo { Record = record }); // エラーがない場合はnullで記録
                    }
                }
                
            }

            // 全ての行にエラーがなければ true
            return errorLog.All(log => string.IsNullOrEmpty(log.Message));
        }

        /// <summary>
        /// Returns (saved, message). The message is WD_ERR_46 only when the limit is exceeded; save
        /// and sync failures are reported through OnImportFinished.
        /// </summary>
        public (bool, string) ExecuteStore(IEnumerable<object> records)
        {
            bool result = false;
            string returnString = string.Empty;

            // The login user's seq overrides any value set through UserSeq.
            mUserSeq = AppPreferences.GetLoginUserSeq();

            // DBから取得した測定端末を辞書に変換（キー: 測定端末名, 値: 測定端末）
            Dictionary<string, Measurer> existingTesters = new Dictionary<string, Measurer>();
            List<Measurer> pointDeviceList = mController.GetMeasurer();
            // ToDictionary throws if two stored terminals share a name. The list from GetMeasurer
            // is also the save list, and records built from the CSV are appended after every
            // stored terminal.
            Dictionary<string, Measurer> testerDictionary = pointDeviceList.ToDictionary(m => m.MeasurerName, m => m);
            int newRegister = 0;

            foreach (var record in records)
            {
                // レコードをキー=ヘッダー, 値=データの辞書に変換
                var recordDictionary = (IDictionary<string, object>)record;

                // 各データを変数に変換
                string testerName = CsvSpecialCharacterConverter.ReverseConvert(recordDictionary[ExpectedHeaders[0]]?.ToString());
                bool isRegister = recordDictionary[ExpectedHeaders[1]]?.ToString() == REGISTER_FLAG; // 測定端末の登録フラグを確認

                // フラグが立っていない行のみ処理
                if (isRegister)
                {
                    continue;
                }

                // 新規レコード作成
                Measurer measurer = new Measurer
                {
                    MeasurerName = testerName,
                    MeasurerIcon = NOT_SELECTED_MEASURER,
                    UserSeq = mUserSeq
                };

                // DBに測定端末が存在する場合
                if (testerDictionary.ContainsKey(testerName))
                {
                    // アイコンの情報を更新
                    measurer.RowID = testerDictionary[testerName].RowID; // 行IDを維持
                    // A name that is already stored produces a record carrying the stored RowID
                    // and icon, and that record is not counted as new.
                    measurer.MeasurerIcon = testerDictionary[testerName].MeasurerIcon; // アイコンを維持
                }
                else
                {
                    // 新規登録の場合のカウントをする
                    newRegister++;
                }

                pointDeviceList.Add(measurer); // 測定端末を登録
            }

            // 最後に測定端末を500件を超えて登録していないかの判定を実施する
            if (testerDictionary.Count + newRegister > 500)
            {
                // メッセージのリソースを変更する
                returnString = Common.GetResource("WD_ERR_46");
                // The limit adds the stored terminals to the rows counted as new. testerDictionary
                // is not updated inside the loop, so a repeated new name counts twice. Example:
                // 498 stored plus 3 new rows gives 501, which returns WD_ERR_46 and saves nothing.
                return (result, returnString);
            }

            // 測定端末のリストを保存する前に、DBに存在する測定端末を更新または新規保存
            if (pointDeviceList.Any())
            {
                // The list is empty only when nothing is stored and every row was skipped; then
                // saving is skipped and (false, "") is returned.
                result = mController.SaveMeasurer(pointDeviceList);

                // 保存結果＝trueならDB同期、falseなら失敗
                if (result)
                {
                    // The sync result returns through OnDatabaseSynchronizeFinished; a failed save
                    // reports WD_ERR_18 below in addition to returning false.
                    mController.SynchronizeDBRequest();
                }
                else
                {
                    Common.Log("測定者マスタのDB更新に失敗しました");
                    OnImportFinished?.Invoke(false, Common.GetResource("WD_ERR_18"));
                }
            }

            return (result, returnString);
        }

        /// <summary>
        /// Tester name is required, without the characters ImportValidator.HasInvalidChars rejects,
        /// 18 characters at most.
        /// </summary>
        protected override void ConfigureValidationRules()
        {
            ValidationRules[0] = new BaseValidationRule(
                columnIndex: 0,
                headerName: ExpectedHeaders[0],   // 名称
                isRequired: true,   // 必須
                checkInvalidChars: true,
                maxLength: 18);  // 最大文字数
        }

        /// <summary>
        /// DB同期完了時の通知
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorMessage"></param>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            // A sync failure is logged and reported as WD_ERR_18; success reports true with an
            // empty message.
            if (!result)
            {
                Common.Log("同期に失敗しました: " + errorMessage);
                OnImportFinished?.Invoke(false, Common.GetResource("WD_ERR_18"));
                return;
            }
            OnImportFinished?.Invoke(true, "");
        }
    }
}

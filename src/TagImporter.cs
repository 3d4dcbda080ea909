/*
 * Imports tag names from CSV rows into the tag master, treating the CSV as the complete list of
 * tags. ValidateHeader and ValidateRows check the header and each name against the single rule set
 * up in ConfigureValidationRules. ExecuteStore then flags stored tags missing from the CSV for
 * deletion, adds new names, enforces a 500-tag ceiling and saves. A successful save starts a
 * database sync whose outcome arrives in OnDatabaseSynchronizeFinished. That callback, like a
 * failed save, reports to OnImportFinished, so OnImportFinished has to be set before ExecuteStore
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace LumitesterSC
{
    public class TagImporter : ValidationBase, IDataImporter, TagController.TagControllerDelegate
    {
        // タグ削除時の定数
        private const int DELETE_CHECK_ON = 1;
        /// <summary>
        /// Values written to Tag.DeleteFlag: 1 flags a tag for deletion, and 0 keeps it live and is
        /// the only value counted toward the 500 limit.
        /// </summary>
        private const int DELETE_CHECK_OFF = 0;
        private TagController mTagController;
        private int mUserSeq;
        // インポートされるべきヘッダーを配列
        public string[] ExpectedHeaders => [
            Common.GetResource("WD_NM_69"),     // 名称
            ];
        // 処理を実行するユーザーSEQ
        public int UserSeq 
        {
            set => mUserSeq = value;
            get => mUserSeq;
        }
        // 完了通知
        public Action<bool, string> OnImportFinished { get; set; }
        /// <summary>
        /// Registering as the controller's Delegate lets it call back
        /// OnDatabaseSynchronizeFinished. ValidationRules[0] is filled here, before any row is
        /// validated.
        /// </summary>
        public TagImporter() 
        {
            mTagController = new TagController();
            mTagController.Delegate = this;
            ConfigureValidationRules();
        }
        /// <summary>
        /// SequenceEqual needs the same count and order, so one extra or reordered column fails; a
        /// null array returns false.
        /// </summary>
        public bool ValidateHeader(string[] headers)
        {
            // 期待されるヘッダーと一致するかを確認する
            return headers != null && ExpectedHeaders.SequenceEqual(headers);
        }
        public bool ValidateRows(IEnumerable<object> records, out List<ErrorInfo> errorLog)
        {
            errorLog = new List<ErrorInfo>();

            // DBにあるタグ
            HashSet<string> existingTags = new HashSet<string>
                (mTagController
                .GetTagList()
                .Select(m => m.TagName));

            // CSVファイル内での重複チェック用辞書
            Dictionary<string, bool> duplicateCheck = new Dictionary<string, bool>();

            // レコードの数だけ回す
            foreach (var record in records)
            {
                // レコードをキー=ヘッダー, 値=データの辞書に変換
                var recordDictionary = (IDictionary<string, object>)record;

                // 必要項目を取得
                string tagName = recordDictionary[ExpectedHeaders[0]]?.ToString();

                // 単発でタグ名を検証するための準備
                string[] tagNameArray = { tagName };
                string messageRow = "";

                // The raw CSV text is checked here, before the ReverseConvert that ExecuteStore
                // applies; an empty result counts as a pass.
                messageRow += ValidateRow(tagNameArray);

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
                    // Each record gets exactly one ErrorInfo, so errorLog lines up with records.
                    // The method returns true only when every message is empty, which includes the
                    // case of no records.
                    errorLog.Add(new ErrorInfo { Record = record }); // エラーがない場合はnullで記録
                }
            }

            // 全ての行にエラーがなければ true
            return errorLog.All(log => string.IsNullOrEmpty(log.Message));
        }

        /// <summary>
        /// Returns (saved, message). The message is WD_ERR_46 when the limit is exceeded and is
        /// empty otherwise, even when the save fails, because that failure goes to OnImportFinished
        /// instead.
        /// </summary>
        public (bool, string) ExecuteStore(IEnumerable<object> records)
        {
            bool result = false;
            string returnString = string.Empty;

            // The login user's seq replaces any value assigned through UserSeq, so new tags carry
            // the logged-in user.
            mUserSeq = AppPreferences.GetLoginUserSeq();

            // DBから取得したタグを辞書に変換（キー: タグ名, 値: Tag）
            Dictionary<string, Tag> existingTags = new Dictionary<string, Tag>();
            List<Tag> tagList = mTagController.GetTagList();
            // ToDictionary throws if two stored tags share a TagName. New tags are also added to
            // this dictionary further down.
            Dictionary<string, Tag> tagDictionary = tagList.ToDictionary(m => m.TagName, m => m);

            // CSVファイルから取得したタグ名を辞書に変換し、対象を探す
            HashSet<string> csvTagHashSet = new HashSet<string>(
                records.Select(rec => {
                    // レコードをキー=ヘッダー, 値=データの辞書に変換
                    var csvRecord = (IDictionary<string, object>)rec;
                    return CsvSpecialCharacterConverter.ReverseConvert(csvRecord[ExpectedHeaders[0]]?.ToString()); // タグ名を取得
                }
            ));

            // CSVファイルに存在しないタグを削除するためのチェック
            List<Tag> tagListData = new List<Tag>();
            // Every stored tag stays in tagListData: tags whose names are absent from the CSV get
            // DeleteFlag 1, and the rest keep their current flag. Example: stored A,B with CSV B,C
            // flags A, leaves B as it is, and the next loop adds C.
            foreach (var tag in tagList)
            {
                // DBのタグがCSVファイルに含まれているか確認
                if (!csvTagHashSet.Contains(tag.TagName))
                {
                    // 含まれていない場合は、CSVに存在しないため削除フラグを立てる
                    tag.DeleteFlag = DELETE_CHECK_ON;
                }
                tagListData.Add(tag); // タグリストにタグを追加
            }


            // Only names not yet in the database are added. A new name repeated in the CSV is
            // added only once.
            foreach (var record in records)
            {
                // レコードをキー=ヘッダー, 値=データの辞書に変換
                var recordDictionary = (IDictionary<string, object>)record;

                // 各データを変数に変換
                string tagName = CsvSpecialCharacterConverter.ReverseConvert(recordDictionary[ExpectedHeaders[0]]?.ToString());

                // DBにタグが存在しない場合は新規登録
                if (!tagDictionary.ContainsKey(tagName))
                {
                    Tag newTag = new Tag
                    {
                        TagName = tagName,
                        UserSeq = mUserSeq,
                        DeleteFlag = DELETE_CHECK_OFF
                    };

                    tagListData.Add(newTag);
                    tagDictionary[tagName] = newTag;
                }
            }

            // 最後にタグを500件を超えて登録していないかの判定を実施
            var HomologTotalTagCount = tagListData
                .Where(x => x.DeleteFlag == DELETE_CHECK_OFF)
                .Select(x => x.TagName)
                .Distinct()
                .Count();

            // Counts distinct names still flagged 0 after the merge. Example: 499 live stored tags
            // plus 2 new names gives 501, so nothing is saved.
            if (HomologTotalTagCount > 500)
            {
                // メッセージのリソースを変更する
                returnString = Common.GetResource("WD_ERR_46");
                return (result, returnString);
            }

            // The list is empty only when there are no stored tags and no CSV records; then
            // nothing is saved and (false, "") is returned.
            if (tagListData.Any())
            {
                result = mTagController.SaveTagList(tagListData);

                // 保存結果＝trueならDB同期、falseなら失敗
                if (result)
                {
                    // A successful save only starts the sync; OnImportFinished is reached later,
                    // through OnDatabaseSynchronizeFinished.
                    mTagController.SynchronizeDBRequest();
                }
                else
                {
                    Common.Log("タグマスタのDB更新に失敗しました");
                    OnImportFinished?.Invoke(false, Common.GetResource("WD_ERR_18"));
                }
            }

            return (result, returnString);
        }

        /// <summary>
        /// Tag name is required, without the characters ImportValidator.HasInvalidChars rejects, 20
        /// characters at most.
        /// </summary>
        protected override void ConfigureValidationRules()
        {
            ValidationRules[0] = new BaseValidationRule(
                columnIndex: 0,
                headerName: ExpectedHeaders[0],   // 名称
                isRequired: true,   // 必須
                checkInvalidChars: true,
                maxLength: 20);  // 最大文字数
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

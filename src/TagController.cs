/*
 * Manages the user's tag master and the tag selection shown for one measurement record.
 * GetDisplayTagList loads the login user's undeleted tags into mDBTagList, sorts them, and merges
 * them with the tags stored in the record's SubInformation into a name-ordered list of
 * ViewTagItem. SaveTagList(List<ViewTagItem>) later reconciles that same mDBTagList with the
 * edited screen list, adding new master tags and flagging removed ones, before handing it to
 * TagDatabaseManager. Server synchronisation goes through ServerDataSynchronize, and its
 * completion is turned into a display message for the Delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LumitesterSC
{
    /// <summary>
    /// タグ操作クラス
    /// </summary>
    class TagController : ServerDataSynchronize.ServerDataSyncDelegate
    {
        /// <summary>
        /// タグDBマネージャー
        /// </summary>
        private TagDatabaseManager mTagDBManager;
        /// <summary>
        /// ユーザー情報制御
        /// </summary>
        private UserInformationController mUserInfoController;
        /// <summary>
        /// ログインユーザー情報
        /// </summary>
        private UserInformation mLoginUserInformation;
        /// <summary>
        /// サーバデータ同期コントローラ
        /// </summary>
        private ServerDataSynchronize mServerDataSync;
        /// <summary>
        /// タグリスト（DB上に保存されているもの）
        /// </summary>
        private List<Tag> mDBTagList;

        /// <summary>
        /// コントローラデリゲート
        /// </summary>
        public TagControllerDelegate Delegate;


        /// <summary>
        ///  コンストラクタ
        /// </summary>
        public TagController()
        {
            mTagDBManager = new TagDatabaseManager();
            mUserInfoController = new UserInformationController();
            mServerDataSync = new ServerDataSynchronize();
        }

        /// <summary>
        /// DB同期リクエスト
        /// </summary>
        public void SynchronizeDBRequest()
        {
            // ネットワークに接続していない場合、またはゲストの場合
            if (!UtilNetwork.IsNetworkConnected() || AppPreferences.IsGuestUser()) {

                // 処理を終了し、そのまま全データ最新の画面を表示する
                Delegate.OnDatabaseSynchronizeFinished(true, "");

            // ネットワークに正常に接続できている場合
            } else {

                // 次の画面遷移で実行する、全データ最新チェックの前提処理として各種情報を最新に更新する
                mServerDataSync.Delegate = this;

                // Measurement data, measurement points and tags are requested together as one byte
                // bitmask; the outcome returns through OnDatabaseSynchronizeFinished because this
                // instance was just set as the sync delegate.
                mServerDataSync.SyncRequest((byte)(mServerDataSync.DB_MEASUREMENT_DATA
                                                                | mServerDataSync.DB_MEASUREMENT_POINT
                                                                | mServerDataSync.DB_TAG));
            }
        }
    
        /// <summary>
        /// オフライン時のDB同期リクエスト
        /// </summary>
        public void OfflineRequest()
        {
            //親画面へ制御を戻す
            Delegate.OnDatabaseSynchronizeFinished(true, "");
        }

        /// <summary>
        /// 編集後タグリスト保存
        /// </summary>
        /// <param name="viewTagList">表示用タグリスト（チェックボックスのON/OFF情報含む）</param>
        /// <returns>保存成功した場合true</returns>
        public bool SaveTagList(List<ViewTagItem> viewTagList)
        {
            // 画面編集前のタグリスト（DB上に保存されている情報）を取得
            // 保存対象のループでDBに存在しない場合新規登録、消す場合削除フラグを立てる
            UpdateDBTagList(viewTagList);
            // DBの情報をソートしてから保存
            SortByTag(mDBTagList);
            // mDBTagList is filled only by GetDisplayTagList, so that call must have run earlier
            // on this instance. The list passed on includes tags just added and tags flagged
            // deleted, and it is sorted again because additions were appended at the end.
            return mTagDBManager.SaveInputTagList(mDBTagList);
        }

        /// <summary>
        /// 新規作成モーダルで追加したタグデータを保存します。
        /// </summary>
        /// <param name="tagList">タグデータリスト</param>
        /// <returns>true 登録成功</returns>
        public bool SaveTagList(List<Tag> tagList)
        {
            // Saves the given tags directly, without reconciling against mDBTagList and without
            // sorting.
            return mTagDBManager.SaveInputTagList(tagList);
        }

        /// <summary>
        /// 表示用タグリストを作成する
        /// </summary>
        /// <returns>表示用タグリスト</returns>
        public List<ViewTagItem> GetDisplayTagList(MeasurementData measurementData)
        {
            // m_tag取得
            mDBTagList = GetTagList();
            // DBの情報をソートしてから取得
            SortByTag(mDBTagList);
            // データに保存されていたタグ情報を表示 + マスターに登録されているタグ情報を表示するためのタグリストを取得
            return CreateDisplayTagList(measurementData);
        }

        /// <summary>
        ///  タグリストをソートする
        /// </summary>
        /// <param name="tagList">ソートしたいタグリスト</param>
        private void SortByTag(List<Tag> tagList)
        {
            // Sorts in place by TagName using the current culture with StringSort, which places
            // hyphens, apostrophes and other symbols ahead of letters and digits. The comparison
            // is case-sensitive, unlike the case-ignoring order CreateDisplayTagList returns.
            tagList.Sort((tag1, tag2) => {
                return string.Compare(tag1.TagName, tag2.TagName, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.StringSort);
            });
        }

        /// <summary>
        /// タグリストを取得する
        /// </summary>
        /// <returns></returns>
        public List<Tag> GetTagList()
        {
            // ログイン処理（ローカルDBを使用）
            UserInformation user = mUserInfoController.GetLoginUserInformation();

            // 「ユーザー識別ID」=ログインユーザーのユーザー識別ID　かつ　「削除フラグ」=0
            string searchCondition = SearchCondition.JoinWithAndCondition(
                new List<string>() {
                        SearchCondition.Equal("del_flg", 0),
                        SearchCondition.Equal("user_seq", user.UserSeq),
                });

            // Only rows with del_flg 0 owned by the login user's UserSeq are returned, so tags
            // flagged deleted never reach mDBTagList.
            return mTagDBManager.GetTagList(searchCondition);
        }

        /// <summary>
        /// タグリストを取得する（削除フラグに関係なく取得する為、一括設定画面用）
        /// </summary>
        /// <returns></returns>
        public List<Tag> GetTagAllList()
        {
            // ログイン処理（ローカルDBを使用）
            UserInformation user = mUserInfoController.GetLoginUserInformation();

            // 「ユーザー識別ID」=ログインユーザーのユーザー識別ID
            string searchCondition = SearchCondition.JoinWithAndCondition(
                new List<string>() {
                        SearchCondition.Equal("user_seq", user.UserSeq),
                });

            // Same user filter without the del_flg condition, so rows flagged deleted are
            // included.
            return mTagDBManager.GetTagList(searchCondition);
        }

        /// <summary>
        /// 表示用タグリストの内容をDB上のタグリストに反映する
        /// </summary>
        /// <param name="viewTagList">表示用タグリスト</param>
        private void UpdateDBTagList(List<ViewTagItem> viewTagList)
        {

            // ログイン処理（ローカルDBを使用）
            UserInformation user = mUserInfoController.GetLoginUserInformation();

            // 画面表示しているタグリスト（viewTagList）内のタグがタグマスターのリスト（mDBTagList）内に存在するかのチェック
            foreach (var viewTag in viewTagList)
            {
                // マスターに登録されているものだけ処理する
                if (viewTag.IsInMaster == false)
                {
                    // Items that came only from the record's SubInformation (IsInMaster false) are
                    // skipped, so they are never added to the master here. A master item whose
                    // name has no exact match in mDBTagList is appended as a new Tag with
                    // DeleteFlag 0. The second loop then sets DeleteFlag 1 on every mDBTagList tag
                    // whose name matches no master item on screen; newly added tags always match,
                    // so they are never flagged.
                    continue;
                }

                // タグマスターリスト（mDBTagList）内のタグが存在しなかった場合
                if (IsTagExistsInDB(viewTag.TagName) == false)
                {
                    // 新規タグ情報作成
                    Tag newTagInfo = new Tag();

                    // ユーザー識別ID
                    newTagInfo.UserSeq = user.UserSeq;
                    
                    // タグ名
                    newTagInfo.TagName = viewTag.TagName;

                    // 削除フラグ
                    newTagInfo.DeleteFlag = 0;

                    // DBに保存されているタグリストに追加
                    mDBTagList.Add(newTagInfo);
                }
            }

            // 画面表示しているタグリスト（viewTagList）にタグリスト（mDBTagList）内のタグがすべて存在するかのチェック
            foreach (var dbTag in mDBTagList)
            {
                // 画面表示しているタグリスト（viewTagList）内のタグリスト（mDBTagList）内に存在しなかった場合
                if (IsTagExistsInDisplayList(dbTag.TagName, viewTagList) == false)
                {
                    // 削除フラグ：「削除済み」
                    dbTag.DeleteFlag = 1;
                }
            }
        }

        /// <summary>
        /// タグ情報リストにタグが存在するか
        /// </summary>
        /// <param name="tagName">タグ名</param>
        /// <returns>タグが存在するか</returns>
        private bool IsTagExistsInDB(string tagName)
        {
            // Compares with string.Equals, an exact ordinal match, so names differing only in case
            // count as different tags here, although CreateDisplayTagList merges them ignoring
            // case.
            foreach (var tag in mDBTagList)
            {

                if (tag.TagName.Equals(tagName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 表示用タグリストにタグが存在するか
        /// </summary>
        /// <param name="tagName">タグ名</param>
        /// <returns>タグが存在するか</returns>
        private bool IsTagExistsInDisplayList(string tagName, List<ViewTagItem> viewTagList)
        {
            foreach (var viewTag in viewTagList)
            {
                // Non-master items are ignored, so a master tag is kept only while a master item
                // with exactly the same name is still on screen.
                if (viewTag.IsInMaster == false)
                {
                    continue;
                }
                if (viewTag.TagName.Equals(tagName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 表示用タグリストの作成
        /// </summary>
        /// <returns></returns>
        private List<ViewTagItem> CreateDisplayTagList(MeasurementData measurementData)
        {
            // 【注意】表示用リストはIsInMaster = falseのタグもあるため、このリストを元に表示用リストを作成する。
            List<string> dataHavingTagList = new List<string>();

            // 一次データにタグ情報ありなら読み込み
            //データに先頭の装飾文字列、区切り文字がついているので取り除く
            string tagStr = measurementData.SubInformation;
            // Tags are read only when SubInformation starts with Common.PREFIX_TAG and is longer
            // than one character; anything else leaves the list empty, and every master item then
            // starts unchecked.
            if (!String.IsNullOrEmpty(tagStr) && tagStr.StartsWith(Common.PREFIX_TAG) && tagStr.Length > 1)
            {
                // Substring(1) drops the first character, and the rest is split on PREFIX_TAG with
                // empty pieces kept; for example, with a one-character marker M, "MaMb" becomes
                // "aMb" and then the tags a and b.
                tagStr = tagStr.Substring(1); //装飾文字列を削除
                dataHavingTagList = tagStr.Split(new string[] { Common.PREFIX_TAG }, StringSplitOptions.None).ToList();
            }
       
            // 一次データの内容＋マスターの情報をもとに表示用データのリスト（IsInMaster付き）作ろう
            SortedDictionary<string, ViewTagItem> displayTagList = new SortedDictionary<string, ViewTagItem>(StringComparer.CurrentCultureIgnoreCase);

            //当初タグマスター分の処理から開始
            foreach (var masterTag in mDBTagList)
            {
                string tagName = masterTag.TagName;
                // A master tag is shown checked when the record lists the same name ignoring case;
                // for example, master tag Red against stored red is checked.
                ViewTagItem item = new ViewTagItem(tagName, dataHavingTagList.Contains(tagName, StringComparer.CurrentCultureIgnoreCase), true);

                // マスタ登録リストに、同名のタグがそもそも存在しないことは担保している前提。
                displayTagList[tagName] = item;
            }

            // 一次データのタグ情報に含まれるマスター未登録のやつも追加していく
            foreach (var dataTag in dataHavingTagList)
            {
                // マスタに未登録のタグ
                if(displayTagList.ContainsKey(dataTag) == false)
                {
                    // マスタ未登録なのでIsInMaster = falseにしてリストに追加しておく
                    // dataHavingTagListはすべてON（イベント上ONにしかできない仕組み）
                    ViewTagItem item = new ViewTagItem(dataTag, true, false);
                    // Record tags missing from the master, compared ignoring case through the
                    // dictionary's comparer, are added checked and marked IsInMaster false. A
                    // record tag that differs from a master name only by case therefore does not
                    // produce a second item. The values come out in the dictionary's case-ignoring
                    // culture order.
                    displayTagList[dataTag] = item;
                }
            }

            //名前順ソートして返す
            return displayTagList.Values.ToList();
        }

        /// <summary>
        /// サーバデータ同期完了イベント
        /// </summary>
        /// <param name="result">同期が成功したか</param>
        /// <param name="apiErrorCode">エラーメッセージ</param>
        public void OnDatabaseSynchronizeFinished(bool result, string apiErrorCode)
        {
            // 成功した場合
            if (result)
            {
                // DELEGATE設定済
                if (CheckDelegateMethodIsImplemented()) {
                    // A successful sync forwards the code string unchanged. A failed one forwards
                    // only a message, either looked up from the API code or, when that lookup is
                    // empty, the generic WD_ERR_18 resource.
                    Delegate.OnDatabaseSynchronizeFinished(result, apiErrorCode);
                }
            }
            // 失敗した場合
            else
            {
                // APIエラーコードでエラー内容を取得
                string messageErrAPICode = ApiManager.GetApiErrorMessage(apiErrorCode);
                // 取得に成功した場合
                if (messageErrAPICode.Length > 0)
                {
                    // DELEGATE設定済
                    if (CheckDelegateMethodIsImplemented())
                    {
                        Delegate.OnDatabaseSynchronizeFinished(result, messageErrAPICode);
                    }
                }
                // 取得に失敗した場合
                else
                {
                    // DELEGATE設定済
                    if (CheckDelegateMethodIsImplemented())
                    {
                        Delegate.OnDatabaseSynchronizeFinished(result, Common.GetResource("WD_ERR_18"));
                    }
                }
            }
        }

        /// <summary>
        /// Delegateのメソッドが実装されているか
        /// </summary>
        /// <returns>Delegateのメソッドが実装されているか</returns>
        public bool CheckDelegateMethodIsImplemented()
        {
            if (Delegate == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// タグ制御クラスデリゲート
        /// </summary>
        public interface TagControllerDelegate
        {
            /// <summary>
            /// サーバデータ同期完了イベント
            /// </summary>
            /// <param name="result">同期が成功したか</param>
            /// <param name="errorMessage">エラーメッセージ</param>
            void OnDatabaseSynchronizeFinished(bool result, string errorMessage);
        }
    }
}

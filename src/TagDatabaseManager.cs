/*
 * Keeps the local tag table and the server in step in both directions. Upload selects tags changed
 * since the last server sync and sends them through ApiManager in batches of at most
 * SEND_MAX_COUNT. It writes back the server IDs returned for each batch and reports through
 * OnUploadLocalDataFinished once the queue is empty or a call fails. Download fetches tags since
 * the sync date, upserts them by server_id and reports the newest update date through
 * OnDownloadServerDataFinished. Each API callback detaches itself first, so one request handles
 * one response.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    internal class TagDatabaseManager
    {
        /// <summary>
        /// タグDBの処理
        /// </summary>
        private TagDatabase mTagDB;

        /// <summary>
        /// API処理
        /// </summary>
        private ApiManager mApiManager;

        /// <summary>
        /// ユーザー情報DBの処理
        /// </summary>
        private UserInformationDatabaseManager mUserDBManager;

        /// <summary>
        /// 最終更新日時DBの処理
        /// </summary>
        private LastUpdateDatabaseManager mLastUpdateManager;

        /// <summary>
        /// サーバー送信データリスト
        /// </summary>
        private List<Tag> mSendDataList;

        /// <summary>
        /// 1回の送信の最大データ数
        /// </summary>
        private const int SEND_MAX_COUNT = 100;

        /// <summary>
        /// ローカルからサーバーへのデータ送信完了した際のハンドラを設定
        /// </summary>
        public event Action<bool, string> OnUploadLocalDataFinished;

        /// <summary>
        /// サーバーからのデータ取得完了した際のイベントを設定
        /// </summary>
        public event Action<bool, string, string> OnDownloadServerDataFinished;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TagDatabaseManager()
        {
            mTagDB = new TagDatabase();
            mApiManager = ApiManager.SharedManager();
            mUserDBManager = new UserInformationDatabaseManager();
            mLastUpdateManager = new LastUpdateDatabaseManager();
            // mSendDataList is the queue of tags still to upload: SendProcess takes from its front
            // and ReceiveProcess removes what was sent.
            mSendDataList = new List<Tag>();
        }

        /// <summary>
        /// ローカルのデータをサーバに保存する処理
        /// </summary>
        /// <param name="lastUpdate">最終更新日時</param>
        /// <param name="userInfo">ユーザー情報</param>
        /// <param name="userSeq">切り替え後のユーザーシーケンス。通常userInfoの.UserSeqと切り替え後のユーザーシーケンスは同じ。</param>
        public void UploadLocalData(LastUpdate lastUpdate, UserInformation userInfo, int userSeq)
        {
            Common.Log("[IN] uploadLocalData");

            string searchCondition = null;
            if (!UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate))
            {
                // サーバー同期日時が初期値の場合は対象は全件。
                // そうでない時はサーバー同期日時以降に更新されたデータが対象。
                searchCondition = SearchCondition.GreaterThanDate("upd_date", lastUpdate.ServerSynchronizeDate);
            }

            // 該当データをローカルDBより取得
            this.mSendDataList = this.GetTagList(searchCondition);

            // 送信処理　最大送信件数ずつ送信可能が残っているとき送信を繰り返す
            this.SendProcess(userInfo);
        }

        /// <summary>
        /// 指定された日時以降のデータをサーバーから取得し、ローカルDBに保存する処理
        /// </summary>
        /// <param name="lastUpdate">最終更新日時</param>
        /// <param name="userInfo">ユーザー情報</param>
        /// <param name="targetUserSeq">対象ユーザー</param>
        public void DownloadServerData(LastUpdate lastUpdate, UserInformation userInfo, int targetUserSeq) {
            Common.Log("同期日時以降のデータをサーバーから取得する処理");

            // 同期日時
            string syncDate = null;
            // A null lastUpdate or an initial sync date leaves syncDate null, so the request
            // carries no date.
            if(lastUpdate != null && !UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate))
            {
                syncDate = lastUpdate.ServerSynchronizeDate;
            }

            // API処理
            Action<int, string, List<Tag>> callBack = null;
            callBack = (status, apiErrorCode, tagList) =>
            {
                // Detached on its first call, so this callback handles only one response.
                mApiManager.OnTagListFinished -= callBack;

                if (status == mApiManager.SUCCESS)
                {
                    string newestUpdateDate = "";
                    if(tagList.Count > 0)
                    {
                        Common.Log("サーバーの更新あり。データ取得成功");
                        if (!this.SaveServerTagList(tagList))
                        {
                            // A failed local save ends with false and no error code, because the
                            // API call itself succeeded.
                            OnDownloadServerDataFinished(false, "", "");
                            return;
                        }

                        Common.Log("サーバーのデータをローカルDBに更新");
                        // The newest UpdateDate among the received tags becomes the third event
                        // argument; with no tags that argument is an empty string.
                        newestUpdateDate = this.GetNewestUpdateData(tagList);
                    }
                    else
                    {
                        Common.Log("サーバーの最新データなし");
                    }

                    OnDownloadServerDataFinished(true, "", newestUpdateDate);
                }
                else
                {
                    Common.Log("同期日時以降のデータをサーバーから取得：失敗");
                    OnDownloadServerDataFinished(false, apiErrorCode, "");
                }
            };
            // The callback is attached before TagListApi is called, so a response that arrives
            // during the call still reaches it.
            mApiManager.OnTagListFinished += callBack;

            mApiManager.TagListApi(userInfo, targetUserSeq, syncDate);
        }

        /// <summary>
        /// タグを取得する処理
        /// </summary>
        /// <param name="searchCondition">検索条件式</param>
        /// <returns>タグのリスト</returns>
        public List<Tag> GetTagList(string searchCondition)
        {
            // ソート(タグ名の昇順)
            string sortDescriptor = SortDescriptor.JoinWithOrderCondition("tag_name", true);
            // Results are sorted by tag_name in ascending order, and a null searchCondition is
            // passed through as is.
            return mTagDB.GetDBTag(searchCondition, sortDescriptor);
        }

        /// <summary>
        /// タグをローカルDBに保存する処理
        /// </summary>
        /// <param name="tagList">タグ</param>
        /// <returns>成否</returns>
        public bool SaveInputTagList(List<Tag> tagList)
        {
            // 入力データがない場合
            if (tagList.Count == 0)
            {
                // An empty list returns true without opening a transaction or touching the
                // last-update record.
                return true;
            }

            // トランザクション開始
            this.mTagDB.Begin();

            int insertCount = 0;             // 更新した件数

            // 最終更新日用の文字列
            string lastUpdateString = UtilDate.GetGregorianUtcNowString();

            foreach (Tag tag in tagList)
            {
                var searchCondition = "";

                // 前回の日時より後の日時になるまで待つ
                string dateString;
                // Each tag gets a UTC timestamp string strictly later than the previous one, and
                // the loop spins while the clock string has not moved on. The first tag ends up
                // later than the time read before the loop, and each following tag later than the
                // one before, so the batch gets distinct, ordered dates.
                do
                {
                    dateString = UtilDate.GetGregorianUtcNowString();
                } while ( dateString.CompareTo(lastUpdateString) <= 0);

                // 日時を更新
                tag.UpdateDate = dateString;
                lastUpdateString = dateString;

                // rowidで検索した条件式を作成
                searchCondition = SearchCondition.Equal("rowid", tag.RowID);

                // Matching is by rowid, so a tag whose RowID is not in the table is inserted as a
                // new row.
                if (this.InsertOrUpdateTagToLocalDB(tag, searchCondition))
                {
                    insertCount += 1;
                }
            }

            // Sqliteへのデータ挿入件数が1以上の場合にトランザクション終了
            if (insertCount > 0)
            {

                // Only a committed batch with at least one change records lastUpdateString, the
                // last tag's timestamp, as the tag table's last update for the logged-in user.
                if (mTagDB.Commit())
                {
                    UserInformation userInfo = mUserDBManager.GetLoginUserInformation();
                    return mLastUpdateManager.SaveLastUpdate(userInfo.UserSeq, userInfo.UserSeq, mLastUpdateManager.SERVER_TABLE_TAG, lastUpdateString, "");               }
                else
                {
                    return false;
                }
            }
            // With nothing written, the transaction is still ended and the result is true whatever
            // Commit returns.
            mTagDB.Commit();
            return true;
        }

        /// <summary>
        /// サーバーから取得したタグをローカルDBに保存する処理
        /// </summary>
        /// <param name="tagList">タグ</param>
        /// <returns>成否</returns>
        private bool SaveServerTagList(List<Tag> tagList)
        {
            if (tagList.Count == 0)
            {
                return true;
            }

            // トランザクション開始
            // サーバー→ローカルデータ取得APIを呼んだ時のSqliteのUpdateが遅いため、その対策としてトランザクション使用
            mTagDB.Begin();

            int upsertCount = 0;             // 更新した件数
            foreach (Tag tag in tagList)
            {
                var searchCondition = "";
                // Server rows are matched by server_id, while SaveInputTagList matches by rowid.
                searchCondition = SearchCondition.Equal("server_id", tag.ServerID);

                if (this.InsertOrUpdateTagToLocalDB(tag, searchCondition))
                {
                    upsertCount += 1;
                }
            }

            // Sqliteへのデータ挿入件数が1以上の場合にトランザクション終了
            if (upsertCount > 0)
            {
                if (mTagDB.Commit())
                {
                    return true;

                }
                else
                {
                    return false;
                }
            }
            mTagDB.Commit();
            return true;
        }

        /// <summary>
        /// ローカルにタグが存在しない場合はINSERT、存在している場合はUPDATEを行う処理
        /// </summary>
        /// <param name="tag">タグ</param>
        /// <param name="updateCondition">指定条件式</param>
        /// <returns>成否</returns>
        private bool InsertOrUpdateTagToLocalDB(Tag tag, string updateCondition)
        {
            // Only the first matching row is compared and updated.
            List<Tag> test_course_list = this.GetTagList(updateCondition);

            // データが無ければ新規挿入
            if (test_course_list.Count <= 0)
            {
                // An insertion always counts as a change.
                this.mTagDB.AddDBTag(tag);
                return true;
            }

            // Only ServerID, DeleteFlag and UserSeq are compared; a tag that differs only in
            // TagName or UpdateDate returns false and is not written.
            bool isChanged = false;

            // 更新必要な情報に更新がないか比較
            if (tag.ServerID != test_course_list[0].ServerID)
            {
                Common.Log("[saveTag]serverID changed!");
                isChanged = true;
            }
            else if (tag.DeleteFlag != test_course_list[0].DeleteFlag)
            {
                Common.Log("[saveTag]deleteFlag changed!");
                isChanged = true;
            }
            else if (tag.UserSeq != test_course_list[0].UserSeq)
            {
                Common.Log("[saveTag]UserSeq changed!");
                isChanged = true;
            }

            if (isChanged)
            {
                // ローカルの行IDを設定
                tag.RowID = test_course_list[0].RowID;

                // RowID is taken from the matched row first, so the update targets that row
                // whatever RowID the incoming tag had.
                this.mTagDB.UpdateDBTag(tag);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 送信処理
        /// </summary>
        private async void SendProcess(UserInformation userInfo)
        {
            // Because this method is async void, UploadLocalData returns before the batch is sent,
            // exceptions here do not reach it, and the outcome is known only through
            // OnUploadLocalDataFinished.
            if (mSendDataList.Count > 0)
            {
                List<Tag> sendList = new List<Tag>();

                // 送信件数を上限件数以下に制限
                foreach (Tag tag in mSendDataList)
                {
                    // Takes the first SEND_MAX_COUNT tags in list order; for 250 pending tags the
                    // batches are 100, 100 and 50.
                    sendList.Add(tag);
                    if(sendList.Count >= SEND_MAX_COUNT)
                    {
                        break;
                    }
                }

                Common.AddLog("ローカルDBのデータをサーバーへ送信", sendList.Count);

                Action<int, string, List<int>> callBack = null;
                callBack = (status, apiErrorCode, idList) =>
                {
                    mApiManager.OnExecTagFinished -= callBack;

                    if (status == mApiManager.SUCCESS)
                    {
                        Common.Log("ローカルDBのデータをサーバーへ送信：成功");
                        this.ReceiveProcess(sendList, idList, userInfo);
                    }
                    else
                    {
                        Common.Log("ローカルDBのデータをサーバーへ送信：失敗");
                        OnUploadLocalDataFinished(false, apiErrorCode);
                    }
                };
                // Attached before ExecTagApi starts, so the callback is in place for its response.
                mApiManager.OnExecTagFinished += callBack;

                await mApiManager.ExecTagApi(userInfo, sendList);
            }
            else
            {
                // An empty queue reports success at once, with no API call.
                OnUploadLocalDataFinished(true, "");
            }
        }

        /// <summary>
        /// データ受信の実行
        /// </summary>
        /// <param name="sendList">送信データ</param>
        /// <param name="receiveIdList">サーバーへ登録されたデータのServerID</param>
        /// <param name="userInfo">ユーザー情報</param>
        private void ReceiveProcess(List<Tag> sendList, List<int> receiveIdList, UserInformation userInfo)
        {
            Common.Log("送信成功");

            // ローカルのデータをサーバーのIDに書き換えて更新
            for (int i = 0; i < sendList.Count; i++)
            {
                Tag sendData = sendList[i];
                // Server IDs are paired with sent tags by position, so idList must follow
                // sendList's order and hold at least as many entries; each UpdateTag commits its
                // own transaction.
                sendData.ServerID = receiveIdList[i];
                this.UpdateTag(sendData);
            }

            // 送信に成功したデータを削除
            foreach (Tag sendData in sendList)
            {
                // Tag does not override Equals, so Remove drops exactly these objects from the
                // queue.
                this.mSendDataList.Remove(sendData);
            }

            // 送るデータがまだある場合
            if (mSendDataList.Count > 0)
            {
                Common.Log("まだ送るデータあり");
                // Sends the next batch; this alternates with the API callback until the queue is
                // empty or a call fails.
                this.SendProcess(userInfo);
            }
            else
            {
                // 送るデータがもうない場合
                this.OnUploadLocalDataFinished(true, "");
            }

        }

        /// <summary>
        /// リストデータから一番新しい update_date を返す
        /// </summary>
        /// <param name="tagList"></param>
        /// <returns></returns>
        private string GetNewestUpdateData(List<Tag> tagList)
        {
            // Dates are compared as strings: the first tag replaces the minimum-value seed, and an
            // empty list returns that seed. For update dates A, C and B with C the greatest, the
            // result is C.
            string newUpdateDate = UtilDate.GetGregorianMinValue();

            foreach (Tag tag in tagList)
            {
                if (newUpdateDate == UtilDate.GetGregorianMinValue())
                {
                    newUpdateDate = tag.UpdateDate;
                }

                if (tag.UpdateDate.CompareTo(newUpdateDate) > 0)
                {
                    newUpdateDate = tag.UpdateDate;
                }
            }

            return newUpdateDate;
        }

        /// <summary>
        /// 1件更新
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public Tag UpdateTag(Tag tag)
        {

            // トランザクション開始
            mTagDB.Begin();

            // 1件更新
            tag = mTagDB.UpdateDBTag(tag);

            // コミット
            if (mTagDB.Commit())
            {
                return tag;
            }
            else
            {
                // null signals a failed commit, and ReceiveProcess does not look at the result.
                return null;
            }

        }
    }
}

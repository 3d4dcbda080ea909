/*
 * Synchronises the local measurer table with the server and wraps local writes for it. Upload
 * collects measurers changed since the last sync, sends them in batches of up to SEND_MAX_COUNT
 * and writes back the returned server IDs batch by batch until OnUploadLocalDataFinished is
 * raised. Download asks for server measurers changed after the sync date, merges them in one
 * transaction and reports the newest UpdateDate through OnDownloadServerDataFinished. Import saves
 * stamp each row with a strictly increasing UTC date and record the last stamp as the table's
 * last-update date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LumitesterSC
{
    //計測者のデータベース書き込みを管理するクラス
    internal class MeasurerDatabaseManager
    {
        private UserDatabase mUserDB;
        private MeasurerDatabase mMeasurerDB;
        private ApiManager mApiManager;
        private UserInformationDatabaseManager mUserDBManager;
        private LastUpdateDatabaseManager mLastUpdateManager;
        /// <summary>
        /// Measurers waiting for upload. SendProcess and ReceiveProcess share this list, and it
        /// shrinks by one batch per successful request.
        /// </summary>
        private List<Measurer> mSendDataList;
        

        private const int SEND_MAX_COUNT = 100;

        /// <summary>
        /// Raised with (true, "") when every batch succeeded or nothing was pending, or with
        /// (false, API error code) on the first failed batch.
        /// </summary>
        public event Action<bool, string> OnUploadLocalDataFinished;

        /// <summary>
        /// Raised with a success flag, an API error code and the newest server UpdateDate, which is
        /// "" when nothing arrived or the download failed.
        /// </summary>
        public event Action<bool, string, string> OnDownloadServerDataFinished;

        public MeasurerDatabaseManager()
        {
            mMeasurerDB = new MeasurerDatabase();
            mUserDB = new UserDatabase();
            mApiManager = ApiManager.SharedManager();
            mUserDBManager = new UserInformationDatabaseManager();
            mLastUpdateManager = new LastUpdateDatabaseManager();
            mSendDataList = new List<Measurer>();
        }

        /// <summary>
        /// lastUpdate must be non-null. Before the first sync every local measurer is selected;
        /// after it, only those whose upd_date is later than the sync date. The selection is not
        /// filtered by user.
        /// </summary>
        public void UploadLocalData(LastUpdate lastUpdate, UserInformation userInfo)
        {
            //ローカルDBの同期済み日時
            string searchCondition = null;
            if (!UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate))
            {
                searchCondition = SearchCondition.GreaterThanDate("upd_date", lastUpdate.ServerSynchronizeDate);
            }
            // GetMeasurer sorts by measurer_name, so batches follow name order rather than
            // insertion order.
            mSendDataList = this.GetMeasurer(searchCondition);
            this.SendProcess(userInfo);
        }


        //ローカルデータ送信
        private async void SendProcess(UserInformation userInfo)
        {
            // Takes the first SEND_MAX_COUNT pending measurers as one batch. An empty list raises
            // success at once without a request.
            if (mSendDataList.Count > 0)
            {
                //サーバーに送信
                List<Measurer> sendList = new List<Measurer>();
                foreach (Measurer data in mSendDataList)
                {
                    sendList.Add(data);
                    if (sendList.Count >= SEND_MAX_COUNT)
                    {
                        break;
                    }
                }

                Common.AddLog("ローカルDBのデータをサーバーへ送信", sendList.Count);

                //通信結果受け取ってからサーバーからのデータ受け取りに進むメソッドの登録
                Action<int, string, List<int>> handler = null;
                // The handler unsubscribes itself first, so one completion is handled once. On
                // success, ReceiveProcess may start the next batch.
                handler = (status, apiErrorCode, idList) =>
                {
                    mApiManager.OnExecMeasurerFinished -= handler;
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
                mApiManager.OnExecMeasurerFinished += handler;

                //通信実行
                await mApiManager.ExecMeasurerApi(userInfo, sendList);
            }
            else
            {
                OnUploadLocalDataFinished(true, "");
            }
        }

        /// <summary>
        /// The i-th returned ID is assigned to the i-th sent measurer, and each is saved in its own
        /// transaction through UpdateMeasurer. For example, 230 pending measurers leave 130, then
        /// 30, then 0, and at 0 success is raised.
        /// </summary>
        private void ReceiveProcess(List<Measurer> sendList, List<int> receiveIdList, UserInformation userInfo)
        {
            Common.Log("送信成功");

            for (int i = 0; i < sendList.Count; i++)
            {
                Measurer data = sendList[i];
                data.ServerID = receiveIdList[i];
                this.UpdateMeasurer(data);
            }

            foreach (Measurer sendData in sendList)
            {
                mSendDataList.Remove(sendData);
            }

            if (mSendDataList.Count > 0)
            {
                Common.Log("まだ送るデータあり");
                this.SendProcess(userInfo);
            }
            else
            {
                OnUploadLocalDataFinished(true,"");
            }
        }

        /// <summary>
        /// Returns right after issuing the request, because the API call is not awaited. The
        /// outcome arrives only through OnDownloadServerDataFinished.
        /// </summary>
        public void DownloadServerData(LastUpdate lastUpdate, UserInformation userInfo)
        {
            Common.Log("同期日時以降のデータをサーバーから取得する処理");
            //サーバーの同期済み日時
            string serverSynchronizeDate = null;
            if (lastUpdate != null)
            {
                if (!UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate))
                {
                    serverSynchronizeDate = lastUpdate.ServerSynchronizeDate;
                }
            }

            //通信結果受け取ってからサーバーからのデータ受け取りに進むメソッドの登録
            Action<int, string, List<Measurer>> handler = null;
            // A failed local save raises (false, "", ""). Otherwise the newest UpdateDate of the
            // received measurers is passed on, or "" when the list was empty.
            handler = (status, apiErrorCode, measurerList) =>
            {
                mApiManager.OnMeasurerListFinished -= handler;
                if (status == mApiManager.SUCCESS)
                {
                    string latestUpdateDate = "";
                    //サーバーから新しいデータ取得
                    if (measurerList.Count > 0)
                    {
                        Common.Log("サーバーの更新あり。データ取得成功");
                        if (!this.SaveServerMeasurer(measurerList))
                        {
                            OnDownloadServerDataFinished(false, "", "");
                            return;
                        }

                        Common.Log("サーバーのデータをローカルDBに更新");
                        latestUpdateDate = this.GetNewestUpdateData(measurerList);
                    }
                    else
                    {
                        Common.Log("サーバーの最新データなし");
                    }
                    OnDownloadServerDataFinished(true, "",latestUpdateDate);
                }
                else
                {
                    Common.Log("同期日時以降のデータをサーバーから取得：失敗");
                    OnDownloadServerDataFinished(false, apiErrorCode,"");
                }
            };
            mApiManager.OnMeasurerListFinished += handler;

            //サーバー通信実施
            mApiManager.MeasurerListApi(userInfo, serverSynchronizeDate);
        }

        //サーバーから取得したデータリストの中で最も新しい更新日時を返す
        private string GetNewestUpdateData(List<Measurer> measurerList)
        {
            // Picks the largest UpdateDate by string comparison, which relies on a fixed date
            // format. An empty list returns the minimum value.
            string latestUpdateDate = UtilDate.GetGregorianMinValue();

            foreach (Measurer tmpMeasurer in measurerList)
            {
                if (latestUpdateDate == UtilDate.GetGregorianMinValue())
                {
                    latestUpdateDate = tmpMeasurer.UpdateDate;
                }

                if (tmpMeasurer.UpdateDate.CompareTo(latestUpdateDate) > 0)
                {
                    latestUpdateDate = tmpMeasurer.UpdateDate;
                }
            }

            return latestUpdateDate;
        }

        //計測者一覧の取得
        public List<Measurer> GetMeasurer(string searchCondition)
        {
            // Every query through this overload is sorted by measurer_name ascending. Callers pass
            // null when no filter applies.
            string sortedCondition = SortDescriptor.JoinWithOrderCondition("measurer_name", true);

            return mMeasurerDB.GetDBMeasurer(searchCondition, sortedCondition);
        }

        //計測者情報のローカル保存
        public bool SaveInputMeasurer(List<Measurer> measurerList)
        {
            // An empty list returns true without opening a transaction.
            if (measurerList.Count == 0)
            {
                return true;
            }

            //データベースに登録
            mMeasurerDB.Begin();
            //データ保存件数。0のときはdbをupdateしない
            int count = 0;
            string saveDate = UtilDate.GetGregorianUtcNowString();

            foreach (Measurer tmpData in measurerList)
            {
                //前回の入力と今回の入力が同日になることを防ぐため、現在の日をupdDateにするが、前回の入力より前の時間にならないように待つ。
                string newDate;
                // Busy-waits for a clock string later than the previous stamp, so each measurer
                // gets a distinct, increasing UpdateDate.
                do
                {
                    newDate = UtilDate.GetGregorianUtcNowString();
                } while (newDate.CompareTo(saveDate) <= 0);
                tmpData.UpdateDate = newDate;
                saveDate = tmpData.UpdateDate;

                tmpData.UpdateDate = saveDate;
                // Imports match on rowid, so a RowID with no local row is inserted as new.
                string updateCondition = SearchCondition.Equal("rowid", tmpData.RowID);

                if (this.InsertOrUpdateMeasurerToLocalDB(tmpData, updateCondition))
                {
                    count++;
                }
            }
            // When no row changed, the empty transaction is closed and the last-update date is kept.
            if (count > 0)
            {
                // Only after a successful commit is the final row's stamp saved as the measurer
                // table's last-update date. The method's result is that save's result.
                if (mMeasurerDB.Commit())
                {
                    UserInformation userInformation = mUserDBManager.GetLoginUserInformation();
                    return mLastUpdateManager.SaveLastUpdate(userInformation.UserSeq, userInformation.UserSeq,
                        mLastUpdateManager.SERVER_TABLE_MEASURER, saveDate, "");
                }
                else
                {
                    return false;
                }
            }
            mMeasurerDB.Commit();
            return true;
        }

        //サーバーから取得したリストを保存
        private bool SaveServerMeasurer(List<Measurer> measurerList)
        {
            //データベースに登録
            if (measurerList.Count == 0)
            {
                return true;
            }
            mMeasurerDB.Begin();
            //データ保存件数。0のときはdbをupdateしない
            int count = 0;

            foreach (Measurer tmpData in measurerList)
            {
                // Server measurers match on server_id and keep the server's UpdateDate. Rows
                // uploaded earlier already carry their server ID, so they update in place.
                string updateCondition = SearchCondition.Equal("server_id", tmpData.ServerID);
                if (this.InsertOrUpdateMeasurerToLocalDB(tmpData, updateCondition))
                {
                    count++;
                }
            }
            if (count > 0)
            {
                if (mMeasurerDB.Commit())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            mMeasurerDB.Commit();
            return true;
        }

        //ローカルDBにデータがなければ挿入し、変更があれば更新する。
        private bool InsertOrUpdateMeasurerToLocalDB(Measurer measurer, string updateCondition)
        {
            // Runs inside the caller's transaction and never commits. It compares server ID, name,
            // icon, delete flag and user, and logs the first one that differs. UpdateDate is not
            // compared, so a measurer that differs only in its date returns false and is not
            // counted as saved.
            List<Measurer> localData = this.GetMeasurer(updateCondition);
            if (localData.Count <= 0)
            {
                //ローカルにデータがない場合、データを挿入して、
                mMeasurerDB.AddDBMeasurer(measurer);
                return true;
            }
            else
            {
                //ローカルにすでにある行の場合のみ置き換える。
                Boolean isChangeData = false;
                //それぞれの値を確認していく。
                if (measurer.ServerID != localData[0].ServerID)
                {
                    Common.Log("saveMeasurer]serverID changed!");
                    isChangeData = true;
                }
                else if (measurer.MeasurerName != localData[0].MeasurerName)
                {
                    Common.Log("saveMeasurer]measurerName changed!");
                    isChangeData = true;
                }
                else if (measurer.MeasurerIcon != localData[0].MeasurerIcon)
                {
                    Common.Log("saveMeasurer]measurerIcon changed!");
                    isChangeData = true;
                }
                else if (measurer.DeleteFlag != localData[0].DeleteFlag)
                {
                    Common.Log("saveMeasurer]deleteFlag changed!");
                    isChangeData = true;
                }
                else if (measurer.UserSeq != localData[0].UserSeq)
                {
                    Common.Log("saveMeasurer]UserSeq changed!");
                    isChangeData = true;
                }
                if (isChangeData)
                {
                    // Taking the local rowid makes the update overwrite the matched row instead of
                    // relying on the incoming RowID.
                    measurer.RowID = localData[0].RowID;
                    mMeasurerDB.UpdateDBMeasurer(measurer);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        //ローカルに計測者を追加
        public Measurer AddMeasurer(Measurer measurer)
        {
            // Returns the measurer the database layer gave back, or null when the commit fails.
            // Unlike the import save, this path does not touch the last-update date.
            mMeasurerDB.Begin();

            measurer = mMeasurerDB.AddDBMeasurer(measurer);
            if (mMeasurerDB.Commit())
            {
                return measurer;
            }
            return null;
        }


        public List<Measurer> GetMeasurer(int userSeq)
        {
            List<Measurer> result = new List<Measurer>();
            // Unlike the string-condition overload, this one filters by user_seq and applies no
            // sort order.
            result = mMeasurerDB.GetDBMeasurer(SearchCondition.Equal("user_seq", userSeq), null);
            return result;
        }

        public Measurer UpdateMeasurer(Measurer measurer)
        {

            // Single-row update in its own transaction, returning null on a failed commit.
            // ReceiveProcess calls it once per uploaded measurer.
            mMeasurerDB.Begin();

            measurer = mMeasurerDB.UpdateDBMeasurer(measurer);

            if (mMeasurerDB.Commit())
            {
                return measurer;
            }
            return null;
        }
    }
}

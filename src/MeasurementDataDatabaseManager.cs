/*
 * Synchronises the local measurement rows of one user with a server, and wraps local database
 * writes for those rows. Upload reads the user's rows changed since the last server sync into
 * mSendDataList and sends them in batches of up to SEND_MAX_COUNT. Each successful batch gets its
 * returned server IDs written back and is removed from the list, and then the next batch goes out
 * until OnUploadLocalDataFinished reports the result. Download asks the server for rows changed
 * after the sync date, merges them in one transaction and reports the newest server update date
 * through OnDownloadServerDataFinished. Both callback fields are invoked directly, so they need to
 * be assigned before an upload or download starts.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;

namespace LumitesterSC
{
    // 測定データ（本体）

    //測定データ（本体）のデータベースマネージャークラス
    class MeasurementDataDatabaseManager
    {
        private MeasurementDataDatabase mMeasurementDataDB;
        private UserDatabase mUserDB;
        private ApiManager mApiManager;
        private LastUpdateDatabaseManager mLastUpdateDBManager;
        private UserInformationDatabaseManager mUserDBManager;
        /// <summary>
        /// Rows still waiting to be uploaded. UploadLocalData fills this list, and receiveProcess
        /// shrinks it by one batch per successful request, so it is the state the send/receive
        /// cycle shares.
        /// </summary>
        private List<MeasurementData> mSendDataList;

        /// <summary>
        /// Upper bound of rows per upload request. For example, 250 pending rows go out as batches
        /// of 100, 100 and 50.
        /// </summary>
        private const int SEND_MAX_COUNT = 100;

        /// <summary>
        /// Invoked once when an upload ends. It gets (true, "") after the last batch or when
        /// nothing was pending, and (false, API error code) on the first failed batch.
        /// </summary>
        public Action<bool, string> OnUploadLocalDataFinished;

        /// <summary>
        /// Invoked once when a download ends, with a success flag, an API error code and the newest
        /// server UpdateDate. The date is "" when no rows arrived or the download failed.
        /// </summary>
        public Action<bool, string, string> OnDownloadServerDataFinished;

        public MeasurementDataDatabaseManager()
        {
            mMeasurementDataDB = new MeasurementDataDatabase();
            mUserDB = new UserDatabase();
            mApiManager = ApiManager.SharedManager();
            mLastUpdateDBManager = new LastUpdateDatabaseManager();
            mUserDBManager = new UserInformationDatabaseManager();
            mSendDataList = new List<MeasurementData>();
        }

        /// <summary>
        /// Builds the list of rows to upload and starts the batch loop. sendProcess is async void
        /// and is not awaited, so this method returns before any batch is answered, and the result
        /// arrives only through OnUploadLocalDataFinished.
        /// </summary>
        public async void UploadLocalData(LastUpdate lastUpdate, UserInformation userInfo,int userSeq)
        {
            Common.Log("[IN] uploadLocalData");
            //ローカルDBの同期済み日時

            string searchCondition = SearchCondition.Equal("user_seq", userSeq);
            // lastUpdate must not be null here. While the sync date is still the initial value, only
            // the user condition is passed and every row of the user is read.
            if (!UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate))
            {
                // After a first sync, only rows whose upd_date is later than the sync date are
                // sent, ANDed with the user condition.
                List<string> tmpSearchConditionList = new List<string>();
                tmpSearchConditionList.Add(searchCondition);
                tmpSearchConditionList.Add(SearchCondition.GreaterThanDate("upd_date", lastUpdate.ServerSynchronizeDate));
                searchCondition = SearchCondition.JoinWithAndCondition(tmpSearchConditionList);
            }

            // Rowid order makes each batch hold the oldest-inserted pending rows first.
            mSendDataList = this.GetMeasurementData(GetSortOrderRowIdAsc(), searchCondition);
            
            this.sendProcess(userInfo);

            return;
        }

        //ローカルデータ送信
        private async void sendProcess(UserInformation userInfo)
        {
            // The batch is the first SEND_MAX_COUNT rows of mSendDataList. An empty list ends the
            // upload as a success at once, without a request.
            if (mSendDataList.Count > 0)
            {
                //サーバーに送信
                List<MeasurementData> sendList = new List<MeasurementData>();
                foreach (MeasurementData data in mSendDataList)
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
                // The handler unsubscribes itself before acting, so each completion is handled
                // once and later requests don't reach a stale handler. On success it passes this
                // batch and the returned IDs to receiveProcess, which may call sendProcess again
                // for the next batch.
                handler = (status, apiErrorCode, idList) =>
                {
                    mApiManager.OnExecMeamentDataFinished -= handler;
                    if (status == mApiManager.SUCCESS)
                    {
                        Common.Log("ローカルDBのデータをサーバーへ送信：成功");
                        this.receiveProcess(sendList, idList, userInfo);
                    }
                    else
                    {
                        Common.Log("ローカルDBのデータをサーバーへ送信：失敗");
                        // On failure the unsent rows stay in mSendDataList. The next
                        // UploadLocalData call rebuilds the list from the database anyway.
                        OnUploadLocalDataFinished(false, apiErrorCode);
                    }
                };
                // The handler is subscribed before the request is issued, so a completion raised
                // while the call runs is still caught.
                mApiManager.OnExecMeamentDataFinished += handler;

                //通信実行
                await mApiManager.ExecMeamentDataApi(userInfo, sendList);
            }
            else
            {
                OnUploadLocalDataFinished(true, "");
            }
        }

        /// <summary>
        /// Pairs the i-th sent row with the i-th returned ID, so the server's ID list is expected
        /// in the same order and at least as long as the batch. Each row is then saved in its own
        /// transaction through UpdateMeasurementData.
        /// </summary>
        private void receiveProcess(List<MeasurementData> sendList, List<int> receiveIdList, UserInformation userInfo)
        {
            Common.Log("送信成功");

            for (int i = 0; i < sendList.Count; i++)
            {
                MeasurementData data = sendList[i];
                data.ServerID = receiveIdList[i];
                this.UpdateMeasurementData(data);
            }

            // Removal finds the same instances that sendProcess copied from mSendDataList. For
            // example, 250 pending rows leave 150, then 50, then 0, and at 0 success is reported.
            foreach (MeasurementData sendData in sendList)
            {
                mSendDataList.Remove(sendData);
            }

            if (mSendDataList.Count > 0)
            {
                Common.Log("まだ送るデータあり");
                this.sendProcess(userInfo);
            }
            else
            {
                OnUploadLocalDataFinished(true,"");
            }
        }

        //サーバーのデータをローカルDBへ反映するメソッド
        public async System.Threading.Tasks.Task DownloadServerData(LastUpdate lastUpdate, UserInformation userInfo, int targetUserSeq)
        {
            // Requests the target user's server rows changed after the last sync date. A null
            // lastUpdate or an initial sync date sends null as the date. The returned task
            // completes when the request call returns, while the outcome arrives through
            // OnDownloadServerDataFinished.
            Common.Log("[IN]同期日時以降のデータをサーバーから取得する処理");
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
            Action<int, string, List<MeasurementData>> handler = null;
            // Rows that arrive are merged in one transaction. A failed save reports (false, "",
            // "") with no API code, so callers can't tell it from an API failure by the code
            // alone.
            handler = (status, apiErrorCode, measurementDataList) =>
            {
                mApiManager.OnDataListFinished -= handler;
                if (status == mApiManager.SUCCESS)
                {
                    string latestUpdateDate = "";
                    //サーバーから新しいデータ取得
                    if (measurementDataList.Count > 0)
                    {
                        Common.Log("サーバーからデータ取得成功");
                        if (!this.SaveServerMeasurementDataList(measurementDataList,targetUserSeq))
                        {
                            OnDownloadServerDataFinished(false, "","");
                            return;
                        }

                        Common.Log("サーバーのデータをローカルDBに更新");
                        latestUpdateDate = this.GetNewestUpdateData(measurementDataList);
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
            mApiManager.OnDataListFinished += handler;

            //サーバー通信実施
            await mApiManager.DataListApi(userInfo, targetUserSeq,serverSynchronizeDate);
        }

        //サーバーから取得したデータリストの中で最も新しい更新日時を返す
        private string GetNewestUpdateData(List<MeasurementData> measurementDataList) 
        {
            // Finds the largest UpdateDate by string comparison, which matches time order only
            // while all dates share one fixed, zero-padded format. The minimum value is replaced
            // by the first row's date, so an empty list returns the minimum value itself.
            string latestUpdateDate = UtilDate.GetGregorianMinValue();

            foreach (MeasurementData serverData in measurementDataList)
            {
                if (latestUpdateDate == UtilDate.GetGregorianMinValue())
                {
                    latestUpdateDate = serverData.UpdateDate;
                }

                if (serverData.UpdateDate.CompareTo(latestUpdateDate) > 0)
                {
                    latestUpdateDate = serverData.UpdateDate;
                }
            }

            return latestUpdateDate;
        }

        //ソート用の条件を返す。日付順で昇順
        public string GetSortOrderMeasureDateAsc()
        {
            return SortDescriptor.JoinWithOrderCondition("measure_date", true);
        }

        //ソート用の条件を返す。日付順で降順
        public string GetSortOrderMeasureDateDesc()
        {
            return SortDescriptor.JoinWithOrderCondition("measure_date", false);
        }

        //ソート用の条件を返す。ROWIDの昇順
        public string GetSortOrderRowIdAsc()
        {
            // UploadLocalData uses this order, so pending rows are batched in insertion order.
            return SortDescriptor.JoinWithOrderCondition("rowid", true);
        }

        //測定データ追加呼び出し
        public MeasurementData AddMeasurementData(MeasurementData insertData)
        {
            // Returns the inserted row only when the commit succeeds, and null otherwise. After a
            // successful commit it also stamps the login user's last-update entry for the
            // measurement table with the current UTC time, outside the transaction.
            MeasurementData result = null;

            mMeasurementDataDB.Begin();
            MeasurementData addMeasurementData = mMeasurementDataDB.AddDBMeasurementData(insertData);

            if (mMeasurementDataDB.Commit())
            {
                result = addMeasurementData;
                //追加した日時をlastUpdateDateに登録
                UserInformation userInformation = mUserDBManager.GetLoginUserInformation();
                string nowDateTime = UtilDate.GetGregorianUtcNowString();
                mLastUpdateDBManager.SaveLastUpdate(userInformation.UserSeq,
                    userInformation.UserSeq, mLastUpdateDBManager.SERVER_TABLE_MEASUREMENT_DATA, nowDateTime, "");
            }

            return result;
        }

        //測定データ取得呼び出し, sortDescriptor = 並び替え条件
        //searchCondition = 取得条件
        public List<MeasurementData> GetMeasurementData(string sortDescriptor = null, string searchCondition = null)
        {
            List<MeasurementData> result = new List<MeasurementData>();
            result = mMeasurementDataDB.GetDBMeasurementData(sortDescriptor, searchCondition);
            return result;
        }
        
        //計測データ更新呼び出し
        public MeasurementData UpdateMeasurementData(MeasurementData insertData)
        {

            // Single-row update in its own transaction. It returns the object the database layer
            // gave back, or null when the commit fails. receiveProcess calls this once per
            // uploaded row.
            mMeasurementDataDB.Begin();

            insertData = mMeasurementDataDB.UpdateDBMeasurementData(insertData);

            if (mMeasurementDataDB.Commit())
            {
                return insertData;
            }

            return null;
        }

        //計測データ更新呼び出し
        public bool UpdateMeasurementDataList(List<MeasurementData> updateDataList)
        {
            // Updates all rows in one transaction. The result depends only on the commit outcome,
            // not on the values the individual updates return.
            mMeasurementDataDB.Begin();

            foreach (MeasurementData measurementDara in updateDataList)
            {
                mMeasurementDataDB.UpdateDBMeasurementData(measurementDara);
            }

            if (mMeasurementDataDB.Commit())
            {
                return true;
            }
            return false;
        }

        //読み込んだファイルのデータリストを保存
        public bool SaveInputMeasurementDataList(List<MeasurementData> measurementDataList)
        {
            // Saves imported rows by rowid match in one transaction and gives every row a strictly
            // increasing UTC UpdateDate.
            mMeasurementDataDB.Begin();

            //データ保存件数。0のときはdbをupdateしない
            int count = 0;
            string saveDate = UtilDate.GetGregorianUtcNowString();

            foreach (MeasurementData tmpData in measurementDataList)
            {
                //前回の入力と今回の入力が同日になることを防ぐため、現在の日をupdDateにするが、前回の入力より前の時間にならないように待つ。
                string newDate;
                // Busy-waits until the clock string is later than the previous stamp, so no two
                // rows share an UpdateDate. N rows therefore consume N distinct clock readings
                // after the starting saveDate.
                do
                {
                    newDate = UtilDate.GetGregorianUtcNowString();
                } while (newDate.CompareTo(saveDate) <= 0);
                tmpData.UpdateDate = newDate;
                // After the loop, saveDate holds the final row's stamp, which later becomes the
                // table's last-update date.
                saveDate = tmpData.UpdateDate;

                tmpData.UpdateDate = saveDate;
                // A RowID that matches no local row causes the row to be inserted as new.
                string updateCondition = SearchCondition.Equal("rowid", tmpData.RowID);
                bool isSaved = this.InsertOrUpdateMeasurementDataToLocalDB(tmpData, updateCondition);

                Common.Log(count.ToString());

                if (isSaved)
                {
                    count++;
                }
            }

            // When nothing changed, the empty transaction is closed and the last-update date is
            // left untouched.
            if (count > 0)
            {
                // A failed commit returns false and leaves the last-update record unchanged. On
                // success, the result is whatever saving saveDate as the last-update entry
                // returns.
                if (!mMeasurementDataDB.Commit())
                {
                    return false;
                }
                UserInformation userInformation = mUserDBManager.GetLoginUserInformation();
                return mLastUpdateDBManager.SaveLastUpdate(userInformation.UserSeq,
                    userInformation.UserSeq, mLastUpdateDBManager.SERVER_TABLE_MEASUREMENT_DATA, saveDate, "");
            }
            mMeasurementDataDB.Commit();
            return true;
        }

        //サーバーから取得したリストを保存
        public bool SaveServerMeasurementDataList(List<MeasurementData> dataList,int targetUserSeq)
        {
            //本体、点群を更新する。更新がある時のみcommitを呼ぶ。

            mMeasurementDataDB.Begin();

            //データ保存件数。0のときはdbをupdateしない
            int count = 0;
             
            foreach (MeasurementData tmpData in dataList)
            {
                // Server rows are matched on server_id. A row uploaded from here got its server ID
                // written back in receiveProcess, so it updates in place instead of being added
                // twice. The server's UpdateDate is kept, unlike on the import path.
                string updateCondition = SearchCondition.Equal("server_id", tmpData.ServerID);
                if (this.InsertOrUpdateMeasurementDataToLocalDB(tmpData, updateCondition))
                {
                    count++;
                }

                //点群写真の保存
                string fileExtention = System.IO.Path.GetExtension(tmpData.Photo);
                // Only the exact extensions ".jpg" and ".jpeg" trigger writing the photo file. The
                // write happens whether or not the row changed, and it is not part of the database
                // transaction.
                if (fileExtention == ".jpg" || fileExtention == ".jpeg")
                {
                    UtilPhoto.SavePointIconPhotoToFolder(tmpData.UserSeq, (int)UtilPhoto.NS_ENUM.MEASUREMENT_POINT, tmpData.Photo,tmpData.PhotoValue);
                }
            }

            if (count > 0)
            {
                if (mMeasurementDataDB.Commit())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            mMeasurementDataDB.Commit();
            return true;
        }

        //条件に一致するデータを削除
        public bool DeleteMeasurementData(string condition)
        {

            // Returns false when the delete reports failure, and otherwise returns the commit
            // result.
            mMeasurementDataDB.Begin();
            if (mMeasurementDataDB.DeleteDBMeasurementData(condition))
            {
                if (mMeasurementDataDB.Commit())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        //ローカルDBにデータがなければ挿入し、変更があれば更新する。
        private bool InsertOrUpdateMeasurementDataToLocalDB(MeasurementData measurementData, string updateCondition)
        {
            // Runs inside the caller's transaction and never commits. updateCondition picks the
            // local match: rowid for imports, server_id for server rows. Returns true when a row
            // was inserted or updated, and false when the first match differs in none of the
            // compared fields. Because UpdateDate is not compared, a row that differs only in its
            // date returns false.
            List<MeasurementData> localData = this.GetMeasurementData(null, updateCondition);
            if (localData.Count <= 0)
            {
                //ローカルにデータがない場合、データを挿入して、
                mMeasurementDataDB.AddDBMeasurementData(measurementData);
                return true;
            }
            else
            {
                //ローカルにすでにある行の場合のみ置き換える。
                
                Boolean isChangeData = false;

                //それぞれの値を確認していく。
                //次の値を確認 SET,POINT,REFVALUE1,REFVALUE2,SERVERID,USERSEQ,PHOTO,RESULT,MEASURER,BIKO,DELETEFLAG,POINTID,SUBINFORMATION,STATEFLAG2,POINTROWID。
                if (measurementData.Set != localData[0].Set)
                {
                    isChangeData = true;
                }
                else if (measurementData.Point != localData[0].Point)
                {
                    isChangeData = true;
                }
                else if (measurementData.RefValue1 != localData[0].RefValue1)
                {
                    isChangeData = true;
                }
                else if (measurementData.RefValue2 != localData[0].RefValue2)
                {
                    isChangeData = true;
                }
                else if (measurementData.ServerID != localData[0].ServerID)
                {
                    isChangeData = true;
                }
                else if (measurementData.UserSeq != localData[0].UserSeq)
                {
                    isChangeData = true;
                }
                else if (measurementData.Photo != localData[0].Photo)
                {
                    isChangeData = true;
                }
                else if (measurementData.Result != localData[0].Result)
                {
                    isChangeData = true;
                }
                else if (measurementData.Measurer != localData[0].Measurer)
                {
                    isChangeData = true;
                }
                else if (measurementData.Biko != localData[0].Biko)
                {
                    isChangeData = true;
                }
                else if (measurementData.DeleteFlg != localData[0].DeleteFlg)
                {
                    isChangeData = true;
                }
                else if (measurementData.PointID != localData[0].PointID)
                {
                    isChangeData = true;
                }
                else if (measurementData.UserSeq != localData[0].UserSeq)
                {
                    Common.Log("saveMeasurer]UserSeq changed!");
                    isChangeData = true;
                }
                else if (measurementData.SubInformation != localData[0].SubInformation)
                {
                    isChangeData = true;
                }
                else if (measurementData.StateFlag2 != localData[0].StateFlag2)
                {
                    isChangeData = true;
                }
                else if (measurementData.PointRowID != localData[0].PointRowID)
                {
                    isChangeData = true;
                }
                if (isChangeData)
                {
                    // The incoming object takes the local rowid so the update hits that row. A
                    // positive local PointRowID is kept over the incoming value, so an existing
                    // link to a local point row survives the update.
                    measurementData.RowID = localData[0].RowID;
                    if (localData[0].PointRowID > 0)
                    {
                        measurementData.PointRowID = localData[0].PointRowID;
                    }
                    mMeasurementDataDB.UpdateDBMeasurementData(measurementData);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}

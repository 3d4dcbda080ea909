/*
 * Manages the local measurement point table and its two-way sync with the server. Local writes are
 * wrapped in Begin and Commit on MeasurementPointDatabase. UploadLocalData loads the rows changed
 * since the last sync into mSendDataList, and SendProcess and ReceiveProcess send them in batches
 * of up to SEND_MAX_COUNT, writing each returned server id back into the local row.
 * DownloadServerData requests rows changed since the last sync, saves them matched by server_id,
 * and reports the newest update date. The results come back only through OnUploadLocalDataFinished
 * and OnDownloadServerDataFinished, which are raised without a null check, so subscribe to them
 * before calling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LumitesterSC
{
    /// <summary>
    /// 測定点データ管理クラス
    /// </summary>
    class MeasurementPointDatabaseManager
    {
        //送信データを管理用の上限値の設定
        private const int SEND_MAX_COUNT = 100;
        private UserDatabase mUserDB;
        private MeasurementPointDatabase mMeasurementPointDB;
        private ApiManager mApiManager;
        private UserInformationDatabaseManager mUserDBManager;
        private LastUpdateDatabaseManager mLastUpdateDBManager;
        private GroupUserDatabaseManager mGroupUserDBManager;
        /// <summary>
        /// The upload queue shared across the asynchronous send and receive chain. It is reloaded
        /// by UploadLocalData and shrinks by one batch per successful API call.
        /// </summary>
        private List<MeasurementPoint> mSendDataList;

        public event Action<bool, string> OnResponseReceived;
        /// <summary>
        /// Raised once per upload: with true when the queue is empty or fully sent, and with false
        /// and the API error code when a batch fails.
        /// </summary>
        public event Action<bool, string> OnUploadLocalDataFinished;
        /// <summary>
        /// The arguments are success, API error code, and the newest UpdateDate among the
        /// downloaded rows (empty when none were returned or the save failed).
        /// </summary>
        public event Action<bool, string, string> OnDownloadServerDataFinished;

        public MeasurementPointDatabaseManager()
        {
            mUserDB = new UserDatabase();
            mMeasurementPointDB = new MeasurementPointDatabase();
            // The shared ApiManager instance is used, so handlers are attached to events that
            // other code can also subscribe to.
            mApiManager = ApiManager.SharedManager();
            mUserDBManager = new UserInformationDatabaseManager();
            mLastUpdateDBManager = new LastUpdateDatabaseManager();
            mGroupUserDBManager = new GroupUserDatabaseManager();
            mSendDataList = new List<MeasurementPoint>();
        }

        /// <summary>
        /// ローカルDBの同期日時以降のデータをサーバーへ送信
        /// </summary>
        public void UploadLocalData(LastUpdate lastUpdate, UserInformation userInfo, int userSeq)
        {
            string searchCondition = SearchCondition.Equal("user_seq", userSeq);
            // Before the first sync only the user filter is applied, with no date filter.
            if (UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate) == false)
            {
                // After the first sync, only rows whose upd_date is later than the stored sync
                // date are uploaded.
                searchCondition = SearchCondition.JoinWithAndCondition(new List<string>{
                searchCondition,
                SearchCondition.GreaterThanDate("upd_date", lastUpdate.ServerSynchronizeDate)
                });
            }

            //サーバー同期用デート以降のローカルDBのデータを取得
            mSendDataList = GetMeasurementPoint(GetSortOrderRowIdAsc(), searchCondition);

            // Returns before any upload completes, because SendProcess is async void. The
            // completion is known only from the event.
            SendProcess(userInfo);
        }

        /// <summary>
        /// サーバーへ同期用データの送信を行う
        /// </summary>
        private async void SendProcess(UserInformation userInfo)
        {
            // An empty queue reports success at once, without calling the API.
            if (mSendDataList.Count > 0)
            {
                // Takes at most SEND_MAX_COUNT points from the front of the queue. For example,
                // 250 pending rows go out as 100, 100 and 50 in three API calls.
                List<MeasurementPoint> sendList = new List<MeasurementPoint>();
                foreach (MeasurementPoint info in mSendDataList)
                {
                    sendList.Add(info);
                    if (sendList.Count >= SEND_MAX_COUNT)
                    {
                        break;
                    }
                }
                Common.AddLog("ローカルDBのデータをサーバーへ送信", sendList.Count);
                // Declared as null first so the lambda can refer to itself and unsubscribe.
                // Removing it before any other work keeps a later batch's completion from reaching
                // this handler.
                Action<int, string, List<int>> handler = null;
                handler = (status, apiErrorCode, idList) =>
                {
                    mApiManager.OnExecMeasurementPointFinished -= handler;
                    if (status == mApiManager.SUCCESS)
                    {
                        Common.Log("ローカルDBのデータをサーバーへ送信：成功");
                        ReceiveProcess(sendList, idList, userInfo);
                    }
                    else
                    {
                        Common.Log("ローカルDBのデータをサーバーへ送信：失敗");
                        // A failed batch ends the upload. Rows that are still queued are not
                        // retried here.
                        OnUploadLocalDataFinished(false, apiErrorCode);
                    }
                    return;
                };
                mApiManager.OnExecMeasurementPointFinished += handler;
                // async void means exceptions and completion do not reach UploadLocalData's
                // caller.
                await mApiManager.ExecMeamentPointApi(userInfo, sendList);
            }
            else
            {
                OnUploadLocalDataFinished(true, "");
            }
        }

        /// <summary>
        /// 同期用データ送信、IDリスト取得
        /// </summary>
        private void ReceiveProcess(List<MeasurementPoint> sendList, List<int> receiveIdList, UserInformation userInfo)
        {
            Common.Log("送信成功");
            for (int i = 0; i < sendList.Count; i++)
            {
                //同期用データ送信後、ローカルに保存しているデータにppoint_idをセットしてアップデート処理
                MeasurementPoint measurementPoint = sendList[i];
                // idList must line up with sendList by index and be at least as long. The id at
                // position i is written to the i-th point sent.
                measurementPoint.ServerID = receiveIdList[i];
                // Each point is committed in its own transaction through UpdateMeasurementPoint.
                UpdateMeasurementPoint(measurementPoint);
            }

            foreach (MeasurementPoint measurementPoint in sendList)
            {
                // Removes the sent instances from the queue, so the next batch starts with the
                // rows not yet sent.
                mSendDataList.Remove(measurementPoint);
            }
            if (mSendDataList.Count > 0)
            {
                //送信リストが100以上あるものはまた送る必要があるので引き続き、この処理を行う
                Common.Log("まだ送るデータあり");
                // Starts the next batch. The final success is reported only once the queue is
                // empty.
                SendProcess(userInfo);
                return;
            }
            OnUploadLocalDataFinished(true, "");
        }


        /// <summary>
        /// サーバーから同期用データの取得
        /// </summary>
        /// <param name="targetUserSeq">ユーザーデータを取得するユーザーシーケンス</param>
        public void DownloadServerData(LastUpdate lastUpdate, UserInformation userInfo, int targetUserSeq)
        {
            //引数用の日付文字列を取得
            string measurementPointUpdateDate = null;
            // A null lastUpdate or an initial sync date sends null instead of a date string to
            // PointListApi.
            if (lastUpdate != null && UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate) == false)
            {
                //初回ログイン時じゃない場合、同期日時を取得しAPIへの引数として使用する。
                measurementPointUpdateDate = lastUpdate.ServerSynchronizeDate;
            }

            // Follows the same self-unsubscribing pattern as the upload handler, here on
            // OnPointListFinished.
            Action<int, string, List<MeasurementPoint>> handller = null;
            handller = (status, apiErrorCode, measurementPointList) =>
            {
                mApiManager.OnPointListFinished -= handller;
                if (status == mApiManager.SUCCESS)
                {
                    string measurementPointNewestDate = "";

                    if (measurementPointList.Count > 0)
                    {
                        Common.Log("サーバーの更新あり。データ取得成功");

                        //サーバーから取得したデータを保存
                        if (SaveServerPointSetList(measurementPointList, targetUserSeq) == false)
                        {
                            OnDownloadServerDataFinished(false, "", "");
                            //保存失敗処理
                            return;
                        }
                        Common.Log("サーバーのデータをローカルDBに更新");
                        //データを保存し、最新データの時間を保存するメソッドへ
                        measurementPointNewestDate = GetNewestUpdateData(measurementPointList);
                    }
                    else
                    {
                        Common.Log("サーバーの最新データなし");
                    }
                    // Success with an empty date means the server had no newer rows.
                    OnDownloadServerDataFinished(true, "", measurementPointNewestDate);
                }
                else
                {
                    Common.Log("同期日時以降のデータをサーバーから取得：失敗");
                    OnDownloadServerDataFinished(false, apiErrorCode, "");
                    //失敗処理
                    return;
                }
                return;
            };
            mApiManager.OnPointListFinished += handller;
            mApiManager.PointListApi(userInfo, targetUserSeq, measurementPointUpdateDate);
        }

        /// <summary>
        /// リストの中身から更新日の最新の日付を取得する。
        /// 同期日時（最新更新日時）の更新に用いるメソッド
        /// </summary>
        private string GetNewestUpdateData(List<MeasurementPoint> measurementPointList)
        {
            // The Gregorian minimum value acts as a "nothing seen yet" marker. The first element
            // replaces it, so the result is always an actual UpdateDate when the list is not
            // empty.
            string newestDate = UtilDate.GetGregorianMinValue();

            foreach (MeasurementPoint data in measurementPointList)
            {
                if (newestDate == UtilDate.GetGregorianMinValue())
                {
                    newestDate = data.UpdateDate;
                }
                // Ordinal string comparison keeps the greatest value. For UpdateDates "B", "C",
                // "A" the result is "C".
                if (data.UpdateDate.CompareTo(newestDate) > 0)
                {
                    newestDate = data.UpdateDate;
                }
            }
            return newestDate;
        }

        /// <summary>
        /// 測定セット名昇順ソートを指定
        /// </summary>
        public string GetSortOrderMeasureSetAsc()
        {
            // The sort helpers pass true to JoinWithOrderCondition. The
            // GetMeasurementPointDataList overloads pass false for their measure_date sort.
            return SortDescriptor.JoinWithOrderCondition("measure_set", true);
        }

        /// <summary>
        /// 測定点名昇順ソートを指定
        /// </summary>
        public string GetSortOrderMeasurePointAsc()
        {
            return SortDescriptor.JoinWithOrderCondition("measure_point", true);
        }
        /// <summary>
        /// localdata用測定点データのソート順
        /// </summary>
        public string GetSortOrderRowIdAsc()
        {
            return SortDescriptor.JoinWithOrderCondition("rowid", true);
        }

        /// <summary>
        /// 指定データのインサート(サーバー）
        /// </summary>
        public MeasurementPoint AddMeasurementPoint(MeasurementPoint insertData)
        {
            mMeasurementPointDB.Begin();
            insertData = mMeasurementPointDB.AddDBMeasurementPoint(insertData);
            // Returns null when the commit fails, so callers test for null rather than catch an
            // exception.
            if (mMeasurementPointDB.Commit() == true)
            {
                return insertData;
            }
            return null;
        }

        /// <summary>
        /// 検索・ソート条件を指定したデータ取得
        /// </summary>
        public List<MeasurementPoint> GetMeasurementPoint(string sortDescriptor, string searchCondition)
        {
            return mMeasurementPointDB.GetDBMeasurementPoint(sortDescriptor, searchCondition);
        }

        /// <summary>
        /// 測定セット名リストの取得
        /// </summary>
        public List<string> GetSetNameList(string sortDescriptor, string searchCondition)
        {
            // Unique set names in the order given by sortDescriptor, keeping the first occurrence.
            List<MeasurementPoint> setNameList = mMeasurementPointDB.GetDBMeasurementPoint(sortDescriptor, searchCondition);
            List<string> setList = new List<string>();
            foreach (MeasurementPoint info in setNameList)
            {
                if (setList.Contains(info.Set) == false)
                {
                    setList.Add(info.Set);
                }
            }
            return setList;
        }

        /// <summary>
        /// 測定点名リストの取得
        /// </summary>
        public List<string> GetPointNameList(string sortDescriptor, string searchCondition)
        {
            // Unique point names in query order, deduplicated in the same way.
            List<MeasurementPoint> setPointList = mMeasurementPointDB.GetDBMeasurementPoint(sortDescriptor, searchCondition);
            List<string> pointList = new List<string>();
            foreach (MeasurementPoint info in setPointList)
            {
                if (pointList.Contains(info.Point) == false)
                {
                    pointList.Add(info.Point);
                }
            }
            return pointList;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public MeasurementPoint UpdateMeasurementPoint(MeasurementPoint pointSet)
        {
            mMeasurementPointDB.Begin();
            pointSet = mMeasurementPointDB.UpdateDBMeasurementPoint(pointSet);
            // Returns null when the commit fails. On success it returns the object from
            // UpdateDBMeasurementPoint.
            if (mMeasurementPointDB.Commit() == true)
            {
                return pointSet;
            }
            return null;
        }


        /// <summary>
        /// 測定点情報の保存（ローカルDB）
        /// 登録用の測定ポイントリストから、測定ポイントを取得し、ローカルに登録する
        /// </summary>
        public bool SaveInputPointSetList(List<MeasurementPoint> pointSetList)
        {
            // One transaction covers the whole list, and it is committed once after the loop.
            mMeasurementPointDB.Begin();

            //更新された測定点の個数
            int updatedNumberOfPoint = 0;
            string updateDateString = UtilDate.GetGregorianUtcNowString();

            foreach (MeasurementPoint pointSet in pointSetList)
            {
                string currentDate;
                //１秒たつまで待つ
                do
                {
                    currentDate = UtilDate.GetGregorianUtcNowString();
                }
                while (currentDate.CompareTo(updateDateString) <= 0);

                pointSet.UpdateDate = currentDate;
                updateDateString = pointSet.UpdateDate;

                pointSet.UpdateDate = updateDateString;
                // Matching by rowid means a point whose RowID is not in the table is inserted, and
                // an existing one is updated only when a compared field differs.
                string condition = SearchCondition.Equal("rowid", pointSet.RowID);

                //測定点をインサートもしくはアップデートし、データベースに変更があったらtrue
                if (insertOrUpdateMeasurementPointToLocalDB(pointSet, condition) == true)
                {
                    updatedNumberOfPoint++;
                }
            }

            // When nothing changed, the empty transaction is closed and no last-update record is
            // written, but the method still returns true.
            if (updatedNumberOfPoint > 0)
            {
                // After the commit succeeds, the latest stamp is recorded as the login user's last
                // update for the measurement point table. The method then returns whatever
                // SaveLastUpdate returns.
                if (mMeasurementPointDB.Commit())
                {
                    UserInformation userInfo = mUserDBManager.GetLoginUserInformation();
                    return mLastUpdateDBManager.SaveLastUpdate(
                            userInfo.UserSeq, userInfo.UserSeq,
                            mLastUpdateDBManager.SERVER_TABLE_MEASUREMENT_POINT, updateDateString, "");
                }
                // A failed commit returns false and no last-update record is written.
                return false;
            }
            mMeasurementPointDB.Commit();
            return true;
        }

        /// <summary>
        /// サーバーから取得した点検情報の保存
        /// </summary>
        private bool SaveServerPointSetList(List<MeasurementPoint> pointSetList, int targetUserSeq)
        {
            // One transaction for the whole server batch, committed after the loop.
            mMeasurementPointDB.Begin();


            //更新された測定点の個数
            int updatedNumberOfPoint = 0;

            foreach (MeasurementPoint pointSet in pointSetList)
            {
                // Server rows are matched by server_id, since they carry no valid local row id.
                // insertOrUpdateMeasurementPointToLocalDB copies the existing rowid over before
                // updating.
                string whereCondition = SearchCondition.Equal("server_id", pointSet.ServerID);
                //データベースに変更があったらtrue
                if (insertOrUpdateMeasurementPointToLocalDB(pointSet, whereCondition) == true)
                {
                    updatedNumberOfPoint++;
                }
                // Path.GetExtension returns the extension with its dot, and the comparison is
                // case-sensitive. Only .jpg and .jpeg names are written, and this happens even
                // when the row itself did not change.
                string extensionString = System.IO.Path.GetExtension(pointSet.Photo);
                if (extensionString == ".jpg" || extensionString == ".jpeg")
                {
                    //サーバーから取得した測定点に画像があった時にフォルダに保存する処理
                    UtilPhoto.SavePointIconPhotoToFolder(
                        pointSet.UserSeq,
                        1,
                        pointSet.Photo,
                        pointSet.PhotoValue);
                }
            }

            // As in SaveInputPointSetList, a commit failure returns false only when something was
            // written. An unchanged batch still returns true.
            if (updatedNumberOfPoint > 0)
            {
                if (mMeasurementPointDB.Commit())
                {
                    return true;
                }
                return false;
            }
            mMeasurementPointDB.Commit();
            return true;
        }


        /// <summary>
        /// 同期した測定点データのローカルに保存
        /// </summary>
        public bool insertOrUpdateMeasurementPointToLocalDB(MeasurementPoint pointSet, string updateCondition)
        {
            // Any existing row matching the condition decides between insert and update. Only the
            // first match is compared.
            List<MeasurementPoint> pointSetList = GetMeasurementPoint(null, updateCondition);

            if (pointSetList.Count <= 0)
            {
                // No match inserts pointSet as given and counts as a change.
                mMeasurementPointDB.AddDBMeasurementPoint(pointSet);
                return true;
            }

            // Compares the listed fields one by one and stops at the first difference. RowID and
            // UpdateDate are not compared, so a row that differs only by timestamp is not
            // rewritten.
            bool isNewInfo = false;
            if (pointSet.Set != pointSetList[0].Set)
            {
                isNewInfo = true;
            }
            else if (pointSet.Point != pointSetList[0].Point)
            {
                isNewInfo = true;
            }
            else if (pointSet.RefValue1 != pointSetList[0].RefValue1)
            {
                isNewInfo = true;
            }
            else if (pointSet.RefValue2 != pointSetList[0].RefValue2)
            {
                isNewInfo = true;
            }
            else if (pointSet.ServerID != pointSetList[0].ServerID)
            {
                isNewInfo = true;
            }
            else if (pointSet.UserSeq != pointSetList[0].UserSeq)
            {
                isNewInfo = true;
            }
            else if (pointSet.Deleteflag != pointSetList[0].Deleteflag)
            {
                isNewInfo = true;
            }
            else if (pointSet.Photo != pointSetList[0].Photo)
            {
                isNewInfo = true;
            }
            else if (pointSet.DisplayName != pointSetList[0].DisplayName)
            {
                isNewInfo = true;
            }
            else if (pointSet.UserSeq != pointSetList[0].UserSeq)
            {
                isNewInfo = true;
            }

            if (isNewInfo == true)
            {
                // Copies the matched row's RowID into pointSet so the update targets that row even
                // when the match was by server_id.
                pointSet.RowID = pointSetList[0].RowID;
                mMeasurementPointDB.UpdateDBMeasurementPoint(pointSet);
                return true;
            }
            // false means nothing was written, so the caller's change count stays the same.
            return false;
        }


        /// <summary>
        /// 指定条件のデータの削除(実機)
        /// </summary>
        public bool DeleteMeasurementPoint(string condition)
        {
            mMeasurementPointDB.Begin();

            // Returns true only when both the delete and the commit succeed.
            if (mMeasurementPointDB.DeleteDBMeasurementPoint(condition))
            {
                if (mMeasurementPointDB.Commit())
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// 指定条件の測定点の更新
        /// </summary>
        public MeasurementPoint UpdateMeasurementPointList(MeasurementPoint updateData)
        {
            // Commits a single-row update and returns null when the commit fails, the same as
            // UpdateMeasurementPoint.
            mMeasurementPointDB.Begin();
            updateData = mMeasurementPointDB.UpdateDBMeasurementPoint(updateData);
            if (mMeasurementPointDB.Commit() == true)
            {
                return updateData;
            }
            return null;
        }
    }
}

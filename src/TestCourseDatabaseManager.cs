/*
 * Connects the test course tables to the server sync and to the reading code above them. It loads
 * the logged-in user's courses and attaches each course's measurer and measurement point records.
 * For upload, it picks the courses changed since the last sync date and sends them to the server
 * in batches of up to SEND_MAX_COUNT. SendProcess and ReceiveProcess call each other, writing back
 * the server-assigned sequence numbers, until mSendDataList is empty. Downloads register a handler
 * on ApiManager that removes itself after one result, merges the received courses through
 * InsertOrUpdateTestCourseToLocalDb, and reports the newest update date. Results come back only
 * through the two events, which are invoked without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LumitesterSC
{
    internal class TestCourseDatabaseManager
    {
        /// <summary>
        /// This is the batch size for each upload request. Example: 250 pending courses go out as
        /// three requests of 100, 100 and 50.
        /// </summary>
        private const int SEND_MAX_COUNT = 100;
        private const string COLUMN_MASTER_ROWID = "rowid";
        private const string COLUMN_COURSE_SEQ = "course_seq";
        private const string COLUMN_USER_SEQ = "user_seq";
        private const string COLUMN_SERVER_ID = "server_id";

        private ApiManager mApiManager;

        MeasurementPointDatabase mMeasurementPointDatabase;
        MeasurementPointDatabaseManager mMeasurementPointDataManager;
        private TestCourseDatabase mTestCourseDatabase;
        UserInformationDatabaseManager mUserInformationDatabaseManager;


        /// <summary>
        /// mSendDataList holds the courses the server has not yet acknowledged. UploadLocalData
        /// fills it, SendProcess takes batches from its front, and ReceiveProcess removes each
        /// batch once the server returns its IDs.
        /// </summary>
        List<TestCourse> mSendDataList;
        UserInformationDatabaseManager mUserDBManager;
        LastUpdateDatabaseManager mLastUpdateDBManager;

        public event Action<bool, string> OnUploadLocalDataFinished;
        public event Action<bool, string, string> OnDownloadServerDataFinished;

        public TestCourseDatabaseManager()
        {
            mUserInformationDatabaseManager = new UserInformationDatabaseManager();
            mMeasurementPointDatabase = new MeasurementPointDatabase();
            mTestCourseDatabase = new TestCourseDatabase();
            mSendDataList = new List<TestCourse>();
            mUserDBManager = new UserInformationDatabaseManager();
            mLastUpdateDBManager = new LastUpdateDatabaseManager();
            mMeasurementPointDataManager = new MeasurementPointDatabaseManager();
            mApiManager = ApiManager.SharedManager();

        }
        /// <summary>
        /// getTestCourseListAll returns the logged-in user's courses with measurer and point
        /// records attached. Points are looked up by server_id, or by rowid when PointSeqNo is 0.
        /// Any point with no matching measurement point record is left out of the returned list.
        /// </summary>
        public List<TestCourse> getTestCourseListAll()
        {
            UserInformation userInformation = mUserInformationDatabaseManager.GetLoginUserInformation();


            var measurerController = new MeasurerController();
            var measurerList = measurerController.GetMeasurer();


            List<string> conditionList = new List<string>();
            conditionList.Add(SearchCondition.Equal(COLUMN_USER_SEQ, userInformation.UserSeq));

            string cond = SearchCondition.JoinWithAndCondition(conditionList);
            List<TestCourse> testCourseList = mTestCourseDatabase.GetDbTestCourse(cond);

            foreach (var testCourse in testCourseList)
            {
                bool isMeasurer = false;
                // If the course has a measurer sequence number, a measurer matches on either
                // ServerID or UserSeq. Otherwise the course is matched through its local
                // MeasurerRowId.
                if (testCourse.MeasurerSeqNo != 0)
                {
                    foreach (var measurer in measurerList)
                    {
                        if (measurer.ServerID == testCourse.MeasurerSeqNo || measurer.UserSeq == testCourse.MeasurerSeqNo)
                        {
                            isMeasurer = true;
                            testCourse.Measurer = measurer;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var measurer in measurerList)
                    {
                        if (measurer.RowID == testCourse.MeasurerRowId)
                        {
                            isMeasurer = true;
                            testCourse.Measurer = measurer;
                            break;
                        }
                    }

                }
                // A non-admin course whose measurer is not found has both measurer ids cleared.
                // The change is made only on the returned object; nothing is written back to the
                // database.
                if (!isMeasurer && testCourse.AdminFlag == 0)
                {
                    testCourse.MeasurerSeqNo = 0;
                    testCourse.MeasurerRowId = 0;
                }

                List<MeasurementPoint> measurementPointList = new List<MeasurementPoint>();

                List<TestCoursePoint> coursePointList = new List<TestCoursePoint>();

                // Points are removed from this copy while the loop indexes the original list.
                // Removing from the original inside the loop would shift later elements and skip
                // them.
                coursePointList = new List<TestCoursePoint>(testCourse.MeasurementPointList);

                for (int i = 0; i < testCourse.MeasurementPointList.Count; i++)
                {
                    List<string> conditionList2 = new List<string>();
                    string cond2 = "";
                    if(testCourse.MeasurementPointList[i].PointSeqNo != 0)
                    {
                        //serverIdで条件指定
                        conditionList2.Add(SearchCondition.Equal(COLUMN_SERVER_ID, testCourse.MeasurementPointList[i].PointSeqNo));
                    }
                    else
                    {
                        //rowidで条件指定
                        conditionList2.Add(SearchCondition.Equal(COLUMN_MASTER_ROWID, testCourse.MeasurementPointList[i].PointRowId));

                    }
                    cond2 = SearchCondition.JoinWitOrCondition(conditionList2);

                    // When several records match, the first one returned is used.
                    List<MeasurementPoint> measurementPointReferenceList = mMeasurementPointDatabase.GetDBMeasurementPoint(null, cond2);

                    if (measurementPointReferenceList.Count > 0)
                    {
                        testCourse.MeasurementPointList[i].Point = measurementPointReferenceList[0];
                    }
                    else
                    {

                        coursePointList.Remove(testCourse.MeasurementPointList[i]);
                    }
                }
                testCourse.MeasurementPointList = coursePointList;


            }

            return testCourseList;
        }


        /// <summary>
        /// saveTestCourseList runs UpdateDbTestCourse for each course and always returns true. It
        /// opens no transaction of its own.
        /// </summary>
        public bool saveTestCourseList(List<TestCourse> courses)
        {

            foreach (var course in courses)
            {
                mTestCourseDatabase.UpdateDbTestCourse(course);
            }
            return true;

        }

        /// <summary>
        /// addTestCourse always returns true. The course's RowId is set as a side effect of
        /// AddDbTestCourse.
        /// </summary>
        public bool addTestCourse(TestCourse course)
        {

            mTestCourseDatabase.AddDbTestCourse(course);

            return true;
        }

        //アップロードAPIの呼び出し
        public void UploadLocalData(LastUpdate lastUpdate, UserInformation userInformation, int userSeq)
        {

            //ローカルDBの更新データ選別
            var searchCondiion = "";
            // When a sync date exists, only this user's rows with upd_date later than that date
            // are selected. With no sync date the condition stays an empty string, so no user or
            // date filter is applied.
            if (!UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate))
            {
                searchCondiion = SearchCondition.JoinWithAndCondition(new List<string>()
                {
                    SearchCondition.Equal(COLUMN_USER_SEQ,userSeq),
                    SearchCondition.GreaterThanDate("upd_date",lastUpdate.ServerSynchronizeDate)
                });
            }

            var sortDescriptor = SortDescriptor.JoinWithOrderCondition("upd_date", true);

            // Replaces any list left from an earlier upload. If the new list is empty, SendProcess
            // sends nothing and reports success.
            mSendDataList = GetTestCourseList(sortDescriptor, searchCondiion);
            // SendProcess is async void, so this method returns before the upload is done. The
            // only completion signal is OnUploadLocalDataFinished.
            SendProcess(userInformation);
        }

        //ダウンロードAPIの呼び出し
        public void DownloadServerData(LastUpdate lastUpdate, UserInformation userInformation, int targetUserSeq)
        {
            Common.Log("同期日時以降のデータをサーバーから取得する処理");

            //送信するデータ整形
            string serverSynchronizeDate = "";

            // With no LastUpdate, an empty date string is sent; the two-argument overload sends
            // null instead.
            if (lastUpdate != null)
            {
                serverSynchronizeDate = lastUpdate.ServerSynchronizeDate;
            }

            // The handler removes itself before doing any work, so one call to DownloadServerData
            // reacts to only one OnTestCourseListFinished result.
            void handler(int status, string apiErrorCode, List<TestCourse> testCourseList)
            {

                mApiManager.OnTestCourseListFinished -= handler;

                if (status == mApiManager.SUCCESS)
                {
                    string newestUpdateDateString = "";
                    if (testCourseList.Count > 0)
                    {


                        // Points are resolved first, then each course's local rowid is looked up
                        // from its sequence number. This lets InsertOrUpdateTestCourseToLocalDb
                        // update existing rows instead of adding new ones; courses with no local
                        // match keep the RowId they arrived with.
                        testCourseList = GetMeasurementPointObject(testCourseList);
                        testCourseList = GetRowIdFromTestCourseSeq(testCourseList);
                        if (!SaveServerTestCourseList(testCourseList, targetUserSeq))
                        {

                            OnDownloadServerDataFinished(false, apiErrorCode, "");
                            return;
                        }
                        //サーバーの最新情報取得（同期日時の更新のため）
                        newestUpdateDateString = GetNewestUpdateDate(testCourseList);

                    }
                    else
                    {

                        Common.Log("サーバーの最新データなし");
                    }
                    // On success with no data, newestUpdateDateString is empty.
                    OnDownloadServerDataFinished(true, "", newestUpdateDateString);
                    return;
                }
                else
                {

                    Common.Log("同期日時以降のデータをサーバーから取得：失敗");
                    OnDownloadServerDataFinished(false, apiErrorCode, "");
                    return;
                }

            }
            mApiManager.OnTestCourseListFinished += handler;
            mApiManager.TestCourseListApi(userInformation, serverSynchronizeDate);
        }


        //受信したデータをローカルDBに登録する処理
        public bool SaveInputTestCourseList(List<TestCourse> testCourseList)
        {
            // An empty list returns true right away, without opening a transaction or touching the
            // saved sync date.
            if (testCourseList.Count == 0)
            {

                return true;
            }

            // All inserts and updates below share one transaction. It is always committed; the
            // sync date is saved only when at least one course changed.
            mTestCourseDatabase.Begin();
            int counter = 0;

            // Every course gets an upd_date string that sorts strictly after the previous one. The
            // loop waits until the clock string changes, so two courses handled in the same tick
            // still get distinct, increasing stamps.
            string beforeUpdateDate = UtilDate.GetGregorianUtcNowString();
            string updateDate;
            foreach (var testCourse in testCourseList)
            {
                do
                {
                    updateDate = UtilDate.GetGregorianUtcNowString();
                } while (updateDate.CompareTo(beforeUpdateDate) <= 0);
                testCourse.UpdateDate = updateDate;

                testCourse.UpdateDate = updateDate;

                // When the loop ends, beforeUpdateDate holds the stamp of the last course, which
                // is the largest one given out. That is the value saved as the sync date.
                beforeUpdateDate = testCourse.UpdateDate;

                // Courses are matched to existing rows by rowid only.
                string updateCondition = SearchCondition.Equal(COLUMN_MASTER_ROWID, testCourse.RowId);





                if (InsertOrUpdateTestCourseToLocalDb(testCourse, updateCondition))
                {
                    counter++;
                }
            }
            //1件以上のデータが更新されている場合、server_synchronize_dateを更新する
            if (counter > 0)
            {
                // The sync date is saved only if the commit succeeds. A failed commit returns
                // false and the stored date stays as it was.
                if (mTestCourseDatabase.Commit())
                {
                    var userInfo = mUserDBManager.GetLoginUserInformation();


                    if (mLastUpdateDBManager.SaveLastUpdate(userInfo.UserSeq, userInfo.UserSeq,
                        mLastUpdateDBManager.SERVER_TABLE_TEST_COURSE,
                        beforeUpdateDate, ""))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            // With no changes, the transaction is still committed to close it, and the result is
            // true.
            mTestCourseDatabase.Commit();
            return true;
        }


       //ローカルデータからTestCourse情報取得
        private List<TestCourse> GetTestCourseList(string sortDescriptor, string searchCondiion)
        {
            // GetTestCourseList differs from getTestCourseListAll. Admin courses match a measurer
            // by UserSeq and others by ServerID, with no rowid fallback. Points are looked up by
            // server_id only. The courses are not limited to the logged-in user unless the
            // condition does so.
            List<TestCourse> initParamsTestCourse = new List<TestCourse>();

            //測定者マスタ取得
            var measurerController = new MeasurerController();
            var measurerList = measurerController.GetMeasurer();

            //コースマスタ情報取得

            initParamsTestCourse = mTestCourseDatabase.GetDbTestCourse(searchCondiion, sortDescriptor);

            foreach (var testCourse in initParamsTestCourse)
            {
                bool isMeasurer = false;

                foreach (var measurer in measurerList)
                {
                    if (testCourse.AdminFlag != 0)
                    {
                        if (measurer.UserSeq == testCourse.MeasurerSeqNo)
                        {
                            isMeasurer = true;
                            testCourse.Measurer = measurer;
                            break;
                        }
                    }
                    else
                    {
                        if (measurer.ServerID == testCourse.MeasurerSeqNo)
                        {
                            isMeasurer = true;
                            testCourse.Measurer = measurer;
                            break;
                        }

                    }
                }
                if (!isMeasurer && testCourse.AdminFlag == 0)
                {
                    testCourse.MeasurerSeqNo = 0;
                    testCourse.MeasurerRowId = 0;
                }

                List<MeasurementPoint> measurementPointList = new List<MeasurementPoint>();

                List<TestCoursePoint> coursePointList = new List<TestCoursePoint>();

                // As in getTestCourseListAll, points are removed from a copy so the index loop
                // over the original stays correct.
                coursePointList = new List<TestCoursePoint>(testCourse.MeasurementPointList);

                for (int i = 0; i < testCourse.MeasurementPointList.Count; i++)
                {



                    // This overwrites the searchCondiion parameter. That is harmless because the
                    // course query has already used it.
                    searchCondiion = SearchCondition.Equal(COLUMN_SERVER_ID, testCourse.MeasurementPointList[i].PointSeqNo);



                    List<MeasurementPoint> measurementPointReferenceList = mMeasurementPointDatabase.GetDBMeasurementPoint(null, searchCondiion);

                    if (measurementPointReferenceList.Count > 0)
                    {
                        testCourse.MeasurementPointList[i].Point = measurementPointReferenceList[0];
                    }
                    else
                    {

                        coursePointList.Remove(testCourse.MeasurementPointList[i]);
                    }
                }
                testCourse.MeasurementPointList = coursePointList;


            }

            return initParamsTestCourse;
        }

        //ローカルDBに受信データを保存
        private bool SaveServerTestCourseList(List<TestCourse> testCourses, int targetUserSeq)
        {

            int counter = 0;
            foreach (TestCourse testCourse in testCourses)
            {

                string updateCondition = SearchCondition.Equal(COLUMN_MASTER_ROWID, testCourse.RowId);


                if (InsertOrUpdateTestCourseToLocalDb(testCourse, updateCondition))
                {
                    counter++;
                }
            }

            return true;
        }

        //受信データから最新更新日時を取得
        private string GetNewestUpdateDate(List<TestCourse> testCourses)
        {
            // The dates are compared as strings, so the stored format must sort in time order for
            // the largest string to be the latest date.
            string newestDate = UtilDate.GetGregorianMinValue();

            foreach (TestCourse testCourse in testCourses)
            {

                // This branch applies only when the starting minimum value is empty. In that case
                // the first course's date becomes the starting point.
                if (string.IsNullOrEmpty(newestDate))
                {

                    newestDate = testCourse.UpdateDate;
                }

                switch (testCourse.UpdateDate.CompareTo(newestDate))
                {

                    case 1:
                        newestDate = testCourse.UpdateDate;

                        break;
                    case -1:
                        break;

                    case 0:
                        break;

                }
            }

            return newestDate;
        }

        //ローカルDBに受信データを登録更新
        private bool InsertOrUpdateTestCourseToLocalDb(TestCourse testCourse, string updateCondition)
        {

            // Reading through GetTestCourseList means the stored course is compared after its
            // unmatched points have been dropped. The point count compared below is therefore the
            // filtered count.
            List<TestCourse> sameRowidList = GetTestCourseList(null, updateCondition);



            if (sameRowidList.Count > 0)
            {
                // Every stored field except upd_date is compared, so a course that differs only in
                // its date is treated as unchanged and returns false.
                bool isNotSameValue = false;

                if (testCourse.TestCourseSeqNo != sameRowidList[0].TestCourseSeqNo)
                {
                    isNotSameValue = true;
                }
                else if (testCourse.UserSeqNo != sameRowidList[0].UserSeqNo)
                {
                    isNotSameValue = true;

                }
                else if (testCourse.SendFlag != sameRowidList[0].SendFlag)
                {
                    isNotSameValue = true;
                }
                else if (testCourse.MeasurerSeqNo != sameRowidList[0].MeasurerSeqNo)
                {
                    isNotSameValue = true;
                }
                else if (testCourse.Name != sameRowidList[0].Name)
                {
                    isNotSameValue = true;
                }
                else if (testCourse.DisplayName != sameRowidList[0].DisplayName)
                {
                    isNotSameValue = true;
                }
                else if (testCourse.DeleteFlag != sameRowidList[0].DeleteFlag)
                {
                    isNotSameValue = true;
                }
                else if (testCourse.AdminFlag != sameRowidList[0].AdminFlag)
                {
                    isNotSameValue = true;
                }
                else if (testCourse.MeasurerRowId != sameRowidList[0].MeasurerRowId)
                {
                    isNotSameValue = true;
                }
                // Points are compared by position j on both sides. Point lists with the same
                // entries in a different order count as changed.
                if (testCourse.MeasurementPointList.Count != sameRowidList[0].MeasurementPointList.Count)
                {
                    isNotSameValue = true;
                }
                else
                {
                    for (int j = 0; j < testCourse.MeasurementPointList.Count; j++)
                    {

                        if (testCourse.MeasurementPointList[j].PointSeqNo != sameRowidList[0].MeasurementPointList[j].PointSeqNo)
                        {
                            isNotSameValue = true;
                        }
                        else if (testCourse.MeasurementPointList[j].Index != sameRowidList[0].MeasurementPointList[j].Index)
                        {
                            isNotSameValue = true;
                        }
                        else if (testCourse.MeasurementPointList[j].PointRowId != sameRowidList[0].MeasurementPointList[j].PointRowId)
                        {

                            isNotSameValue = true;
                        }

                    }
                }



                if (isNotSameValue)
                {

                    // true means a row was written. SaveInputTestCourseList counts these results
                    // to decide whether to save the sync date.
                    mTestCourseDatabase.UpdateDbTestCourse(testCourse);
                    return true;
                }

                return false;


            }
            else
            {

                // With no row for this rowid, the course is inserted and gets a new RowId from the
                // database.
                mTestCourseDatabase.AddDbTestCourse(testCourse);

                return true;
            }


        }

        //送信処理（データ送信⇒サーバー文送信可能になったらデータ受信⇒ローカルDB更新）
        private async void SendProcess(UserInformation userInformation)
        {
            // Each call sends at most SEND_MAX_COUNT courses, taken from the front of
            // mSendDataList. An empty list skips the API and reports success at once.
            if (mSendDataList.Count > 0)
            {
                //送信対象のデータを送信用リストにコピー
                //一度のリクエストで送信できるのはSEND_MAX_COUNT件
                List<TestCourse> sendList = new List<TestCourse>();
                foreach (TestCourse serverTestCourse in mSendDataList)
                {
                    sendList.Add(serverTestCourse);
                    if (sendList.Count >= SEND_MAX_COUNT)
                    {
                        break;
                    }
                }

                // The handler removes itself on the first result, so each batch registers a fresh
                // handler and a result is handled only once.
                void handler(int status, string apiErrorCode, List<int> value)
                {
                    mApiManager.OnExecTestCourseFinished -= handler;
                    if (status == mApiManager.SUCCESS)
                    {
                        ReceiveProcess(sendList, value, userInformation);

                    }
                    else
                    {
                        OnUploadLocalDataFinished(false, apiErrorCode);
                    }
                }


                mApiManager.OnExecTestCourseFinished += handler;

                // The IDs assigned by the server arrive through the OnExecTestCourseFinished
                // handler, not through the awaited call.
                await mApiManager.ExecTestCourseApi(userInformation, sendList);

                return;
            }
            OnUploadLocalDataFinished(true, "");
        }


        //送信完了時に採番されたIDを取得する処理
        private void ReceiveProcess(List<TestCourse> sendList, List<int> receiveIdList, UserInformation userInformation)
        {

            // receiveIdList is read by position: the j-th ID becomes the sequence number of the
            // j-th course sent. If the list is shorter than sendList, indexing throws.
            // UpdateDbTestCourse then rewrites the point rows with the new course_master_seq.
            for (int j = 0; j < sendList.Count; j++)
            {
                TestCourse sended = sendList[j];
                sended.TestCourseSeqNo = receiveIdList[j];

                mTestCourseDatabase.UpdateDbTestCourse(sended);
            }

            for (int i = 0; i < sendList.Count; i++)
            {
                // Courses are removed by reference. Only the objects in this batch leave
                // mSendDataList.
                mSendDataList.Remove(sendList[i]);

            }


            //送信するデータが残っている場合は送信処理
            if (mSendDataList.Count > 0)
            {
                // The next batch starts here, so a 250-course upload runs three send and receive
                // rounds before the final event fires.
                SendProcess(userInformation);

            }
            else
            {

                //送信完了
                OnUploadLocalDataFinished(true, "");

            }
        }
        //ダウンロードAPIの呼び出し
        public void DownloadServerData(LastUpdate lastUpdate, UserInformation userInfo)
        {
            // This overload takes the user sequence from userInfo. It skips
            // GetMeasurementPointObject and GetRowIdFromTestCourseSeq, so courses are saved using
            // the RowId received from the server.
            Common.Log("同期日時以降のデータをサーバーから取得する処理");

            //送信するデータ整形
            string serverSynchronizeDate = null;

            if (lastUpdate != null)
            {
                serverSynchronizeDate = lastUpdate.ServerSynchronizeDate;
            }

            void handler(int status, string apiErrorCode, List<TestCourse> testCourseList)
            {

                mApiManager.OnTestCourseListFinished -= handler;

                if (status == mApiManager.SUCCESS)
                {
                    string newestUpdateDateString = "";
                    if (testCourseList.Count > 0)
                    {
                        Common.Log("サーバーの更新あり。データ取得成功");


                        // apiErrorCode is passed through only when the API call itself fails; a
                        // local save failure reports an empty code.
                        if (!SaveServerTestCourseList(testCourseList, userInfo.UserSeq))
                        {

                            OnDownloadServerDataFinished(false, "", "");
                            return;
                        }
                        Common.Log("サーバーのデータをローカルDBに更新");
                        //サーバーの最新情報取得（同期日時の更新のため）
                        newestUpdateDateString = GetNewestUpdateDate(testCourseList);

                    }
                    else
                    {

                        Common.Log("サーバーの最新データなし");
                    }
                    OnDownloadServerDataFinished(true, "", newestUpdateDateString);
                    return;
                }
                else
                {
                    Common.Log("同期日時以降のデータをサーバーから取得：失敗");
                    OnDownloadServerDataFinished(false, apiErrorCode, "");
                    return;
                }
            }

            mApiManager.OnTestCourseListFinished += handler;
            mApiManager.TestCourseListApi(userInfo, serverSynchronizeDate);
        }

        /// <summary>
        /// GetMeasurementPointObject attaches the measurement point record to each course point by
        /// server_id, using MeasurementPointDatabaseManager. Points with no match are dropped. The
        /// copy is needed because removing items from a list during a foreach over that same list
        /// throws InvalidOperationException.
        /// </summary>
        private List<TestCourse> GetMeasurementPointObject(List<TestCourse> courses)
        {
            foreach (var course in courses)
            {
                //コースの測定点正常取得されているか判定
                List<TestCoursePoint> coursePointList = new List<TestCoursePoint>();

                coursePointList = new List<TestCoursePoint>(course.MeasurementPointList);


                foreach (var coursePoint in course.MeasurementPointList)
                {
                    //コースの測定点情報取得
                    string searchCondition =
                        SearchCondition.JoinWithAndCondition(new List<string>
                        {
                            SearchCondition.Equal(COLUMN_SERVER_ID, coursePoint.PointSeqNo)
                        });

                    List<MeasurementPoint> measurementPointList = mMeasurementPointDataManager.GetMeasurementPoint(null, searchCondition);


                    if (measurementPointList.Count > 0)
                    {
                        coursePoint.Point = measurementPointList[0];

                    }
                    else
                    {

                        coursePointList.Remove(coursePoint);
                    }

                }
                course.MeasurementPointList = coursePointList;

            }

            return courses;
        }

        /// <summary>
        /// GetRowIdFromTestCourseSeq gives each received course the rowid of the first local course
        /// with the same course_seq. Courses with no local match keep their RowId, so a course
        /// arriving with seq 0 takes the rowid of the first local course whose course_seq is 0.
        /// </summary>
        private List<TestCourse> GetRowIdFromTestCourseSeq(List<TestCourse> courses)
        {
            foreach (TestCourse course in courses)
            {
                string searchCondition = SearchCondition.JoinWithAndCondition(new List<string>()
                {
                    SearchCondition.Equal(COLUMN_COURSE_SEQ,course.TestCourseSeqNo)
                });

                // The lookup goes through GetTestCourseList, which also loads measurers and points
                // that only the RowId step below uses.
                List<TestCourse> testCourseList = GetTestCourseList(null, searchCondition);
                if (testCourseList.Count != 0)
                {
                    course.RowId = testCourseList[0].RowId;
                }


            }
            return courses;
        }
    }
}

/*
 * Coordinates test courses between the local database, the server and the measuring device.
 * SynchronizeDBRequest starts a server sync, updateTestCourseList validates edited courses and
 * their points and saves them, and SendToDevice hands the courses marked for sending to the
 * CommunicateController. Results arrive through the two delegate interfaces this class implements,
 * and OnTestCourseSetResult, OnDisconnected and OnDatabaseSynchronizeFinished forward them to the
 * TestCourseControllerDelegate held in Delegate. Delegate must be set before a sync is requested,
 * because SynchronizeDBRequest can call it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LumitesterSC
{
    class TestCourseController : CommunicateController.CommunicateControllerDeligate, ServerDataSynchronize.ServerDataSyncDelegate
    {
        public readonly int TEST_COURSE_POINT_MAX = 200;
        public readonly int TEST_COURSE_MAX = 100;
        /// <summary>
        /// SendToDevice refuses more than 20 courses, and updateTestCourseList refuses more than
        /// 200 distinct points taken from courses whose SendFlag is on.
        /// </summary>
        public readonly int TEST_COURSE_SET_TO_SMART_NUM = 20;
        public readonly int MEASUREMENT_POINT_SET_TO_SMART_NUM = 200;

        public readonly int ERROR_PLAN_NAME = 1;
        public readonly int ERROR_INPUT_VALUE = 2;
        public readonly int ERROR_POINT_NUM_OVER = 3;
        public readonly int ERROR_OTHER = 4;
        /// <summary>
        /// Never assigned, so it holds 0.
        /// </summary>
        public readonly int ERROR_NONE;

        /// <summary>
        /// Values compared with TestCourse.DeleteFlag and TestCourse.SendFlag.
        /// </summary>
        public const int DELETE_FLAG_ON = 1;
        public const int SEND_FLAG_ON = 1;

        /// <summary>
        /// Receives the forwarded results. SynchronizeDBRequest calls it without a null check, so
        /// it must be set before that call.
        /// </summary>
        public TestCourseControllerDelegate Delegate;

        private TestCourseDatabaseManager mTestCourseDbManager;
        private CommunicateController mCommunicateController;
        private ServerDataSynchronize mServerDataSync;
        private MeasurementPointController mPointController;

        /// <summary>
        /// Callbacks the owner implements to learn about send results, disconnection and the end of
        /// a server sync.
        /// </summary>
        public interface TestCourseControllerDelegate
        {
            void OnCommunicationSuccess();
            void OnCommunicationFailed();
            void OnDisconnected();
            void OnDatabaseSynchronizeFinished(bool result, string errorMessage);
        }


        public TestCourseController()
        {
            mTestCourseDbManager = new TestCourseDatabaseManager();
            mCommunicateController = CommunicateController.SharedManager();
            mServerDataSync = new ServerDataSynchronize();
            mPointController = new MeasurementPointController();
        }

        /// <summary>
        /// データベースのデータをサーバと同期する
        /// </summary>
        public void SynchronizeDBRequest()
        {
            // Offline or guest sessions skip the server and report success with an empty message
            // at once, on the caller's thread.
            if (!UtilNetwork.IsNetworkConnected() || AppPreferences.IsGuestUser())
            {
                Delegate.OnDatabaseSynchronizeFinished(true, "");
                return;
            }
            
            // Set before the request so that the sync result reaches OnDatabaseSynchronizeFinished
            // in this class; the request ORs the measurer, measurement point and test course flags
            // into one byte mask.
            mServerDataSync.Delegate = this;

            //サーバと同期する
            mServerDataSync.SyncRequest((byte)(mServerDataSync.DB_MEASURER | mServerDataSync.DB_MEASUREMENT_POINT | mServerDataSync.DB_TEST_COURSE));
        }

        /// <summary>
        /// テストコースの一覧を返す
        /// </summary>
        /// <returns></returns>
        public List<TestCourse> GetTestCourseListAll()
        {
            return mTestCourseDbManager.getTestCourseListAll();
        }

        /// <summary>
        /// デバイスに計測プランの送信
        /// </summary>
        /// <param name="courses">送信するテストコースのリスト</param>
        /// <returns>デバイスとの接続エラーがない場合はtrue、ある場合はfalse</returns>
        public bool SendToDevice(List<TestCourse> courses)
        {
            List<MeasurementPoint> measurementPoints = new List<MeasurementPoint>();
            List<TestCourse> sendCourses = new List<TestCourse>();

            // 設定数チェック
            if (TEST_COURSE_SET_TO_SMART_NUM < courses.Count)
            {
                // The count covers every course passed in, deleted or unsent ones included, so 21
                // courses return false before any filtering.
                return false;
            }

            // Only courses that are not deleted and have SendFlag on are sent, and their points
            // are gathered without repeats, matched by RowID.
            foreach (TestCourse course in courses)
            {
                // 削除フラグが立っていないもののみ設定する
                if (course.DeleteFlag != DELETE_FLAG_ON && course.SendFlag == SEND_FLAG_ON)
                {
                    sendCourses.Add(course);

                    for (int pointIndex = 0; pointIndex < course.MeasurementPointList.Count; pointIndex++)
                    {
                        // 受け渡すポイントリストに既に存在しているポイントをチェックする
                        int setPointIdx = 0;
                        // The inner loop leaves setPointIdx equal to Count when no point with the
                        // same RowID is found. For courses with points 5,7 and 7,9 the list
                        // becomes 5,7,9.
                        for (setPointIdx = 0; setPointIdx < measurementPoints.Count; setPointIdx++)
                        {
                            // IDが同じだったらbreak
                            if (measurementPoints[setPointIdx].RowID == course.MeasurementPointList[pointIndex].Point.RowID)
                            {
                                break;
                            }
                        }

                        // リストにポイントが無かった場合は追加する
                        if (measurementPoints.Count <= setPointIdx)
                        {
                            measurementPoints.Add(course.MeasurementPointList[pointIndex].Point);
                        }
                    }
                }
            }

            // 送信するデータがない場合は送信しない
            if (measurementPoints.Count == 0)
            {
                // With no points nothing is sent and the method returns false; this also covers
                // the case where no course qualified.
                return false;
            }

            // Routes the communicate controller's callbacks to this instance so that the outcome
            // arrives in OnTestCourseSetResult; returning true only means the request was issued.
            mCommunicateController.communicateControllerDelegate = this;

            // デバイスに送信する
            mCommunicateController.ReqTestCourseSet(measurementPoints, sendCourses);

            return true;
        }

        /// <summary>
        /// テストコースの変更をデータベースに反映する
        /// </summary>
        /// <param name="testCourseList"></param>
        /// <returns></returns>
        public string updateTestCourseList(List<TestCourse> testCourseList)
        {
            // Returns an empty string when everything was saved, otherwise a message for the user,
            // and stops at the first problem. oldPointList gathers each distinct point of the
            // non-deleted courses, matched through IndexOfPointList, and is saved in full.
            // newPointList holds the distinct points of courses whose SendFlag is on and only
            // feeds the 200-point check.
            List<MeasurementPoint> oldPointList = new List<MeasurementPoint>();
            List<MeasurementPoint> newPointList = new List<MeasurementPoint>();
            List<String> nameList = new List<String>();
            List<TestCourse> newTestCourseList = new List<TestCourse>();

            // 編集対象のポイントリストを取得
            foreach (TestCourse course in testCourseList)
            {
                if (course.DeleteFlag == 0)
                {
                    foreach (TestCoursePoint editPoint in course.MeasurementPointList)
                    {
                        // A point's DisplayName is checked only the first time the point is met;
                        // an empty one returns the course name, the point's Point value and
                        // WD_ERR_31 on separate lines.
                        if (IndexOfPointList(oldPointList, editPoint.Point) == -1)
                        {
                            // 表示名が入力されていない場合はエラーを表示し、画面戻す
                            if (string.IsNullOrEmpty(editPoint.Point.DisplayName))
                            {
                                return course.Name + System.Environment.NewLine + editPoint.Point.Point + System.Environment.NewLine + System.Environment.NewLine + Common.GetResource("WD_ERR_31");
                            }
                            oldPointList.Add(editPoint.Point);
                            // 送信済のポイントの場合は、リストに送信済フラグを立てて積む
                            if (course.SendFlag == SEND_FLAG_ON)
                            {
                                newPointList.Add(editPoint.Point);
                            }
                        }
                        else
                        {
                            // 送信済のポイントの場合は、リストに送信済フラグを立てて積む
                            if (IndexOfPointList(newPointList, editPoint.Point) == -1 && course.SendFlag == SEND_FLAG_ON)
                            {
                                // A point first met in an unsent course is added here once a
                                // sending course also uses it.
                                newPointList.Add(editPoint.Point);
                            }
                        }
                    }
                }
            }

            // 送信ポイント数チェック
            if (newPointList.Count != 0 && MEASUREMENT_POINT_SET_TO_SMART_NUM < newPointList.Count)
            {
                // More than 200 distinct sending points returns WD_ERR_35 before any course is
                // checked or anything is saved.
                return Common.GetResource("WD_ERR_35");
            }

            // 計測プラン
            foreach (TestCourse course in testCourseList)
            {
                // Courses are validated in list order and the first failure returns. A course with
                // an empty Name takes its DisplayName, and that change to the caller's object
                // stays even if a later course fails.
                if (course.DeleteFlag == 0)
                {
                    // 表示名が入力されていない場合はエラーを表示し、画面戻す
                    if (string.IsNullOrEmpty(course.DisplayName))
                    {
                        return course.Name + System.Environment.NewLine + Common.GetResource("WD_ERR_31");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(course.Name))
                        {
                            course.Name = course.DisplayName;
                        }
                    }
                    // 計測者が選択されていない場合はエラーを表示し、画面戻す
                    if (course.MeasurerRowId == -1)
                    {
                        // A MeasurerRowId of -1 and an empty point list both return the course
                        // name with WD_ERR_31.
                        return course.Name + System.Environment.NewLine + Common.GetResource("WD_ERR_31");
                    }
                    if (course.MeasurementPointList.Count == 0)
                    {
                        return course.Name + System.Environment.NewLine + Common.GetResource("WD_ERR_31");
                    }
                    // 同じ名称のテストコースは登録しない
                    if (!nameList.Contains(course.Name))
                    {
                        // Names must be unique among non-deleted courses. If two courses both have
                        // an empty Name and the DisplayName Line A, the second returns Line A with
                        // WD_ERR_34.
                        nameList.Add(course.Name);
                    }
                    else
                    {
                        return course.Name + System.Environment.NewLine + Common.GetResource("WD_ERR_34");
                    }

   
                    newTestCourseList.Add(course);
                }
                // 削除フラグが立っているものはそのままリストに積む
                else
                {
                    // Deleted courses skip every check but are still passed to
                    // SaveInputTestCourseList.
                    newTestCourseList.Add(course);
                }
            }

            // Points are saved first; if that save fails the && skips saving the courses, and
            // either failure returns WD_ERR_18.
            if (mPointController.SaveMeasurementPoint(oldPointList) && mTestCourseDbManager.SaveInputTestCourseList(newTestCourseList))
            {
                return "";
            }
            else
            {
                // エラー内容が取得できていない
                return Common.GetResource("WD_ERR_18");
            }
        }

        /// <summary>
        /// 装置のファームウェアバージョンを取得する
        /// </summary>
        /// <returns></returns>
        public int GetFwVersion()
        {
            return mCommunicateController.GetMcuFwVersion();
        }

        /// <summary>
        /// 装置が接続されているかどうかを返す
        /// </summary>
        /// <returns></returns>
        public bool IsDeviceConnected()
        {
            return mCommunicateController.IsDeviceConnected();
        }


        #region  privateメソッド
        /// <summary>
        /// Returns the index of the first point that matches by ServerID when the searched point
        /// has a nonzero ServerID, otherwise by RowID, or -1 when nothing matches. For example,
        /// ServerID 0 and RowID 12 searched against rows 3 and 12 gives 1. A list entry with
        /// ServerID 0 never matches a point that has a ServerID.
        /// </summary>
        private int IndexOfPointList(List<MeasurementPoint> pointList, MeasurementPoint measurementPoint)
        {
            int indexOf = -1;

            if (measurementPoint.ServerID != 0)
            {
                for (int idx = 0; idx < pointList.Count; idx++)
                {
                    if (pointList[idx].ServerID == measurementPoint.ServerID)
                    {
                        indexOf = idx;
                        break;
                    }
                }
            }
            else
            {
                for (int idx = 0; idx < pointList.Count; idx++)
                {
                    if (pointList[idx].RowID == measurementPoint.RowID)
                    {
                        indexOf = idx;
                        break;
                    }
                }
            }

            return indexOf;
        }

        /// <summary>
        /// Only checks that Delegate is set.
        /// </summary>
        public bool CheckDelegateMethodIsImplemented()
        {
            if (this.Delegate == null)
            {
                return false;
            }

            return true;
        }
        #endregion  privateメソッド

        //==================================================================
        // CommunicateController.CommunicateControllerDelegateメソッド
        //==================================================================
        public void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion)
        {
        }

        /// <summary>
        /// This handler and the other empty ones do nothing here; of the communicate controller
        /// callbacks, this class acts only on OnDisconnected and OnTestCourseSetResult.
        /// </summary>
        public void OnSettingSelfTestStartSeqFinished(int result, int countdown)
        {
        }

        public void OnSettingSelfTestResult(bool isSelfTestOk)
        {
        }

        public void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown)
        {
        }

        public void OnNotificationCoverStatusChanged(bool isCoverOpen)
        {
        }

        public void OnNotificationDeviceDetectChanged(bool isDeviceDetect)
        {
        }

        public void OnSettingTempratureCompensationSeqFinished(int result, bool isTemperatureCompensation)
        {
        }

        /// <summary>
        /// ボタン設定変更シーケンス実行時受信コールバック
        /// </summary>
        /// <param name="result">結果</param>
        /// <param name="isEcoMode">エコモード有効無効</param>
        /// <param name="contrastParameter">ディスプレイコントラスト</param>
        /// <param name="capacitanceSensitiveLevel">静電感度</param>
        public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel)
        {
        }

        /// <summary>
        /// 日時設定変更シーケンス実行時受信コールバック
        /// </summary>
        /// <param name="result">結果</param>
        /// <param name="isDateDisplay">表示ピップ有無</param>
        /// <param name="displayFormat">日時の表記XXX</param>
        public void OnSettingDateTimeSeqFinished(int result, bool isDateDisplay, int displayFormat)
        {
        }

        public void OnMeasurementDataEraseSeqFinished(int result)
        {
        }

        /// <summary>
        /// 過去計測データ件数取得シーケンス実行時受信コールバック
        /// </summary>
        /// <param name="result">結果</param>
        /// <param name="pastDataCount">デバイスに保存されている過去計測データの件数</param>
        public void OnPastDataCountSeqFinished(int result, int pastDataCount)
        {
        }

        /// <summary>
        /// 計測開始シーケンス実行時受信コールバック
        /// </summary>
        /// <param name="result">結果</param>
        /// <param name="measureCountdown">タイマー残り時間</param>
        public void OnMeasureStartSeqFinished(int result, int measureCountdown)
        {
        }

        /// <summary>
        /// 計測終了レスポンス
        /// </summary>
        /// <param name="measurementData">計測データ</param>
        public void OnMeasureActionFinished(MeasurementData measurementData)
        {
        }

        public void OnMcuFwUpdateInProgress(int result)
        {
        }

        public void OnMcuFwUpdatePreparationResult(int result, bool isPreparationOk)
        {
        }

        /// <summary>
        /// 計測データ同期開始指示レスポンス受信処理
        /// </summary>
        /// <param name="result">結果</param>
        /// <param name="pastDataCount">デバイスで保存されている過去データ件数</param>
        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
        {
        }

        /// <summary>
        /// データ同期途中のデータ受信処理
        /// </summary>
        /// <param name="pastData">過去計測データ</param>
        public void OnDataSynchronizationDataReceived(MeasurementData pastData)
        {
        }

        /// <summary>
        /// データ同期中断完了処理
        /// </summary>
        public void OnDataSynchronizationErrorFinished()
        {
        }

        public void OnNotificationErrorOccurred(int error)
        {
        }

        public void OnDisconnected()
        {
            // Forwarded only when Delegate is set; otherwise the disconnection is dropped.
            if (this.Delegate != null)
            {
                this.Delegate.OnDisconnected();
            }
        }

        public void OnNotificationCoverWatchEnded()
        {
        }

        public void OnNotificationDeviceWatchEnded()
        {
        }

        public void OnNotificationMeasureCanceled()
        {
        }

        public void OnTestCourseSetResult(int result)
        {
            // Any result other than Consts.COMMUNICATION_RESULT_OK counts as a failure; with no
            // Delegate the result is dropped.
            if (result == Consts.COMMUNICATION_RESULT_OK)
            {
                if (this.Delegate != null)
                {
                    Delegate.OnCommunicationSuccess();
                }
            }
            else
            {
                if (this.Delegate != null)
                {
                    Delegate.OnCommunicationFailed();
                }
            }
        }

        //==================================================================
        // ServerDataSynchronize.ServerDataSyncDelegateメソッド
        //==================================================================
        public void OnDatabaseSynchronizeFinished(bool result, string apiErrorCode)
        {
            // On success the API code is forwarded unchanged in place of the message.
            if (result)
            {
                if (this.CheckDelegateMethodIsImplemented())
                {
                    this.Delegate.OnDatabaseSynchronizeFinished(result, apiErrorCode);
                }
            }
            else
            {
                // On failure the API code is turned into text, and if that text is empty the
                // generic WD_ERR_18 is sent instead.
                var errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);

                if (errorMessage.Length > 0)
                {
                    if (this.CheckDelegateMethodIsImplemented())
                    {
                        this.Delegate.OnDatabaseSynchronizeFinished(result, errorMessage);
                    }
                }
                else
                {
                    if (this.CheckDelegateMethodIsImplemented())
                    {
                        this.Delegate.OnDatabaseSynchronizeFinished(result, Common.GetResource("WD_ERR_18"));
                    }
                }
            }
        }
    }
}

/*
 * Synchronizes the local database with the server for the data kinds chosen by a bit mask, working
 * through one kind at a time and reporting the outcome to a delegate. SyncRequest stores the mask.
 * DoSyncProcess walks the targets in a fixed order, skips the ones not requested and starts the
 * step sequence for the first requested one. DoDataSyncSeq then reads the last-update record,
 * downloads server data and saves the received date, repeating while the server keeps returning a
 * date. Steps are queued on the thread pool, and manager completions arrive through self-removing
 * handlers. OnDataSyncSeqFinished moves to the next target, or to END on failure, where the
 * delegate is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LumitesterSC
{
    /// <summary>
    /// サーバーとデータ同期
    /// </summary>
    class ServerDataSynchronizeForMigrationVer1ToVer2
    {
        /// <summary>
        /// Creates every database manager the steps use. mSyncSeq starts at -1, which matches no
        /// step label. The group user list starts empty, so GetTargetUserSeq falls back to the
        /// login user when no group user sync has run.
        /// </summary>
        public ServerDataSynchronizeForMigrationVer1ToVer2()
        {
            mUserDB = new UserDatabase();
            mMeasurerDB = new MeasurerDatabase();

            mUserDBManager = new UserInformationDatabaseManager();
            mLastUpdateDBManager = new LastUpdateDatabaseManager();
            mMeasurerDBManager = new MeasurerDatabaseManager();
            mPointDBManager = new MeasurementPointDatabaseManager();
            mMeasureDataDBManager = new MeasurementDataDatabaseManager();
            mNoticeDBManager = new NoticeDatabaseManager();
            mGroupUserDBManager = new GroupUserDatabaseManager();
            mTestCourseDBManager = new TestCourseDatabaseManager();
            mGroupUserList = new List<GroupUser>();
            mUserIndex = 0;
            mSyncSeq = -1;
            mApiManager = ApiManager.SharedManager();
            mReceiveDataLastUpdateDate = string.Empty;
        }

        //====================================================================================
        // 定数
        //====================================================================================
        public readonly byte DB_USER                = 0x01;
        /// <summary>
        /// Bit flags for SyncRequest, together with DB_USER above, combined with a bitwise OR.
        /// DoSyncProcess tests them in target order rather than bit order, so DB_GROUP_USER (0x20)
        /// is tested third, before the point (0x04) and data (0x08) bits.
        /// </summary>
        public readonly byte DB_MEASURER            = 0x02;
        public readonly byte DB_MEASUREMENT_POINT   = 0x04;
        public readonly byte DB_MEASUREMENT_DATA    = 0x08;
        public readonly byte DB_NOTICE              = 0x10;
        public readonly byte DB_GROUP_USER          = 0x20;
        public readonly byte DB_TEST_COURSE         = 0x40;

        /// <summary>
        /// Target numbers walked by mSyncTarget: USER_INFORMATION is 1 and each member counts up
        /// from it, so END is 8. DoSyncProcess uses the literals 1 to 7 as case labels, while the
        /// other switches compare against these members. The member order must therefore stay
        /// aligned with those labels, or a target would be gated by another target's bit.
        /// </summary>
        private enum SynchronizeTarget
        {
            USER_INFORMATION = 1,
            MEASURER,
            GROUP_USER,
            MEASUREMENT_POINT,
            MEASUREMENT_DATA,
            NOTICE,
            TEST_COURSE,
            END,
        }

        // デリゲート
        public interface ServerDataSyncDelegate
        {
            /// <summary>
            /// Called at END with the result and API error code of the target that finished last,
            /// which is the failing one when a target fails.
            /// </summary>
            void OnDatabaseSynchronizeFinished(bool result, string apiErrorCode);
        }

        /// <summary>
        /// Step numbers for DoDataSyncSeq. A normal pass runs CHECK_LOCAL_UPDATE,
        /// CHECK_SERVER_UPDATE, GET_SERVER_DATA and then UPDATE_SYNC_DATE. Group users instead
        /// start at GET_GROUP_USER, and notices start at GET_SERVER_DATA.
        /// </summary>
        const int SEQ_GET_GROUP_USER = 0;
        const int SEQ_CHECK_LOCAL_UPDATE = 1;
        const int SEQ_SEND_LOCAL_DATA = 2;
        const int SEQ_CHECK_SERVER_UPDATE = 3;
        const int SEQ_GET_SERVER_DATA = 4;
        const int SEQ_UPDATE_SYNC_DATE = 5;
        const int SEQ_DATA_SYNC_FINISHED = 6;

        /// <summary>
        /// Bit values for mUpdateCheck, where BOTH_UPDATED equals LOCAL_UPDATED | SERVER_UPDATED.
        /// SEQ_UPDATE_SYNC_DATE tests only the LOCAL_UPDATED bit.
        /// </summary>
        const byte UPDATE_NONE = 0;
        const byte LOCAL_UPDATED = 1;
        const byte SERVER_UPDATED = 2;
        const byte BOTH_UPDATED = 3;

        /// <summary>
        /// Zero marks a missing id. updatePointRowId selects points whose server_id is above it and
        /// measurement data whose point_id equals it.
        /// </summary>
        const int POINT_ROW_ID_EMPTY_VALUE = 0;

        // DB Manager
        private UserDatabase mUserDB = null;
        private UserInformationDatabaseManager mUserDBManager = null;
        private MeasurerDatabase mMeasurerDB = null;
        private MeasurerDatabaseManager mMeasurerDBManager = null;
        private MeasurementPointDatabaseManager mPointDBManager = null;
        private GroupUserDatabaseManager mGroupUserDBManager = null;
        private MeasurementDataDatabaseManager mMeasureDataDBManager = null;
        private NoticeDatabaseManager mNoticeDBManager = null;
        private LastUpdateDatabaseManager mLastUpdateDBManager = null;
        /// <summary>
        /// Last-update record for the current target and user. It is reloaded at
        /// SEQ_CHECK_SERVER_UPDATE, or at SEQ_GET_SERVER_DATA for notices, and is handed to the
        /// download call. It stays null for user information, because that path never loads it.
        /// </summary>
        private LastUpdate mLocalDBLastUpdate;
        private TestCourseDatabaseManager mTestCourseDBManager = null;


        // ユーザー情報
        UserInformation mLoginUserInfo = null;

        // API Manager
        private ApiManager mApiManager = null;

        // 定義
        private string mReceiveDataLastUpdateDate;  // サーバー受け取りデータの中で最大のもの
        /// <summary>
        /// Current step, one of the SEQ_ constants, written by the Req methods and by
        /// ContinueNextSeq.
        /// </summary>
        private int mSyncSeq;
        /// <summary>
        /// Current target as a SynchronizeTarget value: 1 to 7 select a data kind and 8 reports to
        /// the delegate.
        /// </summary>
        private int mSyncTarget;
        /// <summary>
        /// Mask of DB_ flags given to SyncRequest; it is only read afterwards, so it governs the
        /// whole run.
        /// </summary>
        private byte mRequest;
        /// <summary>
        /// Outcome and error code of the most recently finished target, passed to the delegate at
        /// END.
        /// </summary>
        private bool mResult;
        private string mApiErrorCode;
        /// <summary>
        /// Completion events raised by the upload and download helpers; DoDataSyncSeq consumes them
        /// through handlers that subscribe for a single call.
        /// </summary>
        private event Action<bool, string> OnUploadLocalDataFinished;
        private event Action<bool, string> OnDownloadServerDataFinished;
        /// <summary>
        /// Users fetched by the group user target; for measurement points and data, mUserIndex
        /// walks through this list one pass per user.
        /// </summary>
        private List<GroupUser> mGroupUserList;
        private int mUserIndex;
        /// <summary>
        /// Flags built from the UPDATE_ constants and read by SEQ_UPDATE_SYNC_DATE when it decides
        /// whether to save the sync date.
        /// </summary>
        private byte mUpdateCheck;
        /// <summary>
        /// Set when a measurement point pass received data, so that updatePointRowId runs once
        /// after paging for that user ends.
        /// </summary>
        private bool mIsDownloadPointData;
        /// <summary>
        /// Receives the final callback. It must be assigned before SyncRequest, because reaching
        /// END calls it directly and a null value throws NullReferenceException.
        /// </summary>
        public ServerDataSyncDelegate Delegate;

        #region Public
        //----------------------------------------------------------------------
        //
        //  Public
        //
        //----------------------------------------------------------------------
        public void SyncRequest(byte request)
        {
            // Example: DB_MEASUREMENT_POINT | DB_MEASUREMENT_DATA (0x0C) skips targets 1 to 3 and
            // starts with measurement points. The result arrives later through Delegate, possibly
            // on a thread-pool thread.
            mRequest = request;
            SyncStart();
        }
        #endregion Public

        #region Private
        //----------------------------------------------------------------------
        //
        //  Private
        //
        //----------------------------------------------------------------------
        private void SyncStart()
        {
            // Restarts the walk at the first target and loads the login user once; every step and
            // every target of the run reads mLoginUserInfo.
            mSyncTarget = 1;
            mLoginUserInfo = mUserDBManager.GetLoginUserInformation();
            DoSyncProcess();
        }

        /// <summary>
        /// Skips targets whose bit is clear in mRequest, starts the first requested one and then
        /// returns. The finishing step re-enters this method through OnDataSyncSeqFinished with
        /// mSyncTarget already advanced. With a mask of 0, a single call runs straight through to
        /// END.
        /// </summary>
        private void DoSyncProcess()
        {
            bool finished = false;
            while (finished == false)
            {
                switch (mSyncTarget)
                {
                    case 1:
                        if (!((mRequest & DB_USER) == DB_USER))
                        {
                            mSyncTarget += 1;
                        }
                        else
                        {
                            //===============================================================
                            // ユーザー情報
                            //===============================================================
                            Common.Log("--------------- ユーザ情報同期スタート ---------------");

                            ReqUserInformationSync();
                            // The loop stops here because the started target continues
                            // asynchronously and calls back into this method when it finishes.
                            finished = true;
                        }

                        break;

                    case 2:
                        if (!((mRequest & DB_MEASURER) == DB_MEASURER))
                        {
                            mSyncTarget += 1;
                        }
                        else
                        {
                            //===============================================================
                            // 測定者
                            //===============================================================
                            Common.Log("--------------- 測定者同期スタート ---------------");

                            ReqMeasurerSync();
                            finished = true;
                        }

                        break;

                    case 3:
                        // Running the group user target third fills mGroupUserList before targets
                        // 4 and 5 iterate over group users, provided both bits are requested
                        // together.
                        if (!((mRequest & DB_GROUP_USER) == DB_GROUP_USER))
                        {
                            mSyncTarget += 1;
                        }
                        else
                        {
                            //===============================================================
                            // グループユーザー情報
                            //===============================================================
                            Common.Log("--------------- グループユーザー情報取得スタート ---------------");

                            ReqGroupUserSync();
                            finished = true;
                        }

                        break;

                    case 4:
                        if (!((mRequest & DB_MEASUREMENT_POINT) == DB_MEASUREMENT_POINT))
                        {
                            mSyncTarget += 1;
                        }
                        else
                        {
                            //===============================================================
                            // 測定対象
                            //===============================================================
                            Common.Log("--------------- 測定対象同期スタート ---------------");

                            ReqMeasurementPointSync();
                            finished = true;
                        }

                        break;

                    case 5:
                        if (!((mRequest & DB_MEASUREMENT_DATA) == DB_MEASUREMENT_DATA))
                        {
                            mSyncTarget += 1;
                        }
                        else
                        {
                            //===============================================================
                            // 測定結果
                            //===============================================================
                            Common.Log("--------------- 測定結果同期スタート ---------------");

                            ReqMeasurementDataSync();
                            finished = true;
                        }

                        break;

                    case 6:
                        if (!((mRequest & DB_NOTICE) == DB_NOTICE))
                        {
                            mSyncTarget += 1;
                        }
                        else
                        {
                            //===============================================================
                            // お知らせ
                            //===============================================================
                            Common.Log("--------------- お知らせ同期スタート ---------------");

                            ReqNoticeSync();
                            finished = true;
                        }

                        break;

                    case 7:
                        if (!((mRequest & DB_TEST_COURSE) == DB_TEST_COURSE))
                        {
                            mSyncTarget += 1;
                        }
                        else
                        {
                            //===============================================================
                            // テストコース
                            //===============================================================
                            Common.Log("--------------- テストコース同期スタート ---------------");

                            ReqTestCourseSync();
                            finished = true;
                        }

                        break;

                    case (int)SynchronizeTarget.END:
                        // When no target ran, mResult and mApiErrorCode still hold their defaults,
                        // false and null.
                        Delegate.OnDatabaseSynchronizeFinished(mResult, mApiErrorCode);
                        finished = true;
                        break;

                }
            }
        }

        private void ReqUserInformationSync()
        {
            // Each Req method resets per-target state before the first step. Clearing
            // mReceiveDataLastUpdateDate matters because SEQ_UPDATE_SYNC_DATE decides from it
            // whether to save and whether to fetch again.
            mSyncSeq = SEQ_CHECK_LOCAL_UPDATE;
            mLocalDBLastUpdate = null;
            mReceiveDataLastUpdateDate = "";

            mUserIndex = 0;
            DoDataSyncSeq();
        }

        private void ReqMeasurerSync()
        {
            mSyncSeq = SEQ_CHECK_LOCAL_UPDATE;
            mLocalDBLastUpdate = null;
            mReceiveDataLastUpdateDate = "";

            mUserIndex = 0;
            DoDataSyncSeq();
        }

        private void ReqGroupUserSync()
        {
            // Group users start by fetching the list instead of checking update dates.
            mSyncSeq = SEQ_GET_GROUP_USER;
            mLocalDBLastUpdate = null;
            mReceiveDataLastUpdateDate = "";

            // A fresh list drops members from an earlier run before the fetch replaces it.
            mGroupUserList = null;
            mGroupUserList = new List<GroupUser>();

            mUserIndex = 0;
            DoDataSyncSeq();
        }

        private void ReqMeasurementPointSync()
        {
            mSyncSeq = SEQ_CHECK_LOCAL_UPDATE;
            mLocalDBLastUpdate = null;
            mReceiveDataLastUpdateDate = "";

            mUserIndex = 0;
            DoDataSyncSeq();

        }

        private void ReqMeasurementDataSync()
        {
            mSyncSeq = SEQ_CHECK_LOCAL_UPDATE;
            mLocalDBLastUpdate = null;
            mReceiveDataLastUpdateDate = "";

            mUserIndex = 0;
            DoDataSyncSeq();
        }

        private void ReqNoticeSync()
        {
            // Notices start at the download step, so SEQ_GET_SERVER_DATA loads their last-update
            // record itself.
            mSyncSeq = SEQ_GET_SERVER_DATA;
            mLocalDBLastUpdate = null;
            mReceiveDataLastUpdateDate = "";

            mUserIndex = 0;
            DoDataSyncSeq();
        }

        private void ReqTestCourseSync()
        {
            mSyncSeq = SEQ_CHECK_LOCAL_UPDATE;
            mLocalDBLastUpdate = null;
            mReceiveDataLastUpdateDate = "";

            mUserIndex = 0;
            DoDataSyncSeq();
        }

        //============================================================================
        // 手順
        //============================================================================
        private void DoDataSyncSeq()
        {
            // Runs one step for mSyncTarget. It then either queues the next step with
            // ContinueNextSeq or ends the target with OnDataSyncSeqFinished. A step that waits on
            // a manager returns at once and resumes from that manager's event.
            switch (mSyncSeq)
            {
                case SEQ_GET_GROUP_USER:
                    //============================================================================
                    // グループユーザー情報取得
                    //============================================================================
                    Action<bool, string, List<GroupUser>> getGroupUserHandler = null;
                    // The variable is declared as null first so that the lambda can refer to
                    // itself and unsubscribe on its first call. Otherwise, a handler left from an
                    // earlier run would also fire and finish the target twice.
                    getGroupUserHandler = ((getGroupUserResult, apiErrorCode, groupUserList) =>
                    {
                        // リスナーの解除
                        mGroupUserDBManager.OnGetGroupUserListFinished -= getGroupUserHandler;

                        // 結果確認
                        if (getGroupUserResult == false)
                        {
                            OnDataSyncSeqFinished(getGroupUserResult, apiErrorCode);
                            return;
                        }
                        // On success the received list replaces mGroupUserList; on failure the
                        // empty list stays and the run goes to END.
                        mGroupUserList = groupUserList;

                        OnDataSyncSeqFinished(getGroupUserResult, apiErrorCode);
                    });
                    mGroupUserDBManager.OnGetGroupUserListFinished += getGroupUserHandler;
                    mGroupUserDBManager.GetGroupUserList();

                    break;

                case SEQ_CHECK_LOCAL_UPDATE:
                    //============================================================================
                    // ローカルに未送信更新があるかチェック
                    //============================================================================
                    Common.Log("前回同期してからローカルデータの更新なし");
                    // No comparison is made in this step; it only routes. User information goes
                    // straight to the download with mLocalDBLastUpdate still null, while other
                    // targets read their last-update record first.
                    if (mSyncTarget == (int)SynchronizeTarget.USER_INFORMATION)
                    {
                        ContinueNextSeq(SEQ_GET_SERVER_DATA);
                        break;
                    }
                    ContinueNextSeq(SEQ_CHECK_SERVER_UPDATE);
                    break;

                // The record is keyed by login user, target user and server table name. On
                // repeated passes it holds the date saved by the previous UPDATE_SYNC_DATE, so
                // each download receives the date from the page before it.
                case SEQ_CHECK_SERVER_UPDATE:
                    //============================================================================
                    // サーバーDBに更新があるかチェック
                    //============================================================================
                    mLocalDBLastUpdate = mLastUpdateDBManager.GetLastUpdate(mLoginUserInfo.UserSeq, GetTargetUserSeq(), GetServerTableName());
                    ContinueNextSeq(SEQ_GET_SERVER_DATA);
                    break;

                case SEQ_GET_SERVER_DATA:
                    //============================================================================
                    // サーバーからデータ取得
                    //============================================================================
                    if (mSyncTarget == (int)SynchronizeTarget.NOTICE)
                    {
                        // Notices skip SEQ_CHECK_SERVER_UPDATE, so their record is loaded here
                        // instead.
                        mLocalDBLastUpdate = mLastUpdateDBManager.GetLastUpdate(mLoginUserInfo.UserSeq, GetTargetUserSeq(), GetServerTableName());
                    }

                    Action<bool, string> getServerDataHandler = null;
                    // Handler for a single call: on failure the target ends with the manager's
                    // error code, and on success the sync date is saved next.
                    getServerDataHandler = ((getServerDataResult, apiErrorCode) =>
                    {
                        OnDownloadServerDataFinished -= getServerDataHandler;

                        // 結果確認
                        if (getServerDataResult == false)
                        {
                            OnDataSyncSeqFinished(getServerDataResult, apiErrorCode);
                            return;
                        }
                        ContinueNextSeq(SEQ_UPDATE_SYNC_DATE);
                    });
                    OnDownloadServerDataFinished += getServerDataHandler;
                    // DownloadServerData sets mReceiveDataLastUpdateDate before raising the event,
                    // so the next step sees the date returned by this download.
                    DownloadServerData(mLocalDBLastUpdate, mLoginUserInfo, GetTargetUserSeq());
                    break;

                // Writes the received date as both the server sync date and the last update date
                // of the record, when data arrived or the LOCAL_UPDATED bit is set. An empty
                // received date with that bit clear leaves the record unchanged.
                case SEQ_UPDATE_SYNC_DATE:
                    //============================================================================
                    // 最終同期日時、データ受信最大日時更新
                    //============================================================================
                    if ((mUpdateCheck & LOCAL_UPDATED) == LOCAL_UPDATED || !mReceiveDataLastUpdateDate.Equals(string.Empty))
                    {
                        bool updateLastUpdateResult = mLastUpdateDBManager.SaveLastUpdate(mLoginUserInfo.UserSeq, GetTargetUserSeq(), GetServerTableName(), mReceiveDataLastUpdateDate, mReceiveDataLastUpdateDate);
                        Common.Log("ローカルDBのサーバー同期日時、更新日時を更新");

                        if (!updateLastUpdateResult)
                        {
                            // A failed save ends the run with an empty API error code.
                            OnDataSyncSeqFinished(false, "");
                            return;
                        }
                    }

                    //============================================================================
                    // 追加でデータ取得するか確認
                    //============================================================================
                    if (mSyncTarget != (int)SynchronizeTarget.USER_INFORMATION) // ユーザ情報は必ず一回でOK
                    {
                        // A non-empty date means the last download returned data. The pass then
                        // goes back, reloads the record just saved and downloads again; only an
                        // empty date ends paging for this user. Example: pages returning a date, a
                        // date, then an empty string give three downloads and two saves.
                        if (mReceiveDataLastUpdateDate.Equals(string.Empty))
                        {
                            Common.Log("受信データがないので再取得不要");
                        }
                        else
                        {
                            if (mSyncTarget == (int)SynchronizeTarget.MEASUREMENT_POINT)
                            {
                                // Only point targets set this flag, and only when at least one
                                // page returned data.
                                mIsDownloadPointData = true;
                            }
                            Common.Log("まだサーバーの最新データがあるかもなので取得繰り返し");

                            ContinueNextSeq(SEQ_CHECK_SERVER_UPDATE);
                            break;
                        }
                    }

                    // Runs after paging ends, while mUserIndex still points at the current user,
                    // so GetTargetUserSeq names the same user whose points were downloaded.
                    if (mIsDownloadPointData)
                    {   
                        mIsDownloadPointData = false;

                        updatePointRowId(GetTargetUserSeq());
                    }

                    // Points and data repeat the whole pass for each group user. Example with two
                    // group users: index 0 runs, then index 1, then index 2 is not below the count
                    // and the target finishes. With an empty list, the login user runs once and
                    // index 1 ends the target.
                    if (NeedGroupUserData())
                    {
                        mUserIndex++;
                        if (mUserIndex < mGroupUserList.Count)
                        {
                            // Restarting at CHECK_LOCAL_UPDATE loads the record for the next user,
                            // whose key differs in the target user.
                            ContinueNextSeq(SEQ_CHECK_LOCAL_UPDATE);
                            break;
                        }
                    }
                    //============================================================================
                    // データ同期手順終了
                    //============================================================================
                    OnDataSyncSeqFinished(true, "");

                    break;
            }
        }

        /// <summary>
        /// Ends the current target: success moves to the next target number, while failure jumps to
        /// END and skips every remaining target. It can run on a thread-pool thread or in a
        /// manager's event, and it re-enters DoSyncProcess on that thread.
        /// </summary>
        public void OnDataSyncSeqFinished(bool result, string apiErrorCode)
        {
            mResult = result;
            mApiErrorCode = apiErrorCode;

            if (result)
            {
                mSyncTarget += 1;
            }
            else
            {
                mSyncTarget = (int)SynchronizeTarget.END;
            }

            DoSyncProcess();
        }

        /// <summary>
        /// Sets the step before queuing it. Task.Run places DoDataSyncSeq on the thread pool, so
        /// the current step returns before the next one runs, and the stack does not deepen across
        /// repeated pages and users.
        /// </summary>
        private void ContinueNextSeq(int nextSeq)
        {
            mSyncSeq = nextSeq;
            Task.Run(() => DoDataSyncSeq());
        }
        #endregion Private

        #region 同期対象データ
        //----------------------------------------------------------------------
        //
        //  同期対象データ
        //
        //----------------------------------------------------------------------
        private bool NeedGroupUserData()
        {
            // Only measurement points and measurement data are synchronized per group user; the
            // other targets use the login user alone.
            if (mSyncTarget == (int)SynchronizeTarget.MEASUREMENT_POINT || mSyncTarget == (int)SynchronizeTarget.MEASUREMENT_DATA)
            {
                return true;
            }
            return false;
        }

        private int GetTargetUserSeq()
        {
            // Picks the user for the current pass: the group user at mUserIndex for points and
            // data, otherwise the login user. The fallback for an empty list is what makes the
            // per-user loop run exactly once in that case.
            if (NeedGroupUserData())
            {
                if (mGroupUserList.Count == 0)
                {
                    return mLoginUserInfo.UserSeq;
                }
                return mGroupUserList[mUserIndex].UserSeq;
            }
            return mLoginUserInfo.UserSeq;
        }
        #endregion

        #region ローカルDB更新有無確認
        //----------------------------------------------------------------------
        //
        //  最終日時を基準に確認、同期日時より最終更新日時が大きかった時に
        //  サーバーへのアップデートイベントが起こっているはず。(この時、同期済み)
        //
        //----------------------------------------------------------------------
        public bool IsNewLocalDataExist(LastUpdate lastUpdate)
        {
            // Returns true when the record shows a local update after the last server sync. This
            // holds either when no sync has happened but an update date is set, or when the sync
            // string sorts before the update string. String.CompareTo orders the values as text,
            // so the result is chronological only when both use the same sortable format. A null
            // record, an equal pair or a later sync all give false.
            if (lastUpdate != null)
            {
                // 同期日数付が空白で、最終更新日時が初期値じゃない
                if (UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate) && !UtilDate.IsInitialDateTime(lastUpdate.LastUpdateDate)) {
                    Common.AddLog("日時同期が空 最終更新日時", lastUpdate.LastUpdateDate);
                    return true;
                }

                int compareResult = lastUpdate.ServerSynchronizeDate.CompareTo(lastUpdate.LastUpdateDate);

                // 日時同期 < 最終更新日時
                if (compareResult < 0)
                {
                    Common.AddLog("日時同期 < 最終更新日時 最終更新日時", lastUpdate.LastUpdateDate);
                    return true;
                }
                // 日時同期 > 最終更新日時
                else if (compareResult > 0)
                {
                    Common.AddLog("日時同期 > 最終更新日時 最終更新日時", lastUpdate.LastUpdateDate);
                }
                // 日時同期 = 最終更新日時
                else if (compareResult == 0)
                {
                    Common.AddLog("日時同期 = 最終更新日時 最終更新日時", lastUpdate.LastUpdateDate);
                }
            }
            return false;
        }
        #endregion

        #region サーバーDB更新有無確認
        //================================================================================
        //
        // 最終日時を基準に確認
        // NewIndexがサーバー上・ローカルどちらの更新日時か取得元によって決まる
        // 
        //================================================================================
        public bool IsNewServerDataExist(LastUpdate localDBLastUpdate, string serverLastUpdateDate)
        {
            // サーバーDBにデータあって、ローカルDBが未同期
            if (serverLastUpdateDate != "" && localDBLastUpdate == null){
                // Server data with no local record at all counts as new.
                Common.AddLog("日時同期が空 最終更新日時", serverLastUpdateDate);
                return true;
            }

            // Without a local record, an empty server date leaves nothing to fetch.
            if (localDBLastUpdate == null)
            {
                return false;
            }

            // 同期日時がデフォ値 && serverLastUpdateDateが空でない
            if (UtilDate.IsInitialDateTime(localDBLastUpdate.ServerSynchronizeDate) && serverLastUpdateDate != "")
            {
                // A local record that was never synced counts as outdated whenever the server
                // reports a date.
                Common.AddLog("日時同期が空 最終更新日時", serverLastUpdateDate);
                return true;
            }

            // Otherwise, new data exists only when the stored sync string sorts before the server
            // string. An empty server string sorts before any non-empty sync string, so it gives
            // false.
            string lastUpdate = localDBLastUpdate.ServerSynchronizeDate;
            string currentUpdate = serverLastUpdateDate;

            // 前回同期以降に更新ありサインと判定
            int compareResult = lastUpdate.CompareTo(currentUpdate);

            // 日時同期 < 最終更新日時
            if (compareResult < 0)
            {
                Common.AddLog("日時同期 < 最終更新日時 最終更新日時", currentUpdate);
                return true;
            }
            // 日時同期 > 最終更新日時
            else if (compareResult > 0)
            {
                Common.AddLog("日時同期 > 最終更新日時 最終更新日時", currentUpdate);
                return false;
            }
            // 日時同期 = 最終更新日時
            else if (compareResult == 0)
            {
                Common.AddLog("日時同期 = 最終更新日時 最終更新日時", currentUpdate);
                return false;
            }

            return false;
        }
        #endregion

        #region アップロード処理
        //================================================================================
        //
        // ローカルDBのデータをサーバーにアップロードする
        //
        //================================================================================
        private void UploadLocalData(LastUpdate lastUpdate, UserInformation userInfo, int targetUserSeq)
        {
            // Sends local changes for the current target through its manager and reports through
            // OnUploadLocalDataFinished, using the same single-call handler pattern as the
            // downloads. User information uploads the whole userInfo, and points, data and test
            // courses also pass targetUserSeq. Notice and group user targets fall to the default
            // and raise no event.
            switch (mSyncTarget)
            {
                case (int)SynchronizeTarget.USER_INFORMATION:
                    Common.AppLog("[ユーザーSeq ={0}] サーバーにユーザー情報を送信", targetUserSeq);

                    Action<bool, string> userHandler = null;
                    userHandler = ((result, apiErrorCode) =>
                    {
                        mUserDBManager.OnUpdateUserFinished -= userHandler;
                        OnUploadLocalDataFinished(result, apiErrorCode);
                    });
                    mUserDBManager.OnUpdateUserFinished += userHandler;
                    mUserDBManager.UpdateUser(userInfo);
                    break;

                case (int)SynchronizeTarget.MEASURER:
                    Action<bool, string> measurerHandler = null;
                    measurerHandler = ((result, apiErrorCode) =>
                    {
                        mMeasurerDBManager.OnUploadLocalDataFinished -= measurerHandler;

                        Common.Log("測定者送信成功");
                        OnUploadLocalDataFinished(result, apiErrorCode);
                    });
                    mMeasurerDBManager.OnUploadLocalDataFinished += measurerHandler;
                    mMeasurerDBManager.UploadLocalData(lastUpdate, userInfo);
                    break;

                case (int)SynchronizeTarget.MEASUREMENT_POINT:
                    Action<bool, string> pointHandler = null;
                    pointHandler = ((result, apiErrorCode) =>
                    {
                        mPointDBManager.OnUploadLocalDataFinished -= pointHandler;
                        Common.Log("測定対象送信成功");
                        OnUploadLocalDataFinished(result, apiErrorCode);
                    });
                    mPointDBManager.OnUploadLocalDataFinished += pointHandler;
                    mPointDBManager.UploadLocalData(lastUpdate, userInfo, targetUserSeq);
                    break;

                case (int)SynchronizeTarget.MEASUREMENT_DATA:
                    Action<bool, string> dataHandler = null;
                    dataHandler = ((result, apiErrorCode) =>
                    {
                        mMeasureDataDBManager.OnUploadLocalDataFinished -= dataHandler;
                        Common.Log("測定結果送信成功");
                        OnUploadLocalDataFinished(result, apiErrorCode);
                    });
                    mMeasureDataDBManager.OnUploadLocalDataFinished += dataHandler;
                    mMeasureDataDBManager.UploadLocalData(lastUpdate, userInfo, targetUserSeq);
                    break;

                case (int)SynchronizeTarget.TEST_COURSE:
                    Action<bool, string> testCourseHandler = null;
                    testCourseHandler = ((result, apiErrorCode) =>
                    {
                        mTestCourseDBManager.OnUploadLocalDataFinished -= testCourseHandler;
                        Common.Log("テストコース送信成功");
                        OnUploadLocalDataFinished(result, apiErrorCode);
                    });

                    mTestCourseDBManager.OnUploadLocalDataFinished += testCourseHandler;
                    mTestCourseDBManager.UploadLocalData(lastUpdate, userInfo, targetUserSeq);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region データ取得処理
        //================================================================================
        //
        // サーバーからデータをダウンロードしてローカルDBに保存する
        //
        //================================================================================
        private async void DownloadServerData(LastUpdate lastUpdate, UserInformation userInfo, int targetUserSeq)
        {
            // Starts the download for the current target. Each handler stores the server's date in
            // mReceiveDataLastUpdateDate before raising OnDownloadServerDataFinished, which is the
            // order SEQ_UPDATE_SYNC_DATE depends on. Because the method is async void,
            // SEQ_GET_SERVER_DATA cannot wait on it, and completion is known only through the
            // event.
            switch (mSyncTarget)
            {
                case (int)SynchronizeTarget.USER_INFORMATION:
                    Action<bool, string, string> userHandler = null;
                    userHandler = ((result, apiErrorCode, serverLastUpdate) =>
                    {
                        mUserDBManager.OnDownloadServerDataFinished -= userHandler;
                        mReceiveDataLastUpdateDate = serverLastUpdate;

                        Common.AppLog("[ユーザーSeq={0}] サーバーからユーザー情報取得", targetUserSeq);
                        OnDownloadServerDataFinished(result, apiErrorCode);
                    });

                    mUserDBManager.OnDownloadServerDataFinished += userHandler;
                    // User information always downloads for the login user without a last-update
                    // record; for this target, targetUserSeq holds the same user sequence anyway.
                    mUserDBManager.DownloadServerData(mLoginUserInfo, mLoginUserInfo.UserSeq);
                    break;

                case (int)SynchronizeTarget.MEASURER:
                    Action<bool, string, string> measurerHandler = null;
                    measurerHandler = ((result, apiErrorCode, serverLastUpdateDate) =>
                    {
                        mMeasurerDBManager.OnDownloadServerDataFinished -= measurerHandler;
                        
                        Common.Log("サーバーから測定者取得");
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished(result, apiErrorCode);
                    });

                    mMeasurerDBManager.OnDownloadServerDataFinished += measurerHandler;
                    // mLocalDBLastUpdate is the same record that SEQ_GET_SERVER_DATA passes in as
                    // lastUpdate.
                    mMeasurerDBManager.DownloadServerData(mLocalDBLastUpdate, mLoginUserInfo);
                    break;

                case (int)SynchronizeTarget.MEASUREMENT_POINT:
                    Action<bool, string, string> pointHandler = null;
                    pointHandler = ((result, apiErrorCode, serverLastUpdateDate) =>
                    {
                        mPointDBManager.OnDownloadServerDataFinished -= pointHandler;

                        Common.Log("サーバーから測定対象取得");
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished(result, apiErrorCode);
                    });

                    mPointDBManager.OnDownloadServerDataFinished += pointHandler;
                    mPointDBManager.DownloadServerData(lastUpdate, userInfo, targetUserSeq);
                    break;

                case (int)SynchronizeTarget.MEASUREMENT_DATA:
                    Action<bool, string, string> dataHandler = null;
                    dataHandler = ((result, apiErrorCode, serverLastUpdateDate) =>
                    {
                        mMeasureDataDBManager.OnDownloadServerDataFinished -= dataHandler;

                        Common.Log("サーバーから測定結果取得");
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished(result, apiErrorCode);
                    });

                    mMeasureDataDBManager.OnDownloadServerDataFinished += dataHandler;
                    // This is the only download awaited here; the others are started without await
                    // and signal only through their events.
                    await mMeasureDataDBManager.DownloadServerData(lastUpdate, userInfo, targetUserSeq);
                    break;

                case (int)SynchronizeTarget.NOTICE:
                    Action<bool, string, string> noticeHandler = null;
                    noticeHandler = ((result, apiErrorCode, serverLastUpdateDate) =>
                    {
                        mNoticeDBManager.OnDownloadServerDataFinished -= noticeHandler;

                        Common.AppLog("[ユーザーSeq ={0}] サーバーからお知らせ取得", targetUserSeq);
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished(result, apiErrorCode);
                    });
                    mNoticeDBManager.OnDownloadServerDataFinished += noticeHandler;
                    // Notices are downloaded for the login user only, which matches
                    // NeedGroupUserData returning false for them.
                    mNoticeDBManager.DownloadServerData(mLocalDBLastUpdate, mLoginUserInfo);
                    break;

                case (int)SynchronizeTarget.TEST_COURSE:
                    Action<bool, string, string> testCourseHandler = null;
                    testCourseHandler = ((result, apiErrorCode, serverLastUpdateDate) =>
                    {
                        mTestCourseDBManager.OnDownloadServerDataFinished -= testCourseHandler;

                        Common.AppLog("[ユーザーSeq ={0}] サーバーからテストコースを取得", targetUserSeq);
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished(result, apiErrorCode);
                    });

                    mTestCourseDBManager.OnDownloadServerDataFinished += testCourseHandler;
                    mTestCourseDBManager.DownloadServerData(mLocalDBLastUpdate, mLoginUserInfo, targetUserSeq);
                    break;

                default:
                    break;
            }
        }
        #endregion

        #region Util
        //================================================================================
        //
        // Util
        //
        //================================================================================
        private string GetServerTableName()
        {
            // Maps the current target to the table-name constant that keys its last-update record;
            // group user and END map to an empty string. A new LastUpdateDatabaseManager is
            // created on each call to read those constants.
            string tableName = "";
            var updateManager = new LastUpdateDatabaseManager();
            switch (mSyncTarget)
            {
                case (int)SynchronizeTarget.USER_INFORMATION:
                    tableName = updateManager.SERVER_TABLE_USER;
                    break;
                case (int)SynchronizeTarget.MEASURER:
                    tableName = updateManager.SERVER_TABLE_MEASURER;
                    break;
                case (int)SynchronizeTarget.MEASUREMENT_POINT:
                    tableName = updateManager.SERVER_TABLE_MEASUREMENT_POINT;
                    break;
                case (int)SynchronizeTarget.MEASUREMENT_DATA:
                    tableName = updateManager.SERVER_TABLE_MEASUREMENT_DATA;
                    break;
                case (int)SynchronizeTarget.NOTICE:
                    tableName = updateManager.SERVER_TABLE_NOTICE;
                    break;
                case (int)SynchronizeTarget.TEST_COURSE:
                    tableName = updateManager.SERVER_TABLE_TEST_COURSE;
                    break;
            }
            return tableName;
        }

        /// <summary>
        /// Links locally recorded measurement data to server point ids once points have been
        /// downloaded for the given user.
        /// </summary>
        private void updatePointRowId(int userSeq)
        {
            // Selects this user's points that already carry a server id above zero.
            string condition = SearchCondition.JoinWithAndCondition(new List<string> { SearchCondition.Equal("user_seq", userSeq)
                , SearchCondition.GreaterThanInt("server_id", POINT_ROW_ID_EMPTY_VALUE)});
            List<MeasurementPoint> pointList = mPointDBManager.GetMeasurementPoint(null, condition);

            for (int i = 0; i < pointList.Count; i++)
            {
                // For each point, finds data rows that reference its local RowID but still have
                // point_id zero.
                condition = SearchCondition.JoinWithAndCondition(new List<string> { SearchCondition.Equal("user_seq", userSeq)
                    , SearchCondition.Equal("point_row_id", pointList[i].RowID)
                    , SearchCondition.Equal("point_id", POINT_ROW_ID_EMPTY_VALUE)});

                List<MeasurementData> mdList = mMeasureDataDBManager.GetMeasurementData(null, condition);

                if (mdList.Count > 0)
                {
                    // 測定対象のサーバーIDを設定
                    for (int j = 0; j < mdList.Count; j++)
                    {
                        // Example: a point with RowID 5 and ServerID 120 turns rows with
                        // point_row_id 5 and point_id 0 into point_id 120, which are then saved
                        // together.
                        mdList[j].PointID = pointList[i].ServerID;
                    }
                    mMeasureDataDBManager.SaveInputMeasurementDataList(mdList);
                }
            }
        }

        #endregion
    }
}

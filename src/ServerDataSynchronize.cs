/*
 * Synchronizes the app's local databases with the server one data kind at a time, driven by a
 * bitmask of requested kinds. SyncRequest stores the mask, and DoSyncProcess walks the targets in
 * enum order and starts the first requested one. Each target then runs a chain of numbered steps
 * in DoDataSyncSeq: check for local changes, upload, re-read the last-sync record, download, and
 * save the sync date, repeating the download while the server keeps returning a date and, for
 * points and data, repeating per group user. Every asynchronous step reports back through a
 * self-removing event handler, and OnDataSyncSeqFinished moves to the next target or jumps to END
 * on failure, where the delegate receives the result. All progress lives in instance fields, so
 * only one run may be in flight per instance.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#endregion
namespace LumitesterSC
{
    /// <summary>
    /// There is no locking: after the first hop through ContinueNextSeq, steps run on thread-pool
    /// threads, so the fields are read and written from whichever thread the current step or
    /// callback is on.
    /// </summary>
    internal class ServerDataSynchronize
    {
        #region 定数

        /// <summary>
        /// Step numbers for mSyncSeq in DoDataSyncSeq. Most targets go CHECK_LOCAL_UPDATE, optional
        /// SEND_LOCAL_DATA, CHECK_SERVER_UPDATE, GET_SERVER_DATA, then UPDATE_SYNC_DATE. Group
        /// users start at GET_GROUP_USER and notices start at GET_SERVER_DATA.
        /// </summary>
        private const int SEQ_GET_GROUP_USER = 0;
        private const int SEQ_CHECK_LOCAL_UPDATE = 1;
        private const int SEQ_SEND_LOCAL_DATA = 2;
        private const int SEQ_CHECK_SERVER_UPDATE = 3;
        private const int SEQ_GET_SERVER_DATA = 4;
        private const int SEQ_UPDATE_SYNC_DATE = 5;
        private const int SEQ_DATA_SYNC_FINISHED = 6;

        /// <summary>
        /// Bit flags kept in mUpdateCheck, where BOTH_UPDATED equals LOCAL_UPDATED |
        /// SERVER_UPDATED. LOCAL_UPDATED marks a successful upload for the current user.
        /// </summary>
        private const byte UPDATE_NONE = 0;
        private const byte LOCAL_UPDATED = 1;
        private const byte SERVER_UPDATED = 2;
        private const byte BOTH_UPDATED = 3;

        /// <summary>
        /// A value of 0 in the point_id or point_row_id column of measurement data means that link
        /// is not set yet. Both relink helpers search for this value.
        /// </summary>
        private const int POINT_ROW_ID_EMPTY_VALUE = 0;

        //□列挙型
        private enum SynchronizeTarget
        {
            /// <summary>
            /// The values double as the run order. DoSyncProcess advances mSyncTarget with ++ and
            /// OnDataSyncSeqFinished adds one on success, so a new target must keep the values
            /// contiguous, and END must stay last.
            /// </summary>
            USER_INFORMATION = 1,
            MEASURER = 2,
            GROUP_USER = 3,
            MEASUREMENT_POINT = 4,
            MEASUREMENT_DATA = 5,
            NOTICE = 6,
            TEST_COURSE = 7,
            TAG = 8,
            END = 9
        }

        #endregion

        #region メンバ変数

        private UserDatabase mUserDB;
        private UserInformationDatabaseManager mUserDBManager;

        private MeasurerDatabase mMeasurerDB;
        private MeasurerDatabaseManager mMeasurerDBManager;

        private MeasurementPointDatabaseManager mPointDBManager;

        private GroupUserDatabaseManager mGroupUserDBManager;

        private MeasurementDataDatabaseManager mMeasureDataDBManager;

        private NoticeDatabaseManager mNoticeDBManager;

        /// <summary>
        /// Reads and writes last-sync records keyed by login user seq, target user seq and the
        /// server table name from GetServerTableName.
        /// </summary>
        private LastUpdateDatabaseManager mLastUpdateDBManager;

        /// <summary>
        /// Last-sync record for the current target and user. It is reset to null at each target
        /// start and loaded in CHECK_LOCAL_UPDATE. It is reloaded in CHECK_SERVER_UPDATE and, for
        /// notices, in GET_SERVER_DATA, then passed to the upload and download calls.
        /// </summary>
        private LastUpdate mLocalDBLastUpdate = null;

        private TestCourseDatabaseManager mTestCourseDBManager;

        private TagDatabaseManager mTagDBManager;

        /// <summary>
        /// Logged-in user, read once per run in SyncStart. Its UserSeq owns every last-sync record,
        /// and it is the only user whose local changes are uploaded.
        /// </summary>
        private UserInformation mLoginUserInfo;
        private ApiManager mApiManager;

        /// <summary>
        /// Server last-update date from the latest download callback; empty means the server
        /// returned nothing more. UPDATE_SYNC_DATE saves it and, for targets other than user
        /// information, downloads again while it stays non-empty.
        /// </summary>
        private string mReceiveDataLastUpdateDate;

        /// <summary>
        /// Current step within the target, one of the SEQ_ constants; it stays -1 until the first
        /// request.
        /// </summary>
        private int mSyncSeq;
        private int mSyncTarget;


        /// <summary>
        /// Receives the final result at END. Set it before SyncRequest, because DoSyncProcess calls
        /// it without a null check, and the call may arrive on a thread-pool thread.
        /// </summary>
        public ServerDataSyncDelegate Delegate;
        /// <summary>
        /// Bitmask of DB_ flags passed to SyncRequest.
        /// </summary>
        private byte mRequest;
        /// <summary>
        /// Result and error code of the last finished target. The END callback reports these, so
        /// after a failure they describe the step that failed.
        /// </summary>
        private bool mResult;
        private string mApiErrorCode = null;

        /// <summary>
        /// Members returned by the group-user step; points and measurement data are synced once per
        /// member. The list is replaced only when GROUP_USER is requested, so otherwise the list
        /// from an earlier run is used, which is empty on a new instance.
        /// </summary>
        private List<GroupUser> mGroupUserList = new List<GroupUser>();
        /// <summary>
        /// Index into mGroupUserList for the user being synced. It is reset to 0 at each target
        /// start and advanced in UPDATE_SYNC_DATE.
        /// </summary>
        private int mUserIndex;

        /// <summary>
        /// Set to UPDATE_NONE in CHECK_LOCAL_UPDATE and gains LOCAL_UPDATED after a successful
        /// upload. It is not cleared while downloads repeat for the same user.
        /// </summary>
        private byte mUpdateCheck;

        /// <summary>
        /// Set when a point or measurement-data download returned a non-empty date, so the matching
        /// relink helper runs once when that user's download loop ends.
        /// </summary>
        private bool mIsDownloadPointData;
        private bool mIsDownloadMeasureData;
        /// <summary>
        /// Request bits for SyncRequest, one per target; combine them with |. The bit values do not
        /// follow the run order: DB_GROUP_USER is 32 yet runs third. For example, a request of 17
        /// (DB_USER | DB_NOTICE) syncs user information and then notices.
        /// </summary>
        public readonly byte DB_USER = 1;
        public readonly byte DB_MEASURER = 2;

        public readonly byte DB_MEASUREMENT_POINT = 4;

        public readonly byte DB_MEASUREMENT_DATA = 8;

        public readonly byte DB_NOTICE = 16;

        public readonly byte DB_GROUP_USER = 32;

        public readonly byte DB_TEST_COURSE = 64;

        public readonly byte DB_TAG = 128;

        /// <summary>
        /// Completion events that UploadLocalData and DownloadServerData raise with Invoke.
        /// DoDataSyncSeq attaches a handler before each call, and that handler detaches itself, so
        /// the event has a subscriber when it fires and each handler runs once.
        /// </summary>
        event Action<bool, string> OnUploadLocalDataFinished;
        event Action<bool, string> OnDownloadServerDataFinished;

        #endregion

        /// <summary>
        /// Creates its own database managers. mSyncSeq starts at -1, so no step is selected until a
        /// request arrives.
        /// </summary>
        public ServerDataSynchronize()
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
            mTagDBManager = new TagDatabaseManager();

            mUserIndex = 0;
            mSyncSeq = -1;
            mApiManager = ApiManager.SharedManager();

            mReceiveDataLastUpdateDate = string.Empty;
        }

        /// <summary>
        /// Entry point. It stores the bitmask and starts from the first target; completion is
        /// reported only through Delegate. A request of 0 skips every target and reports mResult as
        /// it stands, which is false on a new instance.
        /// </summary>
        public void SyncRequest(byte request)
        {
            mRequest = request;
            SyncStart();
        }

        #region 同期要求処理

        /// <summary>
        /// Re-reads the login user on each run and always starts at USER_INFORMATION; DoSyncProcess
        /// filters out the targets that were not requested.
        /// </summary>
        private void SyncStart()
        {
            mSyncTarget = (int) SynchronizeTarget.USER_INFORMATION;
            mLoginUserInfo = mUserDBManager.GetLoginUserInformation();
            DoSyncProcess();
        }

        /// <summary>
        /// Skips unrequested targets by incrementing mSyncTarget until it finds a requested one,
        /// then starts that target and leaves. The started chain later calls OnDataSyncSeqFinished,
        /// which re-enters this loop. mSyncTarget must stay within the enum range: a value with no
        /// case leaves complete false, and the loop never exits.
        /// </summary>
        private void DoSyncProcess()
        {
            bool complete = false;
            while (!complete)
            {
                switch (mSyncTarget)
                {
                    //ユーザー情報
                    case (int) SynchronizeTarget.USER_INFORMATION:
                        // Each case tests its own DB_ bit. An unset bit moves to the next target
                        // within the same loop pass.
                        if ((mRequest & DB_USER) != DB_USER)
                            mSyncTarget++;
                        else
                        {
                            Common.Log("--------------- ユーザ情報同期スタート ---------------");
                            ReqUserInformationSync();
                            // Stops looping here, because the rest of this target and the move to
                            // the next one happen in callbacks.
                            complete = true;
                        }
                        break;
                    //測定者
                    case (int) SynchronizeTarget.MEASURER:
                        if ((mRequest & DB_MEASURER) != DB_MEASURER)
                            mSyncTarget++;
                        else
                        {
                            Common.Log("--------------- 測定者同期スタート ---------------");
                            ReqMeasurerSync();
                            complete = true;
                        }
                        break;
                    //グループユーザー
                    case (int)SynchronizeTarget.GROUP_USER:
                        if ((mRequest & DB_GROUP_USER) != DB_GROUP_USER)
                            mSyncTarget++;
                        else
                        {
                            Common.Log("--------------- グループユーザー情報取得スタート ---------------");
                            ReqGroupUserSync();
                            complete = true;
                        }
                        break;
                    //測定対象
                    case (int)SynchronizeTarget.MEASUREMENT_POINT:
                        if ((mRequest & DB_MEASUREMENT_POINT) != DB_MEASUREMENT_POINT)
                            mSyncTarget++;
                        else
                        {
                            Common.Log("--------------- 測定対象同期スタート ---------------");
                            ReqMeasurementPointSync();
                            complete = true;
                        }
                        break;
                    //測定結果
                    case (int)SynchronizeTarget.MEASUREMENT_DATA:
                        if ((mRequest & DB_MEASUREMENT_DATA) != DB_MEASUREMENT_DATA)
                            mSyncTarget++;
                        else
                        {
                            Common.Log("--------------- 測定結果同期スタート ---------------");
                            ReqMeasurementDataSync();
                            complete = true;
                        }
                        break;
                    //お知らせ
                    case (int)SynchronizeTarget.NOTICE:
                        if ((mRequest & DB_NOTICE) != DB_NOTICE)
                            mSyncTarget++;
                        else
                        {
                            Common.Log("--------------- お知らせ同期スタート ---------------");
                            ReqNoticeSync();
                            complete = true;
                        }
                        break;
                    //テストコース
                    case (int)SynchronizeTarget.TEST_COURSE:
                        if ((mRequest & DB_TEST_COURSE) != DB_TEST_COURSE)
                        {
                            mSyncTarget++;
                        }
                        else
                        {
                            Common.Log("--------------- テストコース同期スタート ---------------");
                            ReqTestCourseSync();
                            complete = true;
                        }
                        break;
                    //タグ
                    case (int)SynchronizeTarget.TAG:
                        if ((mRequest & DB_TAG) != DB_TAG)
                        {
                            mSyncTarget++;
                        }
                        else
                        {
                            Common.Log("--------------- タグ同期スタート ---------------");
                            ReqTagSync();
                            complete = true;
                        }
                        break;
                    //終了
                    case (int) SynchronizeTarget.END:
                        // mResult and mApiErrorCode come from the last OnDataSyncSeqFinished call.
                        Delegate.OnDatabaseSynchronizeFinished(mResult, mApiErrorCode);
                        complete = true;
                        break;
                }
            }
        }



        /// <summary>
        /// Each Req method resets the per-target state (last-sync record, received date, user
        /// index) before entering DoDataSyncSeq. They differ only in the starting step.
        /// </summary>
        private void ReqUserInformationSync()
        {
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
            // Group users start with the list fetch and skip every upload and download step.
            mSyncSeq = SEQ_GET_GROUP_USER;
            mLocalDBLastUpdate = null;
            mReceiveDataLastUpdateDate = "";
            // A fresh list replaces the old one, so a failed fetch leaves it empty instead of
            // holding the previous members.
            mGroupUserList = null;
            mGroupUserList = new List<GroupUser>();
            mUserIndex = 0;

            //グループユーザーの取得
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
            // Notices start at the download step, with no local upload and no first last-sync
            // lookup. For that reason GET_SERVER_DATA reloads the record for this target.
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

        private void ReqTagSync()
        {
            mSyncSeq = SEQ_CHECK_LOCAL_UPDATE;
            mLocalDBLastUpdate = null;
            mReceiveDataLastUpdateDate = "";
            mUserIndex = 0;
            DoDataSyncSeq();
        }


        #endregion

        #region データ処理

        /// <summary>
        /// Runs one step of the current target's chain, chosen by mSyncSeq. Synchronous steps pick
        /// the next step through ContinueNextSeq, while asynchronous steps attach a handler and
        /// continue from it. Every path ends either in ContinueNextSeq or in OnDataSyncSeqFinished,
        /// which hands control back to DoSyncProcess.
        /// </summary>
        private void DoDataSyncSeq()
        {
            switch (mSyncSeq)
            {
                //データベースのグループ状態獲得
                case SEQ_GET_GROUP_USER:
                    {
                        // The handler is first declared as null so the lambda can refer to itself
                        // and unsubscribe on its first call.
                        Action<bool, string, List<GroupUser>> getGroupUserHandler = null;
                        getGroupUserHandler = (bool getGroupUserResult, string apiErrorCode, List<GroupUser> groupUserList) =>
                        {
                            mGroupUserDBManager.OnGetGroupUserListFinished -= getGroupUserHandler;
                            if (!getGroupUserResult)
                            {
                                // A failed fetch ends the whole run, because OnDataSyncSeqFinished
                                // jumps to END.
                                OnDataSyncSeqFinished(getGroupUserResult, apiErrorCode);
                                return;
                            }

                            // On success, the returned list becomes the member list for the point
                            // and measurement-data targets, and the run advances to the next
                            // target.
                            mGroupUserList = groupUserList;
                            OnDataSyncSeqFinished(getGroupUserResult, apiErrorCode);
                        };

                        // Subscribes before the call, so a completion raised synchronously inside
                        // GetGroupUserList is still caught.
                        mGroupUserDBManager.OnGetGroupUserListFinished += getGroupUserHandler;
                        mGroupUserDBManager.GetGroupUserList();
                    }
                    break;
                //ローカルDB更新情報取得
                case SEQ_CHECK_LOCAL_UPDATE:
                    mUpdateCheck = UPDATE_NONE;
                    // Only the login user's own data is checked for upload; for any other group
                    // member the step goes straight to the server-side re-read. For example, with
                    // members 5 and 9 and login user 5, member 9 skips local checking.
                    if (mLoginUserInfo.UserSeq != GetTargetUserSeq())
                    {
                        ContinueNextSeq(SEQ_CHECK_SERVER_UPDATE);
                        return;
                    }
                    Common.AppLog("ユーザーSeq={0} ローカルDB更新チェック", GetTargetUserSeq());

                    // The record is keyed with the login seq twice here; that equals the target
                    // seq because of the check above.
                    mLocalDBLastUpdate = mLastUpdateDBManager.GetLastUpdate(mLoginUserInfo.UserSeq,
                                                                            mLoginUserInfo.UserSeq,
                                                                            GetServerTableName());
                    //ローカルDB更新する情報があるかチェック
                    if (IsNewLocalDataExist(mLocalDBLastUpdate))
                    {
                        Common.Log("前回同期してからローカルデータの更新あり");
                        ContinueNextSeq(SEQ_SEND_LOCAL_DATA);
                    }
                    else
                    {
                        Common.Log("前回同期してからローカルデータの更新なし");
                        // User information skips CHECK_SERVER_UPDATE, so its download uses the
                        // record read just above.
                        if (mSyncTarget == (int)SynchronizeTarget.USER_INFORMATION)
                        {
                            ContinueNextSeq(SEQ_GET_SERVER_DATA); //ユーザー情報だけはユーザーの更新をチェック
                        }
                        else
                        {
                            ContinueNextSeq(SEQ_CHECK_SERVER_UPDATE);
                        }
                    }
                    break;

                //ローカルDB情報送信
                case SEQ_SEND_LOCAL_DATA:
                    // Upload results arrive through this class's own OnUploadLocalDataFinished,
                    // raised by the per-target handler inside UploadLocalData.
                    Action<bool, string> sendLocalDataHandler = null;
                    sendLocalDataHandler = (bool sendLocalDataResult, string apiErrorCode) =>
                    {
                        OnUploadLocalDataFinished -= sendLocalDataHandler;
                        if (!sendLocalDataResult)
                        {
                            OnDataSyncSeqFinished(sendLocalDataResult, apiErrorCode);
                            return;
                        }

                        // Marks the upload, so UPDATE_SYNC_DATE saves even when the download
                        // returns no date.
                        mUpdateCheck |= LOCAL_UPDATED;
                        if (mSyncTarget == (int) SynchronizeTarget.USER_INFORMATION)
                        {
                            ContinueNextSeq(SEQ_GET_SERVER_DATA); //ユーザー情報だけはユーザーの更新をチェック
                        }
                        else
                        {
                            ContinueNextSeq(SEQ_CHECK_SERVER_UPDATE);
                        }
                    };
                    OnUploadLocalDataFinished += sendLocalDataHandler;
                    // Passes the login user's seq as the target, because this step is reached only
                    // when the login and target seqs match.
                    UploadLocalData(mLocalDBLastUpdate, mLoginUserInfo, mLoginUserInfo.UserSeq);
                    break;

                //サーバー更新日時取得
                case SEQ_CHECK_SERVER_UPDATE:
                    //同期の最後はここをスキップするので、日時を再取得
                    mLocalDBLastUpdate = mLastUpdateDBManager.GetLastUpdate(mLoginUserInfo.UserSeq,
                                                                            GetTargetUserSeq(),
                                                                            GetServerTableName());
                    // The record just re-read uses the target user's seq, so each group member is
                    // downloaded against its own last-sync record. On repeat passes, that record
                    // holds the date UPDATE_SYNC_DATE has just saved.
                    ContinueNextSeq(SEQ_GET_SERVER_DATA);
                    break;

                //サーバーのデータ取得
                case SEQ_GET_SERVER_DATA:
                    // Notices are the only target that reaches this step without an earlier
                    // lookup; the other targets have already loaded the record.
                    if (mSyncTarget == (int)SynchronizeTarget.NOTICE)
                    {
                        //再度ローカルの更新日時を取得する
                        mLocalDBLastUpdate = mLastUpdateDBManager.GetLastUpdate(mLoginUserInfo.UserSeq,
                                                                                GetTargetUserSeq(),
                                                                                GetServerTableName());
                    }

                    // By the time this handler runs, the per-target handler in DownloadServerData
                    // has already stored the server date in mReceiveDataLastUpdateDate.
                    Action<bool, string> getServerDataHandler = null;
                    getServerDataHandler = (bool getServerDataResult, string apiErrorCode) =>
                    {
                        OnDownloadServerDataFinished -= getServerDataHandler;
                        if (!getServerDataResult)
                        {
                            OnDataSyncSeqFinished(getServerDataResult, apiErrorCode);
                            return;
                        }

                        ContinueNextSeq(SEQ_UPDATE_SYNC_DATE);
                    };
                    OnDownloadServerDataFinished += getServerDataHandler;
                    // Measurer, notice, test-course and tag downloads read mLocalDBLastUpdate
                    // directly instead of this argument; both hold the same record.
                    DownloadServerData(mLocalDBLastUpdate, mLoginUserInfo, GetTargetUserSeq());
                    break;

                //ローカルDBの更新日時更新
                case SEQ_UPDATE_SYNC_DATE:
                    // Saves when something was uploaded or the server returned a date. The
                    // received date is passed for both date arguments of SaveLastUpdate.
                    if ((mUpdateCheck & LOCAL_UPDATED) == LOCAL_UPDATED ||
                        (!mReceiveDataLastUpdateDate.Equals(string.Empty)) )
                    {
                        bool updateResult = mLastUpdateDBManager.SaveLastUpdate(mLoginUserInfo.UserSeq,
                                                                                GetTargetUserSeq(),
                                                                                GetServerTableName(),
                                                                                mReceiveDataLastUpdateDate,
                                                                                mReceiveDataLastUpdateDate);
                        Common.Log("ローカルDBのサーバー同期日時、更新日時を更新");
                        if (!updateResult)
                        {
                            // A failed save ends the run and is reported with an empty error code.
                            OnDataSyncSeqFinished(false, "");
                            return;
                        }
                    }
                    // For every target except user information, a non-empty date sends the chain
                    // back to CHECK_SERVER_UPDATE. That step re-reads the record saved above and
                    // downloads again, and this repeats until a download returns an empty date.
                    if (mSyncTarget != (int)SynchronizeTarget.USER_INFORMATION)
                    {
                        if (mReceiveDataLastUpdateDate.Equals(string.Empty))
                        {
                            Common.Log("受信データがないので再取得不要");
                            //同期不要。処理を継続。
                        }
                        else
                        {
                            if (mSyncTarget == (int)SynchronizeTarget.MEASUREMENT_POINT)
                            {
                                mIsDownloadPointData = true;
                            }
                            if(mSyncTarget == (int)SynchronizeTarget.MEASUREMENT_DATA)
                            {
                                mIsDownloadMeasureData = true;
                            }
                            Common.Log("まだサーバーの最新データがあるかもなので取得繰り返し");
                            ContinueNextSeq(SEQ_CHECK_SERVER_UPDATE);
                            return;
                        }
                    }
                    //popintRowIDを紐づけし直す
                    if (mIsDownloadPointData)
                    {
                        // Relinking runs once per user after that user's download loop, and only
                        // if some pass returned data. The flag is cleared first, so the next user
                        // starts unset.
                        mIsDownloadPointData = false;
                        // Copies server point ids into local measurement data that is linked to a
                        // point only by its local row id.
                        updatePointRowId(GetTargetUserSeq());
                    }
                    //PointRowIDの紐づけを再実行する
                    if (mIsDownloadMeasureData)
                    {
                        mIsDownloadMeasureData = false;
                        // Links downloaded measurement data that carries a server point id but no
                        // local point row.
                        UpdateMeasurementPointRowId(GetTargetUserSeq());
                    }


                    //グループユーザーデータの場合はグループユーザー分ループする
                    if (NeedGroupUserData())
                    {
                        // Point and data targets repeat the whole chain from CHECK_LOCAL_UPDATE
                        // for each group member. With two members, indexes 0 and 1 are synced and
                        // reaching index 2 ends the target. With an empty list the index becomes 1
                        // and the target ends after the login user.
                        mUserIndex++;
                        if (mUserIndex < mGroupUserList.Count)
                        {
                            ContinueNextSeq(SEQ_CHECK_LOCAL_UPDATE);
                            return;
                        }
                    }
                    //データ取得処理終了
                    OnDataSyncSeqFinished(true, "");
                    break;
            }
        }

        /// <summary>
        /// Called when a target's chain ends. Success moves to the next target, and failure jumps
        /// to END so the remaining targets are skipped; either way DoSyncProcess continues. The
        /// result and code stored here are what the final delegate call reports.
        /// </summary>
        public void OnDataSyncSeqFinished(bool result, string apiErrorCode)
        {
            mResult = result;
            mApiErrorCode = apiErrorCode;

            if (result)
            {
                mSyncTarget++;
            }
            else
            {
                mSyncTarget = (int) SynchronizeTarget.END;
            }

            DoSyncProcess();
        }

        /// <summary>
        /// The Task is not awaited, so an exception thrown inside a step stays in that Task and is
        /// not observed by this code.
        /// </summary>
        private void ContinueNextSeq(int nextSeq)
        {
            mSyncSeq = nextSeq;
            // 別タスクで呼び出すことでスタックオーバーフロー回避
            Task.Run(() => DoDataSyncSeq());
        }

        #endregion

        #region ヘルパ

        /// <summary>
        /// Points and measurement data are the only targets synced per group member; every other
        /// target uses the login user.
        /// </summary>
        private bool NeedGroupUserData()
        {
            if (mSyncTarget == (int)SynchronizeTarget.MEASUREMENT_POINT ||
                mSyncTarget == (int)SynchronizeTarget.MEASUREMENT_DATA
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the seq whose data the current step handles: the member at mUserIndex for point
        /// and data targets, otherwise the login user. An empty group list falls back to the login
        /// user, so those targets still sync once.
        /// </summary>
        private int GetTargetUserSeq()
        {
            if (NeedGroupUserData())
            {
                if (mGroupUserList.Count == 0) return mLoginUserInfo.UserSeq;
                return mGroupUserList[mUserIndex].UserSeq;
            }

            return mLoginUserInfo.UserSeq;
        }

        /// <summary>
        /// Decides whether local data changed since the last server sync. A null record gives
        /// false. A sync date still at its initial value with a set last-update date gives true, as
        /// for data edited but never synced. Otherwise it returns true only when the sync date
        /// compares lower than the last-update date; equal or greater only logs.
        /// </summary>
        public bool IsNewLocalDataExist(LastUpdate lastUpdate)
        {
            if (lastUpdate != null)
            {
                if (UtilDate.IsInitialDateTime(lastUpdate.ServerSynchronizeDate) &&
                    !UtilDate.IsInitialDateTime(lastUpdate.LastUpdateDate))
                {
                    Common.AddLog("日時同期が空 最終更新日時", lastUpdate.LastUpdateDate);
                    return true;
                }

                if (lastUpdate.ServerSynchronizeDate.CompareTo(lastUpdate.LastUpdateDate) < 0)
                {
                    Common.AddLog("日時同期 < 最終更新日時 最終更新日時", lastUpdate.LastUpdateDate);
                    return true;
                }
                else if (lastUpdate.ServerSynchronizeDate.CompareTo(lastUpdate.LastUpdateDate) > 0)
                {
                    Common.AddLog("日時同期 > 最終更新日時 最終更新日時", lastUpdate.LastUpdateDate);
                }
                else if (lastUpdate.ServerSynchronizeDate.CompareTo(lastUpdate.LastUpdateDate) == 0)
                {
                    Common.AddLog("日時同期 = 最終更新日時 最終更新日時", lastUpdate.LastUpdateDate);
                }
            }

            return false;
        }

        /// <summary>
        /// Compares the record's server-sync date with a server date string. A non-empty server
        /// date counts as new when the record is missing or its sync date is still initial.
        /// Otherwise it returns true only when the local sync date compares lower than the server
        /// date; a missing record with an empty server date gives false.
        /// </summary>
        public bool IsNewServerDataExist(LastUpdate localDBLastUpdate, string serverLastUpdateDate)
        {
            if(serverLastUpdateDate != "" && localDBLastUpdate == null) {
                Common.AddLog("日時同期が空 最終更新日時", serverLastUpdateDate);
                return true;
            }
            if (localDBLastUpdate == null)
            {
                return false;
            }
            if (UtilDate.IsInitialDateTime(localDBLastUpdate.ServerSynchronizeDate) && serverLastUpdateDate != "")
            {
                Common.AddLog("日時同期が空 最終更新日時", serverLastUpdateDate);
                return true;
            }

            var localLastUpdate = localDBLastUpdate.ServerSynchronizeDate;
            var serverLastUpdate = serverLastUpdateDate;
            if (localLastUpdate.CompareTo(serverLastUpdate) < 0)
            {
                Common.AddLog("日時同期 < 最終更新日時 最終更新日時", serverLastUpdate);
                return true;
            }
            if (localLastUpdate.CompareTo(serverLastUpdate) > 0)
            {
                Common.AddLog("日時同期 > 最終更新日時 最終更新日時", serverLastUpdate);
                return false;
            }
            if (localLastUpdate.CompareTo(serverLastUpdate) == 0)
            {
                Common.AddLog("日時同期 = 最終更新日時 最終更新日時", serverLastUpdate);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Starts the upload for the current target by attaching a self-removing handler to that
        /// manager's completion event, which forwards the result through OnUploadLocalDataFinished.
        /// Notices and group users have no case, because their chains never reach SEND_LOCAL_DATA.
        /// </summary>
        private void UploadLocalData(LastUpdate lastUpdate, UserInformation userInfo, int targetUserSeq)
        {
            switch (mSyncTarget)
            {
                #region ユーザー情報送信

                case (int) SynchronizeTarget.USER_INFORMATION:
                    Common.AppLog("[ユーザーSeq ={0}] サーバーにユーザー情報を送信", targetUserSeq);
                    Action<bool, string> userHandler = null;
                    userHandler = (bool result, string apiErrorCode) =>
                    {
                        mUserDBManager.OnUpdateUserFinished -= userHandler;
                        OnUploadLocalDataFinished.Invoke(result, apiErrorCode);
                    };
                    mUserDBManager.OnUpdateUserFinished += userHandler;
                    // User information is sent as the whole user record through UpdateUser,
                    // without the last-sync record.
                    mUserDBManager.UpdateUser(userInfo);
                    break;
                #endregion

                #region 測定者送信

                case (int) SynchronizeTarget.MEASURER:
                    Action<bool, string> measurerHandler = null;
                    measurerHandler = (bool result, string apiErrorCode) =>
                    {
                        mMeasurerDBManager.OnUploadLocalDataFinished -= measurerHandler;
                        Common.Log("測定者送信成功");
                        OnUploadLocalDataFinished.Invoke(result, apiErrorCode);
                    };
                    mMeasurerDBManager.OnUploadLocalDataFinished += measurerHandler;
                    mMeasurerDBManager.UploadLocalData(lastUpdate, userInfo);
                    break;

                #endregion

                #region 測定対象送信

                case (int) SynchronizeTarget.MEASUREMENT_POINT:
                    Action<bool, string> pointHandler = null;
                    pointHandler = (bool result, string apiErrorCode) =>
                    {
                        mPointDBManager.OnUploadLocalDataFinished -= pointHandler;
                        Common.Log("測定対象送信成功");
                        OnUploadLocalDataFinished.Invoke(result, apiErrorCode);
                    };
                    mPointDBManager.OnUploadLocalDataFinished += pointHandler;
                    // Point, data, test-course and tag uploads pass targetUserSeq, which is the
                    // login seq here.
                    mPointDBManager.UploadLocalData(lastUpdate, userInfo, targetUserSeq);
                    break;

                #endregion

                #region 測定データ送信

                case (int) SynchronizeTarget.MEASUREMENT_DATA:
                    Action<bool, string> dataHandler = null;
                    dataHandler = (bool result, string apiErrorCode) =>
                    {
                        mMeasureDataDBManager.OnUploadLocalDataFinished -= dataHandler;
                        Common.Log("測定結果送信成功");
                        OnUploadLocalDataFinished.Invoke(result, apiErrorCode);
                    };
                    mMeasureDataDBManager.OnUploadLocalDataFinished += dataHandler;
                    mMeasureDataDBManager.UploadLocalData(lastUpdate, userInfo, targetUserSeq);
                    break;

                #endregion

                #region テストコース送信

                case (int) SynchronizeTarget.TEST_COURSE:
                    Action<bool, string> testCourseHandler = null;
                    testCourseHandler = (bool result, string apiErrorCode) =>
                    {
                        mTestCourseDBManager.OnUploadLocalDataFinished -= testCourseHandler;
                        Common.Log("テストコース送信成功");
                        OnUploadLocalDataFinished.Invoke(result, apiErrorCode);
                    };
                    mTestCourseDBManager.OnUploadLocalDataFinished += testCourseHandler;
                    mTestCourseDBManager.UploadLocalData(lastUpdate, userInfo, targetUserSeq);
                    break;
                #endregion

                #region タグ送信

                case (int)SynchronizeTarget.TAG:
                    Action<bool, string> tagHandler = null;
                    tagHandler = (bool result, string apiErrorCode) =>
                    {
                        mTagDBManager.OnUploadLocalDataFinished -= tagHandler;
                        Common.Log("測定対象送信成功");
                        OnUploadLocalDataFinished.Invoke(result, apiErrorCode);
                    };
                    mTagDBManager.OnUploadLocalDataFinished += tagHandler;
                    mTagDBManager.UploadLocalData(lastUpdate, userInfo, targetUserSeq);
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Starts the download for the current target. Each handler stores the server's last-update
        /// date in mReceiveDataLastUpdateDate before raising OnDownloadServerDataFinished; that
        /// order matters because the next step reads the field. The method is async void and cannot
        /// be awaited, and only the measurement-data call is awaited inside it.
        /// </summary>
        private async void DownloadServerData(LastUpdate lastUpdate, UserInformation userInfo, int targetUserSeq)
        {
            switch (mSyncTarget)
            {
                #region ユーザー情報取得

                case (int) SynchronizeTarget.USER_INFORMATION:
                    Action<bool, string, string> userHandler = null;
                    userHandler = (bool result, string apiErrorCode, string serverLastUpdate) =>
                    {
                        mUserDBManager.OnDownloadServerDataFinished -= userHandler;
                        mReceiveDataLastUpdateDate = serverLastUpdate;
                        Common.AppLog("[ユーザーSeq={0}] サーバーからユーザー情報取得", targetUserSeq);
                        OnDownloadServerDataFinished.Invoke(result, apiErrorCode);
                    };

                    mUserDBManager.OnDownloadServerDataFinished += userHandler;
                    // User information ignores the record and targetUserSeq and always downloads
                    // the login user.
                    mUserDBManager.DownloadServerData(mLoginUserInfo, mLoginUserInfo.UserSeq);
                    break;
                #endregion

                #region 測定者取得

                case (int) SynchronizeTarget.MEASURER:
                    Action<bool, string, string> measurerHandler = null;
                    measurerHandler = (bool result, string apiErrorCode, string serverLastUpdateDate) =>
                    {
                        mMeasurerDBManager.OnDownloadServerDataFinished -= measurerHandler;
                        Common.Log("サーバーから測定者取得");
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished.Invoke(result, apiErrorCode);
                    };
                    mMeasurerDBManager.OnDownloadServerDataFinished += measurerHandler;
                    mMeasurerDBManager.DownloadServerData(mLocalDBLastUpdate, mLoginUserInfo);
                    break;
                #endregion

                #region 測定対象取得

                case (int) SynchronizeTarget.MEASUREMENT_POINT:
                    Action<bool, string, string> pointHandler = null;
                    pointHandler = (bool result, string apiErrorCode, string serverLastUpdateDate) =>
                    {
                        mPointDBManager.OnDownloadServerDataFinished -= pointHandler;
                        Common.Log("サーバーから測定対象取得");
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished.Invoke(result, apiErrorCode);
                    };
                    mPointDBManager.OnDownloadServerDataFinished += pointHandler;
                    mPointDBManager.DownloadServerData(lastUpdate, userInfo, targetUserSeq);
                    break;
                #endregion

                #region 測定結果取得

                case (int) SynchronizeTarget.MEASUREMENT_DATA:
                    Action<bool, string, string> dataHandler = null;
                    dataHandler = (bool result, string apiErrorCode, string serverLastUpdateDate) =>
                    {
                        mMeasureDataDBManager.OnDownloadServerDataFinished -= dataHandler;
                        Common.Log("サーバーから測定結果取得");
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished.Invoke(result, apiErrorCode);
                    };
                    mMeasureDataDBManager.OnDownloadServerDataFinished += dataHandler;
                    // Awaited here, but the chain still continues only through the handler above.
                    await mMeasureDataDBManager.DownloadServerData(lastUpdate, userInfo, targetUserSeq);
                    break;
                #endregion

                #region お知らせ取得

                case (int) SynchronizeTarget.NOTICE:
                    Action<bool, string, string> noticeHandler = null;
                    noticeHandler = (bool result, string apiErrorCode, string serverLastUpdateDate) =>
                    {
                        mNoticeDBManager.OnDownloadServerDataFinished -= noticeHandler;
                        Common.AppLog("[ユーザーSeq ={0}] サーバーからお知らせ取得", targetUserSeq);
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished.Invoke(result, apiErrorCode);
                    };
                    mNoticeDBManager.OnDownloadServerDataFinished += noticeHandler;
                    // Notices are downloaded for the login user only; targetUserSeq appears only
                    // in the handler's log line.
                    mNoticeDBManager.DownloadServerData(mLocalDBLastUpdate, mLoginUserInfo);
                    break;
                #endregion

                #region テストコース取得

                case (int)SynchronizeTarget.TEST_COURSE:
                    Action<bool, string, string> testCourseHandler = null;
                    testCourseHandler = (bool result, string apiErrorCode, string serverLastUpdateDate) =>
                    {
                        mTestCourseDBManager.OnDownloadServerDataFinished -= testCourseHandler;
                        Common.AppLog("[ユーザーSeq ={0}] サーバーからテストコースを取得", targetUserSeq);
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished.Invoke(result, apiErrorCode);
                    };
                    mTestCourseDBManager.OnDownloadServerDataFinished += testCourseHandler;
                    mTestCourseDBManager.DownloadServerData(mLocalDBLastUpdate,mLoginUserInfo, targetUserSeq);
                    break;
                #endregion

                #region タグ取得

                case (int)SynchronizeTarget.TAG:
                    Action<bool, string, string> tagHandler = null;
                    tagHandler = (bool result, string apiErrorCode, string serverLastUpdateDate) =>
                    {
                        mTagDBManager.OnDownloadServerDataFinished -= tagHandler;
                        Common.Log("サーバーからタグ取得");
                        mReceiveDataLastUpdateDate = serverLastUpdateDate;
                        OnDownloadServerDataFinished.Invoke(result, apiErrorCode);
                    };
                    mTagDBManager.OnDownloadServerDataFinished += tagHandler;
                    mTagDBManager.DownloadServerData(mLocalDBLastUpdate, mLoginUserInfo, targetUserSeq);
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Maps the current target to the table name under which its last-sync record is stored,
        /// read from a new LastUpdateDatabaseManager rather than from the field. GROUP_USER and END
        /// map to an empty string, and neither performs a last-sync lookup.
        /// </summary>
        private string GetServerTableName()
        {
            string serverTable = "";
            LastUpdateDatabaseManager manager = new LastUpdateDatabaseManager();
            switch (mSyncTarget)
            {
                case (int) SynchronizeTarget.USER_INFORMATION:
                    serverTable = manager.SERVER_TABLE_USER;
                    break;
                case (int) SynchronizeTarget.MEASURER:
                    serverTable = manager.SERVER_TABLE_MEASURER;
                    break;
                case (int) SynchronizeTarget.MEASUREMENT_POINT:
                    serverTable = manager.SERVER_TABLE_MEASUREMENT_POINT;
                    break;
                case (int) SynchronizeTarget.MEASUREMENT_DATA:
                    serverTable = manager.SERVER_TABLE_MEASUREMENT_DATA;
                    break;
                case (int) SynchronizeTarget.NOTICE:
                    serverTable = manager.SERVER_TABLE_NOTICE;
                    break;
                case (int)SynchronizeTarget.TEST_COURSE:
                    serverTable = manager.SERVER_TABLE_TEST_COURSE;
                    break;
                case (int)SynchronizeTarget.TAG:
                    serverTable = manager.SERVER_TABLE_TAG;
                    break;
            }

            return serverTable;
        }

        /// <summary>
        /// 測定対象と測定データのポイントRowIDを紐づけし直す
        /// </summary>
        /// <param name="userSeq"></param>
        private void updatePointRowId(int userSeq)
        {
            // For each of the user's points that has a server id, measurement rows linked by
            // point_row_id but still carrying point_id 0 receive the point's ServerID. For
            // example, a point with RowID 7 and ServerID 120 turns rows (point_row_id 7, point_id
            // 0) into point_id 120.
            var searchCondition = SearchCondition.JoinWithAndCondition(new List<string>()
            {
                SearchCondition.Equal("user_seq", userSeq),
                SearchCondition.GreaterThanInt("server_id", 0),
            });
            List<MeasurementPoint> pointList = this.mPointDBManager.GetMeasurementPoint(null, searchCondition);
            for (int i = 0; i < pointList.Count; i++)
            {
                searchCondition = SearchCondition.JoinWithAndCondition(new List<string>()
                {
                    SearchCondition.Equal("user_seq", userSeq),
                    SearchCondition.Equal("point_row_id", pointList[i].RowID),
                    SearchCondition.Equal("point_id", POINT_ROW_ID_EMPTY_VALUE),
                });
                var targetDataList = this.mMeasureDataDBManager.GetMeasurementData(null, searchCondition);
                // Saves once per point, and only when some rows matched.
                if(targetDataList.Count > 0)
                {
                    for(int j = 0; j < targetDataList.Count; j++)
                    {
                        targetDataList[j].PointID = pointList[i].ServerID;
                    }
                    this.mMeasureDataDBManager.SaveInputMeasurementDataList(targetDataList);
                }
            }
        }

        /// <summary>
        /// Measurement data that has a point_id but no point_row_id is linked to the local point
        /// whose server_id equals that point_id.
        /// </summary>
        private void UpdateMeasurementPointRowId(int userSeq)
        {
            // point_row_idが空の測定データをチェック
            //  → point_idがローカルポイントにあるか
            //   → あれば|ポイント更新
            var searchCondition = SearchCondition.JoinWithAndCondition(new List<string>()
            {
                SearchCondition.Equal("user_seq", userSeq),
                SearchCondition.GreaterThanInt("point_id", POINT_ROW_ID_EMPTY_VALUE), // ポイントIDが入っているか
                SearchCondition.Equal("point_row_id", POINT_ROW_ID_EMPTY_VALUE) // ポイントが未登録の項目
            });

            List<MeasurementData> measurementDataList = this.mMeasureDataDBManager.GetMeasurementData(null, searchCondition);
            // Grouping by point id gives one point lookup and one save per distinct point. For
            // example, three rows with PointID 120 and a point with RowID 7 and server_id 120 all
            // get PointRowID 7 and are saved together. Rows whose point id has no local point stay
            // unlinked.
            var groupableData = measurementDataList.GroupBy(data => data.PointID);
            foreach(var group in groupableData)
            {
                searchCondition = SearchCondition.JoinWithAndCondition(new List<string>
                {
                    SearchCondition.Equal("user_seq", userSeq),
                    SearchCondition.Equal("server_id", group.Key) // サーバーに登録されているか
                });
                
                List<MeasurementPoint> pointList = this.mPointDBManager.GetMeasurementPoint(null, searchCondition);
                if(pointList.Count > 0)
                {
                    foreach(var data in group)
                    {
                        // If several points share the server id, the first one returned is used.
                        data.PointRowID = pointList[0].RowID;
                        Common.Log($"測定データ（{data.RowID}）とポイント（{pointList[0].RowID},{pointList[0].ServerID}）を紐づけ");
                    }

                    Common.Log($"測定データ更新：{Enumerable.Count(group)}件");
                    this.mMeasureDataDBManager.SaveInputMeasurementDataList(group.ToList());
                }
            }
        }

        #endregion

        /// <summary>
        /// Callback contract for the caller of SyncRequest, invoked once per run at END. It
        /// receives false and the failing step's error code, or the last target's result after all
        /// requested targets finish.
        /// </summary>
        public interface ServerDataSyncDelegate
        {
            void OnDatabaseSynchronizeFinished(bool result, string apiErrorCode);
        }
    }
}

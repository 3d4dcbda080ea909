/*
 * Defines a user record type and a controller that wraps user database and server operations for
 * login, registration, account changes and data sync. Most asynchronous methods share one pattern:
 * attach a lambda to an event of UserInformationDatabaseManager and start the operation. When the
 * lambda runs, it first detaches itself, then turns the raw result and API error code into display
 * text and raises this controller's own event. Error codes go through
 * ApiManager.GetApiErrorMessage, with the WD_ERR_18 resource used when that returns an empty
 * string. Login picks the server or local path by network state, and sync results come back
 * through the ServerDataSyncDelegate callback and are passed on to Delegate.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// Plain data record for one user. Each property maps one-to-one onto a private field, with no
    /// validation.
    /// </summary>
    public class UserInformation
    {
        private int mUserSeqNo;
        private string mCompany;
        private string mDepartment;
        private string mCountry;
        private int mCountryKbn;
        private string mArea;
        private int mAreaKbn;
        private string mMailAddress;
        private string mUserID;
        private List<Measurer> mMeasurer;
        private string mPassword;
        private int mMeasurerKbn;
        private string mGroupName;
        private string mAdminIcon;
        private int mDeleteFlag;
        private string mUpdateDate;
        private int mIndustryKbn;
        private int mCloudEnabledFlg;
        private int mCloudStatus;

        public int UserSeq
        {
            get { return mUserSeqNo; }
            set { mUserSeqNo = value; }
        }
        public string Company
        {
            get { return mCompany; }
            set { mCompany = value; }
        }
        public string Department
        {
            get { return mDepartment; }
            set { mDepartment = value; }
        }
        public string Country
        {
            get { return mCountry; }
            set { mCountry = value; }
        }
        public int CountryKbn
        {
            get { return mCountryKbn; }
            set { mCountryKbn = value; }
        }
        public string Area
        {
            get { return mArea; }
            set { mArea = value; }
        }
        public int AreaKbn
        {
            get { return mAreaKbn; }
            set { mAreaKbn = value; }
        }
        public string MailAddress
        {
            get { return mMailAddress; }
            set { mMailAddress = value; }
        }
        public string UserID
        {
            get { return mUserID; }
            set { mUserID = value; }
        }
        public List<Measurer> Measurer
        {
            get { return mMeasurer; }
            set { mMeasurer = value; }
        }
        public string Password
        {
            get { return mPassword; }
            set { mPassword = value; }
        }
        public int MeasurerKbn
        {
            get { return mMeasurerKbn; }
            set { mMeasurerKbn = value; }
        }
        public string GroupName
        {
            get { return mGroupName; }
            set { mGroupName = value; }
        }
        public string AdminIcon
        {
            get { return mAdminIcon; }
            set { mAdminIcon = value; }
        }
        public int DeleteFlag
        {
            get { return mDeleteFlag; }
            set { mDeleteFlag = value; }
        }
        public string UpdateDate
        {
            get { return mUpdateDate; }
            set { mUpdateDate = value; }
        }
        public int IndustryKbn
        {
            get { return mIndustryKbn; }
            set { mIndustryKbn = value; }
        }
        public int CloudEnabledFlg
        {
            get { return mCloudEnabledFlg; }
            set { mCloudEnabledFlg = value; }
        }
        public int CloudStatus
        {
            get { return mCloudStatus; }
            set { mCloudStatus = value; }
        }  
        /// <summary>
        /// MemberwiseClone makes a shallow copy. Value and string fields are copied, but the
        /// Measurer list reference is shared, so changing that list through the clone also changes
        /// it for the original.
        /// </summary>
        public UserInformation Clone()
        {
            return (UserInformation)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Implements ServerDataSyncDelegate so the sync object can call OnDatabaseSynchronizeFinished
    /// on it. Results reach callers either through the events below or through Delegate.
    /// </summary>
    class UserInformationController : ServerDataSynchronize.ServerDataSyncDelegate
    {
        private UserInformationDatabaseManager mUserDBManager;
        private SavedMeasurerDatabaseManager mSavedMeasurerDBManager;
        private ApiManager mApiManager;
        private UserInformation mUserInfo;
        /// <summary>
        /// Cloud flag that Login passes to ServerLogin.
        /// </summary>
        private int NORMAL = 0;
        private int CLOUD_ENABLE = 1;

        /// <summary>
        /// The handlers raise these events without a null check. A caller must therefore subscribe
        /// to the matching event before starting an operation; an event with no subscriber throws
        /// NullReferenceException when the result arrives.
        /// </summary>
        public event Action<bool, string> OnResponseReceived;
        public event Action<bool, string, bool> OnServerLoginFinished;
        public event Action<bool, string, UserInformation> OnRegisterUserFinished;
        public event Action<bool, string, bool> OnLoginFinished;
        public event Action<bool, string, bool> OnLocalLoginFinished;
        public event Action<bool, string> OnCheckAppVersion;
        public event Action<bool, string, List<Industry>> OnGetIndustryFinished;
        public event Action<bool, string> OnCheckUserExists;
        /// <summary>
        /// Receives sync results and offline login results. LocalLogin calls it directly, while the
        /// sync paths first check it through CheckDelegateMethodIsImplemented.
        /// </summary>
        public UserInformationController.UserInformationControllerDelegate Delegate;
        ServerDataSynchronize mServerDataSync;

        /// <summary>
        /// ApiManager comes from its shared instance. The database managers and the sync object are
        /// created new for each controller, and the lambdas below subscribe to this controller's
        /// own mUserDBManager.
        /// </summary>
        public UserInformationController()
        {
            mUserDBManager = new UserInformationDatabaseManager();
            mSavedMeasurerDBManager = new SavedMeasurerDatabaseManager();
            mApiManager = ApiManager.SharedManager();
            mUserInfo = new UserInformation();
            mServerDataSync = new ServerDataSynchronize();
        }
        
        /// <summary>
        /// Syncs the user table only. Offline or as a guest, it reports success straight to
        /// Delegate without contacting the server. That early return needs Delegate to be set; with
        /// no Delegate, the sync request is still sent.
        /// </summary>
        public void SynchronizePasswordLock()
        {
            if (!UtilNetwork.IsNetworkConnected() || AppPreferences.IsGuestUser())
            {
                if (CheckDelegateMethodIsImplemented())
                {
                    Delegate.OnDatabaseSynchronizeFinished(true, "");
                    return;
                }
            }

            // This object must be registered as the sync delegate before SyncRequest so that
            // completion reaches OnDatabaseSynchronizeFinished.
            mServerDataSync.Delegate = this;
            mServerDataSync.SyncRequest(mServerDataSync.DB_USER);
        }

        public void SynchronizeLogin()
        {
            if (!UtilNetwork.IsNetworkConnected() || AppPreferences.IsGuestUser())
            {
                if (CheckDelegateMethodIsImplemented())
                {
                    Delegate.OnDatabaseSynchronizeFinished(true, "");
                    return;
                }
            }

            mServerDataSync.Delegate = this;
            // The table flags are combined with bitwise OR into one byte. One sync then covers the
            // user, group, measurer, measurement point, measurement data, notice, test course and
            // tag tables.
            mServerDataSync.SyncRequest((byte)(mServerDataSync.DB_USER | mServerDataSync.DB_GROUP_USER | mServerDataSync.DB_MEASURER | mServerDataSync.DB_MEASUREMENT_POINT | mServerDataSync.DB_MEASUREMENT_DATA | mServerDataSync.DB_NOTICE | mServerDataSync.DB_TEST_COURSE | mServerDataSync.DB_TAG));
        }

        public UserInformation GetLoginUserInformation()
        {
            UserInformation userInformation = mUserDBManager.GetLoginUserInformation();
            return userInformation;
        }

        public UserInformation GetGuestUserInformation()
        {
            UserInformation userInformation = mUserDBManager.GetUserOfflineInformation();
            return userInformation;
        }

        /// <summary>
        /// The result arrives on OnRegisterUserFinished. Success carries the user the manager
        /// returned; failure carries null together with the mapped message, or WD_ERR_18 when the
        /// code has no message.
        /// </summary>
        public void RegisterUser(UserInformation newUserInformation)
        {
            Action<bool, string, UserInformation> caller = null;
            // Declaring caller as null first lets the lambda refer to itself so it can
            // unsubscribe. Removing it before raising the event stops it from running again when a
            // later registration completes.
            caller = (bool result, string apiErrorCode, UserInformation userInformation) =>
            {
                mUserDBManager.OnRegisterUserFinished -= caller;
                if (result)
                {
                    OnRegisterUserFinished(true, "", userInformation);
                }
                else
                {
                    string errorMesssage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMesssage != String.Empty)
                    {
                        OnRegisterUserFinished(false, errorMesssage, null);
                    }
                    else
                    {
                        OnRegisterUserFinished(false, Common.GetResource("WD_ERR_18"), null);
                    }
                }
            };
            mUserDBManager.OnRegisterUserFinished += caller;
            mUserDBManager.RegisterUser(newUserInformation);
        }

        /// <summary>
        /// Handles results the same way as RegisterUser; only the manager call differs.
        /// </summary>
        public void RegisterUserEnableCloud(UserInformation newUserInformation)
        {
            Action<bool, string, UserInformation> caller = null;
            caller = (bool result, string apiErrorCode, UserInformation userInformation) =>
            {
                mUserDBManager.OnRegisterUserFinished -= caller;
                if (result)
                {
                    OnRegisterUserFinished(true, "", userInformation);
                }
                else
                {
                    string errorMesssage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMesssage != String.Empty)
                    {
                        OnRegisterUserFinished(false, errorMesssage, null);
                    }
                    else
                    {
                        OnRegisterUserFinished(false, Common.GetResource("WD_ERR_18"), null);
                    }
                }
            };
            mUserDBManager.OnRegisterUserFinished += caller;
            mUserDBManager.RegisterUserEnableCloud(newUserInformation);
        }

        /// <summary>
        /// Unlike most methods here, the manager's failure text is passed on as received, with no
        /// GetApiErrorMessage mapping and no fallback.
        /// </summary>
        public void NewUserPasswordCertify(UserInformation newUserInformation)
        {
            Action<bool, string> caller = null;
            caller = (bool result, string apiErrorMessage) =>
            {
                mUserDBManager.OnResponseReceived -= caller;
                if (result)
                {
                    OnResponseReceived(true, "");                                       
                }
                else
                {
                    OnResponseReceived(false, apiErrorMessage);
                }
            };
            mUserDBManager.OnResponseReceived += caller;
            mUserDBManager.NewUserPasswordCertify(newUserInformation);
        }

        /// <summary>
        /// Handles results the same way as NewUserPasswordCertify, but starts the cloud variant of
        /// the manager call.
        /// </summary>
        public void NewUserPasswordCertifyEnableCloud(UserInformation newUserInformation)
        {
            Action<bool, string> caller = null;
            caller = (bool result, string apiErrorMessage) =>
            {
                mUserDBManager.OnResponseReceived -= caller;
                if (result)
                {
                    OnResponseReceived(true, "");
                }
                else
                {
                    OnResponseReceived(false, apiErrorMessage);
                }
            };
            mUserDBManager.OnResponseReceived += caller;
            mUserDBManager.NewUserPasswordCertifyEnableCloud(newUserInformation);
        }

        /// <summary>
        /// Online, the result arrives on OnLoginFinished. Offline, LocalLogin reports through
        /// Delegate.OnLocalLoginFinished instead, so a caller that needs both paths must supply
        /// both the event handler and the Delegate.
        /// </summary>
        public void Login(string mailAddress, string password)
        {
            if (UtilNetwork.IsNetworkConnected())
            {
                //NWがある場合:サーバーからのログイン
                Action<bool, string, bool> caller = null;
                // This handler is chained onto the controller's own OnServerLoginFinished, which
                // ServerLogin raises. On failure it resets the user database and stores
                // Common.NO_USER as the login user, then passes all three values on unchanged.
                caller = (bool isSuccess, string errorMessage, bool isLocalLogin) =>
                {
                    OnServerLoginFinished -= caller;
                    if (!isSuccess)
                    {
                        Database.ResetUser();
                        AppPreferences.SaveLoginUserSeq(Common.NO_USER);
                    }
                    OnLoginFinished(isSuccess, errorMessage, isLocalLogin);
                };
                OnServerLoginFinished += caller;
                ServerLogin(mailAddress, password, NORMAL);

            }
            else
            {
                LocalLogin(mailAddress, password);
            }
        }

        public bool UpdateLocalDBUserInformation(UserInformation userInformation)
        {
            // Returns the manager's success flag directly. The cloud variant below does the same
            // through its own save method.
            return mUserDBManager.SaveUserInformation(userInformation);
        }

        public bool UpdateCloudEnabledUserLocalDBInformation(UserInformation userInformation)
        {
            return mUserDBManager.SaveCloudEnabledUserInformation(userInformation);
        }

        /// <summary>
        /// ユーザー情報の削除
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <returns></returns>
        public bool DeleteUser(string searchCondition)
        {
            return mUserDBManager.DeleteUser(searchCondition);
        }

        /// <summary>
        /// 業種一覧取得
        /// </summary>
        public void GetIndusrtyList()
        {
            Action<bool, string, List<Industry>> caller = null;
            // On failure the list is null, so handlers must check the flag before using it.
            caller = (bool result, string apiErrorCode, List<Industry> industryList) =>
            {
                mUserDBManager.OnGetIndustryListFinished -= caller;
                if (result)
                {
                    OnGetIndustryFinished(true, "", industryList);
                }
                else
                {
                    string errorMesssage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMesssage == String.Empty)
                    {
                        OnGetIndustryFinished(false, Common.GetResource("WD_ERR_18"), null);
                    }
                    else
                    {
                        OnGetIndustryFinished(false, errorMesssage, null);
                    }
                }
            };
            mUserDBManager.OnGetIndustryListFinished += caller;
            mUserDBManager.GetIndstryList();
        }

        /// <summary>
        /// Offline login against stored accounts. The first account whose mail_addr matches is
        /// used, and its user number is passed to Database.ChangeUser. Passwords are checked only
        /// if that switch succeeds. An empty stored password gives WD_ERR_29, while a password
        /// mismatch, a failed ChangeUser or no matching account all give WD_ERR_01.
        /// </summary>
        public void LocalLogin(string mailAddress, string password)
        {
            AccountDatabaseManager aM = new AccountDatabaseManager();
            string where = SearchCondition.Equal("mail_addr", mailAddress);
            List<Account> accounts = aM.GetAccount(where);

            if (accounts.Count > 0)
            {
                if (Database.ChangeUser(accounts[0].UserSeq))
                {
                    // The same mail condition is reused to read the user record. This check runs
                    // before LoginLocalDatabase so that accounts with no stored password get their
                    // own message.
                    if(String.IsNullOrEmpty(mUserDBManager.GetUserInformation(where).Password))
                    {
                        Delegate.OnLocalLoginFinished(false, Common.GetResource("WD_ERR_29"));
                        return;
                    }
                    if (LoginLocalDatabase(mailAddress, password))
                    {
                        //ログインした場合はユーザーセーブデータを更新する
                        AppPreferences.SaveLoginUserSeq(accounts[0].UserSeq);
                       
                        // The login user number has been saved only after the password matched.
                        Common.Log("Success:Login");
                        Delegate.OnLocalLoginFinished(true, "");
                    }
                    else
                    {
                        Common.Log("Failed:Login");
                        //認証失敗
                        Delegate.OnLocalLoginFinished(false, Common.GetResource("WD_ERR_01"));
                    }
                }
                else
                {
                    Common.Log("Cannot:Login");
                    Delegate.OnLocalLoginFinished(false, Common.GetResource("WD_ERR_01"));
                }
            }
            else
            {
                Common.Log("Cannot:Login");
                //ログインできません
                Delegate.OnLocalLoginFinished(false, Common.GetResource("WD_ERR_01"));
            }
        }

        /// <summary>
        /// A false result is always reported with the WD_CHK_23 text, because the manager's result
        /// carries no error code here.
        /// </summary>
        public void CheckAppVersion(int userSeq, string password)
        {
            Action<bool> caller = null;
            caller = (bool result) =>
            {
                mUserDBManager.OnCheckAppVersion -= caller;
                if (result)
                {
                    OnCheckAppVersion(true, "");
                }
                else
                {
                    string msg = Common.GetResource("WD_CHK_23");
                    OnCheckAppVersion(false, msg);
                }
            };
            mUserDBManager.OnCheckAppVersion += caller;
            mUserDBManager.CheckAppVersion(userSeq, password);
        }

        //ユーザー情報登録
        public string LocalRegisterUser(UserInformation newUserInformation)
        {
            // The manager returns a result value, and UtilGetErrorMessage turns it into the string
            // returned to the caller.
            return UtilGetErrorMessage.GetErrorMessage(mUserDBManager.LocalRegisterUser(newUserInformation));
        }
        /// <summary>
        /// データベースファイルを退避する。
        /// 直前のファイルはまだ残しておく。
        /// /Database/0/user/user.dbが存在していたら処理続行.
        /// </summary>
        /// <returns></returns>
        public bool Delete0Folder()
        {
            return mUserDBManager.Delete0Folder();
        }
        /// <summary>
        /// 直前の0フォルダをtmp/userSeqフォルダにコピーする
        /// 処理続行できなかった場合、直前の0フォルダを戻す
        /// </summary>
        /// <param name="userSeq"></param>
        /// <returns></returns>
        public bool DeleteTmpFolder(int userSeq)
        {
            return mUserDBManager.DeleteTmpFolder(userSeq);
        }

        /// <summary>
        /// 直前のログインユーザーの情報をtmp/userSeqのフォルダ
        /// から/userSeqフォルダへコピーを行う
        /// </summary>
        /// <param name="userSeq"></param>
        /// <returns></returns>
        public bool RestoreFromTmp(int userSeq)
        {
            return mUserDBManager.RestoreFromTmp(userSeq);
        }

        /// <summary>
        /// Reports on OnResponseReceived, using the same code-to-message mapping and WD_ERR_18
        /// fallback as registration.
        /// </summary>
        public void DeleteAccountCloudEnable(UserInformation userInformation)
        {
            Action<bool, string> caller = null;
            caller = (bool result, string apiErrorCode) =>
            {
                mUserDBManager.OnResponseReceived -= caller;
                if (result)
                {
                    OnResponseReceived(true, "");
                }
                else
                {
                    string msg = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (!msg.Equals(String.Empty))
                    {
                        OnResponseReceived(false, msg);                        
                    }
                    else
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));                        
                    }
                }
            };
            mUserDBManager.OnResponseReceived += caller;
            mUserDBManager.DeleteAccountCloudEnable(userInformation);
        }

        /// <summary>
        /// Listens on the manager's OnUpdateUserFinished but reports on OnResponseReceived, so
        /// callers subscribe to OnResponseReceived to get update results.
        /// </summary>
        public void UpdateUserInformationCloudEnable(UserInformation userInformation)
        {
            Action<bool, string> caller = null;
            caller = (bool result, string apiErrorCode) =>
            {
                mUserDBManager.OnUpdateUserFinished -= caller;
                if (result)
                {
                    OnResponseReceived(true, "");
                }
                else
                {
                    string msg = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (0 < msg.Length)
                    {
                        OnResponseReceived(false, msg);
                    }
                    else
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_18"));
                    }
                }
            };
            mUserDBManager.OnUpdateUserFinished += caller;
            mUserDBManager.UpdateUser(userInformation);
        }

        /// <summary>
        /// Joins a mail-address condition and a password condition with AND. The login counts as
        /// valid only when a matching record exists and its UserSeq is above 0; a null record, or a
        /// UserSeq of 0 or below, fails.
        /// </summary>
        private bool LoginLocalDatabase(string mailAddress, string password)
        {
            string mailAddressCondition = SearchCondition.Equal("mail_addr", mailAddress);
            string passwordCondition = SearchCondition.Equal("password", password);
            string userInfoCondition = SearchCondition.JoinWithAndCondition(
                new List<string>() { mailAddressCondition, passwordCondition });

            UserInformation userInfo = mUserDBManager.GetUserInformation(userInfoCondition);
            if (userInfo==null)
            {
                return false;
            }
            if (userInfo.UserSeq > 0)
            {
                Common.Log("ローカルDB:メールアドレス" + userInfo.MailAddress);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Maps the server result to OnServerLoginFinished(success, message, third flag), with
        /// checks in this order. A failure at the app-version step gives WD_CHK_23 and false. The
        /// specific error code tested next gives its API message and true. Any other non-empty code
        /// gives WD_ERR_01 and false, and an empty code gives WD_ERR_36 and true. Success raises
        /// true, empty text and true.
        /// </summary>
        private void ServerLogin(string mailAddress, string password, int cloudEnabledFlg)
        {
            Action<bool, int, string> caller = null;
            caller = (bool result, int apiSeq, string apiErrorCode) =>
            {
                mUserDBManager.OnServerLoginFinished -= caller;
                if (result)
                {
                    OnServerLoginFinished(true, "", true);
                }
                else
                {
                    //アプリバージョンチェック失敗の場合
                    if (apiSeq == mUserDBManager.SEQ_CHECK_APP_VERSION)
                    {
                        OnServerLoginFinished(false, Common.GetResource("WD_CHK_23"), false);
                    }
                    //パスワード不一致の場合、ローカルのデータベースでログインチェックを行う
                    else if (apiErrorCode == "X00001")
                    {
                        OnServerLoginFinished(false, ApiManager.GetApiErrorMessage(apiErrorCode), true);
                    }
                    else if (!string.IsNullOrEmpty(apiErrorCode))
                    {
                        OnServerLoginFinished(false, Common.GetResource("WD_ERR_01"), false);
                    }
                    else
                    { 
                    OnServerLoginFinished(false, Common.GetResource("WD_ERR_36"), true);
                    }
                }
            };
            mUserDBManager.OnServerLoginFinished += caller;
            mUserDBManager.ServerLogin(mailAddress, password, cloudEnabledFlg);
        }

        /// <summary>
        /// Follows the same pattern: failure text is the mapped message, or WD_ERR_18 when the
        /// mapping is empty.
        /// </summary>
        public void CheckUserExists(int userSeq)
        {
            Action<bool, string> caller = null;
            caller = (bool result, string apiErrorCode) =>
            {
                mUserDBManager.OnCheckUserExistsFinished -= caller;
                if (result)
                {
                    OnCheckUserExists(true, "");
                }
                else
                {
                    string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                    if (errorMessage == String.Empty)
                    {
                        OnCheckUserExists(false, Common.GetResource("WD_ERR_18"));
                    }
                    else
                    {
                        OnCheckUserExists(false, errorMessage);
                    }
                }
            };
            mUserDBManager.OnCheckUserExistsFinished += caller;
            mUserDBManager.CheckUserExists(userSeq);
        }

        /// <summary>
        /// Callback from ServerDataSynchronize. On success the incoming code is forwarded
        /// unchanged; on failure it is mapped to a message, with WD_ERR_18 as the fallback. If no
        /// Delegate is set, the result is dropped.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, string apiErrorCode)
        {
            if (result)
            {
                if (CheckDelegateMethodIsImplemented())
                {
                    Delegate.OnDatabaseSynchronizeFinished(result, apiErrorCode);
                }
            }
            else
            {
                string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                if (0 < errorMessage.Length)
                {
                    if (CheckDelegateMethodIsImplemented())
                    {
                        Delegate.OnDatabaseSynchronizeFinished(result, errorMessage);
                    }
                }
                else
                {
                    if (CheckDelegateMethodIsImplemented())
                    {
                        Delegate.OnDatabaseSynchronizeFinished(result, Common.GetResource("WD_ERR_18"));
                    }
                }
            }
        }

        /// <summary>
        /// Only checks that Delegate is non-null, since any object behind an interface reference
        /// implements both methods.
        /// </summary>
        private bool CheckDelegateMethodIsImplemented()
        {
            if (Delegate == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Implemented by whichever caller sets Delegate. It receives sync completion and offline
        /// login results.
        /// </summary>
        public interface UserInformationControllerDelegate
        {
            void OnDatabaseSynchronizeFinished(bool result, string errorMessage);
            void OnLocalLoginFinished(bool result, string errorMessage);
        }
    }
}

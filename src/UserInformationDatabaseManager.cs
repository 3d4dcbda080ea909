/*
 * Keeps the signed-in user's record in step between the web API and a per-user local database, and
 * manages the per-user data folders on disk. Most public methods register a one-shot handler on an
 * `ApiManager` event, start the matching API call, and report through one of this class's own
 * events from inside that handler. `Database.ChangeUser` switches which user's database the later
 * reads and writes go to, so it runs before user, measurer and last-update rows are written. The
 * save paths share `InsertOrUpdateUserToLocalDB`, which decides between insert, update with a new
 * date, update without one, or no write. The folder helpers build paths under
 * LocalApplicationData, and `RestoreFromTmp` copies a `tmp_<userSeq>` folder into folder `0`.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;



namespace LumitesterSC
{
    /** 
     * ユーザー情報DB処理 Class
     */
    class UserInformationDatabaseManager
    {
        /** ユーザー情報DB Instance */
        private UserDatabase mUserDB;
        /** Web API Manager */
        private ApiManager mApiManager;
        /** WEB API 応答結果 */
        private ApiResponseResult mApiResponseResult;
        /** ユーザー情報 */
        private UserInformation mUserInfo;
        /// <summary> アカウントDBアクセスManager </summary>
        private AccountDatabaseManager mAccountDBManager;
        /// <summary> 最終更新日時DBアクセスManager </summary>
        private LastUpdateDatabaseManager mLastUpdateDBManager;

        /// <summary>
        /// ユーザの更新結果返却メッセージ
        /// </summary>
        public event Action<bool, string> OnUpdateUserFinished;

        /// <summary>
        /// WEB API 応答受信完了時の応答メッセージ
        /// </summary>
        public event Action<bool, string> OnResponseReceived;

        /// <summary>
        /// サーバにログインした時の結果。失敗時はどのフェーズで失敗したかをint型で返す。
        /// </summary>
        public event Action<bool, int, string> OnServerLoginFinished;

        /// <summary>
        /// サーバーからデータを取得をした時の結果
        /// </summary>
        public event Action<bool, string, string> OnDownloadServerDataFinished;

        /// <summary>
        /// ユーザー登録完了時のハンドラ
        /// </summary>
        public event Action<bool, string, UserInformation> OnRegisterUserFinished;

        /// <summary>
        /// ユーザー存在確認の応答結果
        /// </summary>
        public event Action<bool, string> OnCheckUserExistsFinished;

        /// <summary>アプリのバージョンチェック時 </summary>
        public event Action<bool> OnCheckAppVersion;
        /// <summary> クラウド対応のログイン時の業界一覧取得が完了したときに呼ばれる </summary>
        public event Action<bool, string, List<Industry>> OnGetIndustryListFinished;

        /// <summary>
        /// ログイン時のシーケンス
        /// </summary>
        public readonly int SEQ_CHECK_APP_VERSION = 1;
        /// <summary>
        /// Phase codes passed as the int of `OnServerLoginFinished`. `SEQ_CAN_LOGIN` has no
        /// initializer and the constructor does not set it, so it holds the default 0; a failed
        /// login reports 0 when refused at the can-login step and 2 when it fails later.
        /// </summary>
        public readonly int SEQ_GET_USER_INFO = 2;
        /// <summary>
        /// ログイン時の利用可能チェック結果による離脱時のシーケンス
        /// </summary>
        public readonly int SEQ_CAN_LOGIN;

        /** 
         * コンストラクタ
         */
        public UserInformationDatabaseManager()
        {
            // All collaborators are created once per instance and reused by every method. Many
            // methods still create their own controllers or database managers locally instead of
            // using these fields.
            this.mUserDB = new UserDatabase();
            // The API manager comes from `SharedManager()` rather than a constructor, and every
            // `+=` and `-=` in this class works on its events.
            this.mApiManager = ApiManager.SharedManager();
            this.mApiResponseResult = new ApiResponseResult();
            this.mUserInfo = new UserInformation();
            this.mAccountDBManager = new AccountDatabaseManager();
            this.mLastUpdateDBManager = new LastUpdateDatabaseManager();
        }


        /// <summary>
        /// サーバーからデータを（ユーザー情報、計測者情報）取得するメソッド
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="targetUserSeq"></param>
        public async void DownloadServerData(UserInformation userInfo, int targetUserSeq)
        {
            // The handler is declared as null first so the lambda can refer to itself and
            // unsubscribe. Every async method in this class uses the same pattern.
            Action<int, string, UserInformation> handler = null;
            // Runs when `GetUserInfoApi` completes. On success it merges the caller's values into
            // the server record, makes sure a saved-measurer entry exists, and writes the user
            // locally. On success the third argument of `OnDownloadServerDataFinished` is the
            // server record's previous `UpdateDate` string, and it is empty on failure.
            handler = (int status, string apiErrorCode, UserInformation userInformation) =>
            {
                // Unsubscribing first makes this a one-shot handler, so a later
                // `GetUserInfoFinished` from another caller does not run this download logic
                // again.
                this.mApiManager.OnGetUserInfoFinished -= handler;
                if(status == this.mApiManager.SUCCESS)
                {
                    Common.Log("サーバーからデータ取得成功");

                    //constで定義した取得条件代入
                    userInformation.UserSeq = userInfo.UserSeq;
                    // `UserSeq`, `Password` and `GroupName` are overwritten with the caller's
                    // values before saving, so the local row keeps what the caller supplied for
                    // these three fields.
                    userInformation.Password = userInfo.Password;
                    userInformation.GroupName = userInfo.GroupName;
                    //前回の日付格納用
                    string tmpLastAccessDate = userInformation.UpdateDate.ToString();

                    // `MeasurerController` is used only for the administrator-mode check below.
                    MeasurerController measurerController = new MeasurerController();
                    SavedMeasurerController savedMeasurerController = new SavedMeasurerController();

                    // Looks up the saved measurer by the caller's `UserSeq`. That value equals
                    // `userInformation.UserSeq` after the assignment above.
                    SavedMeasurer savedMeasurer = savedMeasurerController.GetSavedMeasurer(userInfo.UserSeq);

                    // With no entry, one is created from the server's `UserID` and seq. An
                    // existing entry is rewritten only in administrator mode; otherwise it is left
                    // as is.
                    if (savedMeasurer == null)
                    {
                        // ローカルDBに取得データが存在してない場合、
                        // ローカルDB保持の計測者一覧に、データベースから取得した、ユーザー情報を追加保存する
                        savedMeasurer = new SavedMeasurer();
                        savedMeasurer.MeasurerName = userInformation.UserID;
                        savedMeasurer.UserSeq = userInformation.UserSeq;
                        savedMeasurerController.SaveMeasurer(savedMeasurer);
                    }
                    else if (measurerController.IsNowAdministrator())
                    {
                        // 管理者モードの場合は自分の計測者情報を更新する
                        savedMeasurer = new SavedMeasurer();
                        savedMeasurer.MeasurerName = userInformation.UserID;
                        savedMeasurer.UserSeq = userInformation.UserSeq;
                        savedMeasurerController.SaveMeasurer(savedMeasurer);
                    }

                    //取得したデータをローカルDBに保存
                    if(SaveServerUserInformation(userInformation))
                        //取得したデータをローカルDBに保存の成功パターン
                        OnDownloadServerDataFinished(true, "", tmpLastAccessDate);
                    else
                        //取得したデータをローカルDBに保存の失敗パターン
                        OnDownloadServerDataFinished(false, "", "");
                }
                else
                {
                    // A failed API status skips every local write and forwards the API error code
                    // with an empty date.
                    OnDownloadServerDataFinished(false, apiErrorCode, "");
                }
            };
            // The handler is subscribed before the call starts, so a response that arrives quickly
            // is not missed.
            this.mApiManager.OnGetUserInfoFinished += handler;
            // This method is `async void`: callers cannot await it and learn the result only
            // through `OnDownloadServerDataFinished`, which must have a subscriber before the
            // call, because the event is invoked without a null check.
            await this.mApiManager.GetUserInfoApi(userInfo.UserSeq, userInfo.Password);
        }

        /// <summary>
        /// ユーザー情報更新Method
        /// </summary>
        /// <param name="userInformation"></param>
        public bool SaveUserInformation(UserInformation userInformation)
        {
            // 次の取得処理で使う更新日時
            var tmpLastDate = UtilDate.GetGregorianUtcNowString();

            //検索条件作成
            string searchCondition = SearchCondition.Equal("user_seq", userInformation.UserSeq);
            //共通項目：更新日時セット
            userInformation.UpdateDate = tmpLastDate;

            // `UpdateDate` is stamped with the current UTC time before the compare-and-save. The
            // last-update record and the account sync below run only when the helper reports a
            // real write: an insert, or a change in a field other than `GroupName`.
            if (this.InsertOrUpdateUserToLocalDB(userInformation, searchCondition))
            {
                // The last-update entry for the server user table uses the same timestamp that was
                // written into `UpdateDate`, so the two stay equal.
                this.mLastUpdateDBManager.SaveLastUpdate(userInformation.UserSeq, userInformation.UserSeq,
                    this.mLastUpdateDBManager.SERVER_TABLE_USER, tmpLastDate, "");

                // ログイン者のアカウント情報取得
                var accountController = new AccountController();
                // Accounts are matched by `user_seq`, and only the first match gets its mail
                // address replaced. With no match, nothing is written.
                var accountSearchCondition = SearchCondition.Equal("user_seq", userInformation.UserSeq);
                var accountList = accountController.GetAccount(accountSearchCondition);
                if (accountList.Count > 0)
                {
                    // アカウントのメールアドレスを更新
                    accountList[0].MailAddress = userInformation.MailAddress;
                    accountController.SaveAccount(accountList[0]);
                }
            }

            // The result is true on every path, whatever `InsertOrUpdateUserToLocalDB` returned.
            return true;
        }

        /// <summary>
        /// ユーザー情報更新(クラウドあり)Method
        /// </summary>
        /// <param name="userInformation"></param>
        public bool SaveCloudEnabledUserInformation(UserInformation userInformation)
        {
            // 次の取得処理で使う更新日時
            var tmpLastDate = UtilDate.GetGregorianUtcNowString();

            //検索条件作成
            string searchCondition = SearchCondition.Equal("user_seq", userInformation.UserSeq);
            //共通項目：更新日時セット
            userInformation.UpdateDate = tmpLastDate;

            // Same flow as `SaveUserInformation`, but the account sync below runs the other way.
            if (this.InsertOrUpdateUserToLocalDB(userInformation, searchCondition))
            {
                this.mLastUpdateDBManager.SaveLastUpdate(userInformation.UserSeq, userInformation.UserSeq,
                    this.mLastUpdateDBManager.SERVER_TABLE_USER, tmpLastDate, "");

                // ログイン者のアカウント情報取得
                var accountController = new AccountController();
                // Accounts are found by mail address, and the first match takes the user's seq.
                // This ties an existing mail-address account to the seq the server assigned.
                var accountSearchCondition = SearchCondition.Equal("mail_addr", userInformation.MailAddress);
                var accountList = accountController.GetAccount(accountSearchCondition);
                if (accountList.Count > 0)
                {
                    // アカウントのユーザーシーケンスを更新
                    accountList[0].UserSeq = userInformation.UserSeq;
                    accountController.SaveAccount(accountList[0]);
                }
            }

            // Like `SaveUserInformation`, this returns true regardless of the outcome of the save.
            return true;
        }

        /// <summary>
        /// ユーザー情報削除Method
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <returns></returns>
        public bool DeleteUser(string searchCondition)
        {
            // The delete runs inside a `Begin`/`Commit` pair on the user database.
            this.mUserDB.Begin();
            // Returns true only when both the delete and the `Commit` succeed. If the delete
            // fails, the method returns false without calling `Commit`.
            if (this.mUserDB.DeleteDBUserInformation(searchCondition))
            {
                // A failed `Commit` is reported as false even though the delete call itself
                // succeeded.
                if (this.mUserDB.Commit())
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

        /// <summary>
        /// サーバー側から取得してきたユーザー情報Method
        /// </summary>
        /// <param name="userInformation"></param>
        public bool SaveServerUserInformation(UserInformation userInformation)
        {
            //検索条件作成
            string searchCondition = SearchCondition.Equal("user_seq", userInformation.UserSeq);

            // The boolean from the insert-or-update helper is discarded, and this method does not
            // touch the update date, the last-update table or accounts.
            this.InsertOrUpdateUserToLocalDB(userInformation, searchCondition);

            // Always true, so `DownloadServerData` takes its success branch whenever the API call
            // succeeded.
            return true;
        }

        /// <summary>
        /// ユーザー情報取得
        /// </summary>
        /// <param name="searchCondition"></param>
        public UserInformation GetUserInformation(string searchCondition)
        {
            // Returns whatever the database layer yields for the condition. The callers here treat
            // null as "no such user".
            return this.mUserDB.GetDBUserInformation(searchCondition);
        }

        /// <summary>
        /// ログイン中のユーザー情報取得
        /// </summary>
        /// <returns></returns>
        public UserInformation GetLoginUserInformation()
        {
            // The seq comes from the stored login preference, so the result depends on
            // `SaveLoginUserSeq` having been called. It is read from whichever user database
            // `Database.ChangeUser` last selected.
            var loginUserSeq = AppPreferences.GetLoginUserSeq();
            string searchCondition = SearchCondition.Equal("user_seq", loginUserSeq);
            return this.mUserDB.GetDBUserInformation(searchCondition);
        }


        /// <summary>
        /// ユーザー取得(通常使用)
        /// </summary>
        /// <returns></returns>
        public UserInformation GetUserOfflineInformation()
        {
            // Reads the row for the `Common.GUEST_USER` seq from the currently selected database.
            string searchCondition = SearchCondition.Equal("user_seq", Common.GUEST_USER);
            return this.mUserDB.GetDBUserInformation(searchCondition);
        }

        /// <summary>
        /// ログインAPI通し
        /// </summary>
        /// <param name="mailAddress"></param>
        /// <param name="password"></param>
        public async Task ServerLogin(string mailAddress, string password, int cloudEnabledFlg)
        {
            // These local managers are captured by the nested handler below and used after both
            // API calls have finished.
            var accountDBManager = new AccountDatabaseManager();
            var savedMeasurerDBManager = new SavedMeasurerDatabaseManager();

            // ログイン可能かの確認
            Action<int, string, int> canLoginHandler = null;
            // Stage one: `CanLoginApi` checks the credentials and, on success, yields the user's
            // seq. The handler is async because it may go on to start stage two, `GetUserInfoApi`.
            canLoginHandler = async (int canLoginStatus, string value, int userSeq) =>
            {
                // Removed first so that this handler runs once per `ServerLogin` call.
                this.mApiManager.OnCanLoginFinished -= canLoginHandler;

                // ログイン可能
                if (canLoginStatus == this.mApiManager.SUCCESS)
                {
                    // ログインユーザーseqを昔のログインユーザーとして保存。
                    AppPreferences.SaveLoginUserSeq(userSeq);

                    // Declared outside the branches so the nested `getUserInfoHandler` can read it
                    // through its closure.
                    UserInformation dbUserInfo = null;

                    // ログインユーザーデータベース変更
                    if (!Database.ChangeUser(userSeq))
                    {
                        // If the user database cannot be selected, login fails in phase
                        // `SEQ_GET_USER_INFO` and carries the can-login value string.
                        OnServerLoginFinished(false, SEQ_GET_USER_INFO, value);
                        return; // データベース変更失敗
                    }
                    // A local row for this seq means the user has logged in on this machine
                    // before, and the server fetch is skipped.
                    dbUserInfo = this.GetLoginUserInformation();


                    // データベースにユーザーがいる場合
                    if(dbUserInfo != null)
                    {
                        // パスワードがDBに保存されていなかったら、保存する
                        if(dbUserInfo.Password == null || dbUserInfo.Password.Equals("") || !dbUserInfo.Password.Equals(password))
                        {
                            // The local password is replaced when it is null, empty, or different
                            // from the one just accepted by the server. `SaveUserInformation` then
                            // stamps a new update date, because `Password` is one of the
                            // date-changing fields.
                            dbUserInfo.Password = password;
                            this.SaveUserInformation(dbUserInfo);
                        }

                        // すでにユーザーはいる場合は、そのままログインをする
                        OnServerLoginFinished(true, SEQ_GET_USER_INFO, "");
                        // Returning here means `GetUserInfoApi` is never called for users already
                        // stored locally, so their profile is not refreshed from the server at
                        // login.
                        return;
                    }



                    // ユーザー取得
                    Action<int, string, UserInformation> getUserInfoHandler = null;
                    // Stage two: builds the local user from the server profile plus the login
                    // credentials, then saves the account, login seq, measurer and user rows in
                    // that order.
                    getUserInfoHandler = (int getUserInfoStatus, string apiErrorCode, UserInformation userInformation) =>
                    {
                        // Unsubscribed on entry so that later user-info responses do not repeat
                        // this login path.
                        this.mApiManager.OnGetUserInfoFinished -= getUserInfoHandler;

                        // ログイン取得成功
                        if (getUserInfoStatus == mApiManager.SUCCESS)
                        {
                            // ログインに使った情報とAPIで取得した情報を合成
                            userInformation.UserSeq = userSeq;
                            // The server profile's seq, password and mail address are replaced
                            // with the values used for this login.
                            userInformation.Password = password;
                            userInformation.MailAddress = mailAddress;

                            // `GroupName` is filled from the local row when there is one,
                            // otherwise empty. This keeps it non-null for the `Equals` checks in
                            // `InsertOrUpdateUserToLocalDB`.
                            if (dbUserInfo == null)
                            {
                                userInformation.GroupName = "";
                            }
                            else
                            {
                                userInformation.GroupName = dbUserInfo.GroupName;
                            }

                            // アカウント情報、ユーザー情報の保存
                            var account = new Account();
                            // The account row links the mail address to the seq and is saved
                            // before the database switch below.
                            account.MailAddress = userInformation.MailAddress;
                            account.UserSeq = userInformation.UserSeq;
                            accountDBManager.SaveAccount(account);

                            // ログインユーザーseqを昔のログインユーザーとして保存。
                            AppPreferences.SaveLoginUserSeq(userInformation.UserSeq);

                            // データベースを切り替えて計測者情報を保存
                            if (Database.ChangeUser(userInformation.UserSeq))
                            {
                                //ローカルDBチェック
                                var measurerController = new MeasurerController();
                                // The saved-measurer logic matches `DownloadServerData`: create
                                // when absent, rewrite in administrator mode. It runs only if the
                                // second `ChangeUser` succeeds.
                                var savedMeasurerController = new SavedMeasurerController();
                                SavedMeasurer savedMeasurer = savedMeasurerController.GetSavedMeasurer(userInformation.UserSeq);

                                // In this branch the new entry goes through
                                // `SavedMeasurerController`, while the administrator branch below
                                // writes through `SavedMeasurerDatabaseManager` directly.
                                if (savedMeasurer == null)
                                {
                                    // 計測者一覧にデータを追加保存する
                                    savedMeasurer = new SavedMeasurer();
                                    savedMeasurer.UserSeq = userInformation.UserSeq;
                                    savedMeasurer.MeasurerName = userInformation.UserID;
                                    savedMeasurerController.SaveMeasurer(savedMeasurer);
                                }
                                else if (measurerController.IsNowAdministrator())
                                {
                                    // 管理者メニューは自分の計測者情報を更新する
                                    savedMeasurer = new SavedMeasurer();
                                    savedMeasurer.MeasurerName = userInformation.UserID;
                                    savedMeasurer.UserSeq = userInformation.UserSeq;
                                    savedMeasurerDBManager.SaveSavedMeasurer(savedMeasurer);
                                }
                            }

                            // `SaveUserInformation` returns true on every path, so the success
                            // event follows whether or not the insert-or-update wrote anything.
                            if (SaveUserInformation(userInformation))
                            {
                                OnServerLoginFinished(true, SEQ_GET_USER_INFO, "");
                            }
                            else
                            {
                                OnServerLoginFinished(false, SEQ_GET_USER_INFO, "");
                            }
                        }
                        else
                        {
                            // A failed user-info request is reported in phase `SEQ_GET_USER_INFO`
                            // with the API error code.
                            OnServerLoginFinished(false, SEQ_GET_USER_INFO, apiErrorCode);
                        }
                    };
                    // Stage two's handler is attached only after stage one succeeded and before
                    // its API call is started.
                    this.mApiManager.OnGetUserInfoFinished += getUserInfoHandler;
                    await this.mApiManager.GetUserInfoApi(userSeq, password);
                }
                else
                {
                    // Refused logins report `SEQ_CAN_LOGIN` together with the value string from
                    // `CanLoginApi`.
                    OnServerLoginFinished(false, SEQ_CAN_LOGIN, value);
                }
            };
            // Stage one starts here. The returned Task completes when `CanLoginApi` returns, and
            // the login outcome is known only from `OnServerLoginFinished`.
            this.mApiManager.OnCanLoginFinished += canLoginHandler;
            // `cloudEnabledFlg` is passed through to the API unchanged.
            await this.mApiManager.CanLoginApi(mailAddress, password, cloudEnabledFlg);
        }

        /// <summary>
        /// パスワード変更
        /// </summary>
        /// <param name="userInformation"></param>
        /// <param name="newPassword"></param>
        public async void ChangePassword(UserInformation userInformation, string newPassword)
        {
            // Changes the password on the server first; the local row is updated only after the
            // server accepts it.
            Action<int, string> handler = null;
            handler = (int status, string apiErrorCode) =>
            {
                this.mApiManager.OnChangePasswordFinished -= handler;
                if (status == this.mApiManager.SUCCESS)
                {
                    // The caller's object is changed in place, so it holds the new password after
                    // a successful call.
                    userInformation.Password = newPassword;
                    // The second argument true asks the database layer to treat this as a dated
                    // update, the same flag `InsertOrUpdateUserToLocalDB` uses for field changes
                    // other than `GroupName`.
                    if (this.mUserDB.UpdateDBUserInformation(userInformation, true))
                    {
                        OnResponseReceived(true, "");
                    }
                    else
                    {
                        OnResponseReceived(false, "");
                    }
                }
                else
                {
                    OnResponseReceived(false, apiErrorCode);
                }
            };
            // `async void`, so the outcome is known only through `OnResponseReceived`. An empty
            // string there means success or a local write failure, and a non-empty one is the API
            // error code.
            this.mApiManager.OnChangePasswordFinished += handler;
            await this.mApiManager.ChangePasswordApi(userInformation, newPassword);
        }

        /// <summary>
        /// データベースに新規ユーザログイン情報を登録メソッド
        /// </summary>
        /// <param name="newUserInformation"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task RegisterUser(UserInformation newUserInformation)
        {
            // Registers on the server by mail address. On success it fills local defaults,
            // switches to the new user's database, and stores a measurer entry and the user row.
            Action<int, string, int> handler = null;
            handler = (statusCode, apiErrorCode, userSeq) =>
            {
                this.mApiManager.OnRegisterUserFinished -= handler;

                //Web APIで新規ユーザ登録成功の場合
                if (statusCode == mApiManager.SUCCESS)
                {
                    // The seq assigned by the server replaces whatever the caller had set.
                    // `Password` and `GroupName` start empty and the icon starts as the "not
                    // selected" measurer icon.
                    newUserInformation.UserSeq = userSeq;
                    // An empty password and group name keep these fields non-null for the later
                    // field comparisons.
                    newUserInformation.Password = "";
                    newUserInformation.GroupName = "";
                    // `DeleteFlag` and `MeasurerKbn` are reset to 0, so the stored row starts as
                    // active.
                    newUserInformation.AdminIcon = Icons.GetNotSelectedMeasurerIconFile();
                    newUserInformation.DeleteFlag = 0;
                    newUserInformation.MeasurerKbn = 0;

                    // データベース切り替え
                    if (Database.ChangeUser(newUserInformation.UserSeq))
                    {
                        // 計測者一覧にデータを追加保存する
                        var savedMeasurerController = new SavedMeasurerController();
                        // A measurer entry is added without first checking for an existing one,
                        // unlike the login path.
                        var newMeasurer = new SavedMeasurer();
                        newMeasurer.MeasurerName = newUserInformation.UserID;
                        newMeasurer.UserSeq = newUserInformation.UserSeq;
                        savedMeasurerController.SaveMeasurer(newMeasurer);

                        //ローカルDBに登録できる場合
                        if (SaveUserInformation(newUserInformation))
                        {
                            // The filled-in object is passed back so the caller can use the
                            // server-assigned seq.
                            OnRegisterUserFinished(true, "", newUserInformation);
                        }
                        else
                        {
                            //ローカルDBに登録できない場合
                            OnRegisterUserFinished(false, apiErrorCode, null);
                        }
                    }
                    else
                    {
                        //データベース切り替え失敗の場合
                        OnRegisterUserFinished(false, apiErrorCode, null);
                    }
                }
                else
                {
                    //WEB API処理失敗の場合
                    OnRegisterUserFinished(false, apiErrorCode, null);
                }
            };
            // The request sends only `MailAddress` and `CloudEnabledFlg`; the rest of
            // `newUserInformation` is used locally after success.
            this.mApiManager.OnRegisterUserFinished += handler;
            await this.mApiManager.RegisterUserApi(newUserInformation.MailAddress, newUserInformation.CloudEnabledFlg);
        }
        /// <summary>
        /// データベースに新規ユーザログイン情報を登録メソッド(クラウドあり)
        /// </summary>
        /// <param name="newUserInformation"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task RegisterUserEnableCloud(UserInformation newUserInformation)
        {
            // Cloud variant: applies the same defaults but writes nothing locally and does not
            // switch databases, leaving persistence to the caller.
            Action<int, string, int> handler = null;
            handler = (statusCode, apiErrorCode, userSeq) =>
            {
                this.mApiManager.OnRegisterUserFinished -= handler;

                //Web APIで新規ユーザ登録成功の場合
                if (statusCode == mApiManager.SUCCESS)
                {
                    // The object is filled in place and then passed through the event. On success
                    // `apiErrorCode` is forwarded as it arrived from the API.
                    newUserInformation.UserSeq = userSeq;
                    newUserInformation.Password = "";
                    newUserInformation.GroupName = "";
                    newUserInformation.AdminIcon = Icons.GetNotSelectedMeasurerIconFile();
                    newUserInformation.DeleteFlag = 0;
                    newUserInformation.MeasurerKbn = 0;
                    // Success here means only that the server registered the address.
                    OnRegisterUserFinished(true, apiErrorCode, newUserInformation);
                }
                else
                {
                    //WEB API処理失敗の場合
                    OnRegisterUserFinished(false, apiErrorCode, null);
                }
            };
            this.mApiManager.OnRegisterUserFinished += handler;
            await this.mApiManager.RegisterUserApi(newUserInformation.MailAddress, newUserInformation.CloudEnabledFlg);
        }

        /// <summary>
        /// ユーザの利用パスワードの再発行（初期化）を申請する
        /// </summary>
        /// <param name="mailAddress"></param>
        public async Task ReissuePassword(string mailAddress)
        {
            // Asks the server to reissue the password for a mail address, then clears any locally
            // stored password for that address.
            Action<int, string> handler = null;
            handler = (int status, string apiErrorCode) =>
            {
                // Unsubscribed first so that this runs once per call.
                this.mApiManager.OnReissuePasswordFinished -= handler;
                // サーバー申請成功
                if (status == this.mApiManager.SUCCESS)
                {


                    // メールアドレスを使用してローカルDBに別ユーザーがいたら削除
                    var tmpAccountDBManager = new AccountDatabaseManager();

                    // 検索条件作成
                    string searchCondition = SearchCondition.Equal("mail_addr", mailAddress);

                    // アカウントデータを取得し、ローカルDBからユーザー情報を取得
                    var accountList = tmpAccountDBManager.GetAccount(searchCondition);

                    //データベースのユーザーがいる場合
                    if (accountList.Count > 0)
                    {
                        // データベース切り替え
                        if (Database.ChangeUser(accountList[0].UserSeq))
                        {
                            // The same `mail_addr` condition built for the account lookup is
                            // reused against the user table after switching to that account's
                            // database. The first matching account decides which database is
                            // searched.
                            UserInformation userInformation = this.GetUserInformation(searchCondition);
                            // 現在ローカルDBにあるパスワードを""に書き換え
                            userInformation.Password = ""; ;
                            // The password is set to an empty string and saved, so the old
                            // password is no longer kept locally. `SaveUserInformation` also
                            // stamps a new update date, because the password changed.
                            this.SaveUserInformation(userInformation);
                        }
                    }

                    // 初回サーバー申請成功
                    OnResponseReceived(true, "");
                }
                else if (status == this.mApiManager.API_ERROR)
                {
                    // Errors are split by status: `API_ERROR` forwards the server's code, and any
                    // other failure reports an empty code.
                    OnResponseReceived(false, apiErrorCode);
                }
                else
                {
                    // This branch covers any non-success status other than `API_ERROR`.
                    OnResponseReceived(false, "");
                }
            };
            // The Task completes when the request returns; the result is known only through
            // `OnResponseReceived`.
            this.mApiManager.OnReissuePasswordFinished += handler;
            await this.mApiManager.ReissuePasswordApi(mailAddress);
        }

        /// <summary>
        /// 新規利用パスワードを発行する
        /// </summary>
        /// <param name="userInformation"></param>
        public async Task NewUserPasswordCertify(UserInformation userInformation)
        {
            // クラウド情報更新及びアカウント追加を行う場合のDBマネージャー
            var accountDBManager = new AccountDatabaseManager();
            // Two chained calls: `CanLoginApi` confirms the mail and password and yields the seq,
            // then `UpdateUserApi` sends the profile. Local account, user and measurer rows are
            // written only after both succeed.
            var savedMeasurerDBManager = new SavedMeasurerDatabaseManager();

            // ログインチェックハンドラー
            Action<int, string, int> canLoginhandler = null;
            // Async because the success branch awaits `UpdateUserApi`. Unlike most other methods,
            // the string given to `OnResponseReceived` here is a display message, not an API code.
            canLoginhandler = async (canLoginStatus, canLoginErrorCode, userSeq) =>
            {
                // Unsubscribed on entry so that this runs once per call.
                this.mApiManager.OnCanLoginFinished -= canLoginhandler;

                // ログイン可能な場合
                if (canLoginStatus == this.mApiManager.SUCCESS)
                {
                    // ユーザーシーケンスをセット
                    userInformation.UserSeq = userSeq;
                    // サーバーにユーザー情報を送信
                    Action<int, string> updateUserHandler = null;
                    // Runs after `UpdateUserApi`, and at that point `userInformation.UserSeq`
                    // already holds the seq from `CanLoginApi`.
                    updateUserHandler = (int updateStatus, string updateErrorCode) =>
                    {
                        // Unsubscribed first so that this runs once per call.
                        this.mApiManager.OnUpdateUserFinished -= updateUserHandler;
                        // メールアドレスとユーザーシーケンスを入れたいので、ここで行う
                        if (updateStatus == mApiManager.SUCCESS)
                        {
                            // 登録先アカウントの保存
                            var account = new Account();
                            // The account is written through the shared `mAccountDBManager`,
                            // before the login seq is stored and before the database switch.
                            account.UserSeq = userInformation.UserSeq;
                            account.MailAddress = userInformation.MailAddress;
                            // The preference is stored next, so `GetLoginUserInformation` resolves
                            // to this user afterwards.
                            this.mAccountDBManager.SaveAccount(account);

                            // ログインユーザーseqを昔のログインユーザーとして保存。
                            AppPreferences.SaveLoginUserSeq(userInformation.UserSeq);

                            // ログインユーザーデータベース変更
                            if (Database.ChangeUser(userInformation.UserSeq))
                            {
                                // ローカルDBに保存
                                if (SaveUserInformation(userInformation))
                                {
                                    // A success from `SaveUserInformation` leads to adding a
                                    // measurer entry, and only then is success reported.
                                    Common.Log("ローカルDB：ユーザー情報更新");
                                    // 計測者一覧にデータを追加保存する
                                    var newMeasurer = new SavedMeasurer();
                                    newMeasurer.MeasurerName = userInformation.UserID;
                                    newMeasurer.UserSeq = userInformation.UserSeq;
                                    savedMeasurerDBManager.SaveSavedMeasurer(newMeasurer);
                                    // The success event carries an empty message.
                                    OnResponseReceived(true, "");
                                }
                                else
                                {
                                    // A failed save and a failed database switch are both reported
                                    // with the `WD_ERR_01` resource text.
                                    OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                                }
                            }
                            else
                            {
                                OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                            }
                        }
                        else if (updateStatus == mApiManager.API_ERROR)
                        {
                            // The API code `E00001` is shown as the `WD_ERR_01` resource text, and
                            // every other API code is turned into a message by
                            // `ApiManager.GetApiErrorMessage`.
                            if (updateErrorCode.Equals("E00001"))
                            {
                                OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                            }
                            else
                            {
                                // Only `API_ERROR` statuses reach the message lookup. Other
                                // failures fall through to the generic resource text.
                                var errorMessage = ApiManager.GetApiErrorMessage(updateErrorCode);
                                OnResponseReceived(false, errorMessage);
                            }
                        }
                        else
                        {
                            OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                        }
                    };
                    // Subscribed before `UpdateUserApi` starts so the response is not missed.
                    this.mApiManager.OnUpdateUserFinished += updateUserHandler;
                    // ユーザーを更新
                    await this.mApiManager.UpdateUserApi(userInformation);
                }
                else
                {
                    // Can-login failures use the same three-way mapping as update failures:
                    // `E00001` gives `WD_ERR_01`, other API codes go through `GetApiErrorMessage`,
                    // and non-API failures give `WD_ERR_01`.
                    if (canLoginStatus == this.mApiManager.API_ERROR)
                    {
                        // `Equals` is called on the error code, so the code must be non-null
                        // whenever the status is `API_ERROR`.
                        if (canLoginErrorCode.Equals("E00001"))
                        {
                            OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                        }
                        else
                        {
                            var errorMessage = ApiManager.GetApiErrorMessage(canLoginErrorCode);
                            OnResponseReceived(false, errorMessage);
                        }
                    }
                    else
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                    }
                }
            };
            // The can-login handler is attached before the call, which uses the credentials and
            // cloud flag from `userInformation`.
            this.mApiManager.OnCanLoginFinished += canLoginhandler;
            // The caller's object is changed in place: its `UserSeq` is overwritten with the seq
            // from `CanLoginApi`.
            await this.mApiManager.CanLoginApi(userInformation.MailAddress, userInformation.Password, userInformation.CloudEnabledFlg);
        }
        /// <summary>
        /// 新規利用パスワードを発行する(クラウドあり)
        /// </summary>
        /// <param name="userInformation"></param>
        public async Task NewUserPasswordCertifyEnableCloud(UserInformation userInformation)
        {
            // クラウド情報更新及びアカウント追加を行う場合のDBマネージャー
            var accountDBManager = new AccountDatabaseManager();
            // Cloud variant: the same can-login then update sequence, with the same error mapping,
            // but no local account, user or measurer writes.
            var savedMeasurerDBManager = new SavedMeasurerDatabaseManager();

            // ログインチェックハンドラー
            Action<int, string, int> canLoginhandler = null;
            // Async so that `UpdateUserApi` can be awaited inside the success branch.
            canLoginhandler = async (canLoginStatus, canLoginErrorCode, userSeq) =>
            {
                this.mApiManager.OnCanLoginFinished -= canLoginhandler;

                // ログイン可能な場合
                if (canLoginStatus == this.mApiManager.SUCCESS)
                {
                    // ユーザーシーケンスをセット
                    userInformation.UserSeq = userSeq;
                    // サーバーにユーザー情報を送信
                    Action<int, string> updateUserHandler = null;
                    // Only the server update's result is reported.
                    updateUserHandler = (int updateStatus, string updateErrorCode) =>
                    {
                        this.mApiManager.OnUpdateUserFinished -= updateUserHandler;
                        // Success sends an empty message, and failures map as in
                        // `NewUserPasswordCertify`.
                        if (updateStatus == mApiManager.SUCCESS)
                        {
                            // Nothing is stored locally on success; only `UserSeq` on the caller's
                            // object has changed.
                            OnResponseReceived(true, "");
                        }
                        else if (updateStatus == mApiManager.API_ERROR)
                        {
                            if (updateErrorCode.Equals("E00001"))
                            {
                                OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                            }
                            else
                            {
                                var errorMessage = ApiManager.GetApiErrorMessage(updateErrorCode);
                                OnResponseReceived(false, errorMessage);
                            }
                        }
                        else
                        {
                            OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                        }
                    };
                    this.mApiManager.OnUpdateUserFinished += updateUserHandler;
                    // ユーザーを更新
                    await this.mApiManager.UpdateUserApi(userInformation);
                }
                else
                {
                    // Failure mapping is identical to the non-cloud method, so users see the same
                    // messages.
                    if (canLoginStatus == this.mApiManager.API_ERROR)
                    {
                        if (canLoginErrorCode.Equals("E00001"))
                        {
                            OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                        }
                        else
                        {
                            var errorMessage = ApiManager.GetApiErrorMessage(canLoginErrorCode);
                            OnResponseReceived(false, errorMessage);
                        }
                    }
                    else
                    {
                        OnResponseReceived(false, Common.GetResource("WD_ERR_01"));
                    }
                }
            };
            // Subscribed before the can-login request starts.
            this.mApiManager.OnCanLoginFinished += canLoginhandler;
            await this.mApiManager.CanLoginApi(userInformation.MailAddress, userInformation.Password, userInformation.CloudEnabledFlg);
        }

        /// <summary>
        /// 退会メソッド
        /// </summary>
        /// <param name="userInformation"></param>
        public async System.Threading.Tasks.Task DeleteAccount(UserInformation userInformation)
        {
            // The account is marked deleted and stamped before it is sent. `UpdateUserApi` carries
            // the withdrawal, and local cleanup follows only if the server accepts it.
            userInformation.DeleteFlag = 1;
            // The timestamp is set directly on the object; the local user row is not written here.
            userInformation.UpdateDate = UtilDate.GetGregorianUtcNowString();

            // On success the handler removes this user's data folder, resets the active database,
            // clears the stored login seq, and deletes every account row with the user's mail
            // address.
            Action<int, string> handler = null;
            handler = (int status, string apiErrorCode) =>
            {
                this.mApiManager.OnUpdateUserFinished -= handler;

                // Web APIでDBに退会登録処理の成功
                if (status == this.mApiManager.SUCCESS)
                {
                    //Folder作成
                    string appDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC";

                    // フォルダ名の作成（底辺なし)
                    string dbDir = @"\LumitesterData\" + userInformation.UserSeq;
                    // The path is the LocalApplicationData app folder plus the data subfolder and
                    // the user seq. For seq 42 it ends in `\42`.
                    StringBuilder folderPath = new StringBuilder();
                    folderPath.Append(appDataDir);
                    folderPath.Append(dbDir);
                    string accListFileDir = folderPath.ToString();
                    // 存在チェック
                    bool bIsExistsDir = Directory.Exists(accListFileDir);
                    // The user database is closed before the folder is deleted, whether or not the
                    // folder exists.
                    this.mUserDB.Close();
                    // フォルダが存在していたら、それを削除
                    if (bIsExistsDir)
                    {
                        // Exceptions from deletion, reset or account cleanup are only logged, and
                        // no `OnResponseReceived` is raised on that path.
                        try
                        {
                            // Directory.Delete(フォルダパス、フォルダ内に含まれるファイルとディレクトリを再帰的に削除するか)
                            Directory.Delete(accListFileDir, true);
                            
                            // Databaseのユーザー情報を000に変更
                            Database.ResetUser();
                            
                            // ログインユーザーが変わっている（サーバー）場合は現在のログインユーザーをNO_USER(000)にする
                            if (AppPreferences.SaveLoginUserSeq(Common.NO_USER))
                            {
                                // ローカルデータベースからアカウント情報削除処理
                                Account account = new Account();
                                // Only the mail address of this object is used, as the search
                                // condition.
                                account.MailAddress = userInformation.MailAddress;
                                account.UserSeq = userInformation.UserSeq;
                                //削除失敗時True
                                bool bIsErr = false;

                                // 検索条件作成
                                string searchCondition = SearchCondition.Equal("mail_addr", account.MailAddress);
                                // アカウントデータを取得
                                List<Account> tmpAccountList = mAccountDBManager.GetAccount(searchCondition);
                                // Every account with this mail address is deleted, not just the
                                // first. A failure on any one marks the whole result as failed,
                                // but the loop still tries the rest.
                                if (tmpAccountList.Count > 0)
                                {
                                    foreach (Account tmpAccount in tmpAccountList)
                                    {
                                        // `bIsErr` becomes true on the first failed delete and
                                        // stays true.
                                        if (mAccountDBManager.DeleteAccount(tmpAccount) == false)
                                        {
                                            bIsErr = true;
                                        }
                                    }
                                }
                                // Success requires the server update, the folder deletion, the seq
                                // reset and every account delete to have succeeded.
                                if (!bIsErr)
                                {
                                    // Web APIで申請処理 & 退会登録処理 & ローカルデータベース関連削除処理 & ローカルsqlファイル情報削除の成功時
                                    OnResponseReceived(true, "");
                                }
                                else
                                {
                                    OnResponseReceived(false, "");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Nothing is raised to the caller after an exception, so listeners get
                            // no result on this path.
                            Common.Log(e.ToString());
                        }
                    }
                    else
                    {
                        // A missing user folder counts as failure even though the server already
                        // recorded the withdrawal.
                        OnResponseReceived(false, "");
                    }
                }
                else
                {
                    // On server failure the flag is put back to 0 so the caller's object is no
                    // longer marked deleted. `UpdateDate` keeps the new timestamp.
                    userInformation.DeleteFlag = 0;
                    OnResponseReceived(false, apiErrorCode);
                }
                // Ends the lambda; no value is returned.
                return;

            };
            // 申請、退会
            this.mApiManager.OnUpdateUserFinished += handler;
            await this.mApiManager.UpdateUserApi(userInformation);
        }
        /// <summary>
        /// 退会メソッド(クラウドありの場合)
        /// </summary>
        /// <param name="userInformation"></param>
        public async System.Threading.Tasks.Task DeleteAccountCloudEnable(UserInformation userInformation)
        {
            // Cloud variant: marks the account deleted and stamps it, but only reports the server
            // result, with no folder, database or account cleanup.
            userInformation.DeleteFlag = 1;
            userInformation.UpdateDate = UtilDate.GetGregorianUtcNowString();
            Action<int, string> handler = null;
            handler = (int status, string apiErrorCode) =>
            {
                this.mApiManager.OnUpdateUserFinished -= handler;

                // Web APIでDBに退会登録処理の成功
                if (status == this.mApiManager.SUCCESS)
                {
                    // Success carries an empty code; local data is left untouched.
                    OnResponseReceived(true, "");
                }
                else
                {
                    // Unlike `DeleteAccount`, `DeleteFlag` is not reset on failure, so the
                    // caller's object stays marked 1.
                    OnResponseReceived(false, apiErrorCode);
                }
                return;

            };
            // 申請、退会
            this.mApiManager.OnUpdateUserFinished += handler;
            await this.mApiManager.UpdateUserApi(userInformation);
        }

        /// <summary>
        /// 催し物モードの0フォルダを削除するメソッド
        /// </summary>
        /// <returns>常にTrue</returns>
        public bool Delete0Folder()
        {
            //Folder作成
            string appDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC";

            // フォルダ名の作成（底辺なし)
            string dbDir = @"\LumitesterData\" + 0;
            // The path is the app's data folder `0`, built the same way as the per-user folders in
            // `DeleteAccount`.
            StringBuilder folderPath = new StringBuilder();
            folderPath.Append(appDataDir);
            folderPath.Append(dbDir);
            string accListFileDir = folderPath.ToString();
            // 存在チェック
            bool bIsExistsDir = Directory.Exists(accListFileDir);
            // The user database is closed on every call, even when there is no folder to delete.
            this.mUserDB.Close();
            // フォルダが存在していたら、それを削除
            if (bIsExistsDir)
            {
                // Deletion errors are logged and not passed on; the method still returns true.
                try
                {
                    // Directory.Delete(フォルダパス、フォルダ内に含まれるファイルとディレクトリを再帰的に削除するか)
                    Directory.Delete(accListFileDir, true);
                }
                catch (Exception e)
                {
                    // Logged only; the caller cannot tell whether deletion succeeded.
                    Common.Log(e.ToString());
                }
            }

            // Returns true whether or not the folder existed or could be deleted.
            return true;
        }

        /// <summary>
        /// Deletes the `tmp_&lt;userSeq&gt;` data folder after closing the user database. A missing
        /// folder still counts as success, and false is returned only when an exception was caught.
        /// </summary>
        public bool DeleteTmpFolder(int userSeq)
        {
            // Path building, closing and deletion all sit inside one try, so any of them failing
            // yields false.
            try
            {
                //Folder作成
                string appDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC";

                // フォルダ名の作成（底辺なし)
                string dbDir = @"\LumitesterData\" + $"tmp_{userSeq}";
                // With userSeq 7 the folder name is `tmp_7`.
                StringBuilder folderPath = new StringBuilder();
                folderPath.Append(appDataDir);
                folderPath.Append(dbDir);
                string accListFileDir = folderPath.ToString();
                // 存在チェック
                bool bIsExistsDir = Directory.Exists(accListFileDir);
                // The user database is closed even when the folder is absent.
                this.mUserDB.Close();
                // フォルダが存在していたら、削除する
                if (bIsExistsDir)
                {
                    // The recursive delete removes all files and subfolders.
                    Directory.Delete(accListFileDir, true);
                }

                // True here covers both "deleted" and "nothing to delete".
                return true;
            }
            catch (Exception ex)
            {
                // The exception text is logged and false is returned.
                Common.Log(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reports whether at least one `tmp_*` folder exists under the data folder. A missing data
        /// folder or any exception gives false.
        /// </summary>
        public bool IsTmpFolder()
        {
            try
            {
                // The base is LocalApplicationData plus the app folder name, the same root the
                // other helpers use.
                var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC";
                var dbDir = @"\LumitesterData";
                var accListFileDir = appDataDir + dbDir;
                // Checked first so that `GetDirectories` is not called on a missing path.
                if (!Directory.Exists(accListFileDir))
                {
                    return false; // ベースディレクトリが存在しない
                }
                // tmp_*フォルダの存在チェック
                var tmpFolders = Directory.GetDirectories(accListFileDir, "tmp_*");
                // Any count of one or more is true; `GetTmpUserSeq` is stricter.
                return tmpFolders.Length > 0;
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the seq encoded in the one `tmp_*` folder name, or -1 when the data folder is
        /// missing, when there is not exactly one match, when the suffix is not an integer, or on
        /// an exception.
        /// </summary>
        public int GetTmpUserSeq()
        {
            try
            {
                // Uses the same root as `IsTmpFolder`.
                var appDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC";
                var dbDir = @"\LumitesterData";
                string accListFileDir = appDataDir + dbDir;
                if (!Directory.Exists(accListFileDir))
                {
                    return -1; // ベースディレクトリが存在しない
                }
                // tmp_*フォルダの存在チェック
                var tmpFolders = Directory.GetDirectories(accListFileDir, "tmp_*");
                // Zero matches and two or more matches both give -1, so an ambiguous state never
                // picks a folder.
                if(tmpFolders.Length != 1)
                {
                    return -1;
                }

                // `Substring(4)` drops the four-character `tmp_` prefix that the search pattern
                // guarantees. For example, `tmp_123` gives "123".
                var userSeqStr = Path.GetFileName(tmpFolders[0]).Substring(4); // 'tmp_'を取り除いたユーザーシーケンス
                // `int.TryParse` turns "123" into 123. A suffix such as "abc", or a value outside
                // int range, yields -1.
                if (int.TryParse(userSeqStr, out int userSeq))
                {
                    return userSeq;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Replaces data folder `0` with a copy of `tmp_&lt;userSeq&gt;`. Returns false when the
        /// tmp folder is missing or any step throws, and otherwise returns the result of
        /// `DirectoryCopy`.
        /// </summary>
        public bool RestoreFromTmp(int userSeq)
        {
            try
            {
                // アプリデータディレクトリ
                var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC";

                // tmp_userSeqディレクトリとコピー先のディレクトリ
                var dbDir = $"\\LumitesterData\\tmp_{userSeq}";
                // For userSeq 5 the source is the data folder's `tmp_5`, and the destination is
                // its sibling `0`.
                StringBuilder folderPath = new StringBuilder();
                folderPath.Append(appDataDir);
                folderPath.Append(dbDir);
                var tmpDir = folderPath.ToString();

                // The destination is always folder `0`, whatever the userSeq.
                var dbDir2 = "\\LumitesterData\\0";
                StringBuilder folderPath2 = new StringBuilder();
                folderPath2.Append(appDataDir);
                folderPath2.Append(dbDir2);
                var dir0 = folderPath2.ToString();

                // Checked before anything is deleted, so folder `0` stays as it is when there is
                // nothing to restore from.
                if (!Directory.Exists(tmpDir))
                {
                    // tmp_userSeq が存在しない場合、処理を終了
                    return false;
                }

                // フォルダ0が存在していたら、それを削除
                if (Directory.Exists(dir0))
                {
                    // Databaseを閉じる
                    this.mUserDB.Close();
                    // The database is closed only when folder `0` exists, and then that folder is
                    // deleted recursively.
                    Directory.Delete(dir0, true);
                }

                // 親ディレクトリが存在しない場合
                string parentDir = Path.GetDirectoryName(dir0);
                // The parent data folder is created if missing, then folder `0` is recreated
                // empty.
                if (!Directory.Exists(parentDir))
                {
                    // 親ディレクトリを作成
                    Directory.CreateDirectory(parentDir);
                }
                // フォルダ0を作成
                Directory.CreateDirectory(dir0);

                


                // ディレクトリコピー処理を実行
                return DirectoryCopy(tmpDir, dir0, true);
            }
            catch (Exception ex)
            {
                // Errors here are written to the console rather than to `Common.Log`, and the
                // method returns false.
                Console.WriteLine($"Error restoring from tmp_{userSeq} folder: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// sourceDir からdestDir にファイルをコピーするメソッド
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destPath"></param>
        /// <param name="copySubDirs"></param>
        /// <returns></returns>
        private static bool DirectoryCopy(string sourcePath, string destPath, bool copySubDirs)
        {
            // Copies the files of `sourcePath` into `destPath`, overwriting same-named files, then
            // recurses into each subfolder when `copySubDirs` is true. Exceptions are written to
            // the console and give false.
            try
            {
                // コピー元ディレクトリの情報を取得
                DirectoryInfo sourceDirInfo = new DirectoryInfo(sourcePath);

                // A missing source is turned into an exception that the catch below turns into
                // false.
                if (!sourceDirInfo.Exists)
                {
                    throw new DirectoryNotFoundException(
                        "Source directory does not exist: " + sourcePath);
                }

                // If the destination directory doesn't exist, create it.
                if (!Directory.Exists(destPath))
                {
                    // Creates the destination so that `CopyTo` has a target folder.
                    Directory.CreateDirectory(destPath);
                }

                // Get the files in the directory and copy them to the new location.
                FileInfo[] files = sourceDirInfo.GetFiles();
                // Only the files at this level are copied here; subfolders are handled by the
                // recursive branch below.
                foreach (FileInfo file in files)
                {
                    string tempPath = Path.Combine(destPath, file.Name);
                    // コピー先のディレクトリがなければ作成する
                    string destDir = Path.GetDirectoryName(tempPath);
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }
                    // `overwrite: true` replaces files already present in the destination.
                    file.CopyTo(tempPath, true);
                }

                // With `copySubDirs` false, only top-level files are copied.
                if (copySubDirs)
                {
                    // Get the subdirectories for the specified directory.
                    DirectoryInfo[] subDirs = sourceDirInfo.GetDirectories();

                    // Copy the directories to the new location.
                    foreach (DirectoryInfo subdir in subDirs)
                    {
                        // Each subfolder keeps its name under the destination. For example,
                        // `tmp_5\logs` is copied to `0\logs`.
                        string tempPath = Path.Combine(destPath, subdir.Name);
                        // The flag is passed down so the whole tree is copied. The boolean result
                        // of the recursive call is not used.
                        DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                    }
                }
                // True once this level's files and the recursive calls have run without throwing
                // here.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in DirectoryCopy: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// ユーザー情報をサーバーに送信
        /// </summary>
        /// <param name="userInformation"></param>
        public async void UpdateUser(UserInformation userInformation)
        {
            // Sends the profile to the server only; no local write happens here.
            Action<int, string> handler = null;
            handler = (int status, string apiErrorCode) =>
            {
                this.mApiManager.OnUpdateUserFinished -= handler;
                if (status == this.mApiManager.SUCCESS)
                {
                    // Reported through `OnUpdateUserFinished`, with an empty code on success and
                    // the API error code on failure.
                    OnUpdateUserFinished(true, "");
                }
                else
                {
                    OnUpdateUserFinished(false, apiErrorCode);
                }
            };
            this.mApiManager.OnUpdateUserFinished += handler;
            await this.mApiManager.UpdateUserApi(userInformation);
        }

        /// <summary>
        /// 業界一覧を取得
        /// </summary>
        public async void GetIndstryList()
        {
            // Fetches the industry list used at cloud login and forwards it through
            // `OnGetIndustryListFinished`.
            Action<int, string, List<Industry>> handler = null;
            handler = (int status, string apiErrorCode, List<Industry> industryList) =>
            {
                this.mApiManager.OnIndustryListFinished -= handler;
                if (status == this.mApiManager.SUCCESS)
                {
                    // The list is passed on as received. On failure the list argument is null and
                    // the error code is filled.
                    OnGetIndustryListFinished(true, "", industryList);
                }
                else
                {
                    // Subscribers must handle a null list on failure.
                    OnGetIndustryListFinished(false, apiErrorCode, null);
                }
            };
            this.mApiManager.OnIndustryListFinished += handler;
            await this.mApiManager.IndustryListApi();
        }

        /// <summary>
        /// アプリのバージョンを確認
        /// </summary>
        /// <param name="userSeq"></param>
        /// <param name="password"></param>
        public void CheckAppVersion(int userSeq, string password)
        {
            // This method is not async. CheckAppVersionApi is started without awaiting, and the
            // result arrives only through OnCheckAppVersion.
            Action<int, string, string> handler = null;
            // On success the server's version string and this assembly's file version are both
            // parsed with `System.Version` and compared field by field.
            handler = (int status, string apiErrorCode, string appVersion) =>
            {
                this.mApiManager.OnCheckAppVersion -= handler;
                if (status == this.mApiManager.SUCCESS)
                {
                    // バージョン
                    Version myServerVersion = new Version(appVersion);
                    // The app's version is the file version of the assembly that contains `App`.
                    Version myAppVersion = new Version(FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location).FileVersion);//アプリのバージョン

                    if (myAppVersion.CompareTo(myServerVersion) >= 0)
                    {
                        //アプリのバージョンがサーバーのバージョン以上ならログイン処理の継続
                        OnCheckAppVersion(true);
                    }
                    else
                    {
                        // False means the installed app is older than the version the server
                        // reports.
                        OnCheckAppVersion(false);
                    }
                }
                else 
                {
                    // No newer version was reported, so the login goes on.
                    OnCheckAppVersion(true);
                }
            };
            // Subscribed before the call so the response is caught.
            this.mApiManager.OnCheckAppVersion += handler;
            // The returned task is not awaited, so this method returns before the check completes.
            this.mApiManager.CheckAppVersionApi(userSeq, password);
        }

        /// <summary>
        /// ユーザーをローカルに登録する
        /// </summary>
        /// <param name="userInformation"></param>
        public int LocalRegisterUser(UserInformation userInformation)
        {
            // 計測者情報保存用データ
            var savedMeasurerDBManager = new SavedMeasurerDatabaseManager();

            // Registers a user without the server: switches to that user's database and adds the
            // row directly. Returns 0 when the add and the second switch succeed, and 1 otherwise.
            if (Database.ChangeUser(userInformation.UserSeq))
            {
                //ローカルDBに登録できる場合
                if (this.mUserDB.AddDBUserInformation(userInformation))
                {
                    // 登録先アカウントの保存
                    var account = new Account();
                    // The account, the login-seq preference and the measurer are written only
                    // after the user row was added.
                    account.UserSeq = userInformation.UserSeq;
                    account.MailAddress = userInformation.MailAddress;
                    this.mAccountDBManager.SaveAccount(account);

                    // ログインユーザーseqを昔のログインユーザーとして保存。
                    AppPreferences.SaveLoginUserSeq(userInformation.UserSeq);

                    // ログインユーザーデータベース変更
                    if (Database.ChangeUser(userInformation.UserSeq))
                    {
                        //ローカルDBチェック
                        var measurerController = new MeasurerController();
                        var savedMeasurerController = new SavedMeasurerController();
                        // Same saved-measurer rule as the login paths: create when absent, rewrite
                        // in administrator mode.
                        SavedMeasurer savedMeasurer = savedMeasurerController.GetSavedMeasurer(userInformation.UserSeq);

                        // A new entry is saved through the controller, and the administrator
                        // rewrite goes through `SavedMeasurerDatabaseManager`.
                        if (savedMeasurer == null)
                        {
                            // 計測者一覧にデータを追加保存する
                            savedMeasurer = new SavedMeasurer();
                            savedMeasurer.UserSeq = userInformation.UserSeq;
                            savedMeasurer.MeasurerName = userInformation.UserID;
                            savedMeasurerController.SaveMeasurer(savedMeasurer);
                        }
                        else if (measurerController.IsNowAdministrator())
                        {
                            // 管理者メニューは自分の計測者情報を更新する
                            savedMeasurer = new SavedMeasurer();
                            savedMeasurer.MeasurerName = userInformation.UserID;
                            savedMeasurer.UserSeq = userInformation.UserSeq;
                            savedMeasurerDBManager.SaveSavedMeasurer(savedMeasurer);
                        }

                        // The last-update timestamp uses the millisecond format
                        // `FORMAT_YYYYMMDDHHMMSSFFF`, unlike `SaveUserInformation`, which uses the
                        // default UTC string.
                        this.mLastUpdateDBManager.SaveLastUpdate(userInformation.UserSeq, userInformation.UserSeq,
                            this.mLastUpdateDBManager.SERVER_TABLE_USER, UtilDate.GetGregorianUtcNowString(UtilDate.FORMAT_YYYYMMDDHHMMSSFFF), "");

                        // 0 is the only success code.
                        return 0;
                    }
                }
                else
                {                   
                    // A failed add returns 1 before any account, preference or measurer is
                    // written.
                    return 1;
                }
            }

            // Also reached when the second `ChangeUser` fails, after the row, account and login
            // seq were already stored.
            return 1;
        }

        /// <summary>
        /// ユーザーがサーバーに存在するかチェックする
        /// </summary>
        /// <param name="userSeq"></param>
        public async Task CheckUserExists(int userSeq)
        {
            // Asks the server whether the seq exists and forwards the outcome through
            // `OnCheckUserExistsFinished`.
            Action<int, string> handler = null;
            handler = (int statusCode, string apiErrorCode) =>
            {
                this.mApiManager.OnCheckUserExistsFinished -= handler;
                if (statusCode == this.mApiManager.SUCCESS)
                {
                    // Any non-success status is reported as false with the API error code.
                    OnCheckUserExistsFinished(true, "");
                }
                else
                {
                    OnCheckUserExistsFinished(false, apiErrorCode);
                }
            };
            // Subscribed before the call starts.
            this.mApiManager.OnCheckUserExistsFinished += handler;
            await this.mApiManager.CheckUserExistsApi(userSeq);
        }

        /// <summary>
        /// データベースにユーザー情報を登録または更新
        /// </summary>
        /// <param name="userInformation"></param>
        /// <param name="updateCondition"></param>
        /// <returns></returns>
        private bool InsertOrUpdateUserToLocalDB(UserInformation userInformation, string updateCondition)
        {
            // Looks up the current row by the given condition. With no row the new record is
            // inserted, and with a row the fields are compared to decide how to update.
            var tmpUserInfo = this.GetUserInformation(updateCondition);
            // null（該当するユーザー情報なし）の場合はINSERTする
            if (tmpUserInfo == null)
            {
                // The insert's result is returned directly, so true here means the add succeeded.
                return this.mUserDB.AddDBUserInformation(userInformation);
            }
            else
            {
                // DB保存を行うかの判定用フラグ
                bool bIsUpdateDate = false;
                // `bIsUpdateDate` marks a change that should update with a new date, and
                // `bIsNotUpdateDate` marks a `GroupName`-only change that updates without one.
                bool bIsNotUpdateDate = false;
                //取得したユーザ情報とローカルDBのテーブル項目を比較し、変更がある場合は再登録
                if (!userInformation.Company.Equals(tmpUserInfo.Company))
                {
                    // The checks form an else-if chain, so only the first differing field is
                    // logged and decides the outcome. If both `GroupName` and a later field such
                    // as `DeleteFlag` differ, the `GroupName` branch wins. `Equals` is called on
                    // the incoming values, so those string fields must be non-null.
                    Common.Log("[userInformation]company changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.Department.Equals(tmpUserInfo.Department))
                {
                    Common.Log("[userInformation]department changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.CountryKbn.Equals(tmpUserInfo.CountryKbn))
                {
                    Common.Log("[userInformation]countryKbn changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.AreaKbn.Equals(tmpUserInfo.AreaKbn))
                {
                    Common.Log("[userInformation]areaKbn changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.MailAddress.Equals(tmpUserInfo.MailAddress))
                {
                    Common.Log("[userInformation]mailAddress changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.Password.Equals(tmpUserInfo.Password))
                {
                    Common.Log("[userInformation]password changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.UserID.Equals(tmpUserInfo.UserID))
                {
                    Common.Log("[userInformation]userID changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.Password.Equals(tmpUserInfo.Password))
                {
                    Common.Log("[userInformation]password changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.MeasurerKbn.Equals(tmpUserInfo.MeasurerKbn))
                {
                    Common.Log("[userInformation]measurerKbn changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.AdminIcon.Equals(tmpUserInfo.AdminIcon))
                {
                    Common.Log("[userInformation]adminIcon changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.GroupName.Equals(tmpUserInfo.GroupName))
                {
                    // A `GroupName` difference is the only case that updates without changing the
                    // date.
                    Common.Log("[userInformation]groupName changed!");
                    bIsNotUpdateDate = true;
                }
                else if (!userInformation.DeleteFlag.Equals(tmpUserInfo.DeleteFlag))
                {
                    Common.Log("[userInformation]deleteFlag changed!");
                    bIsUpdateDate = true;
                }
                else if (!userInformation.IndustryKbn.Equals(tmpUserInfo.IndustryKbn))
                {
                    // The `IndustryKbn` comparison is the last one in the chain.
                    Common.Log("[userInformation]deleteFlag changed!");
                    bIsUpdateDate = true;
                }
                

                // Returns the update's result when a date-changing field differs, so callers see
                // true only after a real dated write.
                if (bIsUpdateDate)
                {
                    Common.Log("ユーザー情報：更新日時を変更する");
                    // True asks the database layer for an update that changes the date.
                    return this.mUserDB.UpdateDBUserInformation(userInformation, true);
                }
                else if (bIsNotUpdateDate)
                {
                    Common.Log("ユーザー情報：更新日時は変更しない");
                    // The row is written with the new group name and the date flag false, but the
                    // method still returns false. The callers' follow-up steps, the last-update
                    // record and the account sync, therefore do not run.
                    this.mUserDB.UpdateDBUserInformation(userInformation, false);
                    // The update's own result is discarded.
                    return false;
                }
                else
                {
                    // ローカルDBにデータレコードがあるが、変更箇所がない場合はfalse
                    return false;
                }
            }
        }
    }
}

/*
 * Shows a splash screen for about mTimeLimit seconds, then either opens MainWindow or first
 * migrates per-user local data. After the timer fires, CheckMigration reads two migration flags.
 * If either flag is missing, it collects user sequence numbers from numbered folders under the
 * data directory and walks through them. For each user, it switches the database, deletes that
 * user's last-update records and requests a forced server download. The synchronizer calls back
 * OnDatabaseSynchronizeFinished, which advances mMigrationUserSeqIndex and re-enters
 * ProcessMigrationVer1ToVer2 until mUserSeqList is used up. It then marks migration done, resets
 * the user and opens MainWindow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace LumitesterSC
{
    /// <summary>
    /// SplashWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SplashWindow : Window, ServerDataSynchronizeForMigrationVer1ToVer2.ServerDataSyncDelegate
    {
        DispatcherTimer mDispatcherTimer;
        DateTime mStartTime;
        TimeSpan mNowTimeSpan;
        TimeSpan mOldTimeSpan;
        /// <summary>
        /// Seconds, used both as the timer interval and as the elapsed-time threshold checked on
        /// each tick.
        /// </summary>
        int mTimeLimit = 3;
        private int mLoginUserSeq;
        private List<int> mUserSeqList;

        /// <summary>
        /// Position in mUserSeqList of the user being migrated; shared between
        /// ProcessMigrationVer1ToVer2 and the synchronization callback.
        /// </summary>
        private int mMigrationUserSeqIndex;
        private ServerDataSynchronizeForMigrationVer1ToVer2 mServerDataSyncronize;
        ProcessingWindow mProcessingWindow;

        public SplashWindow()
        {
            this.InitializeComponent();

            // Upgrade Setting、先に移行してから
            if (Properties.Settings.Default.IS_UPGRADE_REQUIRED)
            {
                // Runs before GetLoginUserSeq further down, so the login user is read only after
                // the earlier settings have been carried over.
                AppPreferences.TakeOverPreSettingInfo();
                // Clearing the flag and saving it makes the carry-over run once per upgrade
                // instead of at every start.
                Properties.Settings.Default.IS_UPGRADE_REQUIRED = false;
                Properties.Settings.Default.Save();
            }

            //ウィンドウ表示をスクリーンの中央に配置
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mDispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            mDispatcherTimer.Interval = new TimeSpan(0, 0, mTimeLimit);
            mDispatcherTimer.Tick += new System.EventHandler(dispatcherTimer_Tick);

            mLoginUserSeq = AppPreferences.GetLoginUserSeq();
            mUserSeqList = new List<int>();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TimerStart();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            //現在時刻を取得
            mNowTimeSpan = UtilDate.DateCultureTimeNow().Subtract(mStartTime);
            // Elapsed time is measured from mStartTime. For example, a tick 3.001 s after the
            // start gives 3.001 s, which is at least the 3 s limit, so the timer stops and the
            // migration check runs; a tick that came slightly early would wait for the next one.
            if (TimeSpan.Compare(mOldTimeSpan.Add(mNowTimeSpan), new TimeSpan(0, 0, mTimeLimit)) >= 0)
            {
                //タイマーを止める
                TimerStop();

                // ログイン画面へ
                CheckMigration();
            }
        }

        private void TimerStart()
        {
            mStartTime = UtilDate.DateCultureTimeNow();
            mDispatcherTimer.Start();
        }

        private void TimerStop()
        {
            mDispatcherTimer.Stop();
        }

        private void CheckMigration()
        {
            bool isVer1to2Migrated = AppPreferences.IsMigratedVer1ToVer2();
            bool isVer2to3Migrated = AppPreferences.IsMigratedVer2ToVer3();
            // Migration is skipped only when both flags are set.
            if (isVer1to2Migrated && isVer2to3Migrated)
            {
                Common.Log("Ver1 -> Ver2 Migration実施済み");
                NextPage();
            }
            else
            {
                Common.Log("Ver1 -> Ver2 Migration未実施");
                mUserSeqList = GetUserSeqListFromDbFileNames();
                if (mUserSeqList == null) return;
                // When no numbered user folders are found, the migration is recorded as done and
                // the app moves straight on.
                if (0 == mUserSeqList.Count)
                {
                    AppPreferences.MigrateStatus();
                    NextPage();
                }
                else StartProcessMigrationVer1ToVer2();
            }
        }

        private List<int> GetUserSeqListFromDbFileNames()
        {
            // User folders sit directly under LocalApplicationData\LumitesterSC\LumitesterData\.
            string appDocumentFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\LumitesterSC\" + @"LumitesterData\";

            List<int> ids = new List<int>();
            // If listing the directory throws, for example because the folder does not exist, the
            // empty list is returned and CheckMigration treats the migration as complete.
            try
            {
                string[] dirs = Directory.GetDirectories(appDocumentFolder, "*", SearchOption.TopDirectoryOnly);
                foreach (string path in dirs)
                {
                    // Removing the folder prefix leaves only the folder name, such as "12" giving
                    // 12; only results greater than zero are kept.
                    int id = UtilParse.TryParseInt(path.Replace(appDocumentFolder, ""));
                    if (0 < id) ids.Add(id);
                }
            }
            catch (Exception){}
            return ids;
        }

        private void NextPage()
        {
            // The work is sent to the window's dispatcher, so this can be reached both from the
            // timer tick and from a synchronization callback.
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                MainWindow loginWindow = new MainWindow();
                AccountController userController = new AccountController();

                loginWindow.IsLandingShow = false;
                loginWindow.Show();
                this.Close();
            }));
        }

        private void StartProcessMigrationVer1ToVer2()
        {
            // Loops until UtilNetwork reports a connection, showing the WD_ERR_05 error and
            // sleeping 2 s on each pass.
            while (!UtilNetwork.IsNetworkConnected())
            {
                Common.ShowError(Common.GetResource("WD_ERR_05"), "");
                Thread.Sleep(2000);
            }

            this.Dispatcher.Invoke((System.Action)(() =>
            {
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
            }));

            mServerDataSyncronize = new ServerDataSynchronizeForMigrationVer1ToVer2();
            mServerDataSyncronize.Delegate = this;
            // Restarting here sets the index back to 0, so a retry after a network failure runs
            // again from the first user.
            mMigrationUserSeqIndex = 0;

            ProcessMigrationVer1ToVer2();
        }

        private void ProcessMigrationVer1ToVer2()
        {
            // After the last user, migration is marked done, the database user is reset and the
            // stored login user becomes NO_USER before MainWindow opens.
            if (mMigrationUserSeqIndex >= mUserSeqList.Count)
            {
                Common.Log("Ver1 -> Ver2 Migration完了!!!!!!!!!!!!!!!!!!!");
                AppPreferences.MigrateStatus();

                Database.ResetUser();
                AppPreferences.SaveLoginUserSeq(Common.NO_USER);

                CloseProcessingWindow();
                NextPage();
                return;
            }

            int userSeq = mUserSeqList[mMigrationUserSeqIndex];
            // The user being migrated is stored as the login user until the migration ends.
            AppPreferences.SaveLoginUserSeq(userSeq);
            Common.AddLog("Ver1 -> Ver2 Migration開始 seq={0}", userSeq);
            if (Database.ChangeUser(userSeq))
            {
                Common.AddLog("Ver1 -> Ver2 DB切替え seq={0}", userSeq);

                UserInformationController userInformationController = new UserInformationController();
                // A user with no stored user information counts as finished: the completion
                // callback runs directly with success, which moves on to the next user.
                if (null == userInformationController.GetLoginUserInformation())
                {
                    Common.AddLog("Ver1 -> Ver2 DBなし seq = {0}", userSeq);
                    OnDatabaseSynchronizeFinished(true, null);
                }
                else
                {
                    string searchCondition = SearchCondition.JoinWithAndCondition(new List<string>() { SearchCondition.Equal("user_seq", userSeq) });
                    Common.Log("最終更新日時DB削除開始");
                    LastUpdateDatabaseManager lastUpdateDatabaseManager = new LastUpdateDatabaseManager();
                    // On failure, the progress window closes, an error is shown and the loop stops
                    // here without advancing, so MainWindow is not opened on this path.
                    if (!lastUpdateDatabaseManager.DeleteLastUpdate(searchCondition))
                    {
                        Common.Log("最終更新日時DB削除失敗");
                        CloseProcessingWindow();
                        ShowDoFailedErrorWindow();
                        return;
                    }

                    Common.Log("Ver1 -> Ver2 強制サーバー同期ダウンロード開始");
                    // Each user gets a fresh synchronizer with this window as its delegate.
                    mServerDataSyncronize = new ServerDataSynchronizeForMigrationVer1ToVer2();
                    mServerDataSyncronize.Delegate = this;
                
                    // The table flags are OR-ed into one byte mask that selects which data the
                    // server download covers.
                    mServerDataSyncronize.SyncRequest(
                        (byte)(mServerDataSyncronize.DB_USER
                                | mServerDataSyncronize.DB_GROUP_USER
                                | mServerDataSyncronize.DB_MEASURER
                                | mServerDataSyncronize.DB_MEASUREMENT_POINT
                                | mServerDataSyncronize.DB_MEASUREMENT_DATA
                                | mServerDataSyncronize.DB_NOTICE
                                | mServerDataSyncronize.DB_TEST_COURSE
                        )
                    );
                }
            }
            else
            {
                Common.AddLog("Ver1 -> Ver2 DB切替え失敗 seq={0}", userSeq);
                // A user whose database cannot be switched is skipped.
                mMigrationUserSeqIndex++;
                ProcessMigrationVer1ToVer2();
            }
        }

        public void OnDatabaseSynchronizeFinished(bool result, string apiErrorCode)
        {
            if (result) Common.Log("V1→V2 サーバー同期　成功");
            else
            {
                Common.Log("V1→V2 サーバー同期　失敗");
                // A failure with no API error code is treated as a network problem: the whole
                // migration restarts from the first user after the network wait. A failure that
                // carries a code is logged and then advances to the next user, just like a
                // success.
                if (null == apiErrorCode)
                {
                    Common.Log("Ver1 -> Ver2 強制サーバー同期ダウンロード 失敗 ネットワークオフなど********************");
                    CloseProcessingWindow();
                    StartProcessMigrationVer1ToVer2();
                    return;
                }
                else Common.Log("Ver1 -> Ver2 強制サーバー同期ダウンロード 失敗 パスワード違いなど********************");
            }

            mMigrationUserSeqIndex++;
            ProcessMigrationVer1ToVer2();
        }

        private void CloseProcessingWindow()
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                // The check handles calls made before any progress window has been created.
                if (null != mProcessingWindow)
                {
                    Common.SetPageEnable(this, true);
                    mProcessingWindow.CloseWindow();
                }
            }));
        }

        private void ShowInternetErrorWindow()
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                Common.ShowError(Common.GetResource("WD_ERR_05"), "");
            }));
        }

        private void ShowDoFailedErrorWindow()
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                Common.ShowError(Common.GetResource("WD_ERR_18"), "");
            }));
        }
    }
}

/*
 * Runs the device's self-test and then an optional cleaning as a state machine held in
 * mSelfTestState. The execute button sends ReqSelfTest and opens a SelfTestWindow driven by a
 * one-second NSTimer; the start reply stores the countdown, and the result callback shows an OK or
 * NG screen. ReqSelfTestCleaning starts a cleaning countdown whose end shows a finished screen.
 * While mIsCoverAlertShow is on, cover and device notifications pause the countdown behind alert
 * windows, and watch-ended notifications close them and restart it from the saved full value.
 * Failed replies and disconnects close the windows and report an error.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// SelfTestPage.xaml の相互作用ロジック
    /// </summary>
    public partial class SelfTestPage : Page ,CommunicateController.CommunicateControllerDeligate ,SelfTestWindow.SelfTestWindowDelegate
    {
        //通信コントローラー
        private CommunicateController mCommunicateController;

        //自己診断シーケンス状態定数
        private const int SELFTEST_STATUS_START = 0;
        /// <summary>
        /// The literal 1 assigned in buttonExecute_Click and DisplaySelfTestCountdown equals this
        /// value; each reply handler acts only when the state matches the request it answers.
        /// </summary>
        private const int SELFTEST_STATUS_START_SEQ = 1;
        /// <summary>
        /// Set when the start reply succeeds; this countdown ends when OnSettingSelfTestResult
        /// arrives, not when the count reaches zero.
        /// </summary>
        private const int SELFTEST_STATUS_SELFTEST_COUNTDOWN = 2;
        /// <summary>
        /// Set by ReqSelfTestCleaning before the cleaning request is sent, so the reply already
        /// finds this state in place.
        /// </summary>
        private const int SELFTEST_STATUS_CLEANING_START_SEQ = 3;
        /// <summary>
        /// Set when the cleaning reply succeeds; reaching zero in this state is what shows the
        /// cleaning-finished screen.
        /// </summary>
        private const int SELFTEST_STATUS_CLEANING_COUNTDOWN = 4;

        //自己診断シーケンス状態
        private int mSelfTestState;

        //カウントダウン値
        private const int TIMER_STOP = -1;	    //タイムアウトタイマー停止状態
        /// <summary>
        /// Seconds left, decremented by OnTimerInterval; while it equals TIMER_STOP the ticks
        /// change nothing.
        /// </summary>
        private int mCountdown;                 //カウントダウン

        /// <summary>
        /// Full self-test count from the start reply, kept so a paused countdown can restart from
        /// it.
        /// </summary>
        private int mSelfTestCountdown;         //自己診断カウントダウン値保存変数
        /// <summary>
        /// Full cleaning count from the cleaning reply, used the same way when restarting.
        /// </summary>
        private int mCleaningCountdown;         //クリーニングカウントダウン値保存変数

        //自己診断結果
        private Boolean mIsSelfTestResultOk;

        //蓋開検知アラート表示中フラグ
        private Boolean mIsCoverAlertShow;

        //蓋開検知/デバイス検知アラート表示中フラグ
        private Boolean mIsDisplayCoverErr;
        /// <summary>
        /// Guards the device-removal alert so repeated detect notifications open only one window;
        /// cleared by CloseDeviceAlert.
        /// </summary>
        private Boolean mIsDisplayDeviceErr;

        //自己診断カウントダウンタイマー
        private NSTimer mIntervalTimer;

        //自己診断ウィンドウ
        private SelfTestWindow mSelfTestWindow;

        //蓋開けて通知ウィンドウ
        private CoverOpenWindow mCoverCloseWindow;

        //蓋閉じて通知ウィンドウ
        private CoverCloseWindow mCoverOpenWindow;

        //デバイス取り出して通知ウィンドウ
        private DeviceRemoveWindow mDeviceRemoveWindow;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelfTestPage()
        {
            //Xamlをロード
            this.InitializeComponent();

            //通信コントローラを取得
            mCommunicateController = CommunicateController.SharedManager();
            //CommunicationControllerDelegateをセットする
            mCommunicateController.communicateControllerDelegate = this;

            //蓋開検知/デバイス検知アラート表示中フラグをリセットします
            mIsDisplayCoverErr = false;
            // The delegate is set at construction here; the cover flag starts off so no alerts
            // show before a sequence begins.
            mIsDisplayDeviceErr = false;

            //蓋開閉検知エラー表示フラグ
            mIsCoverAlertShow = false;
        }

        /// <summary>
        /// 自己診断ボタンタップイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonExecute_Click(object sender, RoutedEventArgs e)
        {
            //蓋開閉検知エラー表示フラグ
            mIsCoverAlertShow = true;

            //シーケンス状態変更(自己診断開始シーケンス開始)
            mSelfTestState = 1;

            //自己診断開始コマンド送信
            mCommunicateController.ReqSelfTest();

            //自己診断カウントダウン表示
            DisplaySelfTestCountdown();
        }


        /// <summary>
        /// 自己診断カウントダウン表示
        /// </summary>
        public void DisplaySelfTestCountdown()
        {
            //シーケンス状態変更(自己診断開始シーケンス開始)
            mSelfTestState = 1;

            //自己診断ウィンドウ表示
            mSelfTestWindow = new SelfTestWindow();
            // The centre text starts empty; the first number appears on the first tick after the
            // start reply, so a count of 30 first shows 29.
            mSelfTestWindow.Header = Common.GetResource("WD_h6_2_02");
            mSelfTestWindow.TextCenter = "";
            mSelfTestWindow.TextUnder = Common.GetResource("WD_h6_2_03");
            // All three buttons are hidden, so the window offers no choices during the countdown;
            // the result screens make some visible again.
            mSelfTestWindow.ButtonCenterVisible = Visibility.Hidden;
            mSelfTestWindow.ButtonRightVisible = Visibility.Hidden;
            mSelfTestWindow.ButtonLeftVisible = Visibility.Hidden;
            // Assigns this page as the window's delegate through the SelfTestWindowDelegate
            // interface the class implements.
            mSelfTestWindow.selfTestWindowDelegate = this;

            // The timer starts before the window is shown. Ticks before the start reply may change
            // mCountdown but display nothing, because display needs the self-test or cleaning
            // countdown state.
            try
            {
                //タイムアウトタイマー開始
                StartTimeoutTimer();
                Common.NavigateLog("自己診断");
                //ウィンドウ表示
                mSelfTestWindow.SetWindow();
                mSelfTestWindow.ShowDialog();
            }
            catch (Exception e)
            {
            // A failure in starting the timer or showing the window is only logged; the state
            // stays at the start request.
            Common.Log(e.ToString());
            }
        }

        /// <summary>
        /// クリーニングカウントダウン表示
        /// </summary>
        public void DisplayCleaningCountdown()
        {
            //ウィンドウ表示
            mSelfTestWindow.Header = Common.GetResource("WD_h6_2_08");
            // Reuses the window opened for the self-test instead of creating one, and shows the
            // full cleaning count at once, e.g. 60, with the first tick showing 59.
            mSelfTestWindow.TextCenter = mCountdown.ToString();
            mSelfTestWindow.TextUnder = Common.GetResource("WD_h6_2_10");
            mSelfTestWindow.ButtonRightVisible = Visibility.Hidden;
            mSelfTestWindow.ButtonCenterVisible = Visibility.Hidden;
            mSelfTestWindow.ButtonLeftVisible = Visibility.Hidden;

            // Restarting here replaces any earlier timer, because StartTimeoutTimer stops the old
            // one first.
            try
            {
                //タイムアウトタイマー開始
                StartTimeoutTimer();
                Common.NavigateLog("クリーニング開始");
                //ウィンドウ表示
                mSelfTestWindow.SetWindow();
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
            }
        }

        /// <summary>
        /// 自己診断結果正常表示
        /// </summary>
        private void DisplaySelfTestResultOk()
        {
            //タイムアウトタイマー停止
            StopTimeoutTimer();

            //ウィンドウ表示
            mSelfTestWindow.Header = Common.GetResource("WD_h6_2_04");
            // OK screen: only the centre button is made visible, labelled with the same resource
            // as the header.
            mSelfTestWindow.TextCenter = Common.GetResource("WD_h6_2_16");
            mSelfTestWindow.TextUnder = Common.GetResource("WD_h6_2_05");
            mSelfTestWindow.ButtonCenterText = Common.GetResource("WD_h6_2_04");
            mSelfTestWindow.ButtonRightVisible = Visibility.Hidden;
            mSelfTestWindow.ButtonCenterVisible = Visibility.Visible;
            mSelfTestWindow.ButtonLeftVisible = Visibility.Hidden;
            mSelfTestWindow.SetWindow();
            Common.NavigateLog("自己診断終了");
        }

        /// <summary>
        /// 自己診断結果異常表示
        /// </summary>
        private void DisplaySelfTestResultNg()
        {
            //タイムアウトタイマー停止
            StopTimeoutTimer();

            //ウィンドウ表示
            mSelfTestWindow.Header = Common.GetResource("WD_h6_2_04");
            // NG screen: the left and right buttons are shown with their own labels and the centre
            // button is hidden.
            mSelfTestWindow.TextCenter = Common.GetResource("WD_h6_2_17");
            mSelfTestWindow.TextUnder = Common.GetResource("WD_h6_2_05");
            mSelfTestWindow.ButtonRightText = Common.GetResource("WD_h6_2_07");
            mSelfTestWindow.ButtonLeftText = Common.GetResource("WD_h6_2_06");
            mSelfTestWindow.ButtonRightVisible = Visibility.Visible;
            mSelfTestWindow.ButtonCenterVisible = Visibility.Hidden;
            mSelfTestWindow.ButtonLeftVisible = Visibility.Visible;
            mSelfTestWindow.SetWindow();
            Common.NavigateLog("自己診断終了");
        }

        /// <summary>
        /// クリーニング終了時表示
        /// </summary>
        private void DisplaySelfTestCleaningFinished()
        {
            //タイムアウトタイマー停止
            StopTimeoutTimer();

            //ウィンドウ表示
            mSelfTestWindow.Header = Common.GetResource("WD_h6_2_11");
            // Cleaning-finished screen, reached from OnTimerInterval when the cleaning count hits
            // zero; it offers the left and right buttons.
            mSelfTestWindow.TextCenter = Common.GetResource("WD_h6_2_12");
            mSelfTestWindow.TextUnder = Common.GetResource("WD_h6_2_13");
            mSelfTestWindow.ButtonRightText = Common.GetResource("WD_h6_2_15");
            mSelfTestWindow.ButtonLeftText = Common.GetResource("WD_h6_2_14");
            mSelfTestWindow.ButtonRightVisible = Visibility.Visible;
            mSelfTestWindow.ButtonCenterVisible = Visibility.Hidden;
            mSelfTestWindow.ButtonLeftVisible = Visibility.Visible;
            mSelfTestWindow.SetWindow();
            Common.NavigateLog("自己診断終了");
        }

        /// <summary>
        /// 蓋開(自己診断中に閉じていた蓋が開いた場合)表示
        /// </summary>
        private void DisplayCoverOpenAlert()
        {
        	//表示中の場合は表示しない
        	if(mIsDisplayCoverErr == true)
        		return;
        		
            // The flag is checked before switching to the UI thread. mIsDisplayCoverErr is shared
            // with the cover-close alert, so a second cover alert is not opened while one is
            // flagged as showing.
            this.Dispatcher.Invoke(() =>
            {
        	   //エラー表示中フラグを有効にします
               mIsDisplayCoverErr = true;

               //ウィンドウ表示
               mCoverOpenWindow = new CoverCloseWindow();
               // Opened when the cover opens during the self-test countdown; the field
               // mCoverOpenWindow holds a CoverCloseWindow.
               mCoverOpenWindow.Text = Common.GetResource("WD_NOTIFY_01");
               try
               {
                   mCoverOpenWindow.Show();
               }
               catch (Exception e)
               {
                    // A failure to show is only logged; the flag stays set until one of the cover
                    // close helpers runs, since the field was already assigned.
                    Common.Log(e.ToString());
               }
            });
        }

        /// <summary>
        /// 蓋閉(自己診断中に開いていた蓋が閉じた場合)表示
        /// </summary>
        private void DisplayCoverCloseAlert()
        {
        	//表示中の場合は表示しない
        	if(mIsDisplayCoverErr == true)
        		return;
        		
            this.Dispatcher.Invoke(() =>
            {
        	   //エラー表示中フラグを有効にします
               mIsDisplayCoverErr = true;

               //ウィンドウ表示
               mCoverCloseWindow = new CoverOpenWindow();
               // Opened when the cover closes during the cleaning countdown; the field
               // mCoverCloseWindow holds a CoverOpenWindow.
               mCoverCloseWindow.Text = Common.GetResource("WD_h6_2_09");
               try
               {
                   mCoverCloseWindow.Show();
               }
               catch (Exception e)
               {
                    Common.Log(e.ToString());
               }
		    });
        }

        /// <summary>
        /// デバイス検知アラート表示
        /// </summary>
        private void DisplayDeviceAlert()
        {
        	//表示中の場合は表示しない
        	if(mIsDisplayDeviceErr == true)
        		return;
        		
            // Same pattern with its own flag, so a device alert can be open alongside a cover
            // alert.
            this.Dispatcher.Invoke(() =>
            {
        	   //エラー表示中フラグを有効にします
               mIsDisplayDeviceErr = true;

               //ウィンドウ表示
               mDeviceRemoveWindow = new DeviceRemoveWindow();
               mDeviceRemoveWindow.Text = Common.GetResource("WD_NOTIFY_03");
               try
               {
                   mDeviceRemoveWindow.Show();
               }
               catch (Exception e)
               {
                    Common.Log(e.ToString());
               }
            });
        }

        /// <summary>
        /// 蓋開検知アラート(蓋閉促しアラート)を閉じる
        /// </summary>
        private void DisplayOpenCoverCloseAlert()
        {
            // Closes the alert opened on cover open during self-test; nulling the field and
            // clearing the shared flag lets the next cover alert show. Does nothing when no such
            // alert exists.
            if (mCoverOpenWindow != null)
            {
                //開いてくださいウィンドウを閉じる
                mCoverOpenWindow.Close();
                //ウィンドウクリア
                mCoverOpenWindow = null;
                //エラー表示中フラグをオフにします
                mIsDisplayCoverErr = false;
            }
        }

        /// <summary>
        /// 蓋閉検知アラート(蓋開促しアラート)を閉じる
        /// </summary>
        private void DisplayCloseCoverCloseAlert()
        {
            // Counterpart for the alert opened on cover close during cleaning; it clears the same
            // shared flag.
            if (mCoverCloseWindow != null)
            {
                //閉じてくださいウィンドウを閉じる
                mCoverCloseWindow.Close();
                //ウィンドウクリア
                mCoverCloseWindow = null;
                //エラー表示中フラグをオフにします
                mIsDisplayCoverErr = false;
            }
        }

        /// <summary>
        /// デバイス検知アラート(デバイス取り出し促しアラート)を閉じる
        /// </summary>
        private void CloseDeviceAlert()
        {
            // Clears mIsDisplayDeviceErr only when a device alert exists, so the next detect
            // notification can open a new one.
            if (mDeviceRemoveWindow != null)
            {
                //取りだしてくださいウィンドウを閉じる
                mDeviceRemoveWindow.Close();
                //ウィンドウクリア
                mDeviceRemoveWindow = null;
                //エラー表示中フラグをオフにします
                mIsDisplayDeviceErr = false;
            }
        }

        /// <summary>
        /// 自己診断ウィンドウを閉じます
        /// </summary>
        private void CloseSelfTestWindow()
        {
            // The field is not set to null here, so later screen updates still address this window
            // object.
            if (mSelfTestWindow != null)
            {
                //自己診断ウィンドウを閉じる
                mSelfTestWindow.Close();
            }
        }


        /// <summary>
        /// 自己診断開始結果
        /// </summary>
        /// <param name="result"></param>
        /// <param name="countdown"></param>
        public void OnSettingSelfTestStartSeqFinished(int result, int countdown)
        {
            // Runs on the UI thread. A success reply is acted on only while the state is the start
            // request; otherwise it is dropped.
            this.Dispatcher.Invoke(() =>
           {
                //レスポンスでエラー無し
                if (result == 0)
                {
                    //自己診断シーケンスが開始シーケンス中
                    if (mSelfTestState == SELFTEST_STATUS_START_SEQ)
                    {
                        //自己診断カウントダウン値保存
                        mSelfTestCountdown = countdown;

                        //カウントダウン値設定
                        mCountdown = mSelfTestCountdown;

                        // The start reply does not update the window text; the new count first
                        // appears on the next tick.
                        Common.Log("カウントダウン値 = " + Convert.ToString((Single)mCountdown));

                        //シーケンス状態変更(自己診断カウントダウン表示)
                        mSelfTestState = SELFTEST_STATUS_SELFTEST_COUNTDOWN;
                    }
                }
                else
                {
                    //自己診断ウィンドウを閉じる
                    CloseSelfTestWindow();

                    // On a failed start the state stays at the start request and mIsCoverAlertShow
                    // stays on; the window is closed before the error is shown.
                    Common.ShowError(Common.GetResource("WD_COMM_STATE_03"));

                    MainPage.SharedManager().DisplayDeviceImage();

                    // Same cleanup as the display settings page: refresh the main page's device
                    // image, then clear the hosting SettingPage's selection when one is found.
                    SettingPage AncestorObjct = Common.FindAncestor<SettingPage>(this);
                    if (AncestorObjct != null)
                    {
                        AncestorObjct.listViewSetting.SelectedIndex = -1;
                    }
                }
            });
        }

        /// <summary>
        /// 自己診断結果
        /// </summary>
        /// <param name="isSelfTestOk"></param>
        public void OnSettingSelfTestResult(Boolean isSelfTestOk)
        {
            //シーケンスが表示中(自己診断カウントダウン)では無い場合
            if (mSelfTestState != SELFTEST_STATUS_SELFTEST_COUNTDOWN)
            {
                // A result arriving in any other state, for example during cleaning, is ignored.
                return;
            }

            //蓋開閉エラー検知表示停止
            mIsCoverAlertShow = false;

            // Alerts are switched off before the result screen is shown, and the state remains the
            // self-test countdown.
            if (isSelfTestOk == true)
            {
                Common.Log("自己診断結果 OK");

                //自己診断結果成功フラグをセットします
                mIsSelfTestResultOk = true;

                //自己診断結果正常表示
                DisplaySelfTestResultOk();
            }
            else
            {
                Common.Log("自己診断結果 NG");

                //自己診断結果成功フラグをセットします
                mIsSelfTestResultOk = false;

                //自己診断結果異常表示処理
                DisplaySelfTestResultNg();
            }
        }

        /// <summary>
        /// 自己診断クリーニング開始結果
        /// </summary>
        /// <param name="result"></param>
        /// <param name="countdown"></param>
        public void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown)
        {
            //レスポンスでエラー有り
            if (result != 0)
            {
                //蓋開閉エラー表示フラグ
                mIsCoverAlertShow = false;

                // On a failed cleaning start, alerts are switched off before the window is closed
                // on the UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    //自己診断ウィンドウを閉じる
                    CloseSelfTestWindow();

                    Common.ShowError(Common.GetResource("WD_COMM_STATE_03"));

                    MainPage.SharedManager().DisplayDeviceImage();

                    SettingPage AncestorObjct = Common.FindAncestor<SettingPage>(this);
                    if (AncestorObjct != null)
                    {
                        AncestorObjct.listViewSetting.SelectedIndex = -1;
                    }
                });
                // Returns without changing mSelfTestState, which stays at the cleaning request.
                return;
            }

            //自己診断シーケンスがクリーニング開始シーケンス中
            if (mSelfTestState == SELFTEST_STATUS_CLEANING_START_SEQ)
            {
                //クリーニングカウントダウン値保存
                mCleaningCountdown = countdown;

                //カウントダウン値設定
                mCountdown = mCleaningCountdown;

                // The count is stored both as the running value and as the full value for
                // restarts, e.g. 60 in both.
                Common.Log("クリーニングカウントダウン値 = " + Convert.ToString((Single)mCountdown));

                //シーケンス状態変更(クリーニングカウントダウン表示)
                mSelfTestState = SELFTEST_STATUS_CLEANING_COUNTDOWN;

                //クリーニングカウントダウン表示
                DisplayCleaningCountdown();
            }
        }

        /// <summary>
        /// デバイスカバー通知
        /// </summary>
        /// <param name="isCoverOpen"></param>
        public void OnNotificationCoverStatusChanged(Boolean isCoverOpen)
        {
            //蓋開閉エラーを表示中フラグが無効
            if (mIsCoverAlertShow == false)
            {
                // Alerts are switched on by buttonExecute_Click, ReqSelfTest or
                // ReqSelfTestCleaning and off by the self-test result, a failed cleaning start,
                // the end of the cleaning count or a disconnect.
                return;
            }

            //蓋が開いた場合
            if (isCoverOpen == true)
            {
                // Opening the cover pauses the self-test count; during cleaning it instead closes
                // the alert raised when the cover was closed. The timer is not restarted here;
                // OnNotificationCoverWatchEnded does that.
                Common.Log("蓋開検知!!");

                //自己診断カウントダウン表示中
                if (mSelfTestState == SELFTEST_STATUS_SELFTEST_COUNTDOWN)
                {
                    //一時的にカウントダウンを非表示にします
                    mSelfTestWindow.TextCenter = "";
                    // The centre text is blanked so the frozen number is not shown while the alert
                    // is up.
                    mSelfTestWindow.SetWindow();

                    //蓋開検知アラート(蓋閉促しアラート)表示
                    DisplayCoverOpenAlert();

                    //タイムアウトタイマーを停止
                    StopTimeoutTimer();
                }

                //クリーニングカウントダウン表示中
                if (mSelfTestState == SELFTEST_STATUS_CLEANING_COUNTDOWN)
                {
                    //蓋閉検知アラート(蓋開促しアラート)を閉じる
                    DisplayCloseCoverCloseAlert();
                }
            }
            //蓋が閉じた場合
            else
            {
                // Closing the cover pauses only the cleaning count; during the self-test countdown
                // a close needs no action here.
                Common.Log("蓋閉検知!!");

                //クリーニングカウントダウン表示中
                if (mSelfTestState == SELFTEST_STATUS_CLEANING_COUNTDOWN)
                {
                    //一時的にカウントダウンを非表示にします
                    mSelfTestWindow.TextCenter = "";
                    mSelfTestWindow.SetWindow();

                    //蓋閉検知アラート(蓋開促しアラート)表示
                    DisplayCoverCloseAlert();

                    //タイムアウトタイマーを停止
                    StopTimeoutTimer();
                }
            }
        }

        /// <summary>
        /// デバイスセンサー通知
        /// </summary>
        /// <param name="isDeviceDetect"></param>
        public void OnNotificationDeviceDetectChanged(Boolean isDeviceDetect)
        {
            //蓋開閉エラーを表示中フラグが無効
            if (mIsCoverAlertShow == false)
            {
                // Uses the cover flag as well, so device alerts also appear only while a sequence
                // is running.
                return;
            }

            //デバイスが挿入された場合
            if (isDeviceDetect == true)
            {
                // Insertion during either countdown blanks the count, stops the timer and shows
                // the removal alert; removal needs no handling here because
                // OnNotificationDeviceWatchEnded closes the alert.
                Common.Log("試薬取り出して");

                //自己診断カウントダウン表示中かクリーニングカウントダウン表示中の場合
                if (mSelfTestState == SELFTEST_STATUS_SELFTEST_COUNTDOWN || mSelfTestState == SELFTEST_STATUS_CLEANING_COUNTDOWN)
                {
                    //一時的にカウントダウンを非表示にします
                    mSelfTestWindow.TextCenter = "";
                    mSelfTestWindow.SetWindow();

                    //タイムアウトタイマーを停止
                    StopTimeoutTimer();

                    //デバイス検知アラート(デバイス取り出し促しアラート)表示
                    DisplayDeviceAlert();
                    // Returns so the following log line is written only for insertions outside the
                    // countdown states.
                    return;
                }

                Common.Log("試薬挿入して");
            }
        }

        /// <summary>
        /// デバイス切断
        /// </summary>
        public void OnDisconnected()
        {
            //蓋開閉エラー表示フラグ
            mIsCoverAlertShow = false;

            // mIsCoverAlertShow is cleared before switching threads so notifications arriving
            // meanwhile are ignored. Every alert and the self-test window are closed and the timer
            // stopped; mSelfTestState is left unchanged.
            this.Dispatcher.Invoke(() =>
            {
                //デバイス通知アラートを閉じます
                CloseDeviceAlert();
                //蓋開封促しアラートを閉じます
                DisplayCloseCoverCloseAlert();
                //蓋閉封促しアラートを閉じます
                DisplayOpenCoverCloseAlert();
                //自己診断ウィンドウを閉じます
                CloseSelfTestWindow();
                //タイムアウトタイマーを停止
                StopTimeoutTimer();

                //切断通知
                Common.ShowError(Common.GetResource("WD_COMM_STATE_05"));

                // Then the same device-image refresh and settings-list deselection as the failed
                // replies.
                MainPage.SharedManager().DisplayDeviceImage();

                SettingPage AncestorObjct = Common.FindAncestor<SettingPage>(this);
                if (AncestorObjct != null)
                {
                    AncestorObjct.listViewSetting.SelectedIndex = -1;
                }
            });
        }

        /// <summary>
        /// クリーニング要求
        /// </summary>
        public void ReqSelfTestCleaning()
        {
            //蓋開閉エラー表示フラグ
            mIsCoverAlertShow = true;

            //シーケンス状態変更(クリーニング開始中に変更)
            mSelfTestState = SELFTEST_STATUS_CLEANING_START_SEQ;

            //クリーニング開始要求を送信します
            mCommunicateController.ReqSelfTestClearning();
        }

        /// <summary>
        /// 自己診断要求
        /// </summary>
        public void ReqSelfTest()
        {
            //蓋開閉エラー表示フラグ
            mIsCoverAlertShow = true;

            //シーケンス状態変更(自己診断開始中に変更)
            mSelfTestState = SELFTEST_STATUS_START_SEQ;

            //自己診断開始要求を送信します
            mCommunicateController.ReqSelfTest();
        }

        /// <summary>
        /// タイムアウトタイマー開始
        /// </summary>
        public void StartTimeoutTimer()
        {
            //念のため停止しておきます
            StopTimeoutTimer();

            //タイマーを作成して1秒間隔で実行します
            mIntervalTimer = NSTimer.scheduledTimerWithTimeInterval(1.0, this, new Action<NSTimer>(OnTimerInterval), null, true);
            //タイマーを開始します
            mIntervalTimer.start();
        }

        /// <summary>
        /// タイムアウトタイマー停止
        /// </summary>
        public void StopTimeoutTimer()
        {
            //タイマーが実行中であれば、タイマーを破棄します
            if (null != mIntervalTimer)
            {
                // invalidate stops further ticks; nulling the field lets the null check skip an
                // already stopped timer, so repeated calls do nothing.
                mIntervalTimer.invalidate();
                mIntervalTimer = null;
            }
        }

        /// <summary>
        /// 一定時間間隔実行メソッド(1秒間隔)
        /// </summary>
        /// <param name="timer"></param>
        public void OnTimerInterval(NSTimer timer)
        {
            // TIMER_STOP makes ticks do nothing while the timer keeps running. Example during
            // cleaning with a count of 3: ticks show 2, 1 and 0; at 0 the finished screen appears
            // and the count becomes TIMER_STOP.
            if (mCountdown != TIMER_STOP)
            {
                //デクリメント
                mCountdown--;

                //カウントダウン値表示
                if ((mSelfTestState == SELFTEST_STATUS_SELFTEST_COUNTDOWN || mSelfTestState == SELFTEST_STATUS_CLEANING_COUNTDOWN))
                {
                    Common.Log("カウントダウン値 = " + Convert.ToString((Single)mCountdown));

                    //カウントダウン値表示
                    mSelfTestWindow.TextCenter = mCountdown.ToString();
                    // In the start-request states ticks only decrement, without display.
                    mSelfTestWindow.SetWindow();
                }

                //カウントダウン終了時の処理
                if ((mCountdown == 0) && (mSelfTestState == SELFTEST_STATUS_CLEANING_COUNTDOWN))
                {
                    //蓋開閉エラー表示フラグ
                    mIsCoverAlertShow = false;

                    //クリーニング終了時表示
                    DisplaySelfTestCleaningFinished();
                }

                //カウントダウン停止
                if (mCountdown == 0)
                {
                    // In the self-test countdown, reaching zero only stops counting; the window
                    // keeps showing 0 until the result arrives.
                    mCountdown = TIMER_STOP;
                }
            }
        }

        /// <summary>
        /// デバイスカバー感知解除通知
        /// </summary>
        public void OnNotificationCoverWatchEnded()
        {
            //蓋開閉エラーを表示中フラグが無効
            if (mIsCoverAlertShow == false)
            {
                // Watch-ended is acted on only while alerts are on.
                return;
            }

            // Restarts from the saved full count, not from the value at the pause: a cleaning
            // count of 60 paused at 20 resumes at 59 on the next tick. This restart does not check
            // whether a device alert is still open.
            this.Dispatcher.Invoke(() =>
           {
               Common.Log("蓋開閉検知解除");

               //自己診断カウントダウン表示中
               if (mSelfTestState == SELFTEST_STATUS_SELFTEST_COUNTDOWN)
               {
                   //カウントダウン値設定
                   mCountdown = mSelfTestCountdown;

                   //カウントダウンを再表示します
                   mSelfTestWindow.TextCenter = mCountdown.ToString();
                   // In the cleaning branch below the centre text is not reset, so it stays blank
                   // until the first tick.
                   mSelfTestWindow.SetWindow();

                   //タイムアウトタイマー開始
                   StartTimeoutTimer();
               }

               //クリーニングカウントダウン表示中
               if (mSelfTestState == SELFTEST_STATUS_CLEANING_COUNTDOWN)
               {
                   //カウントダウン値設定
                   mCountdown = mCleaningCountdown;

                   //タイムアウトタイマー開始
                   StartTimeoutTimer();
               }

               //蓋開封促しアラートを閉じます
               DisplayOpenCoverCloseAlert();
               //蓋閉封促しアラートを閉じます
               DisplayCloseCoverCloseAlert();
           });
        }

        /// <summary>
        /// デバイスセンサー感知解除通
        /// </summary>
        public void OnNotificationDeviceWatchEnded()
        {
            // Unlike cover watching, closing the device alert is not gated by mIsCoverAlertShow.
            // A paused countdown restarts from its saved full value.
            this.Dispatcher.Invoke(() =>
            {
                // The restart requires no cover alert to be showing, so a countdown paused by both
                // the cover and a device waits for the cover watch to end.
                Common.Log("デバイス検知解除");

                //デバイス通知アラートを閉じます
                CloseDeviceAlert();

                //カウントダウン中であれば再開します
                if (mIsCoverAlertShow && !mIsDisplayCoverErr &&
                    (mSelfTestState == SELFTEST_STATUS_SELFTEST_COUNTDOWN || mSelfTestState == SELFTEST_STATUS_CLEANING_COUNTDOWN))
                {
                    //カウントダウン値設定
                    mCountdown = (mSelfTestState == SELFTEST_STATUS_SELFTEST_COUNTDOWN) ? mSelfTestCountdown : mCleaningCountdown;

                    //カウントダウンを再表示します
                    mSelfTestWindow.TextCenter = mCountdown.ToString();
                    mSelfTestWindow.SetWindow();

                    //タイムアウトタイマー開始
                    StartTimeoutTimer();
                }
            });
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnSettingTempratureCompensationSeqFinished(int result, Boolean isTemperatureCompensation)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnSettingDateTimeSeqFinished(int result, Boolean isDateDisplay, int displayFormat)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        /// <param name="result"></param>
        public void OnMeasurementDataEraseSeqFinished(int result)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        /// <param name="result"></param>
        /// <param name="measureCountdown"></param>
        public void OnMeasureStartSeqFinished(int result, int measureCountdown)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnMeasureActionFinished(MeasurementData measurementData)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnMcuFwUpdateInProgress(int result)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnMcuFwUpdatePreparationResult(int result, Boolean isPreparationOk)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnDataSynchronizationDataReceived(MeasurementData pastData)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnDataSynchronizationErrorFinished()
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnNotificationErrorOccurred(int error)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnNotificationMeasureCanceled()
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnTestCourseSetResult(int result)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnPastDataCountSeqFinished(int result, int pastDataCount)
        {
        }
    }
}

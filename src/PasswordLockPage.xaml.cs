/*
 * Page that edits which menus measurers may use, held as a bit mask in mMeasurerAuthority. When
 * the page loads, it locks itself, shows a processing window and starts a password-lock
 * synchronization through UserInformationController, which reports back to
 * OnDatabaseSynchronizeFinished. That callback unlocks the page and, on success, either loads the
 * stored mask into the eight toggles or, after Execute, tells the main page that the lock is set.
 * Each toggle handler sets or clears one bit. Execute writes the mask into the local user record
 * and then runs the same synchronization again, and mIsUpdate tells the callback which of the two
 * paths it is on.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// PasswordLockPage.xaml の相互作用ロジック
    /// </summary>
    public partial class PasswordLockPage : Page, UserInformationController.UserInformationControllerDelegate
    {
        /// <summary>
        /// Bit values, taken from the handlers' own comments: 1 measurement point, 2 analysis, 4
        /// notice, 8 setting, 16 measurer, 32 group, 64 plan setting, 128 data list.
        /// </summary>
        public int mMeasurerAuthority;

        private ProcessingWindow mProcessingWindow;

        private UserInformationController mController;

        /// <summary>
        /// This flag is set to true only in UpdateAuthority and is never set back to false here, so
        /// once Execute is pressed, every later sync result takes the update branch.
        /// </summary>
        private Boolean mIsUpdate;

        public PasswordLockPage()
        {
            InitializeComponent();
            mController = new UserInformationController();
            // The page is the controller's delegate, so the end of SynchronizePasswordLock arrives
            // at OnDatabaseSynchronizeFinished.
            mController.Delegate = this;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // 画面をロックする
            this.Dispatcher.Invoke(() =>
            {
                // The page stays disabled until OnDatabaseSynchronizeFinished enables it again.
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
            });

            // The toggles are filled only when this sync reports success, so they show nothing
            // from the database before then.
            mController.SynchronizePasswordLock();
        }

        private void OnClickedExecuteButton(object sender, RoutedEventArgs e)
        {
            // The mask is written to the local database and mIsUpdate is set before the sync
            // starts, so the sync sees the new value and its callback takes the update branch.
            this.UpdateAuthority();

            // 画面をロックする
            this.Dispatcher.Invoke(() =>
            {
                Common.SetPageEnable(this, false);
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
            });

            mController.SynchronizePasswordLock();
        }

        /**
         * @brief メニュー設定_測定点の権限をオンにする
         * @param なし
         * @return なし
         */
        private void OnSwitchChangePoint(object sender, RoutedEventArgs e)
        {
            // OR sets only this bit and leaves the others alone: a mask of 5 (1 + 4) becomes 7
            // after turning analysis on with 2. Setting a bit that is already set changes nothing.
            mMeasurerAuthority |= 1;
        }

        /**
         * @brief メニュー設定_分析の権限をオンにする
         * @param なし
         * @return なし
         */
        private void OnSwitchChangeAnalysis(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority |= 2;
        }

        /**
         * @brief メニュー設定_お知らせの権限をオンにする
         * @param なし
         * @return なし
         */
        private void OnSwitchChangeNotice(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority |= 4;
        }

        /**
         * @brief メニュー設定_設定の権限をオンにする
         * @param なし
         * @return なし
         */
        private void OnSwitchChangeSetting(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority |= 8;
        }

        /**
         * @brief メニュー設定_測定者設定の権限をオンにする
         * @param なし
         * @return なし
         */
        private void OnSwitchChangeMeasurer(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority |= 16;
        }

        /**
         * @brief メニュー設定_グループ設定の権限をオンにする
         * @param なし
         * @return なし
         */
        private void OnSwitchChangeGroup(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority |= 32;
        }

        /**
         * @brief メニュー設定_点検計画設定の権限をオンにする
         * @param なし
         * @return なし
         */
        private void OnSwitchChangePlanSetting(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority |= 64;
        }

        /**
         * @brief データ一覧の権限をオンにする
         * @param なし
         * @return なし
         */
        private void OnSwitchChangeDataList(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority |= 128;
        }

        /**
         * @brief メニュー設定_測定点の権限をオフにする
         * @param なし
         * @return なし
         */
        private void OffSwitchChangePoint(object sender, RoutedEventArgs e)
        {
            // AND with the inverted bit clears only this bit: 7 with point turned off becomes 6.
            // Clearing a bit that is already clear changes nothing.
            mMeasurerAuthority &= ~1;
        }

        /**
         * @brief メニュー設定_分析の権限をオフにする
         * @param なし
         * @return なし
         */
        private void OffSwitchChangeAnalysis(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority &= ~2;
        }

        /**
         * @brief メニュー設定_お知らせの権限をオフにする
         * @param なし
         * @return なし
         */
        private void OffSwitchChangeNotice(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority &= ~4;
        }

        /**
         * @brief メニュー設定_設定の権限をオフにする
         * @param なし
         * @return なし
         */
        private void OffSwitchChangeSetting(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority &= ~8;
        }

        /**
         * @brief メニュー設定_測定者設定の権限をオフにする
         * @param なし
         * @return なし
         */
        private void OffSwitchChangeMeasurer(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority &= ~16;
        }

        /**
         * @brief メニュー設定_グループ設定の権限をオフにする
         * @param なし
         * @return なし
         */
        private void OffSwitchChangeGroup(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority &= ~32;
        }

        /**
         * @brief メニュー設定_点検計画設定の権限をオフにする
         * @param なし
         * @return なし
         */
        private void OffSwitchChangePlanSetting(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority &= ~64;
        }

        /**
         * @brief データ一覧の権限をオフにする
         * @param なし
         * @return なし
         */
        private void OffSwitchChangeDataList(object sender, RoutedEventArgs e)
        {
            mMeasurerAuthority &= ~128;
        }

        private void UpdateAuthority()
        {
            mIsUpdate = true;
            // A separate controller reads the login user record, replaces MeasurerKbn with the
            // whole current mask and writes the record back, so the other fields are kept.
            UserInformationController controller = new UserInformationController();
            UserInformation data = controller.GetLoginUserInformation();
            data.MeasurerKbn = mMeasurerAuthority;
            controller.UpdateLocalDBUserInformation(data);
        }

        /**
         * @brief DB同期処理終了時の通知
         * @param result 処理結果
         * @param errorMessage エラーメッセージ
         * @return なし
         */
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The page is enabled again and the processing window closed whether the sync
                // succeeded or not.
                if (mProcessingWindow != null)
                {
                    Common.SetPageEnable(this, true);
                    mProcessingWindow.CloseWindow();
                }
                // On failure, the error is shown and neither branch runs, so the toggles and the
                // main page stay as they were.
                if (!result)
                {
                    Common.ShowError(errorMessage);
                    return;
                }
                if (mIsUpdate)
                {
                    // Any exception from these steps is written to the log and not rethrown, so
                    // the page just stays where it is.
                    try
                    {
                        Common.ShowInformation(Common.GetResource("WD_INFO_03"), "");
                        MainPage mainPage = Common.FindAncestor<MainPage>(this);
                        mainPage.IsPasswordLock = true;
                        mainPage.UpdatePasswordLock();
                    }
                    catch (Exception e)
                    {
                        Common.Log(e.ToString());
                    }
                }
                else
                {
                    // The mask is reloaded from the login user record and replaces whatever the
                    // handlers had built up.
                    UserInformation information = mController.GetLoginUserInformation();
                    mMeasurerAuthority = information.MeasurerKbn;
                    // Each bit is tested with AND, and every toggle is set explicitly both ways,
                    // so stale states are cleared. For example, a mask of 10 (8 + 2) turns on only
                    // the analysis and setting toggles.
                    if ((mMeasurerAuthority & 1) == 1)
                    {
                        toggleButtonMeasurementPoint.IsChecked = true;
                    }
                    else
                    {
                        toggleButtonMeasurementPoint.IsChecked = false;
                    }
                    if ((mMeasurerAuthority & 2) == 2)
                    {
                        toggleButtonAnalysis.IsChecked = true;
                    }
                    else
                    {
                        toggleButtonAnalysis.IsChecked = false;
                    }
                    if ((mMeasurerAuthority & 4) == 4)
                    {
                        toggleButtonInformation.IsChecked = true;
                    }
                    else
                    {
                        toggleButtonInformation.IsChecked = false;
                    }
                    if ((mMeasurerAuthority & 8) == 8)
                    {
                        toggleButtonSetting.IsChecked = true;
                    }
                    else
                    {
                        toggleButtonSetting.IsChecked = false;
                    }
                    if ((mMeasurerAuthority & 16) == 16)
                    {
                        toggleButtonMeasurer.IsChecked = true;
                    }
                    else
                    {
                        toggleButtonMeasurer.IsChecked = false;
                    }
                    if ((mMeasurerAuthority & 32) == 32)
                    {
                        toggleButtonGroup.IsChecked = true;
                    }
                    else
                    {
                        toggleButtonGroup.IsChecked = false;
                    }
                    if ((mMeasurerAuthority & 64) == 64)
                    {
                        toggleButtonPlanSetting.IsChecked = true;
                    }
                    else
                    {
                        toggleButtonPlanSetting.IsChecked = false;
                    }
                    if ((mMeasurerAuthority & 128) == 128)
                    {
                        toggleButtonDataList.IsChecked = true;
                    }
                    else
                    {
                        toggleButtonDataList.IsChecked = false;
                    }
                }
            });

        }

        /**
         * @brief データベースからのログイン処理終了時の通知
         * @param result 処理結果
         * @param errorMessage エラーメッセージ
         * @return  なし
         */
        public void OnLocalLoginFinished(bool result, string errorMessage)
        {
        }

    }
}

/*
 * Page shown while a measurement runs on the device. It makes itself the delegate of the shared
 * SettingController and reacts to that controller's callbacks, running each one on the UI thread
 * through Dispatcher.Invoke. When a result arrives, it fills in the record from the current
 * measurement point, the logged-in user, the device and the host PC. It then saves the record,
 * adds it to the point, drops the delegate and moves the parent MeasurementWindow on. Countdown
 * callbacks update a label, and disconnects, cancellations and device errors close the error
 * window and the host window, which the callbacks share through mErrorWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// MeasuringPage.xaml の相互作用ロジック
    /// </summary>
    public partial class MeasuringPage : Page, SettingController.SettingControllerDelegate
    {
        private SettingController mSettingController;
        private ErrorWindow mErrorWindow;
        private MeasurementPoint mPoint;

        public MeasurementPoint Point { get => mPoint; set => mPoint = value; }

        public MeasuringPage()
        {
            InitializeComponent();

            // The controller is a shared instance, so this page only receives its callbacks until
            // ResetDelegate is called in ShowResultView or DisplayLumitesterError.
            mSettingController = SettingController.SharedManager();
            mSettingController.SetDelegate();
            mSettingController.mDelegate = this;
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hides the host window's close button, if the window has one, so it can't be used
            // while this page is shown.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                Button button = (Button)window.FindName("buttonClose");
                if (button != null)
                {
                    button.Visibility = Visibility.Hidden;
                }
            }
        }

        /**
         * @brief 測定結果入力画像に遷移
         * @param なし
         * @return なし
         */
        private void NavigateToNext()
        {
            MeasurementWindow measurementWindow = Common.FindAncestor<MeasurementWindow>(this);
            // The point is handed over before navigating, so the next page gets the point that
            // already holds the new record.
            measurementWindow.Point = mPoint;
            measurementWindow.OnNavigateToNextPage(4);
        }

        /**
         * @brief 測定結果内容を元に測定データを作成し、測定結果表示画面に移動
         * @param なし
         * @return なし
         */
        public void ShowResultView(MeasurementData measurementData)
        {
            // Dispatcher.Invoke runs the lambda on the UI thread and blocks the calling thread
            // until it returns, because it updates shared state and navigates.
            this.Dispatcher.Invoke(() =>
            {
                // DB保存用に測定データ作成
                MeasurementDataController controller = new MeasurementDataController();
                MeasurementData data = MakeMeasurementData(measurementData);
                // From here on, the record returned by AddMeasurementData is used rather than the
                // input, so the point keeps what was actually stored.
                MeasurementData savedData = controller.AddMeasurementData(data);

                mPoint.LatestMeasurementData = savedData;
                // Inserting at index 0 keeps the point's list ordered newest first.
                mPoint.MeasurementDataList.Insert(0, savedData);

                //Delegateを破棄
                mSettingController.ResetDelegate();

                // Navigation happens only after the delegate is reset, so this page takes no
                // further controller callbacks once it moves on.
                NavigateToNext();

            });
        }

        /**
         * @brief 測定結果入力の結果から測定データルを作成する。
         * @param データ
         * @return なし
         */
        private MeasurementData MakeMeasurementData(MeasurementData data)
        {
            // The caller's object is changed in place and then returned; only Value, and whatever
            // the caller already set, comes from the measurement itself.
            data.UserSeq = AppPreferences.GetLoginUserSeq();
            data.Set = mPoint.Set;
            data.Point = mPoint.Point;
            data.Photo = mPoint.Photo;
            // The pass/fail result is worked out from the measured value and the point's two
            // reference values. Those values are copied too, so the record keeps the thresholds it
            // was judged against.
            data.Result = UtilMeasurement.JudgeResult(data.Value, mPoint.RefValue1, mPoint.RefValue2);
            data.RefValue1 = mPoint.RefValue1;
            data.RefValue2 = mPoint.RefValue2;
            SavedMeasurerController controller = new SavedMeasurerController();
            // The measurer name comes from the saved-measurer record of the logged-in user.
            data.Measurer = controller.GetSavedMeasurer(AppPreferences.GetLoginUserSeq()).MeasurerName;
            data.SerialNo = mSettingController.SerialNo();
            data.MeasureTimeZoneFiled = UtilDate.LocalTimezone();
            // The firmware versions are read as integers from the controller and turned into
            // strings by versionIntToString.
            data.MainFwVer = UtilToString.versionIntToString(mSettingController.GetMcuFwVersion());
            data.BleFwVer = UtilToString.versionIntToString(mSettingController.GetBleFwVersion());
            data.ParameterVer = mSettingController.ParameterVersion();
            data.InsertDate = UtilDate.DateTimeWithTimezoneString();
            OperatingSystem os = Environment.OSVersion;
            // The OS version, the machine name and the assembly version describe the host PC, not
            // the measuring device.
            data.OsVer = os.Version.ToString();
            data.DeviceName = Environment.MachineName;
            // A fixed value is stored in place of a device identifier when the app runs on a PC.
            data.Imei = "PC";
            data.AppVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The mode and the remark are fixed values for every record made by this page.
            data.MeasureMode = 1;
            data.Biko = "";
            data.PointID = mPoint.ServerID;
            data.PointRowID = mPoint.RowID;

            return data;
        }

        // SettingControllerDelegate
        public void OnMeasureStartSeqFinished(int result, int measureCountdown)
        {

        }

        /**
         * @brief 測定終了前の処理
         * @param なし
         * @return なし
         */
        public void OnSetCountdown(int countdown)
        {
            this.Dispatcher.Invoke(() =>
            {
                // A countdown of -1 clears the label; any other value is shown as is, so 3 shows
                // "3" and the following -1 blanks it.
                if (countdown == -1)
                {
                    this.labelCountDown.Content = null;
                    return;
                }
                this.labelCountDown.Content = countdown;
            });
        }

        /// <summary>
        /// These callbacks are part of SettingControllerDelegate, and this page takes no action on
        /// them.
        /// </summary>
        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
        {

        }

        public void OnDataSynchronizationDataReceived(MeasurementData pastData)
        {

        }

        public void OnDataSynchronizationErrorFinished()
        {

        }

        public void OnChangePasswordFinished(bool result, string errorMessage)
        {
        }

        public void OnUpdateUserFinished(bool result, string errorMessage)
        {
        }

        public void OnReissuePasswordFinished(bool result, string errorMessage)
        {
        }

        public void OnDeleteUserFinished(bool result, string apiErrorCode)
        {
        }

        public void OnDisconnected()
        {
            // On a disconnect, the timeout timer is stopped first, then any open error window is
            // closed, then the window that hosts this page is closed.
            this.Dispatcher.Invoke(() =>
            {
                mSettingController.StopTimeoutTimer();
                if (mErrorWindow != null)
                {
                    mErrorWindow.Close();
                }
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    window.Close();
                }

            });
        }

        public void OnNotificationCoverWatchEnded()
        {
        }

        public void OnNotificationDeviceWatchEnded()
        {
        }


        public void DisplayLumitesterError(int errorcode)
        {
            this.Dispatcher.Invoke(() =>
            {
                // エラーウィンドウを作成
                mErrorWindow = new ErrorWindow();

                // エラーウインドウを表示
                if (!mErrorWindow.IsErrorDisplay(errorcode))
                {
                    // When IsErrorDisplay rejects the code, nothing is shown and the delegate
                    // stays set, so this page keeps getting callbacks.
                    return;
                }
                // 呼び出し元のウインドウを取得する
                Window window = Window.GetWindow(this);
                // The calling window is passed in so the error window can be tied to it.
                mErrorWindow.initLumitesterErrView(errorcode, window);
                mErrorWindow.ShowWindow();

                //Delegateを破棄
                mSettingController.ResetDelegate();

            });
        }

        /**
        * @brief Lumitesterからのエラーウィンドウを破棄
        * @param なし
        * @return なし
        */
        public void CloseLumitesterError()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (mErrorWindow != null)
                {
                    mErrorWindow.Close();
                    // Clearing the field after closing means later close or cancel paths skip a
                    // window that is already closed.
                    mErrorWindow = null;
                }
            });
        }

        /**
         * @brief 測定中断を受信した場合に呼ばれる通知
         * @param なし
         * @return なし
         */
        public void OnMeasureCanceled()
        {
            this.Dispatcher.Invoke(() =>
            {
                // システムからの通知を表示
                Common.ShowInformation(Common.GetResource("WD_NOTIFY_04"), "");

                // エラーウインドウが存在してれば、ウインドウを閉じる
                if (mErrorWindow != null)
                {
                    mErrorWindow.Close();
                    mErrorWindow = null;
                }

                // The MeasurementWindow ancestor is closed here, rather than whatever
                // Window.GetWindow would return as in OnDisconnected.
                MeasurementWindow window = Common.FindAncestor<MeasurementWindow>(this);
                if (window != null)
                {
                    window.Close();
                }
            });
        }

        public void OnPastDataCountSeqFinished(bool result, int pastDataCount)
        {
        }
    }

}

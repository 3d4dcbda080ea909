/*
 * Shows and changes the connected Lumitester's date display on/off setting and its date order,
 * talking to the device through the shared CommunicateController. On load the page makes itself
 * the controller's delegate, starts the read sequence and shows a ProcessingWindow. The toggle and
 * radio handlers send set sequences in the same way. Each result comes back through
 * OnSettingDateTimeSeqFinished, which closes the window and then either writes the values into the
 * controls or reports a communication error and clears the settings list selection. The radio
 * position and the device format number differ only in that 2 and 3 are swapped, in both
 * directions.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// Interaction logic for DateTimeFormatPage.xaml
    /// </summary>
    public partial class DateTimeFormatPage : Page, CommunicateController.CommunicateControllerDeligate
    {
        /// <summary>
        /// Process-wide instance from SharedManager. Results reach this page only after Page_Loaded
        /// assigns the page as the controller's delegate.
        /// </summary>
        private CommunicateController mCommunicateController;
        /// <summary>
        /// Window shown while a sequence is outstanding. Each request replaces it with a new one,
        /// and the result and disconnect callbacks close whichever instance it holds.
        /// </summary>
        private ProcessingWindow mProcessingWindow;

        /// <summary>
        /// Gates the toggle and radio handlers. It starts false, so control changes before the
        /// first successful read send nothing. It is also cleared while the result callback sets
        /// the controls, so those programmatic changes are not sent back to the device.
        /// </summary>
        private bool mIsEventEnable;

        /// <summary>
        /// 日時表示形式設定の初期化を行う
        /// </summary>
        public DateTimeFormatPage() {
            InitializeComponent();
            // CommunicateController
            mCommunicateController = CommunicateController.SharedManager();
        }
        #region event
        /// <summary>　
        /// Pageの読み込んだイベント
        /// </summary>
        /// <param name="sender">イベント発生する要素</param>
        /// <param name="e">イベント状態参照</param>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // CommunicationControllerでデリゲートを登録する
            mCommunicateController.communicateControllerDelegate = this;
            // Sequenceの実行
            mCommunicateController.GetDateTimeFormat();
            // ProcessingWindowの作成
            mProcessingWindow = null;
            // A fresh ProcessingWindow is made for every request and is closed by
            // OnSettingDateTimeSeqFinished or OnDisconnected.
            mProcessingWindow = new ProcessingWindow();
            // ProcessingWindowの表示
            mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
        }

        /// <summary>
        /// Turning the toggle on sends SetDateDisplay(true). The device's answer arrives through
        /// OnSettingDateTimeSeqFinished, which re-syncs the controls.
        /// </summary>
        private void ToggleButtonWithLabelControl_Checked(object sender, RoutedEventArgs e) {
            // イベント即した時の処理
            if (mIsEventEnable == true) {
                // Sequnceの実行
                mCommunicateController.SetDateDisplay(true);
                // ProcessingWindowの作成
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                // ProcessingWindowの表示
                mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
            }
        }

        /// <summary>
        /// Mirror of the checked handler, sending false when the toggle is turned off.
        /// </summary>
        private void ToggleButtonWithLabelControl_UnChecked(object sender, RoutedEventArgs e) {
            // イベント即した時の処理
            if (mIsEventEnable == true) {
                // Sequnceの実行
                mCommunicateController.SetDateDisplay(false);
                // ProcessingWindowの作成
                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                // ProcessingWindowの表示
                mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
            }
        }

        /// <summary>
        /// Finds the checked button by walking panel.Children in order. Every child must be a
        /// RadioButton, because the foreach cast throws otherwise, and IsChecked must not be null,
        /// since .Value is read.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e) {
            // イベント即した時の処理
            if (mIsEventEnable == true) {
                // i is the 1-based position of the button being examined.
                int i = 1;
                foreach (RadioButton radioButton in panel.Children) {
                    // RadioButton.Checkedがtrueの場合
                    if (radioButton.IsChecked.Value == true) {
                        // i==2,3をi==3,2変換
                        if (i == 2) {
                            // Position is mapped to the device value by swapping 2 and 3: the
                            // first button sends 1, the second sends 3 and the third sends 2.
                            // Other positions pass through unchanged.
                            i = 3;
                        } else if (i == 3) {
                            i = 2;
                        }
                        // 日時表示形式設定形式Seq送信
                        byte displayFormat = Convert.ToByte(i);
                        mCommunicateController.SetDisPlayFormat(displayFormat);
                        // ProcessingWindowの作成
                        mProcessingWindow = null;
                        // ProcessingWindowのインスタンス化
                        mProcessingWindow = new ProcessingWindow();
                        // ProcessingWindowの表示
                        mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
                        // Only one sequence is sent per event; the loop stops at the first checked
                        // button.
                        break;
                    }
                    // Only unchecked buttons reach this increment, so i equals the checked
                    // button's position when the match is found.
                    i++;
                }
            }
        }
        #endregion
        #region delegate 
        /// <summary>
        /// Lumitesterの日時表示そ形式設定Seqが終了した場合に呼び出し
        /// </summary>
        /// <param name="result">result（処理結果）</param>
        /// <param name="isDateDisplay">日付表示ON/OFF</param>
        /// <param name="displayFormat">表示形式（年月日、日月年、月日年）</param>
        public void OnSettingDateTimeSeqFinished(int result, bool isDateDisplay, int displayFormat) {
            // Control access is marshalled to the page's UI thread with Dispatcher.Invoke, which
            // runs the block synchronously before the callback returns.
            Dispatcher.Invoke(new Action(() =>
            {
                // 読み込み中状態解除
                this.IsEnabled = true;
                // ProcessingWindowのクローズ
                if (mProcessingWindow != null) {
                    mProcessingWindow.CloseWindow();
                }
                // Resultが正常終了時の処理
                if (result == 0) {
                    // Handlers are muted before the controls are set. Setting IsChecked raises
                    // Checked/Unchecked, which would otherwise send the same values back to the
                    // device.
                    mIsEventEnable = false;
                    int index = 0;

                    // 日付表示ONの場合
                    ToggleButton.IsChecked = isDateDisplay;

                    // i==2,3をi==3,2変換
                    if (displayFormat == 2) {
                        // Reverse of the swap in RadioButton_Checked: device value 3 selects the
                        // second button and device value 2 selects the third.
                        displayFormat = 3;
                    } else if (displayFormat == 3) {
                        displayFormat = 2;
                    }
                    // childlenへのループ処理
                    foreach (RadioButton radioButton in panel.Children) {
                        // indexと日時表示形式が一致したらtrue
                        if (index == displayFormat - 1) {
                            // index is 0-based, so it matches displayFormat - 1. For example,
                            // device value 2 becomes 3 and checks the third button (index 2). A
                            // value of 0, or one larger than the button count, checks no button.
                            radioButton.IsChecked = true;
                            break;
                        }
                        index++;
                    }
                    // Re-armed only on success; the error branch leaves the flag as it was.
                    mIsEventEnable = true;
                } else {
                    // 通信エラー画面を表示する
                    Common.ShowError(Common.GetResource("WD_COMM_STATE_03"));
                    // MainWindowの標準画像を表示する
                    MainPage.SharedManager().DisplayDeviceImage();
                    // SettingWindowのリストのハイライト消す
                    SettingPage settingPage = Common.FindAncestor<SettingPage>(this);
                    if(settingPage != null){
                        // On failure the controls keep their previous values and the settings list
                        // loses its selection. When no SettingPage ancestor is found, this step is
                        // skipped.
                        settingPage.listViewSetting.SelectedIndex = -1;
                    }
                }
            }));
        }

        /// <summary>
        /// Lumitesterとの接続が解除された場合に呼び出し
        /// </summary>
        public void OnDisconnected() {
            // Same cleanup as the failure branch above, but with the disconnect message and
            // without touching mIsEventEnable.
            Dispatcher.Invoke(new Action(() =>
            {
                // ProcessingWindowのクローズ
                if (mProcessingWindow != null) {
                    mProcessingWindow.CloseWindow();
                }
                // 通信エラー画面を表示する
                Common.ShowError(Common.GetResource("WD_COMM_STATE_05"));
                // MainWindowの標準画像を表示する
                MainPage.SharedManager().DisplayDeviceImage();
                // SettingWindowのリストのハイライト消す
                SettingPage settingPage = Common.FindAncestor<SettingPage>(this);
                if (settingPage != null){
                    settingPage.listViewSetting.SelectedIndex = -1;
                }
            }));
        }

        #endregion
        #region dummy delegate
        /// <summary>
        /// The remaining interface members are left empty; this page reacts only to the date/time
        /// result and to disconnection.
        /// </summary>
        public void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion) { }
        public void OnSettingSelfTestStartSeqFinished(int result, int countdown) { }
        public void OnSettingSelfTestResult(bool isSelfTestOk) { }
        public void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown) { }
        public void OnNotificationCoverStatusChanged(bool isCoverOpen) { }
        public void OnNotificationDeviceDetectChanged(bool isDeviceDetect) { }
        public void OnSettingTempratureCompensationSeqFinished(int result, bool isTemperatureCompensation) { }
        public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel) { }
        public void OnMeasurementDataEraseSeqFinished(int result) { }
        public void OnMeasureStartSeqFinished(int result, int measureCountdown) { }
        public void OnMeasureActionFinished(MeasurementData measurementData) { }
        public void OnMcuFwUpdateInProgress(int result) { }
        public void OnMcuFwUpdatePreparationResult(int result, bool isPreparationOk) { }
        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount) { }
        public void OnDataSynchronizationDataReceived(MeasurementData pastData) { }
        public void OnDataSynchronizationErrorFinished() { }
        public void OnNotificationErrorOccurred(int error) { }
        public void OnNotificationCoverWatchEnded() { }
        public void OnNotificationDeviceWatchEnded() { }
        public void OnNotificationMeasureCanceled() { }
        public void OnTestCourseSetResult(int result) { }
        public void OnPastDataCountSeqFinished(int result, int pastDataCount){}
        #endregion
    }
}

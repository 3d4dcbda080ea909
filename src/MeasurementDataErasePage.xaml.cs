/*
 * Lets the user erase the measurement data stored on the connected device and reports the outcome.
 * The page registers itself as the delegate of the shared CommunicateController, sends the erase
 * request after the user confirms, and shows a processing window. The controller then calls back
 * either with the erase result or on disconnection. Both callbacks run on the UI thread through
 * the dispatcher and close the window. On failure they also show an error, refresh the device
 * image on the main page and clear the selection in the enclosing SettingPage list.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// MeasurementDataErasePage.xaml の相互作用ロジック
    /// </summary>
    public partial class MeasurementDataErasePage : Page, CommunicateController.CommunicateControllerDeligate
    {
        private CommunicateController mCommunicateController;
        private ProcessingWindow mProcessingWindow;

        public MeasurementDataErasePage()
        {
            InitializeComponent();

            // Registers this page as the delegate of the shared controller, so erase results and
            // disconnection notices are delivered here.
            mCommunicateController = CommunicateController.SharedManager();
            mCommunicateController.communicateControllerDelegate = this;
        }

        private void buttonErase_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless the user confirms, and with no device connected the click
            // ends without a message.
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_06")))
            {
                if (mCommunicateController.IsDeviceConnected() == false)
                {
                    return;
                }

                // The request is sent before the processing window is created, and the callbacks
                // check for a null window before closing it.
                mCommunicateController.ReqMeasurementDataErase();

                mProcessingWindow = null;
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
            }

            return;
        }

        public void OnMeasurementDataEraseSeqFinished(int result)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                // Result 0 means success and only closes the window, while any other value is
                // treated as a failed erase.
                if (result == 0)
                {
                    if (mProcessingWindow != null) { mProcessingWindow.CloseWindow(); }
                }
                else
                {
                    if (mProcessingWindow != null) { mProcessingWindow.CloseWindow(); }
                    Common.ShowError(Common.GetResource("WD_COMM_STATE_03"));
                    MainPage.SharedManager().DisplayDeviceImage();

                    // Walks up to the SettingPage that hosts this page and sets its list selection
                    // to -1, which clears it; nothing happens if no such ancestor exists.
                    var settingPage = Common.FindAncestor<SettingPage>(this);
                    if (settingPage != null)
                    {
                        settingPage.listViewSetting.SelectedIndex = -1;
                    }
                }
            }));
        }

        public void OnDisconnected()
        {
            // A lost connection is handled like a failed erase, with its own message, whether or
            // not an erase was running.
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (mProcessingWindow != null) { mProcessingWindow.CloseWindow(); }
                Common.ShowError(Common.GetResource("WD_COMM_STATE_05"));
                MainPage.SharedManager().DisplayDeviceImage();

                var settingPage = Common.FindAncestor<SettingPage>(this);
                if (settingPage != null)
                {
                    settingPage.listViewSetting.SelectedIndex = -1;
                }
            }));
        }

        /// <summary>
        /// The remaining callbacks of the delegate interface are left empty, because this page
        /// reacts only to the erase result and to disconnection.
        /// </summary>
        public void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion)
        {

        }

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

        public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel)
        {

        }

        public void OnSettingDateTimeSeqFinished(int result, bool isDateDisplay, int displayFormat)
        {

        }

        public void OnMeasureStartSeqFinished(int result, int measureCountdown)
        {

        }

        public void OnMeasureActionFinished(MeasurementData measurementData)
        {

        }

        public void OnMcuFwUpdateInProgress(int result)
        {

        }

        public void OnMcuFwUpdatePreparationResult(int result, bool isPreparationOk)
        {

        }

        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
        {

        }

        public void OnDataSynchronizationDataReceived(MeasurementData pastData)
        {

        }

        public void OnDataSynchronizationErrorFinished()
        {

        }

        public void OnNotificationErrorOccurred(int error)
        {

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

        }

        public void OnPastDataCountSeqFinished(int result, int pastDataCount)
        {

        }
    }
}

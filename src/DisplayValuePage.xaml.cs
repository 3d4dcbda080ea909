/*
 * Shows the device's eco mode, contrast and capacitance-sensitivity settings and sends a command
 * when the user changes one. On load the page becomes the shared CommunicateController's delegate
 * and requests the current values; OnSettingDisplayButtonSeqFinished receives the reply on the UI
 * thread, closes the processing window and writes the values into the controls.
 * mCheckedEventEnable gates sending: it is off while reply values are written and while a slider
 * is dragged, so only user changes, and only a drag's final value, are sent. A failed reply or a
 * disconnect shows an error, refreshes the main page's device image and clears the enclosing
 * SettingPage's selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// Interaction logic for DisplayValuePage.xaml
    /// </summary>
    public partial class DisplayValuePage : Page ,CommunicateController.CommunicateControllerDeligate
    {
        //通信コントローラー
        private CommunicateController mCommunicateController;

        //イベント動作フラグ
        private Boolean mCheckedEventEnable;

        //処理中ウィンドウ
        ProcessingWindow mProcessingWindow;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DisplayValuePage()
        {
            //Xamlをロード
            this.InitializeComponent();

            //通信コントローラを取得
            mCommunicateController = CommunicateController.SharedManager();
        }

        /// <summary>
        /// ページ遷移時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //CommunicationControllerDelegateをセットする
            mCommunicateController.communicateControllerDelegate = this;

            //表示設定取得
            mCommunicateController.GetDisplayButton();

            //処理中ウィンドウ表示
            mProcessingWindow = null;
            // The command is sent before the window opens. On this page
            // OnSettingDisplayButtonSeqFinished or OnDisconnected closes mProcessingWindow, so every
            // send depends on the reply or a disconnect to dismiss it. The field is replaced on
            // each send, so only the newest window is tracked.
            mProcessingWindow = new ProcessingWindow();
            // Each send on this page shows the same WD_COMM_STATE_02 resource text, and a new
            // ProcessingWindow is created every time rather than reusing the previous one.
            mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
        }

        /// <summary>
        /// 見やすさ段階スライダー変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderContrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // イベント有効(常時呼ばれるため)
            if (mCheckedEventEnable == true)
            {
                //現在の値を設定します
                Byte contrastValue = Convert.ToByte(((Slider)sender).Value);
                //表示値変更コマンドを送信します
                mCommunicateController.SetContrastParameter(contrastValue);

                //処理中ウィンドウ表示
                mProcessingWindow = null;
                // Reached only with mCheckedEventEnable on; it starts false and is set true only
                // by a successful settings reply or a completed drag, so slider moves before
                // either send nothing. Convert.ToByte rounds the slider's double to the nearest
                // integer with halves going to even (2.5 becomes 2, 3.5 becomes 4) and throws
                // OverflowException outside 0 to 255.
                mProcessingWindow = new ProcessingWindow();
                // During a drag DragStarted has cleared the flag, so this path covers value
                // changes made without dragging, such as clicks on the track or keyboard steps.
                mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
            }
        }


        /// <summary>
        /// 静電容量感知スライダー変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderCapacitanceSwitch_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //イベント有効(常時呼ばれるため)
            if (mCheckedEventEnable == true)
            {
                //現在の値を設定します
                Byte capacitranceListValue = Convert.ToByte(((Slider)sender).Value);
                //表示値変更コマンドを送信します
                mCommunicateController.SetCapacitanceSensitiveLevel(capacitranceListValue);

                //処理中ウィンドウ表示
                mProcessingWindow = null;
                // Same flow as the contrast slider: the value is rounded to a byte the same way
                // and sent with SetCapacitanceSensitiveLevel, and the flag blocks both
                // reply-driven updates and mid-drag changes.
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
            }
        }

        /// <summary>
        /// Ecoモードトグルのchecked(モードオン)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleButtonWithLabelControl_Checked(object sender, RoutedEventArgs e)
        {
            //イベント有効(常時呼ばれるため)
            if(mCheckedEventEnable==true)
            {
                //表示値変更コマンドを送信します
                mCommunicateController.SetEcoMode(true);

                //処理中ウィンドウ表示
                mProcessingWindow = null;
                // Setting ToggleButton.IsChecked from the reply also raises Checked or Unchecked;
                // the flag is off at that moment, so the device is not sent back the value it just
                // reported.
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
            }
        }

        /// <summary>
        /// Ecoモードトグルのunckecked(モードオフ)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleButtonWithLabelControl_UnChecked(object sender, RoutedEventArgs e)
        {
            //イベント有効(常時呼ばれるため)
            if (mCheckedEventEnable == true)
            {
                //表示値変更コマンドを送信します
                mCommunicateController.SetEcoMode(false);

                //処理中ウィンドウ表示
                mProcessingWindow = null;
                // Mirror of the Checked handler using SetEcoMode(false); both send only for
                // toggles made while the flag is on.
                mProcessingWindow = new ProcessingWindow();
                mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
            }
        }

        /// <summary>
        /// 表示設定応答
        /// </summary>
        /// <param name="result"></param>
        /// <param name="isEcoMode"></param>
        /// <param name="contrastParameter"></param>
        /// <param name="capacitanceSensitiveLevel"></param>
        public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel)
        {
            // The controller may call this from another thread; Dispatcher.Invoke runs the body on
            // the page's UI thread and blocks the caller until it finishes, which is needed before
            // touching the window and controls.
            this.Dispatcher.Invoke(() =>
           {
        	    // Skipped when no window is assigned. The field is not cleared after closing, so
        	    // it keeps pointing at the last window created.
        	    if(mProcessingWindow!=null)
        	    {
                    // 処理中ウィンドウを閉じる
                    mProcessingWindow.CloseWindow();
                }
                //レスポンスでエラー無し
                if (result == 0)
                {
                    //値を書き換え前に以下のフラグをオフにします
                    //値が自動またはイベントで変わった場合伝文が飛びます
                    mCheckedEventEnable = false;

                    //トグルボタン初期設定
                    ToggleButton.IsChecked = isEcoMode;
                    //見やすさスライダー初期設定
                    SliderContrast.Value = contrastParameter;
                    //静電容量感知感度スライダー初期設定
                    SliderCapacitanceSwitch.Value = capacitanceSensitiveLevel;

                    //イベントフラグを有効にします
                    mCheckedEventEnable = true;
                }
                else
                {
                    // Non-zero result: no control values are changed, so the controls keep
                    // whatever they showed before the request.
                    Common.ShowError(Common.GetResource("WD_COMM_STATE_03"));

                    // After the message, the shared MainPage instance redraws its device image.
                    MainPage.SharedManager().DisplayDeviceImage();

                    // FindAncestor looks for the SettingPage hosting this page; when none is found
                    // the selection step is skipped.
                    SettingPage AncestorObjct = Common.FindAncestor<SettingPage>(this);
                    if (AncestorObjct != null)
                    {
                        // An index of -1 leaves no item selected in the settings list.
                        AncestorObjct.listViewSetting.SelectedIndex = -1;
                    }
                }

            });
        }

        /// <summary>
        /// デバイス切断
        /// </summary>
        public void OnDisconnected()
        {
            // Runs whatever request is pending; it switches to the UI thread like the reply
            // handler and closes the last processing window before reporting with
            // WD_COMM_STATE_05.
            this.Dispatcher.Invoke(() =>
            {
                if (mProcessingWindow != null)
                {
                    // 処理中ウィンドウを閉じる
                    mProcessingWindow.CloseWindow();
                }
                //切断通知
                Common.ShowError(Common.GetResource("WD_COMM_STATE_05"));

                // Same cleanup as a failed reply: refresh the main page's device image, then clear
                // the hosting SettingPage's list selection.
                MainPage.SharedManager().DisplayDeviceImage();

                SettingPage AncestorObjct = Common.FindAncestor<SettingPage>(this);
                if (AncestorObjct != null)
                {
                    AncestorObjct.listViewSetting.SelectedIndex = -1;
                }
            });
        }


        /// <summary>
        /// 見やすさスライダードラッグ完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderContrast_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            //現在の値を設定します
            Byte contrastValue = Convert.ToByte(((Slider)sender).Value);
            //表示値変更コマンドを送信します
            mCommunicateController.SetContrastParameter(contrastValue);
            //イベントフラグを有効にします
            mCheckedEventEnable = true;

            //処理中ウィンドウ表示
            mProcessingWindow = null;
            // DragCompleted sends the released value whether or not the flag was on, then turns
            // the flag on, so a drag also enables sending for later changes. Example: dragging
            // from 3 to 7 passes 4, 5 and 6 through ValueChanged with the flag off, and only 7 is
            // sent here.
            mProcessingWindow = new ProcessingWindow();
            // A drag that ends on its starting value still sends a command and opens a processing
            // window.
            mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
        }

        /// <summary>
        /// 見やすさスライダードラッグ開始イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderContrast_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            //イベントフラグをオフにします
            mCheckedEventEnable = false;
        }

        /// <summary>
        /// 静電容量感知スライダードラッグ完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderCapacitanceSwitch_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            //現在の値を設定します
            Byte capacitranceListValue = Convert.ToByte(((Slider)sender).Value);
            //表示値変更コマンドを送信します
            mCommunicateController.SetCapacitanceSensitiveLevel(capacitranceListValue);
            //イベントフラグを有効にします
            mCheckedEventEnable = true;

            //処理中ウィンドウ表示
            mProcessingWindow = null;
            // Same as the contrast drag: intermediate values were suppressed by DragStarted and
            // only the released value is sent, through SetCapacitanceSensitiveLevel.
            mProcessingWindow = new ProcessingWindow();
            mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02"));
        }

        /// <summary>
        /// 静電容量感知スライダードラッグ開始イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderCapacitanceSwitch_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            //イベントフラグをオフにします
            mCheckedEventEnable = false;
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
        public void OnSettingSelfTestStartSeqFinished(int result, int countdown)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnSettingSelfTestResult(Boolean isSelfTestOk)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnNotificationCoverStatusChanged(Boolean isCoverOpen)
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnNotificationDeviceDetectChanged(Boolean isDeviceDetect)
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
        public void OnNotificationCoverWatchEnded()
        {
        }

        /// <summary>
        /// ------ 未使用 ------
        /// </summary>
        public void OnNotificationDeviceWatchEnded()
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

/*
 * Settings page that reads the device's temperature compensation flag and lets the user switch it
 * through the shared CommunicateController. On load it registers as the delegate, asks for the
 * current value and shows a ProcessingWindow. The Checked and Unchecked handlers send the new
 * value, but only while mCheckedEventEnable is true. The reply handler closes the window and, on
 * success, sets the toggle with those handlers muted. On failure or disconnect it shows an error,
 * asks MainPage to show the device image again and clears the selection in the enclosing
 * SettingPage list.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
  /// <summary>
  /// TemperatureCompensationPage.xaml の相互作用ロジック
  /// </summary>
  public partial class TemperatureCompensationPage : Page, CommunicateController.CommunicateControllerDeligate
  {
    private CommunicateController mCommunicateController;

    /// <summary>
    /// False until the first successful reply, so toggle changes before the device value is known
    /// send nothing.
    /// </summary>
    bool mCheckedEventEnable = false;

    /// <summary>
    /// Replaced with a new window for each request and closed by whichever callback ends that
    /// request.
    /// </summary>
    ProcessingWindow mProcessingWindow;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public TemperatureCompensationPage()
    {
      InitializeComponent();

      // The controller is fetched once here, but the page registers as its delegate only on load.
      mCommunicateController = CommunicateController.SharedManager();
    }

    /// <summary>
    /// ページ読み込みイベントハンドラ
    /// </summary>
    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
      // Registered before the request so the reply is delivered to this page.
      mCommunicateController.communicateControllerDelegate = this;
      mCommunicateController.GetTemperatureCompensation();
      this.mProcessingWindow = null;
      this.mProcessingWindow = new ProcessingWindow();
      mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02", null));
    }

    /// <summary>
    /// ToggleButtonWithLabelControl_Checked イベントハンドラ
    /// </summary>
    private void ToggleButtonWithLabelControl_Checked(object sender, RoutedEventArgs e)
    {
      // Skipped while the reply handler is setting IsChecked itself, so the device value is not
      // sent straight back to the device.
      if (mCheckedEventEnable == true)
      {
        mCommunicateController.SetTemperatureCompesation(true);
        mProcessingWindow = null;
        mProcessingWindow = new ProcessingWindow();
        mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02", null));
      }
    }

    /// <summary>
    /// ToggleButtonWithLabelControl_UnChecked イベントハンドラ
    /// </summary>
    private void ToggleButtonWithLabelControl_UnChecked(object sender, RoutedEventArgs e)
    {
      if (mCheckedEventEnable == true)
      {
        mCommunicateController.SetTemperatureCompesation(false);
        mProcessingWindow = null;
        mProcessingWindow = new ProcessingWindow();
        mProcessingWindow.ShowDialog(Common.GetResource("WD_COMM_STATE_02", null));
      }
    }

    private void MouseClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }

    #region CommunicateControllerDeligate

    public void OnSettingTempratureCompensationSeqFinished(int result, bool isTemperatureCompensation)
    {
      // Callbacks may arrive off the UI thread; Invoke marshals the work to the dispatcher and
      // waits for it.
      Dispatcher.Invoke(new Action(() =>
      {
        if (this.mProcessingWindow != null)
        {
          this.mProcessingWindow.CloseWindow();
        }

        if (result == 0)
        {
          // Example: the device reports true, setting IsChecked raises Checked, the guard is
          // false, and nothing is sent; the guard is then reopened for user clicks.
          mCheckedEventEnable = false;
          ToggleButton.IsChecked = isTemperatureCompensation;
          mCheckedEventEnable = true;
        }
        else
        {
          Common.ShowError(Common.GetResource("WD_COMM_STATE_03", null), null);

          // On failure the page gives up: the device image is shown again and the settings list
          // loses its selection.
          MainPage.SharedManager().DisplayDeviceImage();

          // リストを選択なし状態にする
          SettingPage parent = Common.FindAncestor<SettingPage>(this);
          if (parent != null)
          {
            parent.listViewSetting.SelectedIndex = -1;
          }
        }
      }));
    }

    public void OnDisconnected()
    {
      // A disconnect during a request closes the pending window and resets the settings view the
      // same way as a failed reply.
      Dispatcher.Invoke(new Action(() =>
      {
        if (this.mProcessingWindow != null)
        {
          this.mProcessingWindow.CloseWindow();
        }
        //タイムアウト
        Common.ShowError(Common.GetResource("WD_COMM_STATE_05", null), null);

        MainPage.SharedManager().DisplayDeviceImage();

        // リストを選択なし状態にする
        SettingPage parent = Common.FindAncestor<SettingPage>(this);
        if (parent != null)
        {
          parent.listViewSetting.SelectedIndex = -1;
        }
      }));

    }

    /// <summary>
    /// This and the remaining interface callbacks are not used by this page.
    /// </summary>
    public void OnConnectSeqFinished(int result, int fwVersion, int bleVersion, int parameterVersion)
    {
      // 処理なし
    }

    public void OnSettingSelfTestStartSeqFinished(int result, int countdown)
    {
      // 処理なし
    }

    public void OnSettingSelfTestResult(bool isSelfTestOk)
    {
      // 処理なし
    }

    public void OnSettingSelfTestCleaningStartSeqFinished(int result, int countdown)
    {
      // 処理なし
    }

    public void OnNotificationCoverStatusChanged(bool isCoverOpen)
    {
      // 処理なし
    }

    public void OnNotificationDeviceDetectChanged(bool isDeviceDetect)
    {
      // 処理なし
    }

    public void OnSettingDisplayButtonSeqFinished(int result, bool isEcoMode, int contrastParameter, int capacitanceSensitiveLevel)
    {
      // 処理なし
    }

    public void OnSettingDateTimeSeqFinished(int result, bool isDateDisplay, int displayFormat)
    {
      // 処理なし
    }

    public void OnMeasurementDataEraseSeqFinished(int result)
    {
      // 処理なし
    }

    public void OnMeasureStartSeqFinished(int result, int measureCountdown)
    {
      // 処理なし
    }

    public void OnMeasureActionFinished(MeasurementData measurementData)
    {
      // 処理なし
    }

    public void OnMcuFwUpdateInProgress(int result)
    {
      // 処理なし
    }

    public void OnMcuFwUpdatePreparationResult(int result, bool isPreparationOk)
    {
      // 処理なし
    }

    public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
    {
      // 処理なし
    }

    public void OnDataSynchronizationDataReceived(MeasurementData pastData)
    {
      // 処理なし
    }

    public void OnDataSynchronizationErrorFinished()
    {
      // 処理なし
    }

    public void OnNotificationErrorOccurred(int error)
    {
      // 処理なし
    }

    public void OnNotificationCoverWatchEnded()
    {
      // 処理なし
    }

    public void OnNotificationDeviceWatchEnded()
    {
      // 処理なし
    }

    public void OnNotificationMeasureCanceled()
    {
      // 処理なし
    }

    public void OnTestCourseSetResult(int result)
    {
      // 処理なし
    }
    public void OnPastDataCountSeqFinished(int result, int pastDataCount)
    {
      // 処理なし
    }
    #endregion
  }
}

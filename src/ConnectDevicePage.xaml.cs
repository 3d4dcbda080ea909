/*
 * Keeps asking the shared CommunicateController to connect to a device over USB until a connect
 * sequence succeeds, then shows a confirmation window or lets the user skip straight to the main
 * page. Page_Loaded registers this page as the controller's delegate, sends one connect request
 * and starts a repeating one-second NSTimer. OnConnectTimeout counts mConnectTime down from
 * SEQ_TIMEOUT_TIME and sends another request at zero, so requests repeat about every five seconds.
 * OnConnectSeqFinished stops the timer and either opens the ProcessingWindow (result 0) or shows
 * an error and restarts the timer. OnDisconnected also shows an error and restarts the timer, and
 * every other delegate callback is empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
  /// <summary>
  /// ConnectDevice.xaml の相互作用ロジック
  /// </summary>
  /// <summary>
  /// USB接続ページ
  /// </summary>
  public partial class ConnectDevicePage : Page, CommunicateController.CommunicateControllerDeligate
  {
    private ConnectDeviceController mController;
    private CommunicateController mCommunicateController;
    /// <summary>
    /// Single shared instance handed out by SharedManager; the public constructor can still create
    /// other instances.
    /// </summary>
    private static ConnectDevicePage mConnectDevicePage;
    /// <summary>
    /// Static, so the window opened on a successful connect is shared by every instance and is the
    /// one CloseInformation closes.
    /// </summary>
    private static ProcessingWindow mProcessingWindow;

    /// <summary>
    /// Null whenever no retry timer is running; StartUsbConnectTimer and StopUsbConnetTimer keep it
    /// that way, so at most one timer is active.
    /// </summary>
    private NSTimer mConnectTimer = null;
    /// <summary>
    /// Ticks left before the next connect request, reloaded with SEQ_TIMEOUT_TIME after each
    /// request.
    /// </summary>
    private int mConnectTime;

    /// <summary>
    /// Number of one-second ticks between repeated connect requests.
    /// </summary>
    private const int SEQ_TIMEOUT_TIME = 5;

    /// <summary>
    /// When mConnectTime equals this value, OnConnectTimeout skips the countdown and sends nothing.
    /// </summary>
    private const int TIMER_STOP = -1;

    /// <summary>
    /// USBページの生成
    /// </summary>
    public static ConnectDevicePage SharedManager()
    {
      // The instance is created on the first call and the same one is returned afterwards.
      if (mConnectDevicePage == null)
      {
        mConnectDevicePage = new ConnectDevicePage();
      }

      return mConnectDevicePage;
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ConnectDevicePage()
    {
      InitializeComponent();
    }

    /// <summary>
    /// ページ読込されたときの処理
    /// </summary>
    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
      mCommunicateController = CommunicateController.SharedManager();
      // The page becomes the delegate before the request is sent, so the reply reaches
      // OnConnectSeqFinished here and not on a previously shown page.
      mCommunicateController.communicateControllerDelegate = this;
      // The first request goes out at once; the timer only covers the retries.
      mCommunicateController.ConnectDeviceRequest(null);

      StartUsbConnectTimer();
    }


    /// <summary>
    /// ProcessingWindowを閉じる
    /// </summary>
    public void CloseInformation()
    {
      // Null until a connect has succeeded at least once, in which case there is nothing to close.
      if (mProcessingWindow != null)
      {
        mProcessingWindow.CloseWindow();
      }
    }
    /// <summary>
    /// 接続をスキップする
    /// </summary>
    void buttonSkip_Click(object sender, RoutedEventArgs e)
    {
      // The timer is stopped before leaving, otherwise it would keep sending connect requests
      // after the page is gone.
      StopUsbConnetTimer();
      MainPage mainpage = MainPage.SharedManager();

      Window window = Window.GetWindow(this);

      if (window != null)
      {
        // If the window has no element named MainFrame, the cast yields null and the navigation
        // call below fails.
        Frame frame = (Frame)window.FindName("MainFrame");

        // 戻る履歴をクリアする
        Common.RemoveAllBackStack(frame.NavigationService);
        frame.Navigate(mainpage);
      }

    }

    #region CommunicateControllerDeligate
    /// <summary>
    /// USB接続更新の終了
    /// <param name="result">ターゲットからの接続要求結果(int型)</param>
    /// <param name="fvVersion">Lumitester本体内のファームウェアバージョン(int型)</param>
    /// <param name="bleVersion">Lumitester本体内BLEファームウェアバージョン(int型)</param>
    /// <param name="parameterVersion">Lumitester本体内のパラメータバージョン(int型)</param>
    /// </summary>
    public void OnConnectSeqFinished(int result, int fvVersion, int bleVersion, int parameterVersion)
    {
      // The timer is stopped before any result is handled, so no new request overlaps with the
      // dialog or the error.
      StopUsbConnetTimer();
      // The callback may come from a non-UI thread; Invoke runs the UI work on the dispatcher
      // thread and blocks until it finishes.
      Dispatcher.Invoke(new Action(() =>
      {
        if (result == 0)
        {
          mProcessingWindow = null;
          mProcessingWindow = new ProcessingWindow();
          // Hands this page to the window before it is shown.
          mProcessingWindow.GetConDevInstance(this);

          // Lumitester連携成功メッセージダイアログの表示
          mProcessingWindow.ButtonContent = Common.GetResource("WD_SEL_03", null);
          mProcessingWindow.Button.Visibility = Visibility.Visible;
          mProcessingWindow.ShowConnect(Common.GetResource("WD_INFO_10", null));
        }
        else
        {
          Common.ShowError(Common.GetResource("WD_COMM_STATE_04", null), null);

          // After a failure the countdown starts over at five ticks, so the next request is about
          // five seconds away.
          StartUsbConnectTimer();
        }
        
      }));
    }

    /// <summary>
    /// Same navigation as the skip button, but it leaves the retry timer untouched.
    /// </summary>
    public void NavigateMain()
    {
      MainPage mainpage = MainPage.SharedManager();

      Window window = Window.GetWindow(this);

      if (window != null)
      {
        Frame frame = (Frame)window.FindName("MainFrame");

        // 戻る履歴をクリアする
        Common.RemoveAllBackStack(frame.NavigationService);
        frame.Navigate(mainpage);
      }
    }

    #region USBタイマー
    /// <summary>
    /// USB接続要求用タイマを開始する。
    /// </summary>
    private void StartUsbConnectTimer()
    {
      // 一応
      StopUsbConnetTimer();

      mConnectTime = SEQ_TIMEOUT_TIME;
      // A 1.0-second interval with repeat set to true, so OnConnectTimeout fires every second
      // until invalidate is called.
      mConnectTimer = NSTimer.scheduledTimerWithTimeInterval(1.0, this, OnConnectTimeout, null, true);
      mConnectTimer.start();
    }

    /// <summary>
    /// USB接続要求用タイマを終了する。
    /// </summary>
    public void StopUsbConnetTimer()
    {
      if (mConnectTimer != null)
      {
        mConnectTimer.invalidate();
        mConnectTimer = null;
      }
    }

    /// <summary>
    /// USB接続要求用タイマハンドラ
    /// </summary>
    private void OnConnectTimeout(NSTimer timer)
    {
      // Stop状態でなかったら
      if (mConnectTime != TIMER_STOP)
      {
        // Example: starting from 5, ticks leave 4, 3, 2, 1, 0; on the fifth tick the request is
        // sent and the count returns to 5.
        mConnectTime--;

        // タイマーのカウントが0になったとき
        if (mConnectTime == 0)
        {
          Common.Log("Find connectable USB.");
          mCommunicateController.ConnectDeviceRequest(null);

          mConnectTime = SEQ_TIMEOUT_TIME;
          // The delegate is registered again on each retry, so this page takes the callbacks back
          // if another page replaced it in the meantime.
          mCommunicateController.communicateControllerDelegate = this;
        }
      }
    }
    #endregion

    /// ペアリング（接続）に失敗した場合
    public void OnDisconnected()
    {
      // A dropped or timed-out connection shows the timeout error and restarts the retry countdown
      // instead of leaving the page.
      Dispatcher.Invoke(new Action(() =>
      {
        //タイムアウト
        Common.ShowError(Common.GetResource("WD_COMM_STATE_05", null), null);

        StartUsbConnectTimer();
      }));
    }

    /// <summary>
    /// This and the remaining callbacks belong to the delegate interface, and this page ignores
    /// them.
    /// </summary>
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

    public void OnSettingTempratureCompensationSeqFinished(int result, bool isTemperatureCompensation)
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

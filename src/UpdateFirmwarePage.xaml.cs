/*
 * Shows the MCU and BLE firmware versions and starts an MCU firmware update through the shared
 * SettingController. The constructor reads both versions, disables the update button when
 * CheckFwVersion returns false, and formats each version as three dotted fields, adding "=> file
 * version" while the update is still possible. Clicking update first asks for the count of past
 * measurement data. If data is present, the user chooses between syncing (Yes), updating anyway
 * (No) or cancelling. With no data, the update request is sent directly. A failed count request or
 * a disconnect shows the device image again and clears the settings list selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
  ///<summary>
  /// UpdateFirmwareページのクラス
  ///</summary>

  public partial class UpdateFirmwarePage : Page, SettingController.SettingControllerDelegate
  {
    private SettingController mSettingController = null;

    ///<summary>
    /// コンストラクタ
    ///</summary>
    public UpdateFirmwarePage()
    {
      InitializeComponent();

      mSettingController = SettingController.SharedManager();
      // The page is attached as delegate only after the labels are filled, at the end of the
      // constructor.
      mSettingController.ResetDelegate();

      int mcuFwVersion = mSettingController.GetMcuFwVersion();
      int bleFwVersion = mSettingController.GetBleFwVersion();

      // check fw update version
      if (!mSettingController.CheckFwVersion())
      {
        buttonUpdate.IsEnabled = false;
      }

      // 起動時の現在のMCUのFirmwareバージョンを変数に格納する
      int verFw0 = mcuFwVersion >> 8;
      // Bits 4-7 give the middle field and bits 0-3 the last, while everything above bit 7 is the
      // first. Example: 0x123 shows as 1.2.3 and 0x1A5 as 1.10.5.
      int verFw1 = (mcuFwVersion & 0xF0) >> 4;
      int verFw2 = mcuFwVersion & 0x0F;

      // The branch follows the button state as it stands after the version check.
      if (buttonUpdate.IsEnabled)
      {

        int fileVersion = mSettingController.GetMcuFileVersion();
        int ver1 = fileVersion >> 8;
        int ver2 = (fileVersion & 0xF0) >> 4;
        int ver3 = fileVersion & 0x0F;

        labelFirmware.Text = verFw0.ToString() + "." + verFw1.ToString() + "." + verFw2.ToString() + " => " +
                             ver1.ToString() + "." + ver2.ToString() + "." + ver3.ToString();
      }
      else
      {
        // Firmwareバージョンを画面に表示する
        labelFirmware.Text = verFw0.ToString() + "." + verFw1.ToString() + "." + verFw2.ToString();
      }

      // 起動時の現在のBLEのFirmwareバージョンを変数に格納する
      verFw0 = bleFwVersion >> 8;
      verFw1 = (bleFwVersion & 0xF0) >> 4;
      verFw2 = bleFwVersion & 0x0F;

      // BLEのFirmwareバージョンを画面表示する
      labelBLE.Text = verFw0.ToString() + "." + verFw1.ToString() + "." + verFw2.ToString();

      mSettingController.SetDelegate();
      mSettingController.mDelegate = this;
    }
    public void OnPastDataCountSeqFinished(bool result, int pastDataCount)
    {
      // BeginInvoke queues the work on the UI thread and returns at once, unlike the blocking
      // Invoke used in OnDisconnected.
      Dispatcher.BeginInvoke((Action)(() =>
      {
        if (result)
        {
          // A positive count means measurement data is still on the device, so the user is asked
          // before the update.
          if (pastDataCount > 0)
          {
            string message = Common.GetResource("WD_CHK_21", null);
            var window = new CustomButtonTextMassageBox()
            {
              CustomButtonText =
                        {
                            Yes = Common.GetResource("WD_SEL_08", null),
                            No  = Common.GetResource("WD_SEL_09", null),
                            Cancel  = Common.GetResource("WD_SEL_04", null)
                        }
            };

            // Cancel or closing the dialog returns neither Yes nor No, so nothing is sent and the
            // page stays as it is.
            System.Windows.Forms.DialogResult dialogResult =
              window.ShowDialog(message, string.Empty, System.Windows.Forms.MessageBoxButtons.YesNoCancel);

            if (dialogResult == System.Windows.Forms.DialogResult.Yes)
            {
              // Choosing sync opens the syncing window; no update request is sent on this path.
              var syncingWindow = new SyncingWindow();
              syncingWindow.ShowDialog();
            }
            else if (dialogResult == System.Windows.Forms.DialogResult.No)
            {
              // Set device delegate.
              mSettingController.SetDelegate();
              mSettingController.mDelegate = this;

              // Send update command.
              mSettingController.ReqMcuFwUpdateReq();
            }
          }
          else
          {
            // Set device delegate.
            mSettingController.SetDelegate();
            mSettingController.mDelegate = this;

            // Send update command.
            mSettingController.ReqMcuFwUpdateReq();
          }
        }
        else
        {
          // The count request failed, so the update is abandoned and the settings view is reset.
          Common.ShowError(Common.GetResource("WD_COMM_STATE_03", null), null);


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

    
    ///<summary>
    /// ページが表示されてアップデートボタンが押下の際のコールバック
    ///</summary>
    void buttonUpdate_Click(object sender, RoutedEventArgs e)
    {
      // Reset, set and assign run in that order before the count request, so its reply reaches
      // OnPastDataCountSeqFinished on this page.
      this.mSettingController.ResetDelegate();
      this.mSettingController.SetDelegate();
      this.mSettingController.mDelegate = this;

      this.mSettingController.ReqPastDataCount();
    }

    #region SettingControllerDelegate
    // ペアリング（接続）に失敗した場合
    public void OnDisconnected()
    {
      Dispatcher.Invoke(new Action(() =>
      {
        // The delegate is reset so later controller callbacks no longer reach this page.
        this.mSettingController.ResetDelegate();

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
    /// This and the remaining delegate members are empty on this page.
    /// </summary>
    public void OnMeasureStartSeqFinished(int result, int measureCountdown)
    {

    }

    public void OnSetCountdown(int countdown)
    {
    }

    public void ShowResultView(MeasurementData measurementData)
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

    public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
    {
    }

    public void OnDataSynchronizationDataReceived(MeasurementData pastData)
    {
    }

    public void OnDataSynchronizationErrorFinished()
    {
    }

    public void DisplayLumitesterError(int errorcode)
    {
    }

    public void CloseLumitesterError()
    {
    }


    public void OnMeasureCanceled()
    {
    }

    #endregion
  }
}

/*
 * Runs a past-data transfer from the device and shows its progress. The constructor makes this
 * window the delegate of the shared SettingController and requests synchronization. The
 * controller's callbacks are marshalled onto the UI thread with Dispatcher.Invoke. The start
 * callback supplies the record count and sets the progress range. Each received record is filled
 * in by MakeMeasurementData, passed to MeasurementDataController and collected, and the window
 * closes when the received count reaches the total. On close, any collected records go to
 * RegistMeasurersWindow for measurer assignment.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LumitesterSC
{
    /// <summary>
    /// SyncingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SyncingWindow : Window, SettingController.SettingControllerDelegate
    {
        private SettingController mSettingController;
        private MeasurementDataController mDataController;

        // 過去データ件数
        int mPastCount;

        // 受信済件数
        int mReceiveCount;

        private List<MeasurementData> mMeasurementDataList;

        private bool mIsShowRegistMeasurers;

        private MeasurementPointController mPointController;

        /// <summary>
        /// Compared with a test course's AdminFlag in MakeMeasurementData.
        /// </summary>
        private const int ADMIN_FLAG_ON = 1;
        private const int ADMIN_FLAG_OFF = 0;
        /// <summary>
        /// Result code that OnDataSynchronizationStartSeqFinished treats as success; any other
        /// value ends the transfer.
        /// </summary>
        private const int RESULT_SUCCESS = 0;

        public SyncingWindow()
        {
            this.InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.mDataController = new MeasurementDataController();

            this.mSettingController = SettingController.SharedManager();
            mSettingController.SetDelegate();
            mSettingController.mDelegate = this;

            this.mMeasurementDataList = new List<MeasurementData>();

            this.mPointController = new MeasurementPointController();

            // The request is issued only after the delegate is assigned, so the callbacks it
            // triggers reach this window.
            this.mSettingController.ReqDataSynchronization();
        }

        /**
       ・ウィンドウがアクティブになり入力フォーカスがある時に呼び出される処理
       */
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /**
       ・ウィンドウを閉じた後に呼び出される処理  
       */
        private void Window_Closed(object sender, EventArgs e)
        {
            //今回同期したデータがある場合、測定者の登録を促す
            if (mMeasurementDataList.Count > 0)
            {
                // Records collected before an error or disconnect are still offered here, because
                // each of those paths closes the window too.
                RegistMeasurersWindow registMeasurersWindow = new RegistMeasurersWindow(mMeasurementDataList);
                try
                {
                    registMeasurersWindow.ShowDialog();
                }
                catch (Exception ex)
                {
                    Common.Log(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Mutates the received record in place and returns the same object, adding point, device,
        /// app and measurer details.
        /// </summary>
        private MeasurementData MakeMeasurementData(MeasurementData data)
        {
            data.UserSeq = AppPreferences.GetLoginUserSeq();

            // A PointID of 0 means no point; otherwise the local point whose server_id equals it,
            // excluding 0, is looked up.
            if (data.PointID != 0)
            {
                string pointCondition = SearchCondition.JoinWithAndCondition(new List<string> { SearchCondition.Equal("server_id", data.PointID), SearchCondition.NotEqual("server_id", 0) });
                List<MeasurementPoint> pointList = mPointController.GetMeasurementPointList(null, pointCondition);
                // With no matching local point, set, point and photo are cleared and the row id is
                // 0; PhotoValue and Result are left as received.
                if (pointList.Count == 0)
                {
                    data.Set = "";
                    data.Point = "";
                    data.Photo = "";
                    data.PointRowID = 0;
                }
                else
                {
                    MeasurementPoint point = pointList[0];
                    data.Set = point.Set;
                    data.Point = point.Point;
                    data.Photo = point.Photo;
                    data.PhotoValue = point.PhotoValue;
                    data.PointRowID = point.RowID;
                    // The low two bits of StateFlag2 choose the result string. For example,
                    // StateFlag2 6 gives 6 & 3 = 2, so "2"; 7 gives 3, so "1"; 4 gives 0, so null.
                    switch (data.StateFlag2 & 3)
                    {
                        case 1:
                            data.Result = "0";
                            break;

                        case 2:
                            data.Result = "2";
                            break;

                        case 3:
                            data.Result = "1";
                            break;
                        default:
                            data.Result = null;
                            break;
                    }
                }
            }
            else
            {
                data.Set = "";
                data.Point = "";
                data.Photo = "";
                data.PointRowID = 0;
            }

            // Stamps the device versions and the PC's OS, machine name and app version onto every
            // record.
            data.SerialNo = mSettingController.SerialNo();           // シリアル番号

            data.MeasureTimeZoneFiled = UtilDate.LocalTimezone();// 測定時使用タイムゾーン

            data.MainFwVer = UtilToString.versionIntToString(mSettingController.GetMcuFwVersion()); // 本体FWバージョン（int → string型に変更）
            data.BleFwVer = UtilToString.versionIntToString(mSettingController.GetBleFwVersion()); // BLE FWバージョン（int → string型に変更）
            data.ParameterVer = mSettingController.ParameterVersion(); // パラメータバージョン

            data.InsertDate = UtilDate.DateTimeWithTimezoneString();                 // 登録日時
            System.OperatingSystem osInfo = Environment.OSVersion;
            data.OsVer = osInfo.Version.ToString();                              // OSバージョン
            data.DeviceName = Environment.MachineName;                           // タブレット名称
            data.Imei = "PC";                   // IMEI

            data.AppVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();    // APPバージョン

            data.MeasureMode = 0;                // 開発用項目

            data.Biko = "";                      // 備考

            // With bit 4 set, the measurer comes from the test course whose TestCourseSeqNo equals
            // CourseSeq. If no course matches, Measurer keeps its received value.
            if ((data.StateFlag2 & 4) != 0)
            {
                TestCourseController courseController = new TestCourseController();
                List<TestCourse> courseList = courseController.GetTestCourseListAll();
                TestCourse testCource = courseList.Find(x => x.TestCourseSeqNo == data.CourseSeq);
                if (testCource != null)
                {
                    data.CourseName = testCource.Name;
                    MeasurerController measurerController = new MeasurerController();
                    var measurerList = measurerController.GetMeasurer();
                    if (testCource.AdminFlag == ADMIN_FLAG_ON)
                    {
                        // Admin courses take the first entry returned by GetMeasurer.
                        data.Measurer = measurerList[0].MeasurerName;
                    }
                    else if (testCource.MeasurerSeqNo != 0)
                    {
                        // Otherwise the course's measurer number is matched against each
                        // measurer's ServerID; no match or a number of 0 leaves an empty name.
                        var measurer = measurerList.Find(x => x.ServerID == testCource.MeasurerSeqNo);
                        if (measurer != null)
                        {
                            data.Measurer = measurer.MeasurerName;
                        }
                        else
                        {
                            data.Measurer = "";
                        }
                    }
                    else
                    {
                        data.Measurer = "";
                    }
                }
            }
            else
            {
                // Records without bit 4 start with an empty name; RegistMeasurersWindow's OK later
                // overwrites it for them.
                data.Measurer = "";
            }
            return data;
        }

        public void CloseLumitesterError()
        {
        }

        public void DisplayLumitesterError(int errorcode)
        {
        }

        public void OnChangePasswordFinished(bool result, string errorMessage)
        {
        }

        public void OnDataSynchronizationDataReceived(MeasurementData pastData)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                pastData = MakeMeasurementData(pastData);
                // The returned record, not the input, is what gets collected and later handed on
                // for registration.
                MeasurementData data = mDataController.AddMeasurementData(pastData);

                mMeasurementDataList.Add(data);
                // 受信済件数を加算
                mReceiveCount++;
                // Progress counts records received, against the maximum set from the start
                // callback.
                progressBar.Value = mReceiveCount;
                // 受信済件数が過去データ件数と一致する場合
                if (mReceiveCount == mPastCount)
                {
                    // The count must match exactly; the delegate is reset before closing, and
                    // closing runs Window_Closed.
                    mSettingController.ResetDelegate();
                    this.Close();
                }
            }));
        }

        public void OnDataSynchronizationErrorFinished()
        {
            // The error message is shown and the window closes; records received so far still
            // reach the registration window.
            Common.Log("同期中に受信不可受信");
            this.Dispatcher.Invoke(new Action(() =>
            {
                Common.ShowInformation(Common.GetResource("WD_ERR_27", null), "");
                this.Close();
            }));
        }

        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Stored before the result is checked, so mPastCount holds the reported count even
                // on failure.
                mPastCount = pastDataCount;
                // A failed count request ends the transfer as a receive error does.
                if (result != RESULT_SUCCESS)
                {
                    mSettingController.ResetDelegate();
                    Common.ShowInformation(Common.GetResource("WD_ERR_27", null), "");
                    this.Close();
                    return;
                }
                // With nothing to transfer, the list stays empty, so closing opens no registration
                // window.
                if (pastDataCount == 0)
                {
                    mSettingController.ResetDelegate();
                    Common.Log("過去データなし");
                    Common.ShowInformation(Common.GetResource("WD_ERR_20", null), "");
                    this.Close();
                    return;
                }
                progressBar.Maximum = mPastCount;
                progressBar.Value = mReceiveCount;
            }));
        }

        public void OnDeleteUserFinished(bool result, string apiErrorCode)
        {
        }

        public void OnDisconnected()
        {
            // A disconnect closes without a message; received records still go on to registration.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Close();
            }));
        }

        public void OnMeasureCanceled()
        {
        }

        public void OnMeasureStartSeqFinished(int result, int measureCountdown)
        {
        }

        public void OnReissuePasswordFinished(bool result, string errorMessage)
        {
        }

        public void OnSetCountdown(int countdown)
        {
        }

        public void OnUpdateUserFinished(bool result, string errorMessage)
        {
        }

        public void ShowResultView(MeasurementData measurementData)
        {
        }

        public void OnPastDataCountSeqFinished(bool result, int pastDataCount)
        {
        }
    }/*SyncingWindow CLASS*/
}/*LumitesterSC NAMESPACE*/

/*
 * Shows the result of the latest measurement of one MeasurementPoint, together with a line chart
 * of up to five recent values and the two reference values. Point must be assigned before the page
 * loads. Clicking a chart point shows that record instead, and only the latest record's memo can
 * be edited. Save and re-measure both first write the trash flag and memo into the latest record
 * and pass it to SaveMeasurementData. Save then synchronizes the result with the server and closes
 * the measurement window when OnDatabaseSynchronizeFinished reports back, while re-measure sends
 * the MeasurementWindow back to a measuring page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Net.Http;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.ComponentModel.Design;
using System.Windows.Threading;
using Microsoft.Win32;
using CsvHelper;
using System.Security.Policy;
using LiveCharts;
using LiveCharts.Wpf;


namespace LumitesterSC
{
    public partial class MeasurementResultPage : Page, MeasurementDataController.MeasurementDataControllerDelegate
    {
        /// <summary>
        /// Values written to the latest record's DeleteFlg from the trash check box;
        /// Chart_OnDataClick treats 1 as deleted.
        /// </summary>
        private const int DELETE_CHECK_ON = 1;
        private const int DELETE_CHECK_OFF = 0;

        /// <summary>
        /// The number of chart values shown, and also the number of steps the scale slider uses in
        /// SliderScale_ValueChanged.
        /// </summary>
        private const int SELECT_NUM = 5;

        private MeasurementDataController mDataController = null;
        private MeasurementPointController mPointController = null;
        private ProcessingWindow mProcessingWindow = null;
        private MeasuringPage mMeasuringPage = null;
        private ErrorWindow mErrorWindow = null;
        private MeasurementPoint mPoint;
        /// <summary>
        /// Position of the clicked chart value, counted from the latest record. The default of 0
        /// means the latest record, whose memo may be edited.
        /// </summary>
        private int mSelectDataPoint;

        /// <summary>
        /// The values currently charted, kept so SliderScale_ValueChanged can find their maximum.
        /// </summary>
        private double[] mLineChartSource;

        /// <summary>
        /// Must be set before Page_Loaded, since DisplayMeasurementData reads its latest record and
        /// data list.
        /// </summary>
        public MeasurementPoint Point { get => mPoint; set => mPoint = value; }

        public MeasurementResultPage()
        {
            InitializeComponent();

            this.mDataController = new MeasurementDataController();
            this.mPointController = new MeasurementPointController();

            this.mDataController.Delegate = this;

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayMeasurementData();
            this.ShowCloseButton();

            // Set only after DisplayMeasurementData has filled mLineChartSource, which
            // SliderScale_ValueChanged reads when the value changes.
            sliderScale.Value =  SELECT_NUM;
        }

        /// <summary>
        /// 測定やり直し押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickReMeasureButton(object sender, RoutedEventArgs e)
        {
            // The trash flag and memo are saved before navigating, so they are kept for the
            // re-measured point.
            this.SaveDisplayData();
            this.MoveToMeasuringForReMeasure();
        }

        private void OnClickSaveButton(object sender, RoutedEventArgs e)
        {
            // Saving first puts the trash flag and memo into the latest record before
            // SynchronizeMeasurementResult sends the results.
            this.SaveDisplayData();
            // 同期処理中に他の操作が出来ないように画面を無効にして待機
            this.Dispatcher.Invoke(() =>
           {
               //ProcessingWindow
               Common.SetPageEnable(this, false);
               this.mProcessingWindow = null;
               this.mProcessingWindow = new ProcessingWindow();
               this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
               // The page stays disabled until OnDatabaseSynchronizeFinished sets IsEnabled back
               // to true.
               this.IsEnabled = false;
           });

            // The outcome arrives through OnDatabaseSynchronizeFinished, because the constructor
            // set this page as the controller's Delegate.
            this.mDataController.SynchronizeMeasurementResult();
        }

        private void SaveDisplayData()
        {
            //trashCheck
            if (this.IsTrashChecked())
            {
                this.mPoint.LatestMeasurementData.DeleteFlg = DELETE_CHECK_ON;
            } else
            {
                this.mPoint.LatestMeasurementData.DeleteFlg = DELETE_CHECK_OFF;
            }

            List<MeasurementData> resultList = new List<MeasurementData>();   // 測定結果のリスト
            // Only the latest record is saved, wrapped in a one-element list.
            resultList.Add(this.mPoint.LatestMeasurementData);
            this.mDataController.SaveMeasurementData(resultList);
        }

        /// <summary>
        /// 測定画面を２回目の測定用に開いて遷移する
        /// </summary>
        private void MoveToMeasuringForReMeasure()
        {
            // The login user's preference decides whether measuring restarts at the step page 2 or
            // goes straight to page 3.
            bool needShowMeasureStep = AppPreferences.NeedShowMeasureStep(AppPreferences.GetLoginUserSeq());
            MeasurementWindow parent = Common.FindAncestor<MeasurementWindow>(this);
            parent.IsReMeasure = true;
            if (parent != null)
            {
                if (needShowMeasureStep)
                {
                    parent.OnNavigateToNextPage((int)MeasurementWindow.PAGE_NUMBER.PAGE_NUMBER_2);
                }
                else
                {
                    parent.OnNavigateToNextPage((int)MeasurementWindow.PAGE_NUMBER.PAGE_NUMBER_3);
                }
            }

        }

        #region Private Methods
        /// <summary>
        /// 閉じるボタンを表示する
        /// </summary>
        private void ShowCloseButton()
        {
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                // The close button is looked up by name in the host window; nothing happens if the
                // page has no window yet or the name is not found.
                Button btnClose = (Button)window.FindName("buttonClose");
                if (btnClose != null)
                {
                    btnClose.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        private void CloseWindow()
        {
            MeasurementWindow mWindow = Window.GetWindow(this) as MeasurementWindow;
            if (mWindow != null)
            {
                // The window is marked as having finished measuring before it is closed.
                mWindow.SetMeasureFinished();
                mWindow.Close();
            }
        }

        /// <summary>
        /// 測定データを表示
        /// </summary>
        private void DisplayMeasurementData()
        {
            //表示するデータそろえ
            MeasurementData mData = this.mPoint.LatestMeasurementData;
            
            //----- 上部 -----
            // 写真
            BitmapImage img = Icons.GetDisplayPointImage(mData.Photo);
            // A null image leaves the image's current source in place.
            if (img != null)
            {
                this.imageMeasurementPoint.Source = img;
            }

            // 測定点名称
            this.textBlockMeasurementPoint.Text = UtilMeasurement.GetViewPointName(mData.Point);

            // 測定者
            this.textBlockMeasurer.Text = UtilMeasurement.GetViewMeasurer(mData.Measurer);

            //測定日時
            string localtime = UtilDate.ConvertToLocalTimeFromUtcTime(this.mPoint.LatestMeasurementData.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);
            this.textBlockDate.Text = UtilMeasurement.GetViewMeasureDate(localtime);


            // The result text, its colour and the status icon are set only for a non-empty result;
            // otherwise they keep their previous values.
            if (!string.IsNullOrEmpty(this.mPoint.LatestMeasurementData.Result))
            {
                // 判定結果
                this.textBlockResult.Text = UtilMeasurement.GetResultText(mData.Result);
                this.textBlockResult.Foreground = (SolidColorBrush)UtilColor.GetResultStrForeground(mData.Result);

                // 測定値の結果アイコン
                this.imageStatus.Source = (BitmapImage)UtilMeasurement.GetResultPhoto(mData.Result);
            }

            // 測定値
            this.textBlockValue.Text = UtilMeasurement.GetViewRLU(mData.Value);

            // 参照値？
            this.lineChart.Values = SelectMeasurementData(SELECT_NUM);
            // The two reference values are shown as text and marked on the chart through axisRef1
            // and axisRef2.
            this.textBlockRefVal1.Text = UtilMeasurement.GetViewRefValue1(mData.RefValue1);
            this.axisRef1.Value = (double)mData.RefValue1;

            this.textBlockRefVal2.Text = UtilMeasurement.GetViewRefValue2(mData.RefValue2);
            this.axisRef2.Value = (double)this.mPoint.RefValue2;

            // The re-measure mark is shown when the controller judges this record to be a
            // re-measurement.
            if (this.mDataController.IsRemeasure(mData))
            {
                this.imageReMeasure.Visibility = Visibility.Visible;
            }
            else
            {
                this.imageReMeasure.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 測定データ（指定個数）を取り出し
        /// </summary>
        private ChartValues<double> SelectMeasurementData(int count)
        {
            ChartValues<double> result = null;
            // With no records the chart gets null values, and the axis limits and mLineChartSource
            // are left unchanged.
            if (this.mPoint.MeasurementDataList.Count > 0)
            {
                double[] source = UtilMeasurement.GetChartSource(this.mPoint.MeasurementDataList);

                // count is clamped to the data size, so with 3 values and a count of 5 only 3 are
                // copied.
                if (count >= source.Length)
                {
                    count = source.Length;
                }

                double[] select = new double[count];
                int length = source.Length;
                // The first count values are taken from the source; the code treats index 0 as the
                // latest record.
                Array.Copy(source, 0, select, 0, count);

                // The Y-axis range is computed from both reference values and the selected data,
                // so the reference marks stay in view.
                AxisY.MaxValue = UtilMeasurement.GetAxisYMaxValue(this.mPoint.RefValue1, this.mPoint.RefValue2, select);
                AxisY.MinValue = UtilMeasurement.GetAxisXMinValue(this.mPoint.RefValue1, this.mPoint.RefValue2, select);
                mLineChartSource = select;
                // The values are reversed, so index 0 is charted last, at the right end;
                // Chart_OnDataClick maps positions back with the same reversal.
                result = new ChartValues<double>(select.Reverse());
            }
            return result;
        }

        /// <summary>
        /// 測定データ（指定個数）を取り出し
        /// </summary>
        private List<string> SelectMeasurementLabel(int count)
        {
            // The labels come back reversed, so the last count of them are taken; with 8 labels
            // and a count of 5, GetRange(3, 5) returns indexes 3 to 7.
            List<string> label = UtilMeasurement.GetChartLabelWithReverse(this.mPoint.MeasurementDataList);

            if (label == null)
            {
                return null;
            }

            if (count >= label.Count)
            {
                count = label.Count;
            }

            // 後ろから指定個数分
            int length = label.Count;
            return label.GetRange(length - count, count);
        }

        /// <summary>
        /// チェックボックスの判定
        /// </summary>
        /// <returns></returns>
        private bool IsTrashChecked()
        {
             //　チェックボックス
            if (this.checkBoxTrash.IsChecked.Value)
            {
                return true;
            }
            return false;
        }

        #endregion Private Methods


        #region IMeasurementDataControllerDelegate（接続スレッド終了後のアクション）


        /// <summary>
        /// サーバーに測定結果送信後のアクション
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            // Dispatcher.Invoke performs this handling on the page's UI thread.
            this.Dispatcher.Invoke(() =>
            {
                //enable
                this.IsEnabled = true;
                // Controls are re-enabled here only when OnClickSaveButton opened a progress
                // window.
                if (this.mProcessingWindow != null)
                {
                    Common.SetPageEnable(this, true);
                    this.mProcessingWindow.CloseWindow();
                }

                // The measurement window closes on both outcomes; on failure the error message is
                // shown first.
                if (result)
                {
                    this.CloseWindow();
                }
                else
                {
                    Common.ShowError(errorMessage);
                    this.CloseWindow();
                }
            });
        }

        #endregion Delegate


        private void Chart_OnDataClick(object sender, ChartPoint chartPoint)
        {
            MeasurementWindow parent = Common.FindAncestor<MeasurementWindow>(this);

            // Clicks are ignored when the page is not inside a MeasurementWindow.
            if (parent == null)
            {
                return;
            }

            // Positions are reversed into an index counted from the latest record: with 5 values,
            // X = 4 gives 0 and X = 0 gives 4.
            int rdataPoint = this.lineChart.Values.Count - (int)chartPoint.X - 1;
            // This is stored before the memo box text changes below, so TextBoxBiko_TextChanged
            // does not copy an older record's memo into the latest one.
            this.mSelectDataPoint = rdataPoint;
            // Records with DeleteFlg 1 are skipped, so the indexes line up with the charted
            // values.
            MeasurementData mData = this.mPoint.MeasurementDataList.FindAll(n => n.DeleteFlg != 1)[rdataPoint];

            // 測定者
            this.textBlockMeasurer.Text = UtilMeasurement.GetViewMeasurer(mData.Measurer);

            // 判定結果
            if (!string.IsNullOrEmpty(mData.Result))
            {
                this.textBlockResult.Text = UtilMeasurement.GetResultText(mData.Result);
                this.textBlockResult.Foreground = (SolidColorBrush)UtilColor.GetResultStrForeground(mData.Result);

                // 測定値の結果アイコン
                this.imageStatus.Source = (BitmapImage)UtilMeasurement.GetResultPhoto(mData.Result);
            }

            // 測定値
            this.textBlockValue.Text = UtilMeasurement.GetViewRLU(mData.Value);

            // 測定日時
            string localtime = UtilDate.ConvertToLocalTimeFromUtcTime(mData.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);
            this.textBlockDate.Text = UtilMeasurement.GetViewMeasureDate(localtime);

            // Only the latest record's memo can be edited; older memos are shown read-only through
            // GetViewBiko.
            if (rdataPoint != 0)
            {
                // 備考
                this.textBoxBiko.IsEnabled = false;
                this.textBoxBiko.Text = UtilMeasurement.GetViewBiko(mData.Biko);
            }
            else
            {
                // 一番最新のデータなら　メモできる
                this.textBoxBiko.IsEnabled = true;
                this.textBoxBiko.Text = this.mPoint.LatestMeasurementData.Biko;
            }


            // Crosshair lines are placed at the clicked point, with both coordinates truncated to
            // whole numbers.
            this.axisVertical.Value = (double)(int)chartPoint.X;
            this.axisVertical.Visibility = Visibility.Visible;
            this.axisHorizontal.Value = (double)(int)chartPoint.Y;
            this.axisHorizontal.Visibility = Visibility.Visible;
        }

        private void TextBoxBiko_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Edits reach the latest record only while it is the selected point. Before any chart
            // click, mSelectDataPoint is 0, so typing edits the latest memo.
            if (this.mSelectDataPoint == 0)
            {
                this.mPoint.LatestMeasurementData.Biko = this.textBoxBiko.Text;
            }
        }

        /// <summary>
        /// スライダーでグラフの縦の表示割合を操作できるようにする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Nothing is charted without data, so the slider has no effect.
            if (this.mPoint.MeasurementDataList.Count == 0)
            {
                return;
            }

            double axisYMaxValue = 0;
            double dataMaxValue = this.mLineChartSource.Max();

            // Above RefValue2, the range up to the data maximum is split into SELECT_NUM steps.
            // With RefValue2 100, a maximum of 600 and the slider at 2, the difference is 100 and
            // the axis top is 300; at 5 it is 600.
            if (dataMaxValue > this.mPoint.RefValue2) { 
                double difference = (dataMaxValue-this.mPoint.RefValue2)/SELECT_NUM;
                axisYMaxValue = this.mPoint.RefValue2+difference * this.sliderScale.Value;
            }
            else
            {
                // When no value exceeds RefValue2, the axis top stays at RefValue2 whatever the
                // slider shows.
                axisYMaxValue = this.mPoint.RefValue2;
            }
 
            AxisY.MaxValue = axisYMaxValue;
            
        }
    }
}

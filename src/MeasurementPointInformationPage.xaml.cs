/*
 * Shows one measurement point in a WPF page: its photo, a QR image, its name, the details of one
 * measurement, a line chart of its history with two reference lines, and the tags on the shown
 * measurement. The Point property must be set before the page loads, because
 * DisplayMeasurementData draws nothing while it is null. The segmented radio buttons, the count
 * text box and the vertical slider trim the chart through SelectMeasurementData and
 * CreateNewDataLabel. Both take the newest tail of the same history array, so values and labels
 * stay aligned. Clicking a chart point turns its X index back into a measurement, stores it in
 * mDisplayMeasurementData and repaints the detail fields and tag list. TagSettingsWindow reports
 * saved edits through OnTagSettingsSaved, and the Next and ReMeasure buttons hand control to the
 * enclosing MeasurementWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveCharts;
using LiveCharts.Helpers;
using static LumitesterSC.ErrorWindow;

namespace LumitesterSC
{
    /// <summary>
    /// MeasurementPointInformationPage.xaml の相互作用ロジック
    /// </summary>
    public partial class MeasurementPointInformationPage : Page, TagSettingsWindow.TagSettingsWindowDelegate
    {
        /// <summary>
        /// Values currently drawn on the chart; SelectMeasurementData writes the backing field, and
        /// the slider handler reads it to scale the Y axis.
        /// </summary>
        public double[] LineChartSource
        {
            set
            {
                mLineChartSource = value;
            }
            get
            {
                return mLineChartSource;
            }
        }

        /// <summary>
        /// Labels currently on the X axis; CreateNewDataLabel writes the backing field with the
        /// same tail range used for the values.
        /// </summary>
        public List<string> LineChartLabels
        {
            set
            {
                mLineChartLabels = value;
            }
            get
            {
                return mLineChartLabels;
            }
        }

        /// <summary>
        /// Name of the checked segmented radio button, compared with the LEFT_BUTTON, CENTER_BUTTON
        /// and RIGHT_BUTTON constants in ChangeNumberOfLineChartData.
        /// </summary>
        public string SelectedSegmentedControl
        {
            set
            {
                mSelectedSegmentedControl = value;
            }
            get
            {
                return mSelectedSegmentedControl;
            }
        }

        /// <summary>
        /// Write-only; it sets the XAML button directly, so it works only after InitializeComponent
        /// has run in the constructor.
        /// </summary>
        public Visibility VisibleNextButton
        {
            set
            {
                buttonNext.Visibility = value;
            }
        }

        /// <summary>
        /// Write-only, like VisibleNextButton, and passes the value straight to the re-measure
        /// button.
        /// </summary>
        public Visibility VisibleReMeasureButton
        {
            set
            {
                buttonReMeasure.Visibility = value;
            }
        }

        /// <summary>
        /// 測定データ
        /// </summary>
        public MeasurementData Data
        {
            get { return mData; }
            set { mData = value; }
        }

        /// <summary>
        /// 測定ポイント（表示用）
        /// </summary>
        public MeasurementPoint Point
        {
            // Read by nearly every drawing method; while it is null, DisplayMeasurementData and
            // the slider handler return without drawing.
            get { return mPoint; }
            set { mPoint = value; }
        }

        /// <summary>
        /// Requested count from the text box, capped at the length of the measurement list in
        /// UpdateGraph.
        /// </summary>
        private int mCustomCount;
        private MeasurementPointController mPointController;
        private MeasurementDataController mDataController;
        /// <summary>
        /// Accepts only ASCII digits and also matches the empty string; both the typing filter and
        /// the paste filter use it.
        /// </summary>
        private Regex mRegex = new Regex("^[0-9]*$");
        private const string LEFT_BUTTON = "radioButtonLeft";
        private const string CENTER_BUTTON = "radioButtonCenter";
        private const string RIGHT_BUTTON = "radioButtonRight";
        /// <summary>
        /// Fallback axis separator step when the count divided by STEP_DEFAULT_NUM is zero.
        /// </summary>
        private const int SEPARATOR_STEP_DEFAULT = 1;
        /// <summary>
        /// Divisor that gives the X-axis label step: 35 points give a step of 3, while 7 points
        /// give 0, which falls back to 1.
        /// </summary>
        private const int STEP_DEFAULT_NUM = 10;
        private string mSelectedSegmentedControl = string.Empty;  
        private bool mIsProcessing;
        private MeasuringPage mMeasuringPage;
        private ErrorWindow mErrorWindow;
        /// <summary>
        /// Measurements whose DeleteFlg equals this value are skipped when a chart index is mapped
        /// back to a measurement.
        /// </summary>
        private const int DELETE_CHECK_ON = 1;
        private const int DELETE_CHECK_OFF = 0;

        public MeasurementPointInformationPage()
        {
            // The controllers are created after the XAML tree exists; mDataController decides the
            // re-measure warning in RepaintMeasurementPointDisplay.
            InitializeComponent();
            mPointController = new MeasurementPointController();
            mDataController = new MeasurementDataController();
        }

        /// <summary>
        /// 画面のロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // All three buttons are cleared first, so checking the left one afterwards is a real
            // change from unchecked; WPF raises Checked only on such a change, and the chart then
            // switches to five points.
            SetRadioButton(false, false, false);
            DisplayMeasurementData();
            SetRadioButton(true, false, false);
        }

        /// <summary>
        /// ラジオボタン選択変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Clears any chart selection: the crosshair lines hide, and -1 tells
            // OnTagSettingsSaved and RepaintMeasurementPointDisplay that no point is selected.
            axisVertical.Visibility = Visibility.Hidden;
            axisHorizontal.Visibility = Visibility.Hidden;
            mSelectedX = -1;
            mSelectedY = -1;

            var radioButton = (RadioButton)sender;
            // Redraws the full history and resets mDisplayMeasurementData to the latest
            // measurement before the chart is trimmed to the chosen count below.
            DisplayMeasurementData();
         
            // Every child of the grid is cast to RadioButton, and the cast of the nullable
            // IsChecked needs two-state buttons; if more than one is checked, the last one in the
            // loop wins.
            foreach (var child in gridSegmentedControl.Children)
            {
                var rbn = (RadioButton)child;
                if ((bool)rbn.IsChecked)
                {
                    mSelectedSegmentedControl = rbn.Name;
                }
            }
          
            ChangeNumberOfLineChartData(mSelectedSegmentedControl);
        }

        /// <summary>
        /// ラジオボタン選択変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Unlike radioButton_Checked, this handler keeps the current selection and detail
            // fields and only re-trims the chart to the checked button.
            var radioButtonSender = (RadioButton)sender;
            foreach (var child in gridSegmentedControl.Children)
            {
                var rbn = (RadioButton)child;
                if ((bool)rbn.IsChecked)
                {
                    mSelectedSegmentedControl = rbn.Name;
                }
            }
            ChangeNumberOfLineChartData(mSelectedSegmentedControl);
        }

       

        /// <summary>
        /// コメント表示・非表示
        /// </summary>
        /// <param name="isShow"></param>
        private void IsShowImpressions(Visibility isShow)
        {
            // Shows or hides the impressions panel; ChangeNumberOfLineChartData makes it visible
            // only for the right button.
            stackPanelImpressions.Visibility = isShow;
        }

        /// <summary>
        /// ラジオボタンをセッティングする
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="center">中央</param>
        /// <param name="right">右</param>
        private void SetRadioButton(bool left, bool center, bool right)
        {
            // Only the left and center captions are built here, as the count followed by a
            // resource string; the right button keeps its XAML content.
            int number = 5;
            radioButtonLeft.Content = number + Common.GetResource("WD_NM_22");
            number = 10;
            radioButtonCenter.Content = number + Common.GetResource("WD_NM_22");
            radioButtonLeft.IsChecked = left;
            radioButtonCenter.IsChecked = center;
            radioButtonRight.IsChecked = right;
        }

        /// <summary>
        /// テキスト フォーカス制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxShowDataCount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Runs for each piece of typed text, so any composition with a non-digit character is
            // rejected before it reaches the box.
            if (!mRegex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 件数ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUpdateButton(object sender, MouseButtonEventArgs e)
        {
            // Clears the chart selection the same way radioButton_Checked does, because redrawing
            // with a new count would make the old X index point at a different measurement.
            axisVertical.Visibility = Visibility.Hidden;
            axisHorizontal.Visibility = Visibility.Hidden;
            mSelectedX = -1;
            mSelectedY = -1;
            UpdateGraph();
        }
       
        /// <summary>
        /// 画面に測定結果情報を表示する
        /// </summary>
        private void DisplayMeasurementData()
        {
            // Without a point there is nothing to draw, and every later access to mPoint would
            // fail.
            if (mPoint == null)
            {
                return;
            }

            //各項目に取得したデータをもとに生成
            Dispatcher.Invoke(() =>
            {
                //測定ポイント写真
                var source = Icons.GetDisplayPointImage(mPoint.Photo);
                if (source != null)
                {
                    // A null image keeps whatever photo was shown before.
                    imageMeasurementPoint.Source = source;
                }

                //測定ポイント
                QRMarker qRMarker = new QRMarker();
                // The QR image is built from the point's Set and Point values.
                imageQR.Source = qRMarker.CreateQRSource(mPoint.Set, mPoint.Point);
                textBlockMeasurementPoint.Text = UtilMeasurement.GetViewPointName(mPoint.Point);

                //測定データが非表示
                if (UtilDate.IsInitialDateTime(mPoint.LatestMeasurementData.MeasureDate))
                {
                    //非表示にする
                    ChangeVisibility(Visibility.Collapsed);
                    // A point that has never been measured hides the data area and returns here,
                    // so the chart, reference values, tags and mDisplayMeasurementData keep their
                    // previous state.
                    return;
                }
                //表示する
                ChangeVisibility(Visibility.Visible);

                //測定者
                textBlockMeasurer.Text = UtilMeasurement.GetViewMeasurer(mPoint.LatestMeasurementData.Measurer);

                //ステータス
                if (!string.IsNullOrEmpty(mPoint.LatestMeasurementData.Result))
                {
                    // Text, color and icon change only when a result exists; an empty result
                    // leaves the previous status shown.
                    textBlockResult.Text = UtilMeasurement.GetResultText(mPoint.LatestMeasurementData.Result);
                    textBlockResult.Foreground = UtilColor.GetResultStrForeground(mPoint.LatestMeasurementData.Result);
                    imageStatus.Source = UtilMeasurement.GetResultPhoto(mPoint.LatestMeasurementData.Result);
                }

                //測定値
                textBlockValue.Text = UtilMeasurement.GetViewRLU(mPoint.LatestMeasurementData.Value);

                //ライン
                var chartLineSource = UtilMeasurement.GetChartSourceWithReverse(mPoint.MeasurementDataList);
                // Full history from the same helper that SelectMeasurementData uses, so the
                // trimmed views later take a tail of this same array.
                lineChart.Values = chartLineSource.AsChartValues();

                //X軸の目盛
                var label = UtilMeasurement.GetChartLabelWithReverse(mPoint.MeasurementDataList);
                // The labels come from the same list as the values above, so their indexes match
                // one to one.
                AxisX.Labels = label;

                //規格値1(下限判定値)
                textBlockRefVal1.Text = UtilMeasurement.GetViewRefValue1(mPoint.RefValue1);
                // Lower reference line; RefValue2 below draws the upper line, and the slider
                // handler also uses it as its base.
                axisRef1.Value = mPoint.RefValue1;

                //規格値2(上限判定値)
                textBlockRefVal2.Text = UtilMeasurement.GetViewRefValue2(mPoint.RefValue2);
                axisRef2.Value = mPoint.RefValue2;

                //測定日時
                
                string dateStr = UtilDate.ConvertToLocalTimeFromUtcTime(mPoint.LatestMeasurementData.MeasureDate,
                    UtilDate.FORMAT_YYYYMMDDHHMMSS);
                // The stored date is UTC and is converted to local time before it is formatted for
                // display.
                textBlockDate.Text = UtilMeasurement.GetViewMeasureDate(dateStr);

                //コメント
                textBlockBiko.Text = UtilMeasurement.GetViewBiko(mPoint.LatestMeasurementData.Biko);

                //タグ情報
                if (listViewTagList.ActualWidth <= 0)
                {
                    // Before the first layout the list has no width, so CreateDisplayList could
                    // not measure the tags; the call is queued at Loaded priority, and it reads
                    // LatestMeasurementData when it runs, not now.
                    listViewTagList.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                    {
                        DisplayTagList(mPoint.LatestMeasurementData);
                    }));
                }
                else
                {
                    DisplayTagList(mPoint.LatestMeasurementData);
                }
                

                //テスト警告
                MeasurementDataController mdController = new MeasurementDataController();
                // The warning icon is shown only when the controller says this measurement needs
                // re-measuring.
                if (mdController.IsRemeasure(mPoint.LatestMeasurementData))
                {
                    imageReMeasure.Visibility = Visibility.Visible;
                }
                else
                {
                    imageReMeasure.Visibility = Visibility.Hidden;
                }

                //現在表示している測定データ
                mDisplayMeasurementData = mPoint.LatestMeasurementData;
            });
        }

        /// <summary>
        /// グラフを更新する
        /// </summary>
        private void UpdateGraph()
        {
            // Starts from a full redraw, so an empty or invalid count leaves the whole history on
            // the chart.
            DisplayMeasurementData();

            if (string.IsNullOrEmpty(textBoxShowDataCount.Text))
            {
                return;
            }

            var number = 0;
            // The text holds only digits, so parsing fails mainly on overflow, for example eleven
            // nines, and the user gets an error.
            if (!int.TryParse(textBoxShowDataCount.Text, out number))
            {
                Common.ShowError(Common.GetResource("WD_ERR_06"));
                return;
            }
         
            // Caps the request at the history length: asking for 25 with 12 measurements stores
            // 12.
            if (number >= mPoint.MeasurementDataList.Count)
            {
                mCustomCount = mPoint.MeasurementDataList.Count;
            }
            else
            {
                mCustomCount = number;
            }
            // SelectMeasurementData also sets the Y-axis range for the chosen slice.
            lineChart.Values = SelectMeasurementData(mCustomCount);

          
            //Xの目盛
            AxisX.Labels = CreateNewDataLabel(mCustomCount);

            // For example, 35 points give 35 / 10 = 3, so every third label shows; fewer than 10
            // points give 0 and use the default step.
            var stepNumber = mCustomCount / STEP_DEFAULT_NUM;
            if (stepNumber > 0)
            {
                separator.Step = stepNumber;
            }
            else
            {
                separator.Step = SEPARATOR_STEP_DEFAULT;
            }
        }

        /// <summary>
        /// グラフに利用する測定データを返却する
        /// </summary>
        /// <param name="count">要素数</param>
        /// <returns></returns>
        private ChartValues<double> SelectMeasurementData(int count)
        {
            // Stays null for a point with no measurements, which clears the chart values at the
            // caller.
            ChartValues<double> mdObj = null;

            if (mPoint.MeasurementDataList.Count > 0)
            {
                var dataObj = UtilMeasurement.GetChartSourceWithReverse(mPoint.MeasurementDataList);
                // Caps the count at the array length so the copy below stays in range.
                if (count >= dataObj.Length)
                {
                    count = dataObj.Length;
                }
                var newArray = new double[count];
                // Takes the tail of the array: 20 values with a count of 5 give startIndex 15, so
                // elements 15 to 19 are copied.
                var startIndex = dataObj.Length - count;

                Array.Copy(dataObj, startIndex, newArray, 0, count);
                //Yの最大
                AxisY.MaxValue = UtilMeasurement.GetAxisYMaxValue(mPoint.RefValue1, mPoint.RefValue2, newArray);
                //Yの最小を規格値より小さい値にする
                AxisY.MinValue = UtilMeasurement.GetAxisXMinValue(mPoint.RefValue1, mPoint.RefValue2, newArray);
                // Kept for the slider handler, which scales the Y maximum from the largest drawn
                // value.
                mLineChartSource = newArray;
                mdObj = newArray.AsChartValues();
            }           
            return mdObj;
        }

        /// <summary>
        /// 横軸のオブジェクトのラベルを作成する
        /// </summary>
        /// <param name="count">要素数</param>
        /// <returns></returns>
        private List<string> CreateNewDataLabel(int count)
        {
            List<string> rObj;

            //タイムスタンプ
            var tsArray = UtilMeasurement.GetChartLabelWithReverse(mPoint.MeasurementDataList);
            if (tsArray == null)
            {
                // A null label list is passed straight to AxisX.Labels by the caller.
                return null;
            }

            if (count >= tsArray.Count)
            {
                count = tsArray.Count;
            }
            // Uses the same tail arithmetic as SelectMeasurementData, so label k belongs to value
            // k.
            var startIndex = tsArray.Count - count;
            rObj = tsArray.GetRange(startIndex, count);
            mLineChartLabels = rObj;
            return rObj;
        }

        /// <summary>
        /// 横軸の表示する件数を変更した時の処理
        /// </summary>
        /// <param name="buttonName"></param>
        private void ChangeNumberOfLineChartData(string buttonName)
        {
            // The left and center buttons fix the chart at 5 or 10 points with a step of 1; the
            // right button only reveals the impressions panel and leaves the chart as it was
            // drawn.
            switch (buttonName)
            {
                case LEFT_BUTTON:
                    IsShowImpressions(Visibility.Hidden);
                    lineChart.Values = SelectMeasurementData(5);
                    AxisX.Labels = CreateNewDataLabel(5);
                    separator.Step = SEPARATOR_STEP_DEFAULT;
                    break;

                case CENTER_BUTTON:
                    IsShowImpressions(Visibility.Hidden);
                    lineChart.Values = SelectMeasurementData(10);
                    AxisX.Labels = CreateNewDataLabel(10);
                    separator.Step = SEPARATOR_STEP_DEFAULT;
                    break;

                case RIGHT_BUTTON:
                    IsShowImpressions(Visibility.Visible);
                    break;
            }
            // At slider value 5, the slider formula gives exactly the largest plotted value
            // whenever it is above RefValue2, so every count change resets the zoom to fit the
            // data.
            sliderScale.Value = 5;
        }

        
        /// <summary>
        /// 各コントロールの表示・非表示
        /// </summary>
        /// <param name="isVisible">表示・非表示</param>
        private void ChangeVisibility(Visibility isVisible)
        {
            // Hides or shows the data area, the impressions panel, the segmented buttons and the
            // comment together, for points with or without a measurement.
            borderMeasureData.Visibility = isVisible;
            stackPanelImpressions.Visibility = isVisible;
            gridSegmentedControl.Visibility = isVisible;
            textBlockBiko.Visibility = isVisible;
        }

        #region TagSettingsWindowDelegate

        /// <summary>
        /// Tag settings window - リストUI表示を更新
        /// </summary>
        /// <param name="measurementDataList">The measurement data list.</param>
        public void OnTagSettingsSaved(List<MeasurementData> measurementDataList)
        {
            // 測定日時の降順で並べ替えて設定
            mPoint.MeasurementDataList = measurementDataList
                .OrderByDescending(x => x.MeasureDate)
                .ToList();

            // 最新の測定データを設定
            if (measurementDataList.Any())
            {
                // With an empty list, LatestMeasurementData keeps its previous value.
                mPoint.LatestMeasurementData = mPoint.MeasurementDataList.First();
            }

            // 右側の表示する測定データを更新する
            // 折れ線グラフでデータを選択状態の場合は、その測定データを、未選択状態の場合は、最新の測定データを表示する
            if (mSelectedX != -1)
            {
                // 折れ線グラフで選択状態の場合は、その測定データを表示する
                // 表示中の折れ線グラフの件数を表示件数の値までにするため、削除フラグが1のデータを除外する
                var displayedDataList = mPoint.MeasurementDataList.FindAll(n => n.DeleteFlg != DELETE_CHECK_ON);

                // selectedXは元リストのインデックスに基づいているため、逆変換を適用
                var displayIndex = lineChart.Values.Count - (int)mSelectedX - 1;
                // The list passed in is sorted newest first and deleted entries are dropped, so
                // with 5 points and X = 4 the index is 0, the newest remaining measurement; an
                // index out of range leaves the display unchanged.
                if (displayIndex >= 0 && displayIndex < displayedDataList.Count)
                {
                    // 選択された点に対応する測定データを取得
                    mDisplayMeasurementData = displayedDataList[displayIndex];
                    // Repaints the details, crosshair and tags for the same chart position after
                    // the tag edit.
                    RepaintMeasurementPointDisplay();
                }
            }
            else
            {
                // 折れ線グラフで選択状態でない場合は、最新の測定データを表示する
                mDisplayMeasurementData = mPoint.LatestMeasurementData;
                // Without a selection, only the tag list is rebuilt; the other detail fields keep
                // what they show.
                DisplayTagList(mDisplayMeasurementData);
            }
        }

        /// <summary>
        /// Tag settings window - タグ選択を観察
        /// </summary>
        /// <param name="selectedTags">The selected tags.</param>
        public void OnTagSelectionCompleted(List<ViewTagItem> selectedTags)
        {
            // TagSettingsWindowからのコールバック: タグ選択完了時の処理
            // 何もしない - ウィンドウは開いたまま
        }

        #endregion

        #region TagSettingsToolへのタグ情報受渡し
        /// <summary>
        /// タグ選択画面へ受け渡す測定データ
        /// </summary>
        private MeasurementData mDisplayMeasurementData;
        /// <summary>
        /// タグ設定画面へ受け渡すタグリスト
        /// </summary>
        private List<string> mTagList = new List<string>();
        /// <summary>
        /// 折れ線グラフ - 選択されたインデックス場所
        /// </summary>
        private double mSelectedX = -1;
        /// <summary>
        /// 折れ線グラフ - 選択されたインデックス場所
        /// </summary>
        private double mSelectedY = -1;

        /// <summary>
        /// 折れ線グラフの横軸の値
        /// </summary>
        private double[] mLineChartSource;

        /// <summary>
        /// 折れ線グラフの横軸の値
        /// </summary>
        private List<string> mLineChartLabels;

        #endregion

        #region 共通ツールからのデータ受け渡し

        /// <summary>
        /// 共通ツールから受け渡されるmeasurementData
        /// </summary>
        private MeasurementData mData;
        /// <summary>
        /// 共通ツールから受け渡されるmeasurementPoint
        /// </summary>
        private MeasurementPoint mPoint;
        #endregion

        #region 折れ線グラフ処理      
       /// <summary>
        /// 折れ線グラフ上の点をクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="chartPoint"></param>
        private void Chart_OnDataClick(object sender, ChartPoint chartPoint)
        {
            // X and Y are kept for the crosshair lines; the rightmost point (X = count - 1) maps
            // to index 0 of the non-deleted list, which the code treats as the newest measurement.
            mSelectedX = chartPoint.X;
            mSelectedY = chartPoint.Y;

            // 選択中の測定データを表示
            // 表示中の折れ線グラフの件数を表示件数の値までにするため、削除フラグが1のデータを除外する
            var displayedDataList = mPoint.MeasurementDataList.FindAll(n => n.DeleteFlg != DELETE_CHECK_ON);

            // selectedXは元リストのインデックスに基づいているため、逆変換を適用
            var displayIndex = lineChart.Values.Count - (int)chartPoint.X - 1;

            // 選択された点に対応する測定データを取得
            mDisplayMeasurementData = displayedDataList[displayIndex];
            // Updates only the detail fields, crosshair and tags; the chart itself is not redrawn.
            RepaintMeasurementPointDisplay();
        }


        /// <summary>
        /// 折れ線グラフの縦軸の上限をスライダーの値に応じて調整する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomSliderVertical_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider can change before a point is set or while it has no history, so both
            // cases return without touching the axis.
            if (mPoint == null)
            {
                return;
            }

            if (mPoint.MeasurementDataList.Count == 0)
            {
                return;
            }

            // With RefValue2 = 100 and a largest value of 600, the offset is (600 - 100) / 5 =
            // 100, so slider 3 gives 400 and slider 5 gives 600; without values above RefValue2,
            // the top stays at RefValue2.
            double yMax = 0;

            // 折れ線グラフの横軸のリストが生成されている場合
            if (mLineChartSource != null && mLineChartSource.Length > 0)
            {
                // 折れ線グラフの横軸のリストの最大値を取得
                double maxSource = mLineChartSource.Max();
                // 折れ線グラフの横軸のリストの最大値が規格値2を超えている場合
                if (maxSource > mPoint.RefValue2)
                {
                    // (折れ線グラフの横軸のリストの最大値 - 規格値2) / 5
                    double refScaleOffset = (maxSource - mPoint.RefValue2) / 5;
                    // 規格値2 + ((折れ線グラフの横軸のリストの最大値 - 規格値2) / 5 ＊ スライダーの値)
                    yMax = mPoint.RefValue2 + (refScaleOffset * sliderScale.Value);
                }
                // 折れ線グラフの横軸のリストの最大値が規格値2を超えていない場合
                else
                {
                    // 規格値2
                    yMax = mPoint.RefValue2;
                    // 規格値1と規格値2の値の大きさが一緒だった場合
                    if (mPoint.RefValue2 == mPoint.RefValue1)
                    {
                        yMax++;// 規格値1と規格値2の値の大きさが一緒だった場合、下限と上限を同一値を設定できない為、上限値を＋１しデータ表示する
                    }
                }
                // Only the maximum changes; the minimum set by SelectMeasurementData is kept.
                AxisY.MaxValue = yMax;
            }
        }
        #endregion

        #region イベント処理

        /// <summary>
        /// ペースト防止イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {           
            // Checks pasted Unicode text (with format conversion allowed) against the digit
            // pattern, so a non-digit paste is cancelled as a whole.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                string data = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                if (!mRegex.Match(data).Success)
                {
                    e.CancelCommand();
                }
            }
       
        }
        #region TagSystemボタン処理

        /// <summary>
        /// TagEditEarツール起動
        /// 右側の測定結果情報画面左下のタグアイコンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageEditTag_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the tag editor on the measurement currently shown; because Delegate is this
            // page, saved edits come back through OnTagSettingsSaved.
            var window = new TagSettingsWindow(mDisplayMeasurementData, true);
            window.Owner = Window.GetWindow(this);
            window.Delegate = this;

            try
            {
                // ShowDialog blocks until the editor closes; any exception it throws is logged and
                // not shown to the user.
                window.ShowDialog();
            }
            catch(Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// タグリストの詳細ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListViewTagList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //list0件のとき：処理なし
            if (mTagList.Count == 0)
            {
                // With no tags there is nothing to show in detail, so the click does nothing.
                return;
            }

            // The full tag list is passed, not the shortened list with the ellipsis item.
            var window = new TagListWindow(mTagList, null);
            window.Owner = Window.GetWindow(this);
            try
            {
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// リストビュータグリストのサイズ変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListViewTagList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // すでに一度生成されている一覧のサイズを取得し、再生成する
            if (mDisplayMeasurementData != null)
            {
                // A new width can change where the tags wrap, so the two-row fit is recomputed for
                // the shown measurement.
                DisplayTagList(mDisplayMeasurementData);
            }
        }

        #region タグのリストを表示する（リストビュー）

        /// <summary>
        /// 表示されているタグのリストを生成する
        /// </summary>
        /// <param name="measurementData">表示中の測定データ</param>
        private void DisplayTagList(MeasurementData measurementData)
        {
            // SubInformation holds the tags as one string; it is used only when it starts with
            // PREFIX_TAG and has more than one character.
            var subInfo = measurementData.SubInformation;

            // A new list is built on each call, so ListViewTagList_MouseLeftButtonUp always sees
            // the tags of the last measurement drawn.
            mTagList = new List<string>();
            if (subInfo != null && subInfo.StartsWith(Common.PREFIX_TAG) && subInfo.Length > 1)
            {
                // 付与されているタグをListViewに登録できるよう加工
                foreach (var tagCode in subInfo.Substring(1).Split(Common.PREFIX_TAG_CHAR).ToList())
                {
                    if (!string.IsNullOrEmpty(tagCode))
                    {
                        mTagList.Add(Common.PREFIX_TAG + tagCode);
                    }
                }
            }

            // ItemsSource is replaced only when the list has a width to measure against; IsEnabled
            // follows whether any tag exists.
            Dispatcher.Invoke(() =>
            {
                // リストを生成できる画面サイズである場合はListViewを生成
                if (listViewTagList.ActualWidth > 0)
                {
                    // すでに生成されたリストを生成できる場合は上書きする
                    var displayList = CreateDisplayList(mTagList, listViewTagList);
                    listViewTagList.ItemsSource = displayList;
                }

                // 付与されているタグが存在する場合は
                // ListViewを有効化する
                listViewTagList.IsEnabled = mTagList.Count > 0;
            });
        }

        /// <summary>
        /// 引数に指定されたリストから生成できるTagListを生成して返却
        /// </summary>
        /// <param name="originalList">リスト元</param>
        /// <param name="listView">生成先のリスト</param>
        /// <returns>加工後のリスト</returns>
        private List<string> CreateDisplayList(List<string> originalList, ListView listView)
        {
            // Invalid input is returned unchanged so the caller can still bind it.
            if (originalList == null || originalList.Count == 0 || listView == null)
            {
                // 引数チェック
                // 加工元リスト、加工後リストのUIいずれかがNULLの場合は加工できないため、
                // そのままリストビューへ表示できるよう加工前のリストをそのまま返却する
                return originalList;
            }

            // Dispatcherスレッドからの呼出し時にmTagListを直接編集すると
            // UIが表示済みのリストまで書き換わる場合があるため、
            // 被参照回避のためコピーとして呼出し元リストを操作する
            var displayTagList = new List<string>(originalList);

            // タグ有効時のListView書式を使用して表示
            listView.ItemsSource = displayTagList;
            // 表示が完了するするまで計測を行わない場合は、
            // リストビューの表示幅が取得できない場合があるため、表示完了待ちを挟む
            listView.UpdateLayout();

            // 画面の横幅を取得
            var screenWidth = listView.ActualWidth;
            // A list with no width cannot be measured, so every tag is shown unshortened.
            if (screenWidth <= 0)
            {
                // UIが取得できない場合は、余白を作らず全てのタグを表示できるよう、
                // そのままリストビューへ表示できるよう加工前のリストをそのまま返却する
                return originalList;
            }
            
            // リストの横幅加算用
            double totalTagWidth = 0;
            // リストの行数を格納するカウンター
            int lines = 1;
            // タグのリストでループ
            for (var i = 0; i < originalList.Count; i++)
            {
                // 生成されたアイテム（コントロール）を参照するオブジェクトを取得
                var item = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(i);
                // An item without a generated container is skipped and adds no width.
                if (item == null)
                {
                    continue;
                }
                
                // タグの横幅を計算（Width: STG値 / Margin: XAML値）
                var tagWidth = item.ActualWidth
                    + item.Margin.Right 
                    + item.Margin.Left;
                // 折り返し判定（タグリストの横幅と画面サイズを比較し判定）
                if (totalTagWidth + tagWidth > screenWidth)
                {
                    // 折り返しが発生する場合、リストの行数加算
                    lines++;
                    // タグリストの幅加算用に折り返し後のタグの長さを設定
                    totalTagWidth = tagWidth;

                    // タグリストの表示上限は 2行
                    // 2行以内であれば次のタグへ
                    if (lines <= 2)
                    {
                        // The second row is allowed; the current tag becomes the first width of
                        // that row.
                        continue;
                    }

                    // 3行目に入る場合は当該処理ループ（index）まで取り出し一旦余白用にEllipsisアイテムを挿入して
                    // その長さを計測
                    var tempList = displayTagList.Take(i).ToList();
                    // Entering a third row at index i keeps tags 0 to i-1 and adds the ellipsis;
                    // with a width of 300 and tags 120 wide, i = 4 gives four tags plus the
                    // ellipsis.
                    tempList.Add(Common.ELLIPSIS_TAG);
                    listView.ItemsSource = tempList;
                    //描画完了を待つように設定
                    listView.UpdateLayout();
                    // Ellipsisアイテムを含めたリストビュー幅を再計測
                    double totalEllipsisTagWidth = 0;
                    // Adds up the widths of every item in the trial list, ellipsis included, and
                    // compares the sum with the list width.
                    for (int j = 0; j < tempList.Count; j++)
                    {
                        // 生成されたアイテム（コントロール）を参照するオブジェクトを取得
                        var temp = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(j);
                        if (temp == null)
                        {
                            continue;
                        }
                        // タグの横幅を計算（Width: STG値 / Margin: XAML値）
                        var tempWidth = temp.ActualWidth
                            + temp.Margin.Right 
                            + temp.Margin.Left;
                        // Includes the left and right margins, the same way the first pass
                        // measures tag widths.
                        totalEllipsisTagWidth += tempWidth;
                    }
                    // 余白用のEllipsisアイテムを挿入しても画面幅内に収まるかを判定
                    if (totalEllipsisTagWidth > screenWidth)
                    {
                        // 収まらない場合は、タグを一つ減らしてEllipsisアイテムを付与したリストを生成する
                        displayTagList = displayTagList
                            .Take(i - 1)
                            .ToList();
                        // 余白用にEllipsisアイテムの追加
                        displayTagList.Add(Common.ELLIPSIS_TAG);
                    }
                    else
                    {
                        // 余白用のEllipsisアイテムを挿入しても画面幅内に収まる場合は、
                        // 一時的に生成したリストを採用
                        displayTagList = tempList;
                    }
                    // No later tag is measured once the third row is reached.
                    break;
                }
                // Only tags that stay on the current row add to the running width.
                totalTagWidth += tagWidth;
            }
            // 付与済みのタグをListViewに登録できるよう加工したリストを返却
            // 使用する場所によって元リストと後続リストを使い分けるため返却値を使用して返す
            return displayTagList;
        }
        #endregion

        /// <summary>
        /// 現在開いている測定ポイントの情報を再描画する
        /// </summary>
        private void RepaintMeasurementPointDisplay()
        {
            // リロード対象の測定データが存在しない場合は処理終了
            if (mDisplayMeasurementData == null)
            {
                // Nothing to repaint before any measurement has been shown or selected.
                return;
            }

            // 「測定者：」の表示
            textBlockMeasurer.Text = UtilMeasurement
                .GetViewMeasurer(mDisplayMeasurementData.Measurer);
            // 「ステータス：」の表示
            if (!string.IsNullOrEmpty(mDisplayMeasurementData.Result))
            {
                // An empty result leaves the previous status text, color and icon in place.
                textBlockResult.Text = UtilMeasurement
                    .GetResultText(mDisplayMeasurementData.Result);
                textBlockResult.Foreground = UtilColor
                    .GetResultStrForeground(mDisplayMeasurementData.Result);
                imageStatus.Source = UtilMeasurement
                    .GetResultPhoto(mDisplayMeasurementData.Result);
            }
            // 「測定値；」の表示
            textBlockValue.Text = UtilMeasurement.GetViewRLU(mDisplayMeasurementData.Value);
            // 測定日時の表示
            var dateStr = UtilDate.ConvertToLocalTimeFromUtcTime(
                mDisplayMeasurementData.MeasureDate,
                UtilDate.FORMAT_YYYYMMDDHHMMSS);
            textBlockDate.Text = UtilMeasurement.GetViewMeasureDate(dateStr);
            // コメントの表示
            textBlockBiko.Text = UtilMeasurement.GetViewBiko(mDisplayMeasurementData.Biko);

            // 折れ線上のどの点が選択されたかを折れ線グラフの縦軸の破線で表す
            if (mSelectedX >= 0)
            {
                // The crosshair marks the selected point; a negative X index means no selection,
                // so both lines hide.
                axisVertical.Value = mSelectedX;
                axisVertical.Visibility = Visibility.Visible;
                axisHorizontal.Value = mSelectedY;
                axisHorizontal.Visibility = Visibility.Visible;
            }
            else
            {
                axisVertical.Visibility = Visibility.Hidden;
                axisHorizontal.Visibility = Visibility.Hidden;
            }

            // 「テスト警告：」の表示
            if (mDataController.IsRemeasure(mDisplayMeasurementData))
            {
                imageReMeasure.Visibility = Visibility.Visible;
            }
            else
            {
                imageReMeasure.Visibility = Visibility.Hidden;
            }


            // タグ一覧の表示
            DisplayTagList(mDisplayMeasurementData);
        }

        #region 測定開始ボタン(測定実行を使用する)
        /// <summary>
        /// 次の測定を開始する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            // 次の測定を開始
            startMeasure(false);
        }

        /// <summary>
        /// 再測定を開始する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonReMeasure_Click(object sender, RoutedEventArgs e)
        {
            // Same path as the Next button, except the parent window is told this is a
            // re-measurement.
            startMeasure(true);
        }

        /// <summary>
        /// 測定処理の開始
        /// </summary>
        /// <param name="isReMeasure">再測定かどうか</param>
        private void startMeasure(bool isReMeasure)
        {
            // 測定ステップ画面を表示するかの判定
            var userSeq = AppPreferences.GetLoginUserSeq();
            // Whether to show the measurement step page is a setting stored for the logged-in
            // user.
            var showMeasureStepPage = AppPreferences.NeedShowMeasureStep(userSeq);

            // MeasurementWindowに遷移フラグを設定した後、当該ページから次に遷移
            var measurementWindow = Common.FindAncestor<MeasurementWindow>(this);
            // The page must sit inside a MeasurementWindow; otherwise the click does nothing.
            if (measurementWindow != null)
            {
                measurementWindow.IsReMeasure = isReMeasure;
                // IsReMeasure is set before navigation so the next page can read it; page 1 is
                // requested when the step page is shown, and page 2 otherwise.
                if (showMeasureStepPage)
                {
                    // 測定ステップ画面を表示する場合
                    measurementWindow.OnNavigateToNextPage(1);
                }
                else
                {
                    // 測定ステップ画面を表示しない場合
                    measurementWindow.OnNavigateToNextPage(2);
                }
            }
        }

        #endregion
    }
}

/*
 * Builds an analysis page for measurement data from one search condition. AnalysisController turns
 * the condition into SQL, runs it and filters the rows by tag, and the result is stored in
 * mDisplayMeasureDataList. A pie chart of pass, attention and NG rates, a horizontal bar chart, a
 * histogram and two tag lists are all drawn from that list and that condition.
 * DisplayMeasurementData must run before DisplayHistogram and the bar chart height update, because
 * they read the list it fills. A new condition from the change dialog reruns the whole chain, and
 * mouse-wheel handlers move the visible ranges of the bar chart and the histogram.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using LiveCharts.Helpers;

namespace LumitesterSC
{
    /// <summary>AnalysisGraphPage.xaml の相互作用ロジック</summary>
    public partial class AnalysisGraphPage : Page
    {
        // 定数
        const int SCROLL_INTERVAL = 5;
        /// <summary>
        /// These names are compared with each child's Name in RadioButton_Checked, so they must
        /// match the radio button names in the page markup; they map to histogram interval types 0,
        /// 1 and 2.
        /// </summary>
        private const string LEFT_BUTTON = "radioButtonLeft";
        private const string CENTER_BUTTON = "radioButtonCenter";
        private const string RIGHT_BUTTON = "radioButtonRight";
        // 除外タグ一覧の要素スタイル名
        private const string EXCLUDED_TAG_LIST_VIEW_ITEM_STYLE = "ExcludedTagListViewListItemStyle";

        // 表示する検索条件一覧
        private ObservableCollection<string> mShowSearchCondition;
        // モデル
        MeasurementDataController mController = null;
        // ビューモデル
        VMAnalysisGraph mViewModel = null;
        // 検索条件
        AnalysisSearchCondition mCondition = null;
        // ユーザー情報
        UserInformationController mUserController = null;
        // 解析系制御クラス
        AnalysisController mAnalysisController = null;
        // 表示する測定データのリスト
        private List<MeasurementData> mDisplayMeasureDataList = null;
        // 棒グラフのコンテキストが設定済みかどうか
        private bool mIsDataContext = false;
        // ヒストグラム表示範囲の間隔
        int mIntervalType = 0;
        // 棒グラフのデータの数
        int mBarChartDataNum = 0;
        // ヒストグラムのデータの数
        int mHistogramDataNum = 0;
        /// <summary>
        /// Either argument may be null; Page_Loaded fills in defaults. The data list starts empty
        /// so that the Count checks in UpdateChartHeight and DisplayMeasurementData work before the
        /// first query.
        /// </summary>
        public AnalysisGraphPage(AnalysisSearchCondition analysisSearchCondition, ObservableCollection<string> showSearchCondition)
        {
            InitializeComponent();

            //フィールド初期化
            mController = new MeasurementDataController();
            mViewModel = new VMAnalysisGraph();
            mUserController = new UserInformationController();
            mAnalysisController = new AnalysisController();
            mDisplayMeasureDataList = new List<MeasurementData>();

            //ラジオボタンの表示値設定
            radioButtonLeft.Content = "100" + Common.GetResource("WD_NM_54");
            // Left, center and right show 100, 500 and 2000 followed by the same resource text, in
            // the order of interval types 0, 1 and 2.
            radioButtonCenter.Content = "500" + Common.GetResource("WD_NM_54");
            radioButtonRight.Content = "2000" + Common.GetResource("WD_NM_54");

            //渡された検索条件を入力
            mCondition = analysisSearchCondition;
            // Both references are kept as given; mShowSearchCondition stays this instance only
            // until DisplaySearchCondition replaces it.
            mShowSearchCondition = showSearchCondition;
        }
        /// <summary>
        /// The load runs in a fixed order: supply a condition if none was passed, query and draw
        /// the pie and bar charts, show the condition text, size the bar chart border, check the
        /// left interval button and fill the tag lists. DisplayHistogram is not called here
        /// directly; the histogram depends on the Checked event of the left button reaching
        /// RadioButton_Checked.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {                  
            bool isInit = false;
            //検索条件が渡されていない場合、初期検索条件をセットする
            if (mCondition == null)
            {
                // isInit is passed on to DisplayCondition so it knows the condition is the initial
                // default rather than one the user chose.
                isInit = true;
                mCondition = new AnalysisSearchCondition();                
                // The controller's initial condition replaces the instance created on the line
                // above.
                mCondition = mAnalysisController.SetInitialiDisplayCondition();
            }

            // 検索条件表示用リストが未入力の場合、初期化して入力する
            if (mShowSearchCondition == null)
            {
                mShowSearchCondition = new ObservableCollection<string>();
            }
            // 検索条件表示用リストが入力されている場合、データバインディングする
            else
            {
                // DisplaySearchCondition, called a few lines later, replaces both this field and
                // ItemsSource with the list the controller builds.
                listBoxChangeConditions.ItemsSource = mShowSearchCondition;
            }

            //MeasurementDataからグラフを作成
            DisplayMeasurementData();

            //検索条件を表示
            DisplaySearchCondition(isInit);

            //containerの大きさを変える
            UpdateChartHeight();

            // 開いた時ははじめDefaultでOK
            radioButtonLeft.IsChecked = true;

            //タグ一覧表示処理
            DisplayTagListView();
        }

        /// <summary>
        /// 検索条件の変更ボタンを押された際の処理
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベント</param>
        private void buttonChange_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits a deep copy, so cancelling or editing never touches mCondition;
            // only a non-null Conditions after the dialog closes replaces it.
            ChangeSearchConditionWindow win = new ChangeSearchConditionWindow();
            // 「この検索条件を使用する」押下時に、解析一覧側にも渡しているため別インスタンスのクローンを渡す
            win.Conditions = Common.DeepCopy(mCondition);
            try
            {
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                // The exception is only logged, so execution still reaches the Conditions check
                // below.
                Common.Log(ex.ToString());
            }

            // 「この検索条件を使用する」押下時で、返り値に検索条件が入っている場合
            if (win.Conditions != null)
            {
                // After this, GetAnalysisSearchCondition returns the dialog's instance. The redraw
                // order matters: DisplayHistogram reads the list that DisplayMeasurementData has
                // just refilled, and it uses the current mIntervalType.
                mCondition = win.Conditions;
                DisplayMeasurementData();
                DisplaySearchCondition(false);
                DisplayHistogram();
                DisplayTagListView();
            }
        }

        /// <summary>
        /// タグ一覧クリック処理
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベント</param>
        private void ListViewTagList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {            
            // Opens the full tag list; DisplayTagListWindow returns without a window when the list
            // is empty.
            DisplayTagListWindow(mCondition.TagNameList);
        }

        private void ListViewExcludedTagList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same as the used-tag list, but for the excluded tags and with the style named by
            // EXCLUDED_TAG_LIST_VIEW_ITEM_STYLE.
            DisplayTagListWindow(mCondition.ExcludedTagNameList, EXCLUDED_TAG_LIST_VIEW_ITEM_STYLE);
        }

        private void ListViewTagList_SizeChanged(object sender, SizeChangedEventArgs e)
        {   
            // Truncation depends on the list view's ActualWidth, so both lists are rebuilt
            // whenever the size changes.
            DisplayTagListView();
        }

        private void ListViewExcludedTagList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// この検索条件をセットする(getter)
        /// </summary>
        public AnalysisSearchCondition GetAnalysisSearchCondition()
        {
            // Returns the live instance the page uses, not a copy.
            return mCondition;
        }

        /// <summary>
        /// 表示する検索条件一覧を取得する(getter)
        /// </summary>
        public ObservableCollection<string> GetShowSearchCondition()
        {
            return mShowSearchCondition;
        }

        /// <summary>
        /// 成功失敗注意の右下のグラフを表示
        /// mDisplayMeasureDataListがセットされた状態で呼び出すこと
        /// </summary>
        private void DisplayRLUBarChartArea()
        {
            // もう描画されていたデータを削除
            if (mViewModel.RowChart.RowCollection.Count > 0)
            {
                // Old series and labels are cleared before new collections are assigned below.
                mViewModel.RowChart.RowCollection.Clear();
            }
            // もう描画されていたラベルを削除
            if (mViewModel.RowChart.RowLabel.Count > 0)
            {
                mViewModel.RowChart.RowLabel.Clear();
            }
            // 縦で表示するラベルの数と下のスクロール幅を決定
            double[] ScroolArea = RowChartMaker.GetScrollArea(mDisplayMeasureDataList);
            // 棒グラフの表示する範囲を指定
            mViewModel.RowChart.BarChartFrom = ScroolArea[0];
            // Element 0 is the start and element 1 the end of the visible bar range, both taken
            // from RowChartMaker.
            mViewModel.RowChart.BarChartTo = ScroolArea[1];
            // 縦で表示するラベルの数に応じて表示数を大きくする
            gridGraph2.MinHeight = 110 + ScroolArea[1] * 10;            
            // The minimum height grows 10 px per unit of the range end; for example, an end of 5
            // gives 110 + 50 = 160 px, and the border is given the same minimum.
            boderGraph2.MinHeight = gridGraph2.MinHeight;
            // グラフ用のコレクションを作成
            mViewModel.RowChart.RowCollection = RowChartMaker.CreateSeriesCollection(mDisplayMeasureDataList);
            // データの名称と上下左右の下限を取ってくる
            mViewModel.RowChart.RowLabel = RowChartMaker.GetDisplayLabelCollection(mDisplayMeasureDataList);
            // 棒グラフのデータ数
            mBarChartDataNum = mViewModel.RowChart.RowLabel.Count;
            // もう設定されていたら設定しない
            if (!mIsDataContext)
            {
                // The DataContext is set only once. Later calls replace the collections on the
                // same RowChart object that is already bound. This method takes Max over
                // mDisplayMeasureDataList, so it must only run on a non-empty list.
                mIsDataContext = true;
                gridRowBarChart.DataContext = mViewModel.RowChart;
            }
            // 棒グラフの表示・非表示
            SetBarChartVisible(Visibility.Visible);
            // 右項目の上限を設定
            barChartAxisX.MaxValue = mDisplayMeasureDataList.Max(x => x.Value);

            // 必要な高さを描画ステータス応じて再計算
            UpdateChartHeight();

        }

        /// <summary>
        /// ChartのMinHeightを、現在描画しているラベル数に応じて更新する
        /// </summary>
        public void UpdateChartHeight()
        {
            // 検索結果が無いときは表示しない
            if (mDisplayMeasureDataList.Count > 0)
            {
                // rowCount is the number of values in the first series, or 0 when there is no
                // series or its Values are null.
                int rowCount = mViewModel.RowChart.RowCollection?.Count > 0
                        ? mViewModel.RowChart.RowCollection[0]?.Values?.Count ?? 0
                        : 0;

                // 1 ラベルあたりの高さ(px)
                double itemHeight = 18;
                // With 18 px per label: 10 values give 180 px, while 5 values give 90 px and are
                // raised to the 120 px floor.
                double minHeight = Math.Max(120, rowCount * itemHeight);  // 最低 120px は確保

                // Border が gridGraph2 の唯一の子と想定
                var border = gridGraph2.Children
                                        .OfType<Border>()
                                        .FirstOrDefault();
                // Only the first Border child of gridGraph2 is resized; with no Border nothing
                // changes. For an empty data list the method does nothing, so the previous height
                // stays.
                if (border != null)
                    border.Height = minHeight;
            }
        }


        /// <summary>
        /// 全体に占める成功率、注意率、失敗率のパイチャートを表示する
        /// mDisplayMeasureDataListがセットされた状態で呼び出すこと
        /// </summary>
        private void DisplayPassRateArea()
        {
            // パイチャートの各表示色を指定
            SolidColorBrush UI_PassColor = (SolidColorBrush)Application.Current.Resources["UI_PassColor"];
            // Brushes come from application resources. Rate holds the pass, attention and NG
            // fractions at indices 0, 1 and 2. The pie is drawn only when the pass fraction is not
            // NaN.
            SolidColorBrush UI_AttentionColor = (SolidColorBrush)Application.Current.Resources["UI_AttentionColor"];
            SolidColorBrush UI_NGColor = (SolidColorBrush)Application.Current.Resources["UI_NGColor"];

            // 成功、注意、失敗の全体に占める割合をリストで出力
            List<double> Rate = mAnalysisController.GetResultRate(mDisplayMeasureDataList);

            // パイチャートに表示しないnanである場合、表示しない
            if (!double.IsNaN(Rate[0]))
            {
                // パイチャートのwpfコレクションクラスのインスタンスを生成する
                SeriesCollection grphSeries = new SeriesCollection();

                // パイチャートの成功率表示分作成
                grphSeries.Add(new PieSeries
                {
                    Title = string.Format("{0} {1}%", Common.GetResource("WD_NM_18"), Math.Round(Rate[0] * 100)),
                    Values = new ChartValues<double> { Rate[0] },                    
                    Fill = UI_PassColor
                }
                );

                // グラフの注意率表示分作成
                grphSeries.Add(new PieSeries
                {
                    Title = string.Format("{0} {1}%", Common.GetResource("WD_NM_20"), Math.Round(Rate[1] * 100)),
                    Values = new ChartValues<double> { Rate[1] },
                    Fill = UI_AttentionColor,
                }
                );

                // グラフの失敗率表示分作成
                grphSeries.Add(new PieSeries
                {
                    Title = string.Format("{0} {1}%", Common.GetResource("WD_NM_19"), Math.Round(Rate[2] * 100)),
                    Values = new ChartValues<double> { Rate[2] },
                    Fill = UI_NGColor,
                }
                );

                // バインディングの対象であるViewModel側でパーセントを表示している
                mViewModel.PieChart.PassRate = Math.Round(Rate[0] * 100).ToString();

                // 上記で作成した比率情報を、ViewModelのPieCollectionに挿入
                mViewModel.PieChart.PieCollection = grphSeries;
                // The percentage text uses the same Math.Round as the slice titles, which rounds
                // halves to even: 0.456 shows 46, but 0.125 shows 12.
                gridPieChart.DataContext = mViewModel.PieChart;

                // 円グラフ類の表示 非表示
                SetPieChartVisible(Visibility.Visible);
            }
            //非表示
            else
            {
                // A NaN pass rate hides the pie and its percentage text.
                SetPieChartVisible(Visibility.Collapsed);
            }

        }

        /// <summary>
        /// 解析グラフリストの作成
        /// </summary>
        private void DisplayMeasurementData()
        {
            // 表示リストの初期化(初回は空のリスト)
            if (mDisplayMeasureDataList.Count > 0)
            {
                // The query result below replaces the field with a new list anyway.
                mDisplayMeasureDataList.Clear();
            }

            // The condition is turned into SQL text, which is logged before it is run.
            string sql = mAnalysisController.CreateAnalysisSearchCondition(mCondition);
            Common.Log(sql);
            mDisplayMeasureDataList = mAnalysisController.GetMeasurementData(sql, false);

            // タグ検索条件を満たさないデータを除外する
            mDisplayMeasureDataList = mAnalysisController.GetMeasurementDataByTagCondition(mDisplayMeasureDataList, mCondition);

            // The pie and bar charts are drawn only for a non-empty result; DisplayRLUBarChartArea
            // relies on at least one item for its Max call.
            if (mDisplayMeasureDataList.Count > 0)
            {
                DisplayPassRateArea();
                DisplayRLUBarChartArea();
            }
            else
            {
                // 必要な高さを描画ステータス応じて再計算
                UpdateChartHeight();

                // 表示リストに値がない場合は非表示
                SetBarChartVisible(Visibility.Collapsed);
                // With no rows both charts are collapsed. UpdateChartHeight skips empty lists, so
                // the border keeps its last height.
                SetPieChartVisible(Visibility.Collapsed);
            }

            // The department label is the resource text, a newline, then GroupUserUserID in
            // parentheses.
            string depName = Common.GetResource("WD_h3_05") + Environment.NewLine + "(" + mCondition.GroupUserUserID + ")";
            textBlockDepartment.Text = depName;
        }

        /// <summary>
        /// 検索条件を表示
        /// </summary>
        private void DisplaySearchCondition(bool isInit)
        {
            // The controller returns a new collection, so the field and the binding are both
            // replaced and GetShowSearchCondition returns this list from now on.
            mShowSearchCondition = mAnalysisController.DisplayCondition(mCondition, isInit);
            listBoxChangeConditions.ItemsSource = mShowSearchCondition;
        }

        /// <summary>
        /// 円グラフ関連の表示・非表示を設定
        /// </summary>
        /// <param name="isVisible"></param>
        private void SetPieChartVisible(Visibility isVisible)
        {
            // The pie grid and the percentage text are always shown or hidden together.
            gridPieChart.Visibility = isVisible;
            textBlockPercenTage.Visibility = isVisible;
        }

        /// <summary>
        /// 棒グラフの表示・非表示を設定
        /// </summary>
        /// <param name="isVisible"></param>
        private void SetBarChartVisible(Visibility isVisible)
        {
            gridRowBarChart.Visibility = isVisible;
        }

        /// <summary>
        /// 使用タグ　タグ一覧表示処理
        /// </summary>
        private void DisplayTagListView()
        {
            // mCondition is null when the page was built without one and Page_Loaded has not yet
            // supplied a default; the size handler can reach this method in that state.
            if (mCondition == null)
            {
                return;
            }

            // CreateDisplayList sets ItemsSource itself while measuring, and the returned list is
            // assigned afterwards. An empty list disables the view, so it gets no mouse clicks and
            // no tag window opens.
            listViewTagList.ItemsSource = CreateDisplayList(mCondition.TagNameList, listViewTagList);
            listViewTagList.IsEnabled = mCondition.TagNameList.Count > 0;
            
            listViewExcludedTagList.ItemsSource = CreateDisplayList(mCondition.ExcludedTagNameList, listViewExcludedTagList);
            listViewExcludedTagList.IsEnabled = mCondition.ExcludedTagNameList.Count > 0;
        }

        /// <summary>
        /// Cuts a tag list down to what fits on one row of the view, ending in Common.ELLIPSIS_TAG.
        /// Null or empty input, a null view or a view with no width returns the input unchanged.
        /// For example, with a width of 200 and items 80 px wide: 80 and 160 fit, but the third
        /// item reaches 240, so [a, b, ellipsis] is tried. If the ellipsis is 30 px the total is
        /// 190 and that list is kept; if it is 50 px the total is 210 and the result becomes [a,
        /// ellipsis].
        /// </summary>
        private List<string> CreateDisplayList(List<string> originalList, ListView listView)
        {
            if (originalList == null || originalList.Count == 0 || listView == null)
            {
                return originalList;
            }

            // A copy is used so that adding the ellipsis never reaches the condition's own list.
            List<string> displayList = new List<string>(originalList);
            listView.ItemsSource = displayList;
            // UpdateLayout forces a layout pass so ActualWidth and the item containers are
            // available right away.
            listView.UpdateLayout();

            double listViewWidth = listView.ActualWidth;
            // A view that is not laid out or has zero width cannot be measured, so the full list
            // is shown.
            if (listViewWidth <= 0)
            {
                return originalList;
            }

            double cumulativeWidth = 0;
            // Counting starts on the first row.
            int lineCount = 1;

            for (int i = 0; i < originalList.Count; i++)
            {
                // An index with no generated container is skipped and adds no width.
                var container = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(i);
                if (container == null)
                {
                    continue;
                }

                // Each item's width includes its left and right margins.
                double itemWidth = container.ActualWidth + container.Margin.Right + container.Margin.Left;

                // The first item that would spill past the view's width ends the first row.
                if (cumulativeWidth + itemWidth > listViewWidth)
                {
                    lineCount++;
                    cumulativeWidth = itemWidth;

                    // 2行目以降の場合
                    if (lineCount > 1)
                    {
                        // This keeps the items before the overflowing one and adds the ellipsis.
                        // When the very first item is already too wide, the result is only the
                        // ellipsis.
                        List<string> tempList = displayList.Take(i).ToList();
                        tempList.Add(Common.ELLIPSIS_TAG);
                        listView.ItemsSource = tempList;
                        // The trial list is laid out again so the ellipsis item's real width can
                        // be measured.
                        listView.UpdateLayout();

                        // 「...」を追加したリストをチェック
                        double totalWidth = 0;
                        for (int j = 0; j < tempList.Count; j++)
                        {
                            var tempContainer = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(j);
                            if (tempContainer != null)
                            {
                                totalWidth += tempContainer.ActualWidth + tempContainer.Margin.Right + tempContainer.Margin.Left;
                            }
                        }

                        if (totalWidth > listViewWidth)
                        {
                            // If items plus ellipsis still overflow, one more item is dropped
                            // before the ellipsis.
                            displayList = displayList.Take(i - 1).ToList();
                            displayList.Add(Common.ELLIPSIS_TAG);
                        }
                        else
                        {
                            displayList = tempList;
                        }

                        // Only the first row is kept, so the scan stops at the first overflow.
                        break;
                    }
                }
                else
                {
                    // The item fits on the current row and its width is added.
                    cumulativeWidth += itemWidth;
                }
            }

            return displayList;
        }

        private void DisplayTagListWindow(List<string> tagList, string style = null)
        {
            // An empty list opens no window.
            if (tagList.Count == 0)
            {
                return;
            }

            TagListWindow win = new TagListWindow(tagList, style);
            // The owner is the window hosting this page, so the dialog stays tied to it.
            win.Owner = Window.GetWindow(this);
            try
            {
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                // A failure in the dialog is logged and not rethrown.
                Common.Log(ex.ToString());
            }
        }

        private void imagePrintLeft_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The print preview gets the used and excluded tags as arrays, plus the three chart
            // grids to render.
            PrintPreviewWindow printPreview = new PrintPreviewWindow(mCondition.TagNameList.ToArray(), mCondition.ExcludedTagNameList.ToArray(), gridGraph, gridGraph3, gridGraph2);
            printPreview.ShowDialog();
        }


        /// <summary>
        /// The wheel moves the bar window only when there are more than SCROLL_INTERVAL labels; the
        /// refresh call runs either way. Unlike the histogram handler, this one never sets
        /// e.Handled.
        /// </summary>
        private void OnScroll(object sender, MouseWheelEventArgs e)
        {
            // 棒グラフの表示要素数より、データが多くない場合はスクロールしない
            if (mBarChartDataNum > SCROLL_INTERVAL)
            {
                // 大きくする
                if (e.Delta > 0)
                {
                    UpRowChartDisplayArea();
                }
                // 小さくする
                else
                {
                    DownRowChartDisplayArea();
                }
            }
            // 表示を再度作成
            RowChartMaker.UpdateDisplayRLU(mViewModel.RowChart.RowCollection, mViewModel.RowChart.BarChartFrom, mViewModel.RowChart.BarChartTo);
        }

        private void CartesianHistogram_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // ヒストグラムの表示要素数より、データが多くない場合はスクロールしない
            if (mHistogramDataNum > SCROLL_INTERVAL)
            {
                // 大きくする
                if (e.Delta > 0)
                {
                    // Handled is true only when the range actually moved, so at a limit the wheel
                    // event keeps routing to other elements.
                    e.Handled = UpHistogramDisplayArea();
                }
                // 小さくする
                else
                {
                    e.Handled = DownHistogramDisplayArea();
                }
            }
            // 表示を再度作成
            HistogramMaker.UpdateDisplayRLU(mViewModel.Histogram.HistoCollection, mViewModel.Histogram.HistoFrom, mViewModel.Histogram.HistoTo);
        }

        private void DownRowChartDisplayArea()
        {
            // Scrolling down passes only the current bounds to UtilGraph, and the two returned
            // values become the new bounds.
            double from = mViewModel.RowChart.BarChartFrom;
            double to = mViewModel.RowChart.BarChartTo; 

            double[] vs = UtilGraph.DownRowChartDisplayArea(from, to);

            mViewModel.RowChart.BarChartFrom = vs[0];
            mViewModel.RowChart.BarChartTo = vs[1];
        }

        private void UpRowChartDisplayArea()
        {
            double from = mViewModel.RowChart.BarChartFrom;
            double to = mViewModel.RowChart.BarChartTo;
            // Scrolling up also passes the label count to UtilGraph.
            int labelNum = mViewModel.RowChart.RowLabel.Count;

            double[] vs = UtilGraph.UpRowChartDisplayArea(from, to, labelNum);

            mViewModel.RowChart.BarChartFrom = vs[0];
            mViewModel.RowChart.BarChartTo = vs[1];

        }

        private bool DownHistogramDisplayArea()
        {
            double preMin = mViewModel.Histogram.HistoFrom;
            double preMax = mViewModel.Histogram.HistoTo;

            // 出力範囲を加工
            double[] vs = UtilGraph.DownRowChartDisplayArea(preMin, preMax);
            mViewModel.Histogram.HistoFrom = vs[0];
            mViewModel.Histogram.HistoTo = vs[1];

            // Returns true when either bound changed.
            return (preMin != vs[0] || preMax != vs[1]);
        }

        private bool UpHistogramDisplayArea()
        {
            double from = mViewModel.Histogram.HistoFrom;
            double to = mViewModel.Histogram.HistoTo;
            // The histogram label count is passed the same way the bar chart passes its own.
            int labelNum = mViewModel.Histogram.HistoLabel.Count;
            double[] vs = UtilGraph.UpRowChartDisplayArea(from, to, labelNum);
            mViewModel.Histogram.HistoFrom = vs[0];
            mViewModel.Histogram.HistoTo = vs[1];

            return (from != vs[0] || to != vs[1]);
        }

        private void DisplayHistogram()
        {
            // 表示リストに値がない場合は非表示
            if (mDisplayMeasureDataList.Count == 0)
            {
                // Hidden keeps the histogram's layout space, unlike the Collapsed used for the pie
                // and bar charts.
                gridHistogram.Visibility = Visibility.Hidden;
                textBlockIsOver.Visibility = Visibility.Hidden;

                return;
            }

            gridHistogram.Visibility = Visibility.Visible;

            // もう描画されていたデータを削除
            if (mViewModel.Histogram.HistoCollection.Count > 0)
            {
                // The old collections are cleared, then the whole Histogram object is replaced
                // below, so the DataContext must be set again.
                mViewModel.Histogram.HistoCollection.Clear();
            }
            // もう描画されていたラベルを削除
            if (mViewModel.Histogram.HistoLabel.Count > 0)
            {
                mViewModel.Histogram.HistoLabel.Clear();
            }


            // mIntervalType (0, 1 or 2) is the interval chosen with the radio buttons.
            mViewModel.Histogram = HistogramMaker.CreateHistogramDictionary(mDisplayMeasureDataList, mIntervalType);

            // ヒストグラムのデータ数
            mHistogramDataNum = mViewModel.Histogram.HistoLabel.Count;
            // The axis maximum comes from HistogramMaker after the histogram has been built.
            histogramAxisX.MaxValue = HistogramMaker.GetHistogramMax();

            gridHistogram.DataContext = mViewModel.Histogram;

            // IsOver shows the overflow text; otherwise it is hidden.
            if (mViewModel.Histogram.IsOver)
            {
                // あふれていたら0を表示
                VisibleHistogram(false);
            }
            else
            {
                VisibleHistogram(true);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton button = (RadioButton)sender;

            // Each child is checked and the checked button decides the interval; a name that
            // matches no constant leaves mIntervalType unchanged.
            foreach (RadioButton rButton in gridSegmentedControl.Children)
            {
                //セグメントコントロールのひとつを選択した時
                if (rButton.IsChecked == true)
                {
                    switch (rButton.Name)
                    {
                        case LEFT_BUTTON:
                            mIntervalType = 0;
                            break;
                        case CENTER_BUTTON:
                            mIntervalType = 1;
                            break;
                        case RIGHT_BUTTON:
                            mIntervalType = 2;
                            break;
                    }
                }
            }

            // ヒストグラムを描画
            DisplayHistogram();
        }

        /// <summary>
        /// あふれ表示用のテキストを表示するかどうかを決める
        /// </summary>
        /// <param name="isVisible">falseの場合にあふれ表示用のテキストを表示する</param>
        private void VisibleHistogram(bool isVisible)
        {
            // The flag is inverted: false shows the overflow text and true hides it.
            if (!isVisible)
            {
                textBlockIsOver.Visibility = Visibility.Visible;
            }
            else
            {
                textBlockIsOver.Visibility = Visibility.Hidden;
            }
        }
        private void DefaultLegend_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void DefaultLegend_Loaded_1(object sender, RoutedEventArgs e)
        {

        }
    }
}

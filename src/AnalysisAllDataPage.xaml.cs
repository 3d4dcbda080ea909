/*
 * Shows, in a WPF page, the measurement records that match an analysis search condition, with
 * tools to change that condition, pick which grid columns are visible, open one record's details,
 * export the records to CSV and open a print preview. The constructor creates the controllers and
 * the view model and applies the saved column mask. Page_Loaded then runs DisplayMeasurementData,
 * which queries and tag-filters records into mDisplayMeasureDataList, and CreateShowData, which
 * turns them into grid rows. The raw list is the shared source for detail lookups by RowID, for
 * re-trimming tags, for CSV export and for printing. mColumnVisibilityFlags holds the column mask:
 * it is written only by ApplyVisibilityFromFlags, then saved to preferences and passed to the
 * print preview.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Data;
using LumitesterSC.View.Main.Analysis.AllData;
using System.Windows.Threading;

namespace LumitesterSC
{
    public partial class AnalysisAllDataPage : Page
    {
        /// <summary>
        /// DataGrid列の表示/非表示を制御するビットフラグ
        /// </summary>
        [Flags]
        private enum ColumnVisibilityFlags
        {
            None = 0,
            /// <summary>測定点群</summary>
            MeasurementPointSet = 1 << 0,
            /// <summary>測定点</summary>
            MeasurementPoint = 1 << 1,
            /// <summary>測定結果</summary>
            MeasurementResult = 1 << 2,
            /// <summary>判定</summary>
            Measurement = 1 << 3,
            /// <summary>再測定結果</summary>
            ReMeasurement = 1 << 4,
            /// <summary>基準値１</summary>
            StandardValue1 = 1 << 5,
            /// <summary>基準値２</summary>
            StandardValue2 = 1 << 6,
            /// <summary>検査日</summary>
            InspectionDate = 1 << 7,
            /// <summary>測定者</summary>
            Measurer = 1 << 8,
            /// <summary>部課</summary>
            Department = 1 << 9,
            /// <summary>機器No.</summary>
            SerialNo = 1 << 10,
            /// <summary>検査要領書名</summary>
            PlanName = 1 << 11,
            /// <summary>タグ</summary>
            Tag = 1 << 12,

            /// <summary>
            /// Bits 0 to 12 are ORed together, so All equals 8191 (0x1FFF), and each of the 13
            /// columns has exactly one bit.
            /// </summary>
            All = MeasurementPointSet | MeasurementPoint | MeasurementResult | Measurement |
                  ReMeasurement | StandardValue1 | StandardValue2 | InspectionDate |
                  Measurer | Department | SerialNo | PlanName | Tag
        }
        /// <summary>
        /// Holds the lines shown in listBoxChangeConditions. DisplaySearchCondition replaces it
        /// with a new collection, so GetShowSearchCondition returns whatever the last refresh
        /// produced.
        /// </summary>
        private ObservableCollection<string> mShowSearchCondition;
        private List<string> mDBSearchCondition;

        private MeasurementDataController mDataController;

        private UserInformationController mUserController;

        /// <summary>
        /// Its DataSource is the grid's row collection. CreateShowData clears and refills it, and
        /// UpdateTagColumnDisplay edits its rows in place.
        /// </summary>
        private VMAnalysisAllData mViewModel;

        /// <summary>
        /// The active search condition. When it is null at page load, it is replaced with the
        /// controller's initial display condition, and that case is treated as the first display.
        /// </summary>
        private AnalysisSearchCondition mCondition;

        private AnalysisController mAnalysisController;

        /// <summary>
        /// Raw records from the last search. Grid rows are linked back to them through RowID, and
        /// the CSV export and the print preview use this list rather than the view rows.
        /// </summary>
        private List<MeasurementData> mDisplayMeasureDataList;

        private ProcessingWindow mProcessingWindow;

        /// <summary>
        /// Bit mask laid out as in ColumnVisibilityFlags. ApplyVisibilityFromFlags keeps it in step
        /// with the columns.
        /// </summary>
        private int mColumnVisibilityFlags; // 列表示状態を管理するフィールド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="analysisSearchCondition"></param>
        /// <param name="showSearchCondition"></param>
        public AnalysisAllDataPage(AnalysisSearchCondition analysisSearchCondition, ObservableCollection<string> showSearchCondition)
        {
            // Must run before LoadColumnVisibilitySettings, because that method sets Visibility on
            // the column objects created from the XAML.
            this.InitializeComponent();
            mDBSearchCondition = new List<string>();
            mDataController = new MeasurementDataController();
            mUserController = new UserInformationController();
            mAnalysisController = new AnalysisController();
            mDisplayMeasureDataList = new List<MeasurementData>();
            
            mViewModel = new VMAnalysisAllData();
            // Registers a lock object for DataSource so that WPF bindings can reach the collection
            // while it changes. The lock is a new object that is not stored anywhere else.
            BindingOperations.EnableCollectionSynchronization(mViewModel.DataSource, new object());
           
            mCondition = analysisSearchCondition;
            // Either argument may be null. Page_Loaded handles both cases, so nothing is queried
            // here.
            mShowSearchCondition = showSearchCondition;
            // 列表示設定を初期化時に読み込む
            LoadColumnVisibilitySettings();
        }

        /// <summary>
        /// ページ読み込み時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Set to true only when no condition was passed in. DisplaySearchCondition receives it
            // to build the text for a first display.
            var isInit = false;
            // nullはDataListPageからの遷移
            if (mCondition == null)
            {
                isInit = true;

                mCondition = new AnalysisSearchCondition();
                // The condition returned by SetInitialiDisplayCondition is the one used for the
                // first query.
                mCondition = mAnalysisController.SetInitialiDisplayCondition();
            }
            // A null collection is replaced by an empty one, and an existing one is bound at once.
            // DisplaySearchCondition rebinds the list box a few lines later in either case.
            if (mShowSearchCondition == null)
            {
                mShowSearchCondition = new ObservableCollection<string>();
            }
            else
            {
                listBoxChangeConditions.ItemsSource = mShowSearchCondition;
            }
            //データグリッドの再束縛
            dataGridAllData.DataContext = mViewModel;
            // Records are loaded before the condition text is built, and both read the mCondition
            // that was settled above.
            DisplayMeasurementData();
            DisplaySearchCondition(isInit);
        }

        /// <summary>
        /// データグリッドから測定点生データ詳細表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickDetailInformation(object sender, MouseButtonEventArgs e)
        {
            DisplayMeasurementDataInformation();
        }

        /// <summary>
        /// 検索条件の変更クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickChangeCondition(object sender, RoutedEventArgs e)
        {
            // The dialog edits a deep copy, so cancelling or an exception leaves mCondition and
            // the grid unchanged. A non-null Conditions after the dialog closes is taken as
            // confirmation.
            var changeSearchConditionWindow = new ChangeSearchConditionWindow();
            //変更前にコピーを作る
            changeSearchConditionWindow.Conditions = Common.DeepCopy(mCondition);
            //ウィンドウ表示
            try
            {
                // An exception from the dialog is only logged, and the Conditions check below
                // still runs on whatever the dialog left.
                changeSearchConditionWindow.ShowDialog();
            }
            catch (Exception error)
            {
                Common.Log(error.ToString());
            }
            //nullならキャンセルされている
            if (changeSearchConditionWindow.Conditions != null)
            {
                // The edited copy becomes the active condition, and both the grid and the
                // condition list are rebuilt from it.
                mCondition = changeSearchConditionWindow.Conditions;
                //データを取得・表示
                DisplayMeasurementData();
                //使われた検索条件を取得・表示
                DisplaySearchCondition(false);
            }
        }

        /// <summary>
        /// ヘッダーボタンクリック時
        /// 表示する列を選択するダイアログを表示
        /// </summary>
        /// <param name="sender">イベントソース（Button）</param>
        /// <param name="e">イベント引数</param>
        private async void OnHeaderButtonClick(object sender, RoutedEventArgs e)
        {
            // The current state is read from the columns themselves, so the checkboxes start as
            // they are shown on screen.
            var currentFlags = GetCurrentVisibilityFlags();
            // CheckBoxListDialogに渡すCheckBoxItemのリストを作成
            List<CheckBoxItem> items = new List<CheckBoxItem>()
            {
                new CheckBoxItem(Common.GetResource("WD_NM_10"), (currentFlags & (int)ColumnVisibilityFlags.MeasurementPointSet) != 0),  // 測定点群
                new CheckBoxItem(Common.GetResource("WD_NM_11"), (currentFlags & (int)ColumnVisibilityFlags.MeasurementPoint) != 0),  // 測定点
                new CheckBoxItem(Common.GetResource("WD_NM_15"), (currentFlags & (int)ColumnVisibilityFlags.MeasurementResult) != 0),  // 測定結果
                new CheckBoxItem(Common.GetResource("WD_NM_44"), (currentFlags & (int)ColumnVisibilityFlags.Measurement) != 0),  // 判定
                new CheckBoxItem(Common.GetResource("WD_NM_56"), (currentFlags & (int)ColumnVisibilityFlags.ReMeasurement) != 0),  // 再測定
                new CheckBoxItem(Common.GetResource("WD_NM_12"), (currentFlags & (int)ColumnVisibilityFlags.StandardValue1) != 0), //基準値１
                new CheckBoxItem(Common.GetResource("WD_NM_13"), (currentFlags & (int)ColumnVisibilityFlags.StandardValue2) != 0), //基準値２
                new CheckBoxItem(Common.GetResource("WD_NM_17"), (currentFlags & (int)ColumnVisibilityFlags.InspectionDate) != 0),  // 検査日
                new CheckBoxItem(Common.GetResource("WD_NM_43"), (currentFlags & (int)ColumnVisibilityFlags.Measurer) != 0),  // 測定者
                new CheckBoxItem(Common.GetResource("WD_NM_07"), (currentFlags & (int)ColumnVisibilityFlags.Department) != 0),  // 管理部課コード
                new CheckBoxItem(Common.GetResource("WD_NM_60"), (currentFlags & (int)ColumnVisibilityFlags.SerialNo) != 0),  // 機器No.
                new CheckBoxItem(Common.GetResource("WD_NM_70"), (currentFlags & (int)ColumnVisibilityFlags.PlanName) != 0), //測定点検査要領書名
                new CheckBoxItem(Common.GetResource("WD_NM_69"), (currentFlags & (int)ColumnVisibilityFlags.Tag) != 0)  // タグ
            };

            // The order of the items must match the indexes 0 to 12 read back below. Inserting or
            // reordering an item without changing both places maps checkboxes to the wrong
            // columns.
            var dialog = new CheckBoxListDialog("表示する列を選択してください", items);

            // The dialog is centred on its owner only when the page is hosted in a window.
            // Otherwise WPF's default placement is used.
            var window = Window.GetWindow(this);
            if (window != null)
            {
                dialog.Owner = window;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            bool? result = dialog.ShowDialog();

            // Only an explicit true applies changes. False or null leaves the columns and the
            // stored setting as they are.
            if (result == true)
            {
                // The mask is rebuilt from the checkboxes. For example, checking only the first
                // item and the last gives 1 | 4096 = 4097, so only the point-set and tag columns
                // stay visible.
                int newFlags = 0;
                newFlags |= dialog.Items[0].IsChecked ? (int)ColumnVisibilityFlags.MeasurementPointSet : 0;
                newFlags |= dialog.Items[1].IsChecked ? (int)ColumnVisibilityFlags.MeasurementPoint : 0;
                newFlags |= dialog.Items[2].IsChecked ? (int)ColumnVisibilityFlags.MeasurementResult : 0;
                newFlags |= dialog.Items[3].IsChecked ? (int)ColumnVisibilityFlags.Measurement : 0;
                newFlags |= dialog.Items[4].IsChecked ? (int)ColumnVisibilityFlags.ReMeasurement : 0;
                newFlags |= dialog.Items[5].IsChecked ? (int)ColumnVisibilityFlags.StandardValue1 : 0;
                newFlags |= dialog.Items[6].IsChecked ? (int)ColumnVisibilityFlags.StandardValue2 : 0;
                newFlags |= dialog.Items[7].IsChecked ? (int)ColumnVisibilityFlags.InspectionDate : 0;
                newFlags |= dialog.Items[8].IsChecked ? (int)ColumnVisibilityFlags.Measurer : 0;
                newFlags |= dialog.Items[9].IsChecked ? (int)ColumnVisibilityFlags.Department : 0;
                newFlags |= dialog.Items[10].IsChecked ? (int)ColumnVisibilityFlags.SerialNo : 0;
                newFlags |= dialog.Items[11].IsChecked ? (int)ColumnVisibilityFlags.PlanName : 0;
                newFlags |= dialog.Items[12].IsChecked ? (int)ColumnVisibilityFlags.Tag : 0;

                // Applying before saving is required, because SaveColumnVisibilitySettings writes
                // mColumnVisibilityFlags, which ApplyVisibilityFromFlags has just set.
                ApplyVisibilityFromFlags(newFlags);

                SaveColumnVisibilitySettings();

                // The forced layout pass and the wait at Render priority let TagColumn.ActualWidth
                // reflect the new column set before the tags are trimmed against it.
                dataGridAllData.UpdateLayout();
                await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render);
                UpdateTagColumnDisplay(); // タグの表示更新
            }
        }

        /// <summary>
        /// DataGridの現在の列表示状態からフラグを取得するヘルパーメソッド
        /// </summary>
        /// <returns>列表示状態のフラグ</returns>
        private int GetCurrentVisibilityFlags()
        {
            // A column counts as shown only when it is Visible. Hidden and Collapsed both leave
            // its bit clear.
            int flags = 0;
            if (InspectionPointSetColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.MeasurementPointSet;
            if (InspectionPointColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.MeasurementPoint;
            if (MeasurementValueColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.MeasurementResult;
            if (JudgmentColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.Measurement;
            if (ReMeasurementValueColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.ReMeasurement;
            if (ReferenceValue1Column.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.StandardValue1;
            if (ReferenceValue2Column.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.StandardValue2;
            if (InspectionDateColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.InspectionDate;
            if (MeasurerColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.Measurer;
            if (DepartmentColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.Department;
            if (SerialNoColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.SerialNo;
            if (PlanNameColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.PlanName;
            if (TagColumn.Visibility == Visibility.Visible) flags |= (int)ColumnVisibilityFlags.Tag;
            return flags;
        }

        /// <summary>
        /// フラグからDataGridの列表示状態を変更するヘルパーメソッド
        /// </summary>
        /// <param name="flags">列表示状態のフラグ</param>
        private void ApplyVisibilityFromFlags(int flags)
        {
            // A cleared bit collapses the column, so it takes no width and the other columns can
            // use the space.
            InspectionPointSetColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.MeasurementPointSet) != 0) ? Visibility.Visible : Visibility.Collapsed;
            InspectionPointColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.MeasurementPoint) != 0) ? Visibility.Visible : Visibility.Collapsed;
            MeasurementValueColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.MeasurementResult) != 0) ? Visibility.Visible : Visibility.Collapsed;
            JudgmentColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.Measurement) != 0) ? Visibility.Visible : Visibility.Collapsed;
            ReMeasurementValueColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.ReMeasurement) != 0) ? Visibility.Visible : Visibility.Collapsed;
            ReferenceValue1Column.Visibility = ((flags & (int)ColumnVisibilityFlags.StandardValue1) != 0) ? Visibility.Visible : Visibility.Collapsed;
            ReferenceValue2Column.Visibility = ((flags & (int)ColumnVisibilityFlags.StandardValue2) != 0) ? Visibility.Visible : Visibility.Collapsed;
            InspectionDateColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.InspectionDate) != 0) ? Visibility.Visible : Visibility.Collapsed;
            MeasurerColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.Measurer) != 0) ? Visibility.Visible : Visibility.Collapsed;
            DepartmentColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.Department) != 0) ? Visibility.Visible : Visibility.Collapsed;
            SerialNoColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.SerialNo) != 0) ? Visibility.Visible : Visibility.Collapsed;
            PlanNameColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.PlanName) != 0) ? Visibility.Visible : Visibility.Collapsed;
            TagColumn.Visibility = ((flags & (int)ColumnVisibilityFlags.Tag) != 0) ? Visibility.Visible : Visibility.Collapsed;
            // The stored value is the given mask exactly as passed in, including any bits above
            // bit 12 that no column reads.
            mColumnVisibilityFlags = flags;
        }

        /// <summary>
        /// 列表示設定を保存するメソッド
        /// </summary>
        private void SaveColumnVisibilitySettings()
        {
            try
            {
                // A failure while saving is swallowed, so the columns stay as chosen for this
                // session but may not be restored next time.
                AppPreferences.SaveShowAnalysisAlldata(mColumnVisibilityFlags);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 列表示設定を読み込むメソッド
        /// </summary>
        public void LoadColumnVisibilitySettings()
        {
            try
            {
                // When the stored value equals NO_SHOW_ANALYSIS_ALLDATA, all 13 columns are shown
                // instead of applying that value as a mask.
                int loadedFlags = AppPreferences.GetShowAnalysisAlldata();
                if (loadedFlags == AppPreferences.NO_SHOW_ANALYSIS_ALLDATA)
                {
                    loadedFlags = (int)ColumnVisibilityFlags.All;
                }
                ApplyVisibilityFromFlags(loadedFlags);
            }
            catch (Exception)
            {
                // Any failure while reading falls back to showing every column, so the grid is
                // never left with an unset mask.
                int defaultFlags = (int)ColumnVisibilityFlags.All;
                ApplyVisibilityFromFlags(defaultFlags);
            }
        }

        #region common

        /// <summary>
        /// 共通処理: 検索条件取得
        /// </summary>
        /// <returns></returns>
        public AnalysisSearchCondition GetAnalysisSearchCondition()
        {
            // Returns the live object, not a copy, so changes made by a caller affect the next
            // search.
            return mCondition;
        }

        /// <summary>
        /// 共通処理: 条件表示
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<string> GetShowSearchCondition()
        {
            // May be the collection passed to the constructor or one built by
            // DisplaySearchCondition, depending on whether the page has loaded yet.
            return mShowSearchCondition;
        }
        #endregion common

        /// <summary>
        /// 検索条件を作って、データを検索するメソッド
        /// </summary>
        private void DisplayMeasurementData()
        {
            //初期化する
            if (mDisplayMeasureDataList.Count > 0)
            {
                mDisplayMeasureDataList.Clear();
            }
            //条件生成してそれをもとにデータを取得します
            string condition = mAnalysisController.CreateAnalysisSearchCondition(mCondition);
            // The generated condition string is logged before it is used in the query.
            Common.Log(condition);
            mDisplayMeasureDataList = mAnalysisController.GetMeasurementData(condition, false);
            // Tag filtering is applied in memory to the result of the query, using the same
            // mCondition.
            mDisplayMeasureDataList = mAnalysisController.GetMeasurementDataByTagCondition(mDisplayMeasureDataList, mCondition);

            // With no matches, the grid is hidden but DataSource is not cleared, so rows from an
            // earlier search stay there out of view.
            if (mDisplayMeasureDataList.Count > 0)
            {
                CreateShowData();
                dataGridAllData.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden, unlike Collapsed, keeps the grid's layout space.
                dataGridAllData.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 検索条件を画面表示するメソッド
        /// </summary>
        /// <param name="isInit">初期表示かどうか</param>
        private void DisplaySearchCondition(bool isInit)
        {
            // The controller builds the display strings from the condition and the isInit flag.
            // The list box is then bound to the new collection.
            mShowSearchCondition = mAnalysisController.DisplayCondition(mCondition, isInit);
            listBoxChangeConditions.ItemsSource = mShowSearchCondition;
        }

        /// <summary>
        /// 表示用ビューモデル作るメソッド
        /// </summary>
        private void CreateShowData()
        {
            MeasurementPointController controller = new MeasurementPointController();
            // The rows are rebuilt from scratch on every search, so each search shows only its own
            // records.
            if (mViewModel.DataSource.Count > 0)
            {
                mViewModel.DataSource.Clear();
            }

            mUserController.GetLoginUserInformation();

            foreach (MeasurementData measureData in mDisplayMeasureDataList)
            {
                ViewAnalysisAllData viewMeasureData = new ViewAnalysisAllData();

                viewMeasureData.Point = measureData.Point;
                viewMeasureData.Set = measureData.Set;
                // The displayed value is the raw value passed through UtilMeasurement.GetViewRLU,
                // while the raw record keeps the original.
                viewMeasureData.Value = UtilMeasurement.GetViewRLU(measureData.Value);
                viewMeasureData.RefValue1 = measureData.RefValue1;
                viewMeasureData.RefValue2 = measureData.RefValue2;
                //表示用は計測端末のタイムゾーンで表示する
                var datetime = UtilDate.ConvertToLocalTimeFromUtcTime(measureData.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);
                viewMeasureData.MeasureDate = datetime;
                viewMeasureData.Measurer = measureData.Measurer;
                // The Department column is filled from GetMeasureDataUserID using the record's
                // UserSeq, not from a department field of the record.
                viewMeasureData.Department = mAnalysisController.GetMeasureDataUserID(measureData.UserSeq);
                viewMeasureData.ResultIcon = mAnalysisController.GetResultPhoto(measureData.Result);
                viewMeasureData.Result = mAnalysisController.GetResultString(measureData.Result);
                viewMeasureData.RowId = measureData.RowID;
                viewMeasureData.SerialNo = measureData.SerialNo;
                viewMeasureData.Plan = measureData.CourseName;
                // タグを制限付きで取得
                viewMeasureData.Tag = GetDisplayableTags(mAnalysisController.GetTagList(measureData.SubInformation));
                // Hidden, rather than Collapsed, keeps the re-measurement cell's space when the
                // icon is absent.
                if (mDataController.IsRemeasure(measureData))
                {
                    viewMeasureData.VisibilityReMeasure = Visibility.Visible;
                }
                else
                {
                    viewMeasureData.VisibilityReMeasure = Visibility.Hidden;
                }
                mViewModel.DataSource.Add(viewMeasureData);
            }
        }

        /// <summary>
        /// データグリッドを測定点生データ詳細を表示するメソッド
        /// </summary>
        private void DisplayMeasurementDataInformation()
        {
            // SelectedIndex is -1 when no row is selected, and then nothing opens.
            if (dataGridAllData.SelectedIndex == -1)
            {
                return;
            }
            // The row comes from CurrentItem, and a null or foreign item is ignored.
            ViewAnalysisAllData viewModel = dataGridAllData.CurrentItem as ViewAnalysisAllData;
            if (viewModel != null)
            {
                int selectdata = viewModel.RowId;
                // The row's RowId finds the raw record. If no record matches, Find returns null
                // and null is passed to the window.
                var measureDetailWindow = new MeasurementDataDetailWindow(mDisplayMeasureDataList.Find(item => item.RowID == selectdata));

                //ウィンドウ表示
                try
                {
                    measureDetailWindow.ShowDialog();
                }
                catch (Exception error)
                {
                    Common.Log(error.ToString());
                }
                // After the detail window closes, the nearest ancestor AnalysisPage is refreshed,
                // or a DataListPage if there is none. When neither is found, nothing is refreshed.
                var analysisPage = Common.FindAncestor<AnalysisPage>(this);
                var dataListPage = Common.FindAncestor<DataListPage>(this);
                if (analysisPage != null)
                {
                    analysisPage.Update();
                }
                else if (dataListPage != null)
                {
                    dataListPage.Update();
                }
            }
        }
        /// <summary>
        /// タグ列の幅に応じて表示できるタグを制限するメソッド
        /// </summary>
        /// <param name="tags">タグのリスト</param>
        /// <returns>制限されたタグのリスト</returns>
        private System.Collections.Generic.List<string> GetDisplayableTags(System.Collections.Generic.List<string> tags)
        {
            // Example with a width of 200: "abc" is estimated at 55 and 0+55+20 ≤ 200, so it is
            // added and used becomes 55. "defghi" is 85 and 55+85+20 = 160 ≤ 200, so used becomes
            // 140. "xy" is 45 and 140+45+20 = 205 > 200, so the ellipsis is added and the loop
            // stops.
            double columnWidth = TagColumn.ActualWidth; // タグ列の幅
            List<string> displayableTags = new List<string>();
            double usedWidth = 0;

            foreach (var tag in tags)
            {
                double tagWidth = EstimateTagWidth(tag); // 各タグの推定幅
                // The 20 of padding is added only to the test and never to usedWidth. An empty tag
                // list returns an empty list.
                if (usedWidth + tagWidth + 20 <= columnWidth) // パディングを考慮
                {
                    displayableTags.Add(tag);
                    usedWidth += tagWidth;
                }
                else
                {
                    // At most one ellipsis is added, and every tag after the first one that does
                    // not fit is dropped.
                    displayableTags.Add(Common.ELLIPSIS_TAG); // 表示しきれない場合は「...」
                    break;
                }
            }

            return displayableTags;
        }
        /// <summary>
        /// タグの推定幅を計算するヘルパーメソッド
        /// </summary>
        /// <param name="text">タグのテキスト</param>
        /// <returns>推定幅</returns>
        private double EstimateTagWidth(string text)
        {
            double averageCharWidth = 10.0; // 1文字あたりの平均幅
            double paddingAndBorder = 25.0; // パディングと枠線の合計
            // A rough estimate that ignores the font: 10 per character plus 25. For example, "abc"
            // gives 3 × 10 + 25 = 55.
            return text.Length * averageCharWidth + paddingAndBorder;
        }

        /// <summary>
        /// タグの表示を更新するメソッド
        /// </summary>
        private void UpdateTagColumnDisplay()
        {
            // Re-trims each row's tags against the new column width, starting from the raw record
            // with the same RowID. Rows without a matching record keep their old tags.
            foreach (var item in mViewModel.DataSource)
            {
                var measureData = mDisplayMeasureDataList.Find(d => d.RowID == item.RowId);
                if (measureData != null)
                {
                    // 制限付きタグを設定
                    item.Tag = GetDisplayableTags(mAnalysisController.GetTagList(measureData.SubInformation));
                }
            }
        }

        /// <summary>
        /// 左上アイコンのマウスアップイベント
        /// CSVファイル出力を実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imageCSV_MouseUp(object sender, MouseButtonEventArgs e)
        {
            WriteCSVFile();
        }

        /// <summary>
        /// CSVファイルを出力
        /// </summary>
        private async void WriteCSVFile()
        {
            // With no records, an error is shown and no export starts.
            if (mDisplayMeasureDataList.Count > 0)
            {
                try
                {
                    // The processor fills the {0} in the file name format. MeasurementDataMapping
                    // sets the CSV columns from the raw records, not from the visible grid
                    // columns.
                    var result = await CsvFileProcessor.ExecuteExportAsync(
                        fileNameFormat: "mes_data_csv_{0}",
                        records: mDisplayMeasureDataList,
                        mappingType: typeof(MeasurementDataMapping)
                    );

                    // A false result returns without any message, and success is announced only
                    // after a true result.
                    if (!result)
                    {
                        return;
                    }

                    Common.ShowInformation(Common.GetResource("WD_INFO_08"), "");
                }
                catch (Exception error)
                {
                    // Any exception during export is logged with the prefix and reported with a
                    // generic error message.
                    Common.Log("書き込み失敗：" + error.ToString());
                    Common.ShowError(Common.GetResource("WD_ERR_18"));
                }
            }
            else
            {
                Common.ShowError(Common.GetResource("WD_ERR_30"));
            }
        }

        /// <summary>
        /// 左上アイコンのマウスアップイベント
        /// プリント画面へ遷移
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imagePrintLeft_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The preview receives the same raw records and the current column mask. It opens even
            // when the record list is empty.
            var printPreviewWindow = new PrintPreviewWindow(mDisplayMeasureDataList, mColumnVisibilityFlags);
            printPreviewWindow.ShowDialog();
        }
    }
}

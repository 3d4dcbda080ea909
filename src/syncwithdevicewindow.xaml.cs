/*
 * Shows measurement records read from a device in a DataGrid and lets the user assign a
 * measurement group, point, measurer, tags, a Biko note and a delete flag to each row before
 * saving the list. The constructor builds lookup lists from the controllers and a per-row flag
 * list that runs parallel to the data list. Window_Loaded then turns each MeasurementData into a
 * ViewMeasurementList row. Row editors write straight back into mDisplayMeasureDataList by row
 * index, and when the edited row is one of two or more checked rows, the same change is copied to
 * every checked row. Saving runs on a background task, and OnDatabaseSynchronizeFinished closes
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LumitesterSC;
using System.Windows.Media.Animation;

namespace LumitesterSC
{
    /// <summary>
    /// SyncWithDeviceWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SyncWithDeviceWindow : Window, MeasurementDataController.MeasurementDataControllerDelegate, SettingController.SettingControllerDelegate, TagSettingsWindow.TagSettingsWindowDelegate
    {
        /// <summary>
        /// These values are stored into MeasurementData.DeleteFlg by UpdateDeleteFlgForRows; any
        /// value other than DELETE_CHECK_OFF shows the row's delete box as checked.
        /// </summary>
        private const int DELETE_CHECK_OFF = 0;
        private const int DELETE_CHECK_ON = 1;
        /// <summary>
        /// These are combo box selection indexes: -1 means nothing is selected, as WPF
        /// SelectedIndex uses it, and 0 selects the only entry of the one-item lists built for
        /// standard and plan rows.
        /// </summary>
        private const int LIST_NOT_SELECTED = -1;
        private const int LIST_FIRST_SELECTED = 0;

        /// <summary>
        /// The row kind is derived from StateFlag2 in DisplaySyncDeviceData; its numeric value is
        /// stored in ViewMeasurementList.MeasureType and compared against it when a group is
        /// bulk-edited.
        /// </summary>
        enum MeasureType
        {
            NORMAL = 0,
            STANDARD = 1,
            PLAN = 2
        }

        /// <summary>
        /// Copy of the isSync constructor argument; mIsSync below holds the same value.
        /// </summary>
        private bool mIsDataSync = false;

        /// <summary>
        /// Device records in grid order: index i here, in mViewModel.DataSource and in
        /// mExistsMeasurementPointList all refer to the same row. Every editor writes its changes
        /// into these objects, and SaveDisplayData passes them to the controller.
        /// </summary>
        private List<MeasurementData> mDisplayMeasureDataList = null;

        /// <summary>
        /// One-based default group for rows that arrive without a Set: 0 means none, and n selects
        /// key n-1 of mPointSetDictionary. It only takes effect if set before the window loads,
        /// because it is read while the rows are built.
        /// </summary>
        public int SetIndex
        {
            set { mSetIndex = value; }
            get { return mSetIndex; }
        }

        private int mSetIndex = 0;

        /// <summary>
        /// Selected measurer index used for rows whose Measurer is empty; it is read only when
        /// DisplaySyncDeviceData builds the rows.
        /// </summary>
        public int MeasurerIndex
        {
            set { mMeasurerIndex = value; }
            get { return mMeasurerIndex; }
        }

        private int mMeasurerIndex = 0;

        //測定ポイントリスト
        private List<string> mSetList = null;
        private List<string> mPointList = null;
        //測定者リスト
        private List<string> mDisplayMeasurerList = new List<string>();
        //測定ポイント選択状態リスト
        private Dictionary<string, List<string>> mPointSetDictionary = null;

        //Controller
        private MeasurementDataController mDataController = null;
        private MeasurementPointController mPointController = null;
        private MeasurerController mMeasurerController = null;

        /// <summary>
        /// User key for the group, point and bulk-guide preference lookups; it is read once in the
        /// constructor, before any list is built.
        /// </summary>
        private int mLoginUserSeq = 0;

        /// <summary>
        /// Grid source; DataSource rows are appended in DisplaySyncDeviceData, and the grid's
        /// DataContext is set only after all of them are added.
        /// </summary>
        private VMSyncMeasurementList mViewModel = null;
        private SettingController mSettingController = null;
        /// <summary>
        /// Progress dialog opened by buttonAssign_Click and closed by
        /// OnDatabaseSynchronizeFinished; it stays null until the first save.
        /// </summary>
        private ProcessingWindow mProcessingWindow = null;
        /// <summary>
        /// True while the bulk-setting guide should still be offered to this user; it is cleared
        /// when the user opts out in the guide dialog.
        /// </summary>
        private bool mIsShowBulkSetting = false;
        /// <summary>
        /// Set during CheckBox_AllSelect_Checked so that checkBoxData_Checked ignores the per-row
        /// events and the guide opens only once.
        /// </summary>
        private bool mIsSelectingAll = false;

        /// <summary>
        /// The order matters: the group dictionary and the measurer list must exist before
        /// Window_Loaded builds rows, because every row copies the dictionary keys and shares the
        /// measurer list instance. mExistsMeasurementPointList is filled last, with one entry per
        /// dataList item.
        /// </summary>
        public SyncWithDeviceWindow(bool isSync, List<MeasurementData> dataList)
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.mSettingController = SettingController.SharedManager();
            // Registers this window as the setting controller's delegate; buttonAssign_Click calls
            // ResetDelegate before it finishes synchronization.
            this.mSettingController.mDelegate = this;
            this.mSetList = new List<string>();
            this.mPointList = new List<string>();
            this.mPointSetDictionary = new Dictionary<string, List<string>>();

            this.mDataController = new MeasurementDataController();
            this.mDataController.Delegate = this;
            this.mPointController = new MeasurementPointController();
            this.mMeasurerController = new MeasurerController();
            this.mViewModel = new VMSyncMeasurementList();
            this.mIsSync = isSync;
            this.mDisplayMeasureDataList = dataList;
            this.mExistsMeasurementPointList = new List<bool>();
            this.mLoginUserSeq = AppPreferences.GetLoginUserSeq();

            // Read once here; tells whether the bulk-setting guide still needs to be shown for
            // this user.
            mIsShowBulkSetting = AppPreferences.NeedShowSyncBulkSettingGuide(mLoginUserSeq);

            CreateSetPointDialogList();
            CreateMeasurerDialogList();

            mIsDataSync = isSync;
            // Only sync mode changes the title; otherwise the title from the XAML stays.
            if (isSync)
            {
                this.labelTitle.Content = Common.GetResource("WD_h7_17");
            }

            CreateExistsMeasurementPoint(dataList);
        }

        /// <summary>
        /// Decides, for each record, whether it already carries a complete group and point. The
        /// flag is true only for plan or regular records whose Set and Point are both non-empty;
        /// records with neither flag always get false. SelectSet and SelectPoint use this flag to
        /// decide whether the stored point is kept or chosen again.
        /// </summary>
        private void CreateExistsMeasurementPoint(List<MeasurementData> dataList)
        {
            foreach (var item in dataList)
            {
                bool isExistsPoint = false;
                // The PLAN bit is tested first, so a record with both the PLAN and REGULAR bits
                // follows the plan branch; DisplaySyncDeviceData uses the same precedence.
                if ((item.StateFlag2 & (int)MeasurementData.MeasurementDataStateFlag2.PLAN_TYPE) != 0)
                {
                    if (!String.IsNullOrEmpty(item.Set) && !string.IsNullOrEmpty(item.Point))
                    {
                        isExistsPoint = true;
                    }
                    else
                    {
                        isExistsPoint = false;
                    }
                }
                else if ((item.StateFlag2 & (int)MeasurementData.MeasurementDataStateFlag2.REGULAR_TYPE) == 0)
                {
                    isExistsPoint = false;
                }
                else
                {
                    if (!String.IsNullOrEmpty(item.Set) && !string.IsNullOrEmpty(item.Point))
                    {
                        isExistsPoint = true;
                    }
                    else
                    {
                        isExistsPoint = false;
                    }
                }
                // Flags are appended in the same order as dataList, which keeps the list
                // index-aligned with mDisplayMeasureDataList.
                this.mExistsMeasurementPointList.Add(isExistsPoint);
            }
        }

        /// <summary>
        /// Windowがロードされた時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows are built when the window loads, once the XAML grid exists.
            DisplaySyncDeviceData();
        }

        /// <summary>
        /// コンボボックス（測定グループ）の値が変更された時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxPointSet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string comboBoxPointSetName = "comboBoxSet";
            string comboBoxPointName = "comboBoxPoint";

            if (sender is not ComboBox comboBox)
            {
                return;
            }

            string selectedPointSet = comboBox.SelectedItem as string;
            // Null selections are ignored, so clearing a combo box does not propagate to other
            // rows.
            if (selectedPointSet is null)
            {
                return;
            }

            var isSelectedChecks = mViewModel.DataSource.Select((item, index) => new { Item = item, Index = index }).Where(x => x.Item.IsSelected).ToList(); ;

            DataGridRow dataGridRow = FindVisualParent<DataGridRow>(comboBox);
            if (dataGridRow is null)
            {
                return;
            }

            // The container index is used for both DataSource and mDisplayMeasureDataList, which
            // relies on the grid showing rows in DataSource order.
            int index1 = dataGridSyncDevice.ItemContainerGenerator.IndexFromContainer(dataGridRow);
            var checkState = mViewModel.DataSource[index1].IsSelected;

            //チェックされている行が1つ or 2つ以上でもコンボボックスを選択した行が0でチェック済みではない
            List<int> targetRowIndexes;
            // This bulk rule is shared by all row editors. When the edited row is checked and at
            // least two rows are checked, the change goes to every checked row; otherwise it goes
            // only to the edited row. Example: with rows 0, 2 and 5 checked, a change in row 2
            // targets rows 0, 2 and 5, and a change in unchecked row 3 targets row 3 only. With
            // just row 2 checked, the target is row 2 alone.
            if (isSelectedChecks.Count >= 2 && checkState)
            {
                targetRowIndexes = isSelectedChecks.Select(x => x.Index).ToList();
            }
            else
            {
                targetRowIndexes = new List<int> { index1 };
            }
            UpdatePointSetForRows(targetRowIndexes, selectedPointSet, comboBoxPointSetName, comboBoxPointName);
        }

        /// <summary>
        /// Applies a chosen group to each target row through SelectSet.
        /// </summary>
        private void UpdatePointSetForRows(List<int> indexes, string selectedPointSet, string comboBoxPointSetName, string comboBoxPointName)
        { 
            foreach (var index in indexes)
            {
                bool isExistsMeasurePointSet = mPointSetDictionary.Keys.Contains(mDisplayMeasureDataList[index].Set);
                // Standard and plan rows whose current Set is already a known group are left
                // unchanged. Normal rows, and rows with an unknown or empty Set, take the new
                // group.
                if (mViewModel.DataSource[index].MeasureType != (int)MeasureType.NORMAL && isExistsMeasurePointSet)
                {
                    continue;
                }

                // ContainerFromIndex returns null for rows whose container has not been generated,
                // for example rows the grid has virtualized out of view. Such rows are skipped,
                // and their records are not changed.
                var currentRow = (DataGridRow)dataGridSyncDevice.ItemContainerGenerator.ContainerFromIndex(index);
                if (currentRow is null)
                {
                    continue;
                }

                var currentSetComboBox = this.FindVisualChildByName<ComboBox>(currentRow, comboBoxPointSetName);
                var currentPointComboBox = this.FindVisualChildByName<ComboBox>(currentRow, comboBoxPointName);

                if (currentSetComboBox is null || currentPointComboBox is null)
                {
                    continue;
                }

                // The handler is detached while SelectSet assigns SelectedItem, because that
                // assignment raises SelectionChanged and would otherwise rerun the bulk logic for
                // each target row.
                currentSetComboBox.SelectionChanged -= comboBoxPointSet_SelectionChanged;
                this.SelectSet(index, currentSetComboBox, currentPointComboBox, selectedPointSet);
                currentSetComboBox.SelectionChanged += comboBoxPointSet_SelectionChanged; 
            }
        }


        /// <summary>
        /// コンボボックス（測定ポイント）の値が変更された時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxMeasurementPoint_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string comboBoxPointSetName = "comboBoxSet";
            string comboBoxPointName = "comboBoxPoint";

            if (sender is not ComboBox comboBox)
            {
                return;
            }

            string selectedPoint = comboBox.SelectedItem as string;
            // SelectSet clears the point combo box with SelectedIndex = -1 while this handler is
            // attached; the resulting null SelectedItem ends the handler here.
            if (selectedPoint is null)
            {
                return;
            }

            var isSelectedChecks = mViewModel.DataSource.Select((item, index) => new { Item = item, Index = index }).Where(x => x.Item.IsSelected).ToList();

            DataGridRow dataGridRow = FindVisualParent<DataGridRow>(comboBox);
            if (dataGridRow is null)
            {
                return;
            }

            int index1 = dataGridSyncDevice.ItemContainerGenerator.IndexFromContainer(dataGridRow);
            var checkState = mViewModel.DataSource[index1].IsSelected;

            //チェックされている行が1つ or 2つ以上でもコンボボックスを選択した行が0でチェック済みではない
            List<int> targetRowIndexes;
            if (isSelectedChecks.Count >= 2 && checkState)
            {
                targetRowIndexes = isSelectedChecks.Select(x => x.Index).ToList();
            }
            else
            {
                targetRowIndexes = new List<int> { index1 };
            }
            UpdatePointForRows(targetRowIndexes, selectedPoint, comboBoxPointSetName, comboBoxPointName);
        }

        /// <summary>
        /// Applies a chosen point to each target row through SelectPoint; unlike
        /// UpdatePointSetForRows, it does not skip rows by type.
        /// </summary>
        private void UpdatePointForRows(List<int> indexes, string selectedPoint, string comboBoxPointSetName, string comboBoxPointName)
        {
            foreach (var index in indexes)
            {
                bool isExistsMeasureType = mPointSetDictionary.Keys.Contains(this.mDisplayMeasureDataList[index].Set);
                var currentRow = (DataGridRow)dataGridSyncDevice.ItemContainerGenerator.ContainerFromIndex(index);
                if (currentRow is null)
                {
                    continue;
                }

                var currentSetComboBox = this.FindVisualChildByName<ComboBox>(currentRow, comboBoxPointSetName);
                var currentPointComboBox = this.FindVisualChildByName<ComboBox>(currentRow, comboBoxPointName);

                if (currentSetComboBox is null || currentPointComboBox is null)
                {
                    continue;
                }

                // Detached during SelectPoint for the same re-entry reason as in
                // UpdatePointSetForRows.
                currentPointComboBox.SelectionChanged -= comboBoxMeasurementPoint_SelectionChanged;
                SelectPoint(index, currentSetComboBox, currentPointComboBox, selectedPoint);
                currentPointComboBox.SelectionChanged += comboBoxMeasurementPoint_SelectionChanged;
            }
        }

        /// <summary>
        /// コンボボックス（測定者）値が変更された時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxMeasurer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string comboBoxName = "comboBoxMeasurer";

            if (sender is not ComboBox comboBox)
            {
                return;
            }

            var selectedMeasurer = comboBox.SelectedItem as string;
            if (selectedMeasurer is null)
            {
                return;
            }

            var isSelectedChecks = mViewModel.DataSource.Select((item, index) => new { Item = item, Index = index }).Where(x => x.Item.IsSelected).ToList();

            DataGridRow dataGridRow = FindVisualParent<DataGridRow>(comboBox);
            if (dataGridRow is null) 
            {
                return;
            }

            int index1 = dataGridSyncDevice.ItemContainerGenerator.IndexFromContainer(dataGridRow);
            var checkState = mViewModel.DataSource[index1].IsSelected;
            
            //チェックされている行が1つ or 2つ以上でもコンボボックスを選択した行が0でチェック済みではない
            List<int> targetRowIndexes;
            if (isSelectedChecks.Count >= 2 && checkState)
            {
                targetRowIndexes = isSelectedChecks.Select(x => x.Index).ToList();
            }
            else
            {
                targetRowIndexes = new List<int> { index1 };
            }
            UpdateMeasurerForRows(targetRowIndexes, selectedMeasurer, comboBoxName);
        }

        /// <summary>
        /// Unlike group and point, the measurer is written to every generated target row, with no
        /// type check.
        /// </summary>
        private void UpdateMeasurerForRows(List<int> indexes, string selectedMeasurer, string comboBoxName)
        {
            foreach (var index in indexes)
            {
                var currentRow = (DataGridRow)dataGridSyncDevice.ItemContainerGenerator.ContainerFromIndex(index);
                if (currentRow is null)
                {
                    continue;
                }

                var comboBoxMeasurer = this.FindVisualChildByName<ComboBox>(currentRow, comboBoxName);
                if (comboBoxMeasurer is null)
                {
                    continue;
                }

                // Detached so that the SelectedItem assignment in SelectMeasurer does not run the
                // bulk logic again.
                comboBoxMeasurer.SelectionChanged -= comboBoxMeasurer_SelectionChanged;
                SelectMeasurer(index, comboBoxMeasurer, selectedMeasurer);
                comboBoxMeasurer.SelectionChanged += comboBoxMeasurer_SelectionChanged;
            }
        }

        /// <summary>
        /// 登録ボタンがクリックされた時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAssign_Click(object sender, RoutedEventArgs e)
        {
            //登録前の確認メッセージを表示
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_32")))
            {
                // Detaches this window from the setting controller before asking it to finish
                // synchronization.
                mSettingController.ResetDelegate();

                mSettingController.ReqDataSynchronizationFinish();

                // Dispatcher.Invoke runs the block on the window's thread and returns after it
                // finishes, so the page is disabled and the progress dialog shown before
                // SaveDisplayData starts.
                this.Dispatcher.Invoke
                (
                    () =>
                    {
                        Common.SetPageEnable(this, false);
                        //処理中ダイアログの表示
                        mProcessingWindow = null;
                        mProcessingWindow = new ProcessingWindow();
                        mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
                        this.IsEnabled = false;
                    }
                );

                //画面表示データ保存
                SaveDisplayData();
            }

        }

        /// <summary>
        /// 閉じるボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes only after the user confirms; this handler starts no save.
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_25")))
            {
                this.Close();
            }
        }

        private void buttonSettingTag_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button is null)
            {
                return;
            }

            var rowData = button.DataContext; // Item にバインドしたデータ
            // The row index is found by item lookup and kept in mSelectedIndexTag, because the tag
            // window reports back through OnTagSelectionCompleted without a row reference.
            var row = DataGridRow.GetRowContainingElement(button);
            var rowIndex = dataGridSyncDevice.Items.IndexOf(row.DataContext);
            mSelectedIndexTag = rowIndex;


            // The record object itself is passed to the dialog, which runs modally with this
            // window as its owner and delegate.
            TagSettingsWindow tagSettingsWindow = new TagSettingsWindow(mDisplayMeasureDataList[rowIndex], false);
            tagSettingsWindow.Owner = Window.GetWindow(this);
            tagSettingsWindow.Delegate = this;
            // An exception from the modal dialog is logged and not rethrown, so this window stays
            // open.
            try
            {
                tagSettingsWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Runs on focus loss rather than on each keystroke, so the note is copied once the user
        /// leaves the box; the same bulk rule as the combo-box handlers applies.
        /// </summary>
        private void textBoxBiko_LostFocus(object sender, RoutedEventArgs e)
        {
            string textBoxName = "textBoxBiko";

            if (sender is not TextBox textBox)
            {
                return;
            }
            string biko = textBox.Text;
            
            var isSelectedChecks = mViewModel.DataSource.Select((item, index) => new { Item = item, Index = index }).Where(x => x.Item.IsSelected).ToList();

            DataGridRow dataGridRow = FindVisualParent<DataGridRow>(textBox);
            if (dataGridRow is null)
            {
                return;
            }

            int index1 = dataGridSyncDevice.ItemContainerGenerator.IndexFromContainer(dataGridRow);
            var checkState = mViewModel.DataSource[index1].IsSelected;

            //チェックされている行が1つ or 2つ以上でもコンボボックスを選択した行が0でチェック済みではない
            List<int> targetRowIndexes = null;
            if (isSelectedChecks.Count >= 2 && checkState)
            {
                targetRowIndexes = isSelectedChecks.Select(x => x.Index).ToList();
            }
            else
            {
                targetRowIndexes = new List<int> { index1 };
            }
            UpdateBikoForRows(targetRowIndexes, biko, textBoxName);
        }


        /// <summary>
        /// Writes the note into each generated target row's text box and into its record.
        /// </summary>
        private void UpdateBikoForRows(List<int> indexes, string biko, string textBoxName)
        {
            foreach (var item in indexes)
            {
                var currentRow = (DataGridRow)dataGridSyncDevice.ItemContainerGenerator.ContainerFromIndex(item);
                if (currentRow is null)
                {
                    continue;
                }

                var textBoxBiko = this.FindVisualChildByName<TextBox>(currentRow, textBoxName);
                textBoxBiko.Text = biko;
                mDisplayMeasureDataList[item].Biko = biko;
            }
        }
        /// <summary>
        /// Row index of the most recent tag button press; OnTagSelectionCompleted treats it as the
        /// edited row.
        /// </summary>
        private int mSelectedIndexTag;
        
        /// <summary>
        /// Checking a row's delete box sets DeleteFlg to DELETE_CHECK_ON on that row or, under the
        /// bulk rule, on every checked row.
        /// </summary>
        private void checkBoxDelete_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox)
            {
                return;
            }

            var isSelectedChecks = mViewModel.DataSource.Select((item, index) => new { Item = item, Index = index }).Where(x => x.Item.IsSelected).ToList();

            DataGridRow dataGridRow = FindVisualParent<DataGridRow>(checkBox);
            if (dataGridRow is null)
            {
                return;
            }

            int index = dataGridSyncDevice.ItemContainerGenerator.IndexFromContainer(dataGridRow);
            var checkState = mViewModel.DataSource[index].IsSelected;

            //チェックされている行が1つ or 2つ以上でもコンボボックスを選択した行が0でチェック済みではない
            List<int> targetRowIndexes = null;
            if (isSelectedChecks.Count >= 2 && checkState)
            {
                targetRowIndexes = isSelectedChecks.Select(x => x.Index).ToList();
            }
            else
            {
                targetRowIndexes = new List<int> { index };
            }
            this.UpdateDeleteFlgForRows(targetRowIndexes, DELETE_CHECK_ON);
        }

        /// <summary>
        /// Sets both the visible check box and the record's DeleteFlg; rows without a generated
        /// container or check box keep their previous flag.
        /// </summary>
        private void UpdateDeleteFlgForRows(List<int> indexes, int deleteFlg)
        {
            string checkBoxDelete = "checkBoxDelete";
            foreach (var index in indexes)
            {
                var currentRow = (DataGridRow)dataGridSyncDevice.ItemContainerGenerator.ContainerFromIndex(index);

                if (currentRow is null)
                {
                    continue;
                }

                var currentCheckBox = this.FindVisualChildByName<CheckBox>(currentRow, checkBoxDelete);
                if (currentCheckBox is null)
                {
                    continue;
                }

                currentCheckBox.IsChecked = deleteFlg != DELETE_CHECK_OFF;
                mDisplayMeasureDataList[index].DeleteFlg = deleteFlg;
            }
        }

        /// <summary>
        /// Mirror of checkBoxDelete_Checked that writes DELETE_CHECK_OFF.
        /// </summary>
        private void checkBoxDelete_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox)
            {
                return;
            }

            var isSelectedChecks = mViewModel.DataSource.Select((item, index) => new { Item = item, Index = index }).Where(x => x.Item.IsSelected).ToList();

            DataGridRow dataGridRow = FindVisualParent<DataGridRow>(checkBox);
            if (dataGridRow is null)
            {
                return;
            }

            int index = dataGridSyncDevice.ItemContainerGenerator.IndexFromContainer(dataGridRow);
            var checkState = mViewModel.DataSource[index].IsSelected;

            //チェックされている行が1つ or 2つ以上でもコンボボックスを選択した行が0でチェック済みではない
            List<int> targetRowIndexes = null;
            if (isSelectedChecks.Count >= 2 && checkState)
            {
                targetRowIndexes = isSelectedChecks.Select(x => x.Index).ToList();
            }
            else
            {
                targetRowIndexes = new List<int> { index };
            }
            this.UpdateDeleteFlgForRows(targetRowIndexes, DELETE_CHECK_OFF);
        }

        /// <summary>
        /// 端末から取得した測定データを表示する
        /// </summary>
        private void DisplaySyncDeviceData()
        {

            // Builds one ViewMeasurementList per record in list order, so DataSource index i
            // matches record i.
            for (int index = 0; index < mDisplayMeasureDataList.Count; index++)
            {
                MeasurementData deviceDataEntity = mDisplayMeasureDataList[index];

                ViewMeasurementList showData = new ViewMeasurementList();

                // The type is derived from StateFlag2: the PLAN bit gives PLAN; otherwise a
                // missing REGULAR bit gives NORMAL; otherwise the row is STANDARD.
                int measureType = 0;
                if ((deviceDataEntity.StateFlag2 & (int)MeasurementData.MeasurementDataStateFlag2.PLAN_TYPE) != 0)
                {
                    measureType = (int)MeasureType.PLAN;
                }
                else if ((deviceDataEntity.StateFlag2 & (int)MeasurementData.MeasurementDataStateFlag2.REGULAR_TYPE) == 0)
                {
                    measureType = (int)MeasureType.NORMAL;
                }
                else
                {
                    measureType = (int)MeasureType.STANDARD;
                }

                showData.MeasureType = measureType;

                //ポイント表示
                if (!String.IsNullOrEmpty(deviceDataEntity.Point))
                {
                    showData.Point = deviceDataEntity.Point;
                }
                else
                {
                    // Placeholder shown when the record has no point; SelectSet writes the same
                    // text when a group change clears the point.
                    showData.Point = "- - -";
                }

                // With an empty Result, the row gets no result image.
                if (!String.IsNullOrEmpty(deviceDataEntity.Result))
                {
                    showData.Result = UtilMeasurement.GetResultPhoto(deviceDataEntity.Result);
                }

                // MeasureDate is held in UTC and shown in local time in the fixed year-to-second
                // format.
                string localDateString = UtilDate.ConvertToLocalTimeFromUtcTime(deviceDataEntity.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);
                showData.MeasureDate = localDateString;
                showData.Value = deviceDataEntity.Value.ToString();

                // Pads to at least four digits: 7 becomes 0007, while 12345 stays 12345.
                string measureNo = string.Format("{0:0000}", deviceDataEntity.MeasureNo);
                showData.DeviceName = deviceDataEntity.SerialNo;
                showData.MeasureNo = measureNo;

                // All rows share one measurer list instance.
                showData.MeasurerList = this.mDisplayMeasurerList;
                showData.PlanName = deviceDataEntity.CourseName;

                // For the tag cell text, an empty SubInformation shows the WD_h7_15 resource;
                // otherwise the cell shows a count followed by WD_h7_16. The count comes from
                // dropping the first character and splitting on Common.PREFIX_TAG, so with a
                // one-character prefix, three prefixed names give 3. A non-empty value that does
                // not start with the prefix, or is a single character, shows 0.
                string tagContentStr = string.Empty;
                if (String.IsNullOrEmpty(deviceDataEntity.SubInformation))
                {
                    tagContentStr = Common.GetResource("WD_h7_15");
                }
                else
                {
                    int tagCount = 0;
                    if (deviceDataEntity.SubInformation.StartsWith(Common.PREFIX_TAG) && deviceDataEntity.SubInformation.Length > 1)
                    {
                        tagCount = deviceDataEntity.SubInformation.Substring(1).Split(new string[] { Common.PREFIX_TAG }, StringSplitOptions.None).ToList().Count;
                    }
                    tagContentStr += $"{tagCount}";
                    tagContentStr += Common.GetResource("WD_h7_16");
                }
                showData.Tag = tagContentStr;

                //測定者表示
                if (!String.IsNullOrEmpty(deviceDataEntity.Measurer))
                {
                    // IndexOf returns -1 when the stored name is not among the measurers, which
                    // leaves the combo box with no selection.
                    int measurerSelectedIndex = mDisplayMeasurerList.IndexOf(deviceDataEntity.Measurer);
                    showData.SelectedMeasurerIndex = measurerSelectedIndex;
                }
                else
                {
                    // Records with no measurer take the MeasurerIndex supplied by the caller,
                    // which defaults to 0.
                    showData.SelectedMeasurerIndex = this.mMeasurerIndex;
                }

                //再測定の場合、Stepを表示
                if (this.mDataController.IsRemeasure(deviceDataEntity))
                {
                    showData.VisibleReMeasure = Visibility.Visible;
                }
                else
                {
                    showData.VisibleReMeasure = Visibility.Collapsed;
                }

                showData.Biko = deviceDataEntity.Biko;
                // Group and point lists depend on the type: normal rows offer every known group,
                // while standard and plan rows may be narrowed to their own stored group and
                // point.
                switch (measureType)
                {
                    //通常のみ存在する
                    case (int)MeasureType.NORMAL:
                        DisplayNormalMeasurementPointSet(ref showData, deviceDataEntity);
                        break;
                    case (int)MeasureType.STANDARD:
                        DisplayTP001MeasurementPointSet(ref showData, deviceDataEntity, index);
                        break;
                    //プランのみ存在する
                    case (int)MeasureType.PLAN:
                        //STEP No.
                        showData.StepNo = deviceDataEntity.StepNo.ToString();
                        DisplayPlanMeasurementPointSet(ref showData, deviceDataEntity, index);
                        break;
                }

                mViewModel.DataSource.Add(showData);
            }

            dataGridSyncDevice.DataContext = this.mViewModel;
        }

        /// <summary>
        /// 画面表示データを保存する
        /// </summary>
        private void SaveDisplayData()
        {
            // An empty list skips the controller and reports success directly, so the progress
            // dialog from buttonAssign_Click is closed and the window closes.
            if (mDisplayMeasureDataList.Count > 0)
            {
                // Saving and synchronizing run on a background task after buttonAssign_Click
                // returns, reading the edited records while the window stays disabled.
                Task.Factory.StartNew(
                    () =>
                    {
                        mDataController.SaveMeasurementData(mDisplayMeasureDataList);
                        mDataController.SynchronizeDeviceSync();
                    }
                );
            }
            else
            {
                OnDatabaseSynchronizeFinished(true, null);
            }
        }


        /// <summary>
        /// 測定ポイント情報(通常)を表示する
        /// </summary>
        /// <param name="showData">表示用データ</param>
        /// <param name="data">測定データ</param>
        private void DisplayNormalMeasurementPointSet(ref ViewMeasurementList showData, MeasurementData data)
        {
            // Normal rows list every known group in dictionary key order, so a group's index here
            // is its position in mPointSetDictionary.Keys.
            showData.PointSetList = mPointSetDictionary.Keys.ToList();
            if (String.IsNullOrEmpty(data.Set))
            {
                // SetIndex is one-based: with SetIndex 3, the third group (index 2) is selected
                // and also written into the record's Set, so saving stores it. SetIndex 0 leaves
                // the group unselected and disables the point box.
                if (mSetIndex > 0)
                {
                    showData.SelectedPointSetIndex = mSetIndex - 1;
                    data.Set = showData.PointSetList[showData.SelectedPointSetIndex];
                }
                else
                {
                    showData.SelectedPointSetIndex = LIST_NOT_SELECTED;
                    showData.IsPointEnabled = false;
                }
            }
            else
            {
                //測定グループ
                int setSelectedIndex = showData.PointSetList.IndexOf(data.Set);
                // A stored Set that is not in the dictionary gives -1 and is handled as unselected
                // below.
                showData.SelectedPointSetIndex = setSelectedIndex;
            }

            //ポイントが未選択の場合
            if (showData.SelectedPointSetIndex == LIST_NOT_SELECTED)
            {
                // Without a group, no point can be chosen.
                showData.SelectedPointIndex = LIST_NOT_SELECTED;
                return;
            }

            //ポイントが選択済みの場合
            if (!String.IsNullOrEmpty(data.Point))
            {
                //1つ目の測定グループで登録されているポイントを全てビューにセットしているので、必ずfindする
                string pointKey = showData.PointSetList[showData.SelectedPointSetIndex];
                // This is the point's index within the selected group's list; it is -1 if the
                // stored point is not among them.
                int pointSelectedIndex = mPointSetDictionary[pointKey].IndexOf(data.Point);
                showData.SelectedPointIndex = pointSelectedIndex;
                return;
            }
            //ポイントが選択済みではない場合
            showData.SelectedPointIndex = LIST_NOT_SELECTED;
        }

        /// <summary>
        /// 測定ポイント情報(スタンダード)を表示する
        /// </summary>
        /// <param name="showData">表示用データ</param>
        /// <param name="data">測定データ</param>
        private void DisplayTP001MeasurementPointSet(ref ViewMeasurementList showData, MeasurementData data, int index)
        {
            // Standard rows with both Set and Point stored get a one-entry group list holding
            // their own Set, so the group index below is 0; otherwise every known group is
            // offered.
            var setList = new List<string>();
            if (!String.IsNullOrEmpty(data.Set))
            {
                if (mExistsMeasurementPointList[index])
                {
                    setList.Add(data.Set);
                    showData.PointSetList = setList;
                }
                else
                {
                    showData.PointSetList = mPointSetDictionary.Keys.ToList();
                }
            }
            else
            {
                showData.PointSetList = mPointSetDictionary.Keys.ToList();
            }

            // Pointが存在していたらListに値を追加して、指定したい位置を選択状態にする
            // PointのContentsをグループのポイントすべてに材料するとそのポイントは選択されている
            // Groupは絞られる
            var pointList = new List<string>();
            // The point list is assigned only when a point is stored, and then as a single-entry
            // list, which SelectedPointIndex 0 selects below.
            if (!String.IsNullOrEmpty(data.Point))
            {
                pointList.Add(data.Point);
                showData.PointList = pointList;
            }

            //測定グループ
            if (!String.IsNullOrEmpty(data.Set))
            {
                // For a one-entry list this is 0; a Set not found among the dictionary keys gives
                // -1.
                int setSelectedIndex = showData.PointSetList.IndexOf(data.Set);
                showData.SelectedPointSetIndex = setSelectedIndex;
            }
            else if (mSetIndex > 0)
            {
                // Same one-based SetIndex default as for normal rows, applied only when the record
                // has no Set; the chosen group is written back into the record.
                showData.SelectedPointSetIndex = mSetIndex - 1;
                data.Set = showData.PointSetList[showData.SelectedPointSetIndex];
            }
            else
            {
                showData.SelectedPointSetIndex = LIST_NOT_SELECTED;
                showData.IsPointEnabled = false;
            }

            //ポイント
            if (!String.IsNullOrEmpty(data.Point))
            {
                showData.SelectedPointIndex = LIST_FIRST_SELECTED;
            }
        }

        /// <summary>
        /// 測定ポイント情報(プラン)を表示する
        /// </summary>
        /// <param name="showData">表示用データ</param>
        /// <param name="data">測定データ</param>
        private void DisplayPlanMeasurementPointSet(ref ViewMeasurementList showData, MeasurementData data, int index)
        {
            // Applies the same narrowing and selection steps as DisplayTP001MeasurementPointSet to
            // plan rows; the step number is set by the caller.
            var pointSetList = new List<string>();
            if (!String.IsNullOrEmpty(data.Set))
            {
                if (mExistsMeasurementPointList[index])
                {
                    pointSetList.Add(data.Set);
                    showData.PointSetList = pointSetList;
                }
                else
                {
                    showData.PointSetList = mPointSetDictionary.Keys.ToList();
                }
            }
            else
            {
                showData.PointSetList = mPointSetDictionary.Keys.ToList();
            }

            // Pointが存在していたらListに値を追加して、指定したい位置を選択状態にする
            // PointのContentsをグループのポイントすべてに材料するとそのポイントは選択されている
            // Groupは絞られる
            var pointList = new List<string>();
            if (!String.IsNullOrEmpty(data.Point))
            {
                pointList.Add(data.Point);
                showData.PointList = pointList;
            }


            //測定グループ
            if (!String.IsNullOrEmpty(data.Set))
            {
                int setSelectedIndex = showData.PointSetList.IndexOf(data.Set);
                showData.SelectedPointSetIndex = setSelectedIndex;
            }
            else if (mSetIndex > 0)
            {
                showData.SelectedPointSetIndex = mSetIndex - 1;
                data.Set = showData.PointSetList[showData.SelectedPointSetIndex];
            }
            else
            {
                showData.SelectedPointSetIndex = LIST_NOT_SELECTED;
                showData.IsPointEnabled = false;
            }

            //ポイント
            if (!String.IsNullOrEmpty(data.Point))
            {
                showData.SelectedPointIndex = LIST_FIRST_SELECTED;
            }
        }

        /// <summary>
        /// 測定グループ、測定ポイントダイアログリストを作成する
        /// </summary>
        private void CreateSetPointDialogList()
        {
            // Rebuilt from scratch, this maps each group name of the login user to its point
            // names. A group name returned twice would make Dictionary.Add throw.
            this.mPointSetDictionary.Clear();

            List<string> setList = mPointController.GetSetNameList(mLoginUserSeq);
            if (setList.Count > 0)
            {
                foreach (var item in setList)
                {
                    List<string> pointList = mPointController.GetPointNameList(this.mLoginUserSeq, item);
                    this.mPointSetDictionary.Add(item, pointList);
                }
            }
        }

        /// <summary>
        /// 測定者ダイアログリストを作成する
        /// </summary>
        private void CreateMeasurerDialogList()
        {
            // With no measurers, the field keeps its initial empty list; otherwise it is replaced
            // by a copy of the names in controller order.
            List<Measurer> measurerList = this.mMeasurerController.GetMeasurer();
            List<string> displayMeasurerList = new List<string>();
            if (measurerList.Count > 0)
            {

                foreach (var item in measurerList)
                {
                    displayMeasurerList.Add(item.MeasurerName);
                }
                this.mDisplayMeasurerList = new List<string>(displayMeasurerList);
            }
        }

        /// <summary>
        /// 測定グループを選択する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="setComboBox">測定グループコンボボックス</param>
        /// <param name="pointComboBox">測定ポイントコンボボックス</param>
        /// <param name="selectedPointSet"></param>
        private void SelectSet(int index, ComboBox setComboBox, ComboBox pointComboBox, string selectedPointSet)
        {
            //測定グループリストから選択した次テムをコンボボックス(セット)で選択し直す
            setComboBox.SelectedItem = selectedPointSet;

            // Rows flagged in mExistsMeasurementPointList keep their stored group and point, and
            // only the combo box selection changes. Normal rows are never flagged, so they always
            // go through the reset below.
            if (!mExistsMeasurementPointList[index])
            {
                string pointDef = "- - -";
                string pointSet = selectedPointSet;
                MeasurementData data = mDisplayMeasureDataList[index];

                // Clearing the selection before the ItemsSource swap leaves no stale point
                // selected; the point handler ignores the resulting null selection.
                pointComboBox.SelectedIndex = -1;

                //選択した測定グループから選択可能な測定ポイントのリスト取得
                pointComboBox.ItemsSource = mPointSetDictionary[pointSet];

                //PhotoをinitSelectedPointIconにする
                if (mViewModel.DataSource[index].Photo != Icons.GetInitSelectedPointIcon())
                {
                    // The photo is reset to the initial icon, because no point is chosen any more.
                    mViewModel.DataSource[index].Photo = Icons.GetInitSelectedPointIcon();
                }

                //ポイントが"- - -"以外の場合、pointShowDataのポイントを"- - -"に更新する
                if (mViewModel.DataSource[index].Point != pointDef)
                {
                    mViewModel.DataSource[index].Point = pointDef;
                }

                //ポイント許容値をクリア(結果判定不可)
                mViewModel.DataSource[index].Result = null;

                //メジャメントデータテーブルの該当レコードを更新
                mDisplayMeasureDataList[index].PointRowID = 0;
                // Both point IDs are set to 0 and Result is emptied, so the record no longer
                // refers to the previous point; Set takes the new group.
                mDisplayMeasureDataList[index].PointID = 0;
                mDisplayMeasureDataList[index].Result = "";
                mDisplayMeasureDataList[index].Set = pointSet;
                // While mIsListViewSelectionChanged is false, the stored Point and both reference
                // values are cleared as well.
                if (!mIsListViewSelectionChanged)
                {
                    mDisplayMeasureDataList[index].Point = "";
                    mDisplayMeasureDataList[index].RefValue1 = 0;
                    mDisplayMeasureDataList[index].RefValue2 = 0;
                }

                //ポイントComboBox有効化
                SetComboBoxPointEnabled(true, pointComboBox);
            }
        }

        /// <summary>
        /// 測定ポイントを選択する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="setComboBox">測定グループコンボボックス</param>
        /// <param name="pointComboBox">測定ポイントコンボボックス</param>
        /// <param name="selectedPoint"></param>
        private void SelectPoint(int index, ComboBox setComboBox, ComboBox pointComboBox, string selectedPoint)
        {
            // Sets the selection and enables both combo boxes before deciding how to resolve the
            // point.
            pointComboBox.SelectedItem = selectedPoint;

            MeasurementData data = mDisplayMeasureDataList[index];

            //ポイント種別が通常/スタンダードかを判定
            bool isNormalPoint = this.mExistsMeasurementPointList[index];

            //両方のコンボボックスを活性化
            SetComboBoxSetEnabled(true, setComboBox);
            SetComboBoxPointEnabled(true, pointComboBox);

            // For rows that arrived with a complete group and point, the selection does not change
            // the record. The stored point is looked up, and if it is found, the row shows the
            // stored Set, Point and Result again and both combo boxes are locked.
            if (isNormalPoint)
            {
                //フィルターにIDとROWIDを指定
                string filter = SearchCondition.JoinWitOrCondition(new List<string>
                    {
                        SearchCondition.Equal("server_id",data.PointID),
                        SearchCondition.Equal("rowid",data.PointRowID),
                    });

                // Matches a point whose server_id equals PointID or whose rowid equals PointRowID.
                var measurementPointList = this.mPointController.GetMeasurementPointList(null,filter);
                //ポイントが存在した場合
                if (measurementPointList.Count > 0)
                {
                    //測定グループ・測定ポイント選択
                    this.mViewModel.DataSource[index].Set = data.Set;
                    this.mViewModel.DataSource[index].Point = data.Point;
                    mViewModel.DataSource[index].Result = UtilMeasurement.GetResultPhoto(data.Result);

                    //画像表示する
                    BitmapImage image = Icons.GetDisplayPointImage(measurementPointList[0].Photo);
                    if (image is not null)
                    {
                        mViewModel.DataSource[index].Photo = image;
                    }


                    //測定グループとポイントコンボボックスを非活性
                    SetComboBoxPointEnabled(false, setComboBox);
                    // Both helpers only set IsEnabled, so after these two calls both combo boxes
                    // are disabled. CanEditPointSet false then makes
                    // dataGridSyncDevice_BeginningEdit cancel edits of these cells.
                    SetComboBoxSetEnabled(false, pointComboBox);
                    //アイテムコンボボックス選択無効にする
                    mViewModel.DataSource[index].CanEditPointSet = false;
                }
            }
            else
            {
                //スタンダード

                //選択したポイント、グループを取得する
                string group = (string)setComboBox.SelectedItem;
                // Other rows take the group and point from the combo boxes, so a group must
                // already be selected for the lookup to match.
                string point = (string)pointComboBox.SelectedItem;

                //測定ポイントリストから選択したグループとポイントに一致する1つ目の要素を取得する
                MeasurementPoint measurementPoint = null;
                var measurementPointList = mPointController.GetMeasurePointList(mLoginUserSeq, group, point);
                // Only the first matching point is used; with no match, the record and row stay as
                // they were, except that the combo boxes are now enabled.
                if (measurementPointList.Count > 0)
                {
                    measurementPoint = measurementPointList[0];
                }
                if (measurementPoint is null)
                {
                    return;
                }

                //許容値から結果を判定する
                string resultStr = UtilMeasurement.JudgeResult(mDisplayMeasureDataList[index].Value, measurementPoint.RefValue1, measurementPoint.RefValue2);

                // The result is judged from the measured Value against the point's RefValue1 and
                // RefValue2. It is stored as text in the record and as an image in the row.
                this.mViewModel.DataSource[index].Result = UtilMeasurement.GetResultPhoto(resultStr);

                this.mDisplayMeasureDataList[index].Result = resultStr;
                //ポイント更新
                this.mDisplayMeasureDataList[index].Point = point;
                //許容値1を更新
                this.mDisplayMeasureDataList[index].RefValue1 = measurementPoint.RefValue1;
                //許容値2を更新
                this.mDisplayMeasureDataList[index].RefValue2 = measurementPoint.RefValue2;
                //ポイントRowIDを更新
                this.mDisplayMeasureDataList[index].PointRowID = measurementPoint.RowID;
                //ポイントServerIDを更新
                this.mDisplayMeasureDataList[index].PointID = measurementPoint.ServerID;

                //リスト更新
                this.mViewModel.DataSource[index].Point = point;
                // The row's Set and Point are updated after the record, so the view and the record
                // agree.
                this.mViewModel.DataSource[index].Set = group;

                string photo = "";
                //取得したアイテムから、そのアイテムの写真名を取得する
                if (measurementPoint is not null)
                {
                    photo = measurementPoint.Photo;
                }
                else
                {
                    photo = this.mDisplayMeasureDataList[index].Photo;
                }

                //Photoを更新
                BitmapImage image = Icons.GetDisplayPointImage(photo);
                // If no image is produced for the point's photo name, the row keeps its current
                // photo.
                if (image is not null)
                {
                    this.mViewModel.DataSource[index].Photo = image;
                }
            }
        }

        /// <summary>
        /// 測定者を選択
        /// </summary>
        /// <param name="index"></param>
        /// <param name="comboBox"></param>
        /// <param name="selectedMeasurer"></param>
        private void SelectMeasurer(int index, ComboBox comboBox, string selectedMeasurer)
        {
            // Measurer names are stored as text, matching the name lookup in
            // DisplaySyncDeviceData.
            comboBox.SelectedItem = selectedMeasurer;
            this.mDisplayMeasureDataList[index].Measurer = selectedMeasurer;
        }

        /// <summary>
        /// 測定ポイントコンボボックスの有効化/非活性化を設定する
        /// </summary>
        /// <param name="isEnabled">有効/非活性</param>
        /// <param name="comboBox">コンボボックス</param>
        private void SetComboBoxPointEnabled(bool isEnabled, ComboBox comboBox)
        {
            comboBox.IsEnabled = isEnabled;
        }

        /// <summary>
        /// 測定グループコンボボックスの有効化/非活性化を設定する
        /// </summary>
        /// <param name="isEnabled">有効/非活性</param>
        /// <param name="comboBox">コンボボックス</param>
        private void SetComboBoxSetEnabled(bool isEnabled, ComboBox comboBox)
        {
            comboBox.IsEnabled = isEnabled;
        }

        private void showBulkSettingGuide()
        {
            // The modal guide is shown only while mIsShowBulkSetting holds.
            if (mIsShowBulkSetting == false) { return; }
            var confirmBulkSettingWindow = new ConfirmBulkSettingWindow();
            confirmBulkSettingWindow.ShowDialog();
            // When the dialog reports IsChecked, the choice is saved for mLoginUserSeq and the
            // guide stops for the rest of this window.
            if (confirmBulkSettingWindow.IsChecked)
            {
                AppPreferences.SaveShowSyncBulkSettingGuide(mLoginUserSeq);
                mIsShowBulkSetting = false;
            }
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its descendants, and the
        /// first match in child order is returned. Returns null when nothing matches.
        /// </summary>
        private T FindVisualChildByCondition<T>(DependencyObject parent, Func<T, bool> condition) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T typedChild && condition(typedChild))
                {
                    return typedChild;
                }

                T result = FindVisualChildByCondition<T>(child, condition);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks up VisualTreeHelper.GetParent until it finds an ancestor of type T and returns
        /// null at the top of the tree. The row handlers use it to find the DataGridRow of an
        /// edited control.
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;

            T parent = parentObject as T;
            if (parent != null)
                return parent;

            return FindVisualParent<T>(parentObject);
        }

        /// <summary>
        /// Uses the same depth-first order as FindVisualChildByCondition, matching by Name. Only
        /// the generated visual tree is searched, so cells of a row without a container are not
        /// found.
        /// </summary>
        private T FindVisualChildByName<T>(DependencyObject parent, string childName) where T : FrameworkElement
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T typedChild && typedChild.Name == childName)
                {
                    return typedChild;
                }

                var result = FindVisualChildByName<T>(child, childName);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }


        #region MeasurementDataControllerDelegateメソッド

        /// <summary>
        /// Delegate methods with empty bodies take no action in this window.
        /// </summary>
        public void OnMeasureStartSeqFinished(int result, int measureCountdown)
        {

        }
        /// <summary>
        /// 測定を開始カウントダウンのセットを受信した
        /// </summary>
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

        public void DisplayLumitesterError(int errorcode)
        {

        }

        public void CloseLumitesterError()
        {

        }

        public void OnDisconnected()
        {
            // Dispatcher.Invoke shows the error on the window's thread and blocks the caller until
            // the block completes.
            this.Dispatcher.Invoke(
                () =>
                {
                    Common.ShowError(Common.GetResource("WD_COMM_STATE_05"));
                }

            );
        }

        public void OnNotificationCoverWatchEnded()
        {

        }

        public void OnNotificationDeviceWatchEnded()
        {

        }

        public void OnDataSynchronizationStartSeqFinished(int result, int pastDataCount)
        {

        }

        public void OnDataSynchronizationErrorFinished()
        {

        }

        public void OnDataSynchronizationDataReceived(MeasurementData pastData)
        {

        }

        public void OnMeasureCanceled()
        {

        }

        /// <summary>
        /// Completion path for saving: re-enables the window, closes the progress dialog if one was
        /// opened and shows errorMessage on failure. The window closes on both success and failure.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            this.Dispatcher.Invoke(
                () =>
                {
                    this.IsEnabled = true;
                    if (mProcessingWindow is not null)
                    {
                        Common.SetPageEnable(this, false);
                        mProcessingWindow.CloseWindow();
                    }

                    if (result)
                    {
                        this.Close();
                    }
                    else
                    {
                        Common.ShowError(errorMessage);
                        this.Close();
                    }
                }
            );
        }

        public void OnPastDataCountSeqFinished(bool result, int pastDataCount)
        {

        }
        #endregion
        /// <summary>
        /// Copy of the constructor's isSync argument; it holds the same value as mIsDataSync.
        /// </summary>
        private bool mIsSync;
        /// <summary>
        /// One flag per record, index-aligned with mDisplayMeasureDataList, true when a plan or
        /// regular record arrived with both Set and Point. It decides whether group lists are
        /// narrowed and whether group and point edits change the record.
        /// </summary>
        private List<bool> mExistsMeasurementPointList;
        /// <summary>
        /// When true, SelectSet keeps the record's Point and reference values while it changes the
        /// group.
        /// </summary>
        private bool mIsListViewSelectionChanged = false;


        /// <summary>
        /// Marks every row as selected, then offers the bulk-setting guide once.
        /// </summary>
        private void CheckBox_AllSelect_Checked(object sender, RoutedEventArgs e)
        {
            mIsSelectingAll = true;

            foreach (var item in mViewModel.DataSource)
            {
                item.IsSelected = true;
            }

            mIsSelectingAll = false;
            showBulkSettingGuide();
        }

        /// <summary>
        /// Clears all selections; neither the guide nor the guard flag is involved.
        /// </summary>
        private void CheckBox_AllSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var item in mViewModel.DataSource)
            {
                item.IsSelected = false;
            }
        }

        private void checkBoxData_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored during select-all. Otherwise the row is marked as selected, and once two or
            // more rows are selected the bulk-setting guide is offered, for example when the
            // second row is checked.
            if (mIsSelectingAll) return;

            var checkBox = sender as CheckBox;
            if (checkBox is not null)
            {
                var rowData = checkBox.DataContext; // Item にバインドしたデータ
                var row = DataGridRow.GetRowContainingElement(checkBox);
                // The row index is found by the item's position in the grid's Items.
                var rowIndex = dataGridSyncDevice.Items.IndexOf(row.DataContext);

                mViewModel.DataSource[rowIndex].IsSelected = true;
                if (mViewModel.DataSource.Count(x => x.IsSelected) >= 2) showBulkSettingGuide();
            }
        }

        private void checkBoxData_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox is not null)
            {
                var rowData = checkBox.DataContext; // Item にバインドしたデータ
                var row = DataGridRow.GetRowContainingElement(checkBox);
                var rowIndex = dataGridSyncDevice.Items.IndexOf(row.DataContext);

                mViewModel.DataSource[rowIndex].IsSelected = false;
            }
        }
        
        public void OnTagSettingsSaved(List<MeasurementData> measurementDataList)
        {
        }

        /// <summary>
        /// Called by TagSettingsWindow with the chosen tags; the edited row is the one that
        /// buttonSettingTag_Click saved in mSelectedIndexTag.
        /// </summary>
        public void OnTagSelectionCompleted(List<ViewTagItem> selectedTags)
        {
            string buttonSettingTag = "buttonSettingTag";
            
            string tagContent = null;
            DataTemplate template = null;
            // With tags, the button shows the count plus WD_h7_16 in the text-only template; with
            // none, it shows WD_h7_15 in the text-and-image template, matching the text
            // DisplaySyncDeviceData builds.
            if (selectedTags.Count > 0)
            {
                tagContent = $"{selectedTags.Count}{Common.GetResource("WD_h7_16")}";
                template = (DataTemplate)FindResource("TextOnlyTemplate");
            }
            else
            {
                tagContent = Common.GetResource("WD_h7_15");
                template = (DataTemplate)FindResource("TextAndImageTemplate");
            }

            // Each tag name is prefixed with Common.PREFIX_TAG and joined with no separator,
            // giving the form whose count DisplaySyncDeviceData derives; no tags give an empty
            // string.
            var newSubInfo = string.Join("", selectedTags.Select(tag => Common.PREFIX_TAG + tag.TagName));

            var isSelectedChecks = mViewModel.DataSource.Select((item, index) => new { Item = item, Index = index }).Where(x => x.Item.IsSelected).ToList();

            var checkState = mViewModel.DataSource[mSelectedIndexTag].IsSelected;

            //チェックされている行が1つ or 2つ以上でもコンボボックスを選択した行が0でチェック済みではない
            List<int> targetRowIndexes = null;
            // The same bulk rule as the other editors, keyed on the row saved in
            // mSelectedIndexTag.
            if (isSelectedChecks.Count >= 2 && checkState)
            {
                targetRowIndexes = isSelectedChecks.Select(x => x.Index).ToList();
            }
            else
            {
                targetRowIndexes = new List<int> { mSelectedIndexTag };
            }
            UpdateTagsForRows(targetRowIndexes, tagContent, newSubInfo, buttonSettingTag, template);
        }


        /// <summary>
        /// Writes the button text, the template and the new SubInformation for each generated
        /// target row; rows without a container or button keep their old tags.
        /// </summary>
        private void UpdateTagsForRows(List<int> indexes, string content, string newSubInfo, string buttonName, DataTemplate template)
        {
            foreach (var index in indexes)
            {
                var currentRow = (DataGridRow)dataGridSyncDevice.ItemContainerGenerator.ContainerFromIndex(index);
                if (currentRow is null)
                {
                    continue;
                }

                var button = this.FindVisualChildByName<Button>(currentRow, buttonName);
                if (button is null)
                {
                    continue;
                }

                button.Content = content;
                button.ContentTemplate = template;
                mDisplayMeasureDataList[index].SubInformation = newSubInfo;
            }
        }

        /// <summary>
        /// Blocks editing of the group and point columns for rows whose CanEditPointSet is false,
        /// as SelectPoint sets it when the stored point was found.
        /// </summary>
        private void dataGridSyncDevice_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (e.Column == colPointSet || e.Column == colPoint)
            {
                // クリックされたセルが編集可能かどうか確認
                if (!(dataGridSyncDevice.Columns[e.Column.DisplayIndex]
                    .GetCellContent(e.Row) is ContentPresenter))
                    return;

                // The edit goes ahead when the cell content is not a ContentPresenter or the item
                // is not a ViewMeasurementList.
                var rowData = e.Row.Item as ViewMeasurementList;
                if (rowData != null && !rowData.CanEditPointSet)
                {
                    // 指定条件を満たさない場合は編集を無効にする
                    e.Cancel = true;
                    return;
                }
            }
        }
    }
}

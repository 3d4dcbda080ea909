/*
 * Runs a WPF window for editing a list of test courses and their measurement points, and sends the
 * edited list through TestCourseController. Courses without the delete flag are wrapped in view
 * items in mViewModel, and each view item shares its TestCourse object with the list passed in.
 * Selecting a course fills the content rows from that course's point list, sorted by Index, so row
 * positions and point-list positions match. Every edit that adds, removes or reorders points,
 * including the trash, add, drag and up/down handlers, changes both lists at the same index to
 * keep that match. OK builds the send list on a background task, and OnDatabaseSynchronizeFinished
 * reloads the courses from the controller and rebuilds the list on the UI thread.
 * GetTestCourseList returns whichever list mDBDataSource refers to when it is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    /// <summary>
    /// EditTestCourseWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EditTestCourseWindow : Window, TestCourseController.TestCourseControllerDelegate
    {
         /// <summary>
         /// Holds the two bound collections: TestCourseListDataSourse has one row per course, and
         /// TestCourseContentDataSourse has one row per point of the selected course.
         /// </summary>
         private VMTestCourse mViewModel;
        /// <summary>
        /// Sends updates and starts the synchronisation; the constructor sets this window as its
        /// delegate so completion arrives in OnDatabaseSynchronizeFinished.
        /// </summary>
        private TestCourseController mTestCourseController;

        /// <summary>
        /// True while the course name text box is open for editing; ChangeTestCourse sets it back
        /// to true when the entered name is rejected.
        /// </summary>
        private bool mIsEditModeTestCourse = false;
        /// <summary>
        /// True while the display-name text box is open for editing; ChangeDisplayName sets it back
        /// to true when the entered text is rejected.
        /// </summary>
        private bool mIsEditModeSmartDisplayName = false;      

        /// <summary>
        /// Login user sequence number, read once when the window is built.
        /// </summary>
        private int mLoginUserSeq = 0;

        private MeasurementPointController mPointController;
        /// <summary>
        /// Supplies the measurer list that fills the combo box in DisplayMeasurerComboBox.
        /// </summary>
        private MeasurerController mMeasurerController;

        // ドラッグ移動用フィールド
        private System.Windows.Point mStartPoint;
        /// <summary>
        /// Row index that the drop handler moves from; it is set when a drag starts and reset to -1
        /// after each drop.
        /// </summary>
        private int mScrollStartIndex = 0;

        /// <summary>
        /// True while the reorder toggle is on; while set, the trash and the point editor do
        /// nothing, and content selection events keep bubbling.
        /// </summary>
        private bool mIsChangeOrder = false;

        /// <summary>
        /// Kept in the same order as the combo box items, so a combo index can be used directly as
        /// an index into this list.
        /// </summary>
        private List<Measurer> mMeasurerList = null;  
        
        /// <summary>
		/// 測定コースDBデータ
		/// </summary>
		private List<TestCourse> mDBDataSource;
        
        /// <summary>
        /// Index into the view model's course rows, including rows hidden by the delete flag, and
        /// not into mDBDataSource; -1 when the list has no selection.
        /// </summary>
        private int mSelectedTestCourseIndex = 0;
        /// <summary>
        /// Used both as a content row index and as an index into the selected course's
        /// MeasurementPointList, which only works while the two are in the same order.
        /// </summary>
        private int mSelectedTestCoursePointIndex = 0;

        /// <summary>
        /// DeleteFlag values; a flagged course stays in the list so it is still sent, but its row
        /// is collapsed.
        /// </summary>
        private const int DELETE_CHECK_OFF = 0;
        private const int DELETE_CHECK_ON = 1;

        /// <summary>
        /// Set when the trash image is released, so the Border_MouseUp that follows on the same row
        /// clears it instead of opening the name editor.
        /// </summary>
        private bool mIsPressedTrashButton = false;

        /// <summary>
        /// Number used for the last generated course name.
        /// </summary>
        private int mTestCourseNum = 0;

        /// <summary>
        /// 測定コースDBのデータを変更を同期させるかを判別
        /// trueはデータ同期を行っている。
        /// 一覧が切り替えるタイミングで同期
        /// </summary>
        private bool mIsSync = false;

        /// <summary>
        /// 一時保管した測定コースDBのデータ
        /// </summary>
        private List<TestCourse> mOriginalDBSource;

        /// <summary>
        /// Progress window shown while synchronising; it is closed on update failure or when the
        /// sync callback arrives.
        /// </summary>
        private ProcessingWindow mProcessingWindow = null;

        /// <summary>
        /// Chooses what closing without a finished sync does: in edit mode the snapshot is
        /// restored, in new mode the list is emptied.
        /// </summary>
        private bool mIsEdit;

        /// <summary>
        /// 設定フラグ
        /// </summary>
        private const int SEND_OFF = 0;
        /// <summary>
        /// SendFlag values; SEND_ON also makes the row's indicator visible.
        /// </summary>
        private const int SEND_ON = 1;

        /// <summary>
        /// リスト
        /// </summary>
        private const int LIST_NOT_SELECTED = -1;
        /// <summary>
        /// Combo box index 0 is treated as the admin entry in both DisplayTestCourseContent and
        /// ComboBox_SelectionChanged.
        /// </summary>
        private const int LIST_FIRST_SELECTED = 0;
        
        /// <summary>
		/// 管理者権限
		/// </summary>
		private const int ADMIN_FLAG_ON = 1;
        /// <summary>
        /// AdminFlag values; ON marks a course whose measurer is the first combo entry, stored by
        /// its UserSeq rather than its ServerID.
        /// </summary>
        private const int ADMIN_FLAG_OFF = 0;

        /// <summary>
        /// 測定コースポイント最大登録数
        /// </summary>
        private const int TEST_COURSE_POINT_MAX_NUM = 200;

        /// <summary>
        /// 測定コース最大登録数
        /// </summary>
        private const int TEST_COURSE_MAX_NUM = 100;

        /// <summary>
		/// 測定コース表示用編集ページ
		/// </summary>
		public EditTestCourseWindow(List<TestCourse> dataSourse, int selectedIndex, bool isEdit)
        {
            // Must run before the lines below, which set properties on named controls from the
            // XAML.
            InitializeComponent();

            // Deep snapshot, because the view rows edit the same TestCourse objects as dataSourse;
            // closing without a sync points mDBDataSource back at this copy.
            mOriginalDBSource = Common.DeepCopy(dataSourse);

            mPointController = new MeasurementPointController();
            mMeasurerController = new MeasurerController();
            // Controllers are created per window; only the course controller gets a delegate.
            mTestCourseController = new TestCourseController();

            mLoginUserSeq = AppPreferences.GetLoginUserSeq();
            mViewModel = new VMTestCourse();

            // The delegate is set before any Synchronize call, so the completion callback always
            // has a target.
            mTestCourseController.Delegate = this;

            // 測定コースDBデータ設定
            mDBDataSource = dataSourse;

            // selectedIndex is applied to the list in Window_Loaded, after the rows exist.
            mIsEdit = isEdit;
            mSelectedTestCourseIndex = selectedIndex;

            // 順序入替ボタン
            this.gridMove.Visibility = Visibility.Hidden;
         
            // ドロップアウトを不可にする
            this.listViewTestCourseContent.AllowDrop = false;

            // ウィンドウの表示位置
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
           
        }

        #region イベント

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ViewTestCourseList作成
           if (mDBDataSource.Count > 0)
            {
                // Only courses without the delete flag become rows, so row positions can differ
                // from positions in mDBDataSource.
                foreach (TestCourse course in mDBDataSource)
                {
                    if (course.DeleteFlag == DELETE_CHECK_ON)
                    {
                        continue;
                    }

                    ViewTestCourse viewCourse = new ViewTestCourse();
                    // The row refers to the same TestCourse object, so edits through the row
                    // change mDBDataSource as well.
                    viewCourse.TestCourse = course;
                    viewCourse.TestCourseName = course.Name;
                    viewCourse.SmartDisplayTestCourseName = course.DisplayName;
                    viewCourse.VisibleTestCourse = Visibility.Visible;
                    // The indicator follows SendFlag; OnSwitchChangeMainSetting and
                    // OffSwitchChangeMainSetting keep the two in step afterwards.
                    if (course.SendFlag == SEND_ON)
                    {
                        viewCourse.VisibleLumitester = Visibility.Visible;                        
                    }
                    else
                    {
                        viewCourse.VisibleLumitester = Visibility.Collapsed;                        
                    }
                    mViewModel.TestCourseListDataSourse.Add(viewCourse);
                }
            }

            // Both list views bind to the same view model, one to each collection.
            this.listViewTestCourseList.DataContext = mViewModel;
            this.listViewTestCourseContent.DataContext = mViewModel;

            DisplayMeasurerComboBox();
          

            // Setting SelectedIndex raises SelectionChanged, which displays the course content
            // using the measurer combo box filled above. The index counts only courses without
            // the delete flag, because flagged ones were skipped above.
            this.listViewTestCourseList.SelectedIndex = mSelectedTestCourseIndex;
            // The passed index must fall within the built rows; with no rows the collection
            // indexer throws ArgumentOutOfRangeException.
            this.listViewTestCourseList.ScrollIntoView(mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex]);

        }

        /// <summary>
		/// TitleBarの閉じるボタンイベント。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // After a synchronisation the field is pointed at the copy taken then, so later
            // unsaved edits are dropped. Otherwise, in edit mode the field is pointed back at the
            // snapshot, and in new mode Clear empties the list object the field refers to, which
            // is the caller's list unless Synchronize has already replaced the field.
            if(!mIsSync)
            {
                if(mIsEdit)
                {
                    mDBDataSource = mOriginalDBSource;
                }
                else
                {
                    mDBDataSource.Clear();
                }
            }
            else
            {
                mDBDataSource = mOriginalDBSource;
            }

            // After closing, GetTestCourseList returns whatever mDBDataSource was set to above.
            Close();
        }

        /// <summary>
        /// 設定の反映の切り替え
        /// </summary>
        private void OnSwitchChangeMainSetting(object sender, RoutedEventArgs e)
        {
            // Sets SendFlag on the shared TestCourse and shows the row's indicator, so the change
            // is part of the next Synchronize.
            mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.SendFlag = SEND_ON;
            mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].VisibleLumitester = Visibility.Visible;
        }
        /// <summary>
        /// Clears SendFlag on the selected course and hides its indicator.
        /// </summary>
        private void OffSwitchChangeMainSetting(object sender, RoutedEventArgs e)
        {
            mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.SendFlag = SEND_OFF;
            mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].VisibleLumitester = Visibility.Collapsed;
        }


        /// <summary>
        /// ＯＫボタンを押した場合
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // 同期
            Synchronize();
        }

        /// <summary>
        /// ポイントを消去するボタンが押された場合
        /// </summary>
        private void ImageTrash_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Points cannot be deleted while reorder mode is on.
            if(mIsChangeOrder)
            {
                return;
            }

            // The flag is set before the confirmation, so it is set even when the user cancels,
            // and the next Border_MouseUp still consumes it.
            mIsPressedTrashButton = true;
            // Asks for confirmation; the point is removed only when the user accepts.
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_06")))
            {
				// セット削除
				mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList.RemoveAt(mSelectedTestCoursePointIndex);
                // The point is removed from the course list and from the rows at the same index,
                // which keeps the two lists aligned.
                mViewModel.TestCourseContentDataSourse.RemoveAt(mSelectedTestCoursePointIndex);
            }            
        }

        /// <summary>
        /// 測定コースの編集ボタンが押された場合
        /// </summary>
        private void ButtonTestCourse_Click(object sender, RoutedEventArgs e)
        {
            // Toggles edit mode and applies it; leaving edit mode with an invalid name keeps the
            // flag true.
            mIsEditModeTestCourse = !mIsEditModeTestCourse;
            ChangeTestCourse();
        }

        /// <summary>
        /// スマート表示名の編集ボタンが押された場合
        /// </summary>
        private void ButtonReNameDisplaySmart_Click(object sender, RoutedEventArgs e)
        {
            mIsEditModeSmartDisplayName = !mIsEditModeSmartDisplayName;
            ChangeDisplayName();
        }

        /// <summary>
		/// 測定ポイントを追加するボタンが押された場合
		/// </summary>
		private void ImageAdd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A course holds at most TEST_COURSE_POINT_MAX_NUM (200) points; at the limit the
            // click does nothing.
            if (mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList.Count >= TEST_COURSE_POINT_MAX_NUM)
            {
                return;
            }

            AddTestCourceMeasurementPointWindow window = new AddTestCourceMeasurementPointWindow();
            try
            {
                // Modal dialog; the chosen points are read after it closes.
                window.ShowDialog();
                List<MeasurementPoint> selectedPoint = window.GetSelectedPointList();

                // Nothing chosen: nothing is added.
                if (selectedPoint.Count == 0)
                {
                    return;
                }
                // For exactly one chosen point, the display-name editor opens first, prefilled
                // with the instance already used by any course if there is one.
                if (selectedPoint.Count == 1)
                {
                    EditSmartDisplayNameWindow editView = new EditSmartDisplayNameWindow(GetDisplayTestCourseMeasurementPoint(selectedPoint[0]));
                    editView.ShowDialog();
                    selectedPoint[0] = editView.GetMeasurementPoint();

                    // 対象の名称を変更し、リストを更新する
                    foreach (ViewTestCourse course in mViewModel.TestCourseListDataSourse)
                    {
                        foreach (TestCoursePoint testPoint in course.TestCourse.MeasurementPointList)
                        {
                            // An entry is skipped only when both ServerID and RowID differ, so a
                            // match on either one counts; for example ServerID 5, RowID 9 matches
                            // an entry with ServerID 5, RowID 3.
                            if (!testPoint.Point.ServerID.Equals(selectedPoint[0].ServerID) && !testPoint.Point.RowID.Equals(selectedPoint[0].RowID))
                            {
                                continue;
                            }
                            // Every matching entry in every course gets the edited object, so the
                            // new display name appears in all courses that use this point.
                            testPoint.Point = selectedPoint[0];
                        }
                    }
                    // Rows already shown are matched on ServerID alone.
                    foreach( ViewTestCourseContent item in mViewModel.TestCourseContentDataSourse)
                    {
                        if(item.Point.ServerID == selectedPoint[0].ServerID)
                        {
                            item.SmartDisplayPointName = selectedPoint[0].DisplayName;
                        }
                    }
                }


                // Each chosen point is appended, including the single point just edited above.
                for (int i = 0; i < selectedPoint.Count; i++)
                {
                    // 表示用のポイントに置き換える
                    MeasurementPoint point = GetDisplayTestCourseMeasurementPoint(selectedPoint[i]);
                    ViewTestCourseContent contentView = new ViewTestCourseContent();
                    // A null image leaves the row without a photo.
                    BitmapImage photo = Icons.GetDisplayPointImage(point.Photo);

                    if (photo != null)
                    {
                        contentView.Photo = photo;
                    }

                    contentView.Point = point;
                    contentView.PointName = point.Point;
                    contentView.SmartDisplayPointName = point.DisplayName;
                    var pointList = mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList;
                    // The new Index is one more than the largest existing Index, not the count;
                    // for Indexes 0, 1, 5 the new point gets 6, and an empty list gives 0.
                    pointList.Add(new TestCoursePoint() { Point = point, PointSeqNo = point.ServerID, Index = pointList.Count == 0 ? 0 : pointList.Max(x => x.Index) + 1 });
                    mViewModel.TestCourseContentDataSourse.Add(contentView);
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and swallowed; points added before it stay in both lists.
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// ポイントの順番を入れ替えるの切り替え
        /// </summary>
        private void OnSwitchChangeOrder(object sender, RoutedEventArgs e)
        {
            // Turns on reorder mode; the up/down grid appears only if there are rows, the edit
            // buttons and other controls are disabled, and the toggle itself is re-enabled so it
            // can be switched off.
            mIsChangeOrder = true;
            if (mViewModel.TestCourseContentDataSourse.Count > 0)
            {
                this.gridMove.Visibility = Visibility.Visible;
            }

            //ボタンを非活性化
            SetButtonEnable(false);
            // 非活性化
            SetDisplayEnable(false);
            // ON
            SetToggleButtonChangeTestCourse(true);
            // ドロップアウトを可にする
            this.listViewTestCourseContent.AllowDrop = true;

        }
        /// <summary>
        /// Leaves reorder mode and re-enables every control that was disabled when it was turned
        /// on.
        /// </summary>
        private void OffSwitchChangeOrder(object sender, RoutedEventArgs e)
        {
            mIsChangeOrder = false;
            this.gridMove.Visibility = Visibility.Hidden;
            //ボタンを活性化
            SetButtonEnable(true);
            // 活性化
            SetDisplayEnable(true);
            // ドロップアウトを不可にする
            this.listViewTestCourseContent.AllowDrop = false;
        }

        #region テキスト入力イベント
        /// <summary>
        /// テキストに入力できる文字制限イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxDisplaySmart_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed characters that CheckDisplayName rejects are dropped by marking the event
            // handled.
            if (!UtilAppTextField.CheckDisplayName(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// テキストに入力できる文字制限イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxTestCourse_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// テキストに貼り付けできる文字制限イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxTestCourse_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only pasted Unicode text, with conversion allowed, is checked, using the
            // display-name rule; a rejected paste is cancelled and nothing is inserted.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                if (!UtilAppTextField.CheckDisplayName(e.SourceDataObject.GetData(DataFormats.UnicodeText) as string))
                {
                    e.CancelCommand();
                }
            }
        }
        #endregion
        #endregion
        #region Get関数

        public List<TestCourse> GetTestCourseList()
        {
            // Returns the list reference itself: after a successful sync this is the list reloaded
            // from the controller, otherwise whatever ButtonClose_Click left.
            return mDBDataSource;
        }
        #endregion

        #region Display関数
        /// <summary>
        /// 測定コースの内容の表示
        /// </summary>
        /// <param name="course">測定コースの内容</param>
        private void DisplayTestCourseContent(TestCourse course)
        {
            // With no course selected, the content rows are left unchanged.
            if (mSelectedTestCourseIndex != LIST_NOT_SELECTED)
            {
                //測定コース内容のリストのクリア
                if (mViewModel.TestCourseContentDataSourse.Count > 0)
                {
                    mViewModel.TestCourseContentDataSourse.Clear();
                }
                // The send toggle is set to match the course's SendFlag.
                if (course.SendFlag == SEND_ON)
                {
                    this.toggleButtonMainSetting.SetChecked(true);
                }
                else
                {
                    this.toggleButtonMainSetting.SetChecked(false);
                }
                // Measurer selection rule: MeasurerSeqNo 0 gives no selection, an admin course
                // gives the first entry, and any other course gives the entry whose ServerID
                // matches. When no entry matches, FindIndex returns -1, which also leaves no
                // selection. If the index changes, ComboBox_SelectionChanged runs and writes that
                // measurer back to the course.
                if(mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurerSeqNo == 0)
                {
                    this.comboBox.SelectedIndex = LIST_NOT_SELECTED;
                }
                else if (mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.AdminFlag == ADMIN_FLAG_ON)
                {
                    comboBox.SelectedIndex = LIST_FIRST_SELECTED;
                }
                else
                {
                    comboBox.SelectedIndex = mMeasurerList.FindIndex(x => x.ServerID == mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurerSeqNo);
                }

                // Both text boxes start disabled; they open only through the edit buttons.
                this.textBoxTestCourse.IsEnabled = false;
                this.textBoxTestCourse.Text = course.Name;

                this.textBoxDisplaySmart.IsEnabled = false;
                this.textBoxDisplaySmart.Text = course.DisplayName;

                // ポイントのIndex順でソートする
                course.MeasurementPointList.Sort((a, b) => (a.Index - b.Index));
                // The point list has just been sorted in place by Index, so the rows built here
                // follow the same order as the list, which MoveData, the trash and Border_MouseUp
                // rely on.
                for (int i = 0; i < course.MeasurementPointList.Count; i++)
                {
                    ViewTestCourseContent contentView = new ViewTestCourseContent();
                    BitmapImage photo = Icons.GetDisplayPointImage(course.MeasurementPointList[i].Point.Photo);

                    if (photo != null)
                    {
                        contentView.Photo = photo;
                    }

                    contentView.Point = course.MeasurementPointList[i].Point;
                    contentView.PointName = course.MeasurementPointList[i].Point.Point;
                    contentView.SmartDisplayPointName = course.MeasurementPointList[i].Point.DisplayName;
                    mViewModel.TestCourseContentDataSourse.Add(contentView);
                }
            }
        }


        /// <summary>
        /// メジャーオーバーのコンボボックスの表示
        /// </summary>
        private void DisplayMeasurerComboBox()
        {
            // Names are added without clearing the combo box, so its indices line up with
            // mMeasurerList only when this runs once, as it does in Window_Loaded.
            mMeasurerList = this.mMeasurerController.GetMeasurer();
            //メジャーオーバーのコンボボックスの表示
            if (mMeasurerList.Count > 0)
            {
                foreach (Measurer measurer in mMeasurerList)
                {
                    this.comboBox.Items.Add(measurer.MeasurerName);
                }
            }
        }

        #endregion

        #region 測定コース編集

        /// <summary>
        /// 測定コース編集
        /// </summary>
        private void ChangeTestCourse()
        {
            // 編集モード
            if (mIsEditModeTestCourse)
            {
                // Entering edit mode changes the button to its editing style and unlocks the name
                // box.
                this.buttonTestCourse.Style = FindResource("buttonEditStyle") as Style;
                this.textBoxTestCourse.IsEnabled = true;
            }
            else
            {
                // 名前の入力チェック
                if (!UtilAppTextField.CheckTestCourseName(textBoxTestCourse.Text))
                {
                    // フォーカスを再度当て直し
                    mIsEditModeTestCourse = true;
                    // An invalid name keeps edit mode on and returns before the enabling below, so
                    // the other controls stay disabled until the name passes the check.
                    return;
                }
                // The name is written to the TestCourse and to the row, so the course list shows
                // the new name at once.
                mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.Name = textBoxTestCourse.Text;
                mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourseName = textBoxTestCourse.Text;

                this.buttonTestCourse.Style = FindResource("buttonNotEditStyle") as Style;
                this.textBoxTestCourse.IsEnabled = false;
            }

            //ボタンの活性
            // 削除
            this.buttonDelete.IsEnabled = !mIsEditModeTestCourse;
            // 複製
            this.buttonDuplication.IsEnabled = !mIsEditModeTestCourse;

            //表示の活性
            SetDisplayEnable(!mIsEditModeTestCourse);
            // While the name is being edited, the point rows, the other controls and the
            // display-name button are disabled, so only one edit can run at a time.
            SetListViewTestCourseContent(!mIsEditModeTestCourse);

            // The display-name box is always locked here; it opens only through its own button.
            this.textBoxDisplaySmart.IsEnabled = false;
            this.buttonDisplaySmart.IsEnabled = !mIsEditModeTestCourse;
        }
        #endregion

        #region スマート表示名称編集
        /// <summary>
        /// スマート表示名称編集
        /// </summary>
        private void ChangeDisplayName()
        {
            //編集モード
            if (mIsEditModeSmartDisplayName)
            {
                // Entering edit mode changes the button to its editing style and unlocks the
                // display-name box.
                this.buttonDisplaySmart.Style = FindResource("buttonEditStyle") as Style;
                this.textBoxDisplaySmart.IsEnabled = true;
            }
            else
            {
                // 表示名の入力チェック
                if (!UtilAppTextField.CheckDisplayName(textBoxDisplaySmart.Text))
                {
                    // フォーカスを再度当て直し
                    mIsEditModeSmartDisplayName = true;
                    // A rejected display name keeps edit mode on and returns before the controls
                    // are re-enabled.
                    return;
                }

                // DB更新後に測定コース一覧バインディング用に更新しておく
                mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.DisplayName = textBoxDisplaySmart.Text;
                // The display name is written to the TestCourse and to the row, so the list shows
                // it without a reload.
                mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].SmartDisplayTestCourseName = textBoxDisplaySmart.Text;

                this.buttonDisplaySmart.Style = FindResource("buttonNotEditStyle") as Style;
                this.textBoxDisplaySmart.IsEnabled = false;
            }

            //ボタンの活性
            // 削除
            this.buttonDelete.IsEnabled = !mIsEditModeSmartDisplayName;
            // 複製
            this.buttonDuplication.IsEnabled = !mIsEditModeSmartDisplayName;

            //表示の活性
            SetDisplayEnable(!mIsEditModeSmartDisplayName);
            // Mirrors ChangeTestCourse: while the display name is edited, the name button and the
            // other controls are disabled.
            SetListViewTestCourseContent(!mIsEditModeSmartDisplayName);
            
            this.textBoxTestCourse.IsEnabled = false;
            this.buttonTestCourse.IsEnabled = !mIsEditModeSmartDisplayName;
        }
        #endregion

        #region 活性設定
        /// <summary>
        /// 各パラメータ更新中以外の活性設定
        /// </summary>
        /// <param name="isEnabled">活性設定</param>
        private void SetDisplayEnable(bool isEnabled)
        {
            // Controls outside the four edit buttons, shared by both edit modes and by reorder
            // mode.
            this.toggleButtonChangeTestCourse.IsEnabled = isEnabled;
            this.toggleButtonMainSetting.IsEnabled = isEnabled;
            this.listViewTestCourseList.IsEnabled = isEnabled;
            this.buttonOK.IsEnabled = isEnabled;
            this.imageAdd.IsEnabled = isEnabled;
            this.imageTestCourseAdd.IsEnabled = isEnabled;
            this.comboBox.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Only the reorder toggle, so it stays usable after SetDisplayEnable(false).
        /// </summary>
        private void SetToggleButtonChangeTestCourse(bool isEnabled)
        {
            this.toggleButtonChangeTestCourse.IsEnabled = isEnabled;
        }
        /// <summary>
        /// Point rows; disabled while a name or display name is being edited.
        /// </summary>
        private void SetListViewTestCourseContent(bool isEnabled)
        {
            this.listViewTestCourseContent.IsEnabled = isEnabled;
        }
        /// <summary>
        /// The four edit buttons, switched together when reorder mode changes.
        /// </summary>
        private void SetButtonEnable(bool isEnabled)
        {
            this.buttonDelete.IsEnabled = isEnabled;
            this.buttonDuplication.IsEnabled = isEnabled;
            this.buttonDisplaySmart.IsEnabled = isEnabled;
            this.buttonTestCourse.IsEnabled = isEnabled;
        }
        #endregion

        /// <summary>
        /// スマート表示のポイントが変更されている場合は対象を取得
        /// </summary>
        private MeasurementPoint GetDisplayTestCourseMeasurementPoint(MeasurementPoint point)
        {
            // Searches every course, hidden flagged ones included, and returns the first point
            // matching on ServerID or RowID; if none matches, the argument is returned unchanged.
            foreach (ViewTestCourse course in mViewModel.TestCourseListDataSourse)
            {
                foreach (TestCoursePoint testPoint in course.TestCourse.MeasurementPointList)
                {
                    if (!testPoint.Point.ServerID.Equals(point.ServerID) && !testPoint.Point.RowID.Equals(point.RowID))
                    {
                        continue;
                    }
                    return testPoint.Point;
                }
            }
            return point;
        }

        #region ドラック移動

        /// <summary>
        /// 一覧が変更されたときの処理
        /// </summary>
        private void ListViewTestCourseList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, for example when the rows are
            // rebuilt; the content rows are then kept.
            mSelectedTestCourseIndex = listViewTestCourseList.SelectedIndex;
            if (mSelectedTestCourseIndex != LIST_NOT_SELECTED)
            {
                // The course object behind the selected row is the one shown and edited.
                TestCourse course = mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse;
                DisplayTestCourseContent(course);
            }
        }

        /// <summary>
        /// 詳細の一覧がクリックされたときの動作
        /// </summary>
        private void ListViewTestCourseContent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // The row index is stored for the trash, the point editor and the up/down handlers;
            // outside reorder mode the routed event is marked handled so it stops bubbling.
            mSelectedTestCoursePointIndex = listViewTestCourseContent.SelectedIndex;

            if (!mIsChangeOrder)
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// 詳細一覧の一行目クリックしたときの動作(保存)
        /// </summary>
        private void ListViewTestCourseContent_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press position relative to the window, which MouseMove compares against.
            mStartPoint = e.GetPosition(null);
        }

        /// <summary>
        /// 詳細一覧の各部分の移動したときの動作
        /// </summary>
        private void ListViewTestCourseContent_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Point point = e.GetPosition(null);
            System.Windows.Vector diff = mStartPoint - point;
            // A drag starts only while the left button is held and the pointer has moved farther
            // than the system minimum drag distance along either axis.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||  
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    ListView listViewTemp = sender as ListView;
                    // Walks up from the element under the pointer to its row; a press outside any
                    // row starts no drag.
                    ListViewItem listViewItemTemp = Common.FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    if (listViewItemTemp == null)
                    {
                        return;
                    }
                    
                    ViewTestCourseContent viewTestCourseContent = (ViewTestCourseContent)listViewTemp.ItemContainerGenerator.ItemFromContainer(listViewItemTemp);
                    if (viewTestCourseContent == null)
                    {
                        return;
                    }
                    // The move source is taken from the current selection, not from the row under
                    // the pointer.
                    mScrollStartIndex = listViewTestCourseContent.SelectedIndex;
                    System.Windows.DataObject dataObj = new System.Windows.DataObject("ViewTestCourseContent", viewTestCourseContent);
                    // DoDragDrop blocks until the drop or cancel, and the drop handler reads
                    // mScrollStartIndex during that call.
                    DragDrop.DoDragDrop(listViewItemTemp, dataObj, System.Windows.DragDropEffects.Move | System.Windows.DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// ドロップ先の要素に対してマウスがドラッグした状態でエンターしたとき
        /// </summary>
        private void ListViewTestCourseContent_DragEnter(object sender, DragEventArgs e)
        {
            // Refuses the drag when the payload format is missing or the event does not come from
            // the list itself.
            if (!e.Data.GetDataPresent("ViewTestCourseContent") || sender != e.Source)
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        /// ドロップ先の要素に対してドロップされたときの動作。
        /// </summary>
        private void ListViewTestCourseContent_Drop(object sender, DragEventArgs e)
        {
            // Stays -1 unless a row under the drop point is found in the content rows.
            int scrollEndIndex = -1;
            if (e.Data.GetDataPresent("ViewTestCourseContent") && sender == e.Source)
            {
                ListView listView = sender as ListView;

                // A drop outside any row is refused and changes nothing.
                ListViewItem listViewItem =  Common.FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (listViewItem == null)
                {
                    e.Effects = System.Windows.DragDropEffects.None;
                    return;
                }
                ViewTestCourseContent dataView = (ViewTestCourseContent)listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
                
                e.Effects = System.Windows.DragDropEffects.Move;

                // The target is the position of the row under the drop point; IndexOf gives -1 if
                // it is not in the collection.
                scrollEndIndex = mViewModel.TestCourseContentDataSourse.IndexOf(dataView);
               
                // Both indices must be valid; the point list is reordered first and the rows then
                // get the same move, keeping them aligned. For example, start 0 and end 2 moves
                // the first point to third place and shifts the other two up.
                if (mScrollStartIndex >= 0 && scrollEndIndex >= 0)
                {                    
                    MoveData(mScrollStartIndex, scrollEndIndex);
                    mViewModel.TestCourseContentDataSourse.Move(mScrollStartIndex, scrollEndIndex);
                }

                // Reset so a later drop cannot reuse an old start index.
                mScrollStartIndex = -1;
            }
        }
        
        /// <summary>
        /// Scrolls the list while a drag is held near its top or bottom edge.
        /// </summary>
        private void ListViewTestCourseContent_PreviewDragOver(object sender, DragEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null) 
            {
                return;
            }

            // With no ScrollViewer inside the list, there is nothing to scroll.
            ScrollViewer scrollViewer = Common.FindChildren<ScrollViewer>(fe);
            if (scrollViewer == null)
            {
                return;
            }

            // The edge band is as many pixels as there are rows; with 10 rows, pointing within 10
            // px of the top scrolls up by one unit of VerticalOffset.
            double tolerance = this.listViewTestCourseContent.Items.Count;
            double verticalPos = e.GetPosition(fe).Y;
            double offset = 1;

            if (verticalPos < tolerance) 
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - offset);
            }
            else if (verticalPos > fe.ActualHeight - tolerance) 
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset);
            }
        }



        /// <summary>
        /// 上に順序を変更
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void TextBlockMoveUp_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Requires a stored row index and a selected row; the first selected row is the one
            // moved.
            if (mSelectedTestCoursePointIndex == -1)
            {
                return;
            }
            if (listViewTestCourseContent.SelectedItems.Count == 0)
            {
                return;
            }
            ViewTestCourseContent dataView = (ViewTestCourseContent)this.listViewTestCourseContent.SelectedItems[0];
            int index = mViewModel.TestCourseContentDataSourse.IndexOf(dataView);
            // The top row cannot move up; otherwise the point list and the rows swap the same two
            // positions.
            if (index > 0)
            {
                MoveData(index, index - 1);
                mViewModel.TestCourseContentDataSourse.Move(index, index - 1);
            }


            // Brings the selected row back into view after the move.
            if (listViewTestCourseContent.SelectedIndex > -1)
            {
                this.listViewTestCourseContent.ScrollIntoView(listViewTestCourseContent.Items[listViewTestCourseContent.SelectedIndex]);
            }
        }
        /// <summary>
        /// 下に順序を変更
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void TextBlockMoveDown_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mSelectedTestCoursePointIndex == -1)
            {
                return;
            }
            if (listViewTestCourseContent.SelectedItems.Count == 0)
            {
                return;
            }
            ViewTestCourseContent dataView = (ViewTestCourseContent)this.listViewTestCourseContent.SelectedItems[0];
            int index = mViewModel.TestCourseContentDataSourse.IndexOf(dataView);
            // The last row cannot move down; otherwise both lists move the same row one place
            // down.
            if (index < mViewModel.TestCourseContentDataSourse.Count - 1)
            {
                MoveData(index, index + 1);
                mViewModel.TestCourseContentDataSourse.Move(index, index + 1);
            }


            if (listViewTestCourseContent.SelectedIndex != listViewTestCourseContent.Items.Count)
            {
                this.listViewTestCourseContent.ScrollIntoView(listViewTestCourseContent.Items[listViewTestCourseContent.SelectedIndex]);
            }
        }

        /// <summary>
        /// メジャーオーバーの値を変更した場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1, which DisplayTestCourseContent sets for courses without a measurer, changes
            // nothing.
            int selectedIndex = comboBox.SelectedIndex;
            if (selectedIndex == LIST_NOT_SELECTED)
            {
                return;
            }
            // The combo index is used directly as an index into mMeasurerList, which was filled in
            // the same order.
            Measurer measurer = mMeasurerList[selectedIndex];
            // 一番最初の場合はIndex0(admin)を設定　
            if (selectedIndex.Equals(LIST_FIRST_SELECTED)) 
            {               
                // The first entry is stored with its UserSeq and the admin flag on, and any other
                // entry with its ServerID and the flag off; DisplayTestCourseContent reads them
                // back the same way.
                mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurerSeqNo = measurer.UserSeq;
                mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.AdminFlag = ADMIN_FLAG_ON;
            }
            else
            {
                mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurerSeqNo = measurer.ServerID;
                mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.AdminFlag = ADMIN_FLAG_OFF;
            }

            // The Measurer object is also stored on the course, next to its sequence number.
            mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.Measurer = measurer;
        }
        #endregion

        /// <summary>
        /// ポイントを変更する場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Point editing is available only outside reorder mode.
            if (!mIsChangeOrder)
            {
                // A trash click sets this flag first; here it is cleared, and no editor opens for
                // that click.
                if (mIsPressedTrashButton)
                {
                    mIsPressedTrashButton = false;
                    return;
                }

                if (mSelectedTestCoursePointIndex == -1)
                {
                    return;
                }

                // The row index is used as an index into the course's point list, which holds
                // because both follow the same order.
                MeasurementPoint selectedPoint = mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList[mSelectedTestCoursePointIndex].Point;
                EditSmartDisplayNameWindow editView = new EditSmartDisplayNameWindow(selectedPoint);
                editView.ShowDialog();

                // The edited point is read after the modal dialog closes.
                MeasurementPoint editPoint = editView.GetMeasurementPoint();

                // 対象の名称を変更し、すべてのリストを更新する
                foreach (ViewTestCourse course in mViewModel.TestCourseListDataSourse)
                {
                    foreach (TestCoursePoint point in course.TestCourse.MeasurementPointList)
                    {
                        // Same ServerID-or-RowID match as when adding a point; every course that
                        // uses the point gets the edited object.
                        if (!point.Point.ServerID.Equals(selectedPoint.ServerID) && !point.Point.RowID.Equals(selectedPoint.RowID))
                        {
                            continue;
                        }
                        point.Point = editPoint;
                    }
                }
                // Visible rows are matched on ServerID only.
                foreach (ViewTestCourseContent item in mViewModel.TestCourseContentDataSourse)
                {
                    if (item.Point.ServerID == editPoint.ServerID)
                    {
                        item.SmartDisplayPointName = editPoint.DisplayName;
                    }
                }
                // The selected row is updated directly, even if its ServerID did not match above.
                mViewModel.TestCourseContentDataSourse[mSelectedTestCoursePointIndex].SmartDisplayPointName = editPoint.DisplayName;
            }
        }

        /// <summary>
		/// Index(順番)変更処理
		/// </summary>
		/// <param name="startIndex">対象</param>
		/// <param name="endIndex">移動先</param>
		private void MoveData(int startIndex, int endIndex)
        {

            // 入れ替えデータ保存
            TestCoursePoint tmpPoint = mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList[startIndex];

            // 対象データ削除
            mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList.RemoveAt(startIndex);

            // 対象データ挿入
            mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList.Insert(endIndex, tmpPoint);

            // Indexの変更
            for (int i = 0; i < mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList.Count; i++)
            {
                // Removing and then inserting at endIndex gives the same result as
                // ObservableCollection.Move, so the list stays aligned with the rows. Every Index
                // is then set to its position; for example, points A, B, C moved from 0 to 2
                // become B, C, A with Index 0, 1, 2.
                if (mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList[i].Index != i)
                {
                    mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse.MeasurementPointList[i].Index = i;
                }
            }
        }

        #region シナリオ
        /// <summary>
        /// シナリオ名を変更した際に、ビュー上リターンキーを押すことによって編集モードを終了する
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void TextBoxTestCourse_KeyDown(object sender, KeyEventArgs e)
        {
            //入力が中止になった場合、元のテキストが表示される
            if (!string.IsNullOrEmpty(this.textBoxTestCourse.Text))
            {
                // Enter toggles edit mode like the button, only while the box holds text; with an
                // empty box Enter does nothing.
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    mIsEditModeTestCourse = !mIsEditModeTestCourse;
                    ChangeTestCourse();
                }
            }
        }

        /// <summary>
        /// シナリオ表示名を変更した際に、ビュー上リターンキーを押すことによって編集モードを終了する
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void TextBoxDisplaySmart_KeyDown(object sender, KeyEventArgs e)
        {
            //入力が中止になった場合、元のテキストが表示される
            if (!string.IsNullOrEmpty(this.textBoxDisplaySmart.Text))
            {
                // Same Enter handling for the display-name box.
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    mIsEditModeSmartDisplayName = !mIsEditModeSmartDisplayName;
                    ChangeDisplayName();
                }
            }
        }

        /// <summary>
        /// 削除ボタンを押した場合の処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            // With no course selected, nothing is deleted.
            if (listViewTestCourseList.SelectedIndex == LIST_NOT_SELECTED)
            {
                return;
            }
            //「○○を削除します。実行しますか？」
            if (Common.ShowInformationWithOption(Common.GetResource("WD_CHK_22")))
            {
                //現在選択している項目を記憶
                int currentSelectedIndex = listViewTestCourseList.SelectedIndex;
                //一覧の何かしら選択している場合
                if (mSelectedTestCourseIndex != LIST_NOT_SELECTED)
                {
                    // The selected row gives the course object to delete.
                    ViewTestCourse selectCourse = listViewTestCourseList.SelectedItems[0] as ViewTestCourse;
                    // A course with RowId 0 is removed outright only if at least one other row has
                    // the same name; otherwise it is flagged and hidden. Courses with a RowId are
                    // always flagged and hidden, so they stay in the list that Synchronize sends.
                    if (selectCourse.TestCourse.RowId == 0)
                    {
                        if (GetIndexOfTestCourseList(selectCourse.TestCourse))
                        {
                            // A removed row's course is not part of the next Synchronize.
                            mViewModel.TestCourseListDataSourse.RemoveAt(mSelectedTestCourseIndex);
                        }
                        else
                        {
                            selectCourse.TestCourse.DeleteFlag = DELETE_CHECK_ON;
                            mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].VisibleTestCourse = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        selectCourse.TestCourse.DeleteFlag = DELETE_CHECK_ON;
                        mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].VisibleTestCourse = Visibility.Collapsed;
                    }

                    //全部削除された場合の処理
                    if (mViewModel.TestCourseListDataSourse.All(x => x.VisibleTestCourse == Visibility.Collapsed))
                    {
                        // Send and exit page
                        Synchronize();
                    }
                    else
                    {
                        //現在表示している測定コース内容から一つ前の測定コース内容を表示する。
                        //表示されているコースを一つ前に戻し現在表示しているコースを消去
                        int preIndex = 0;
                        // Finds the last unflagged row before the deleted one; preIndex stays 0 if
                        // there is none. For example, deleting row 3 when row 1 is flagged gives
                        // 2.
                        for (int i = 0; i < currentSelectedIndex; i++)
                        {
                            if (mViewModel.TestCourseListDataSourse[i].TestCourse.DeleteFlag != DELETE_CHECK_ON)
                            {
                                preIndex = i;
                            }
                        }
                        TestCourse course;
                        // 前のコースを表示
                        if (preIndex > 0)
                        {
                            // Flagged rows stay in the collection, so these indices count hidden
                            // rows too.
                            listViewTestCourseList.SelectedIndex = preIndex;
                            course = mViewModel.TestCourseListDataSourse[preIndex].TestCourse;
                        }
                        // もし前のコースがなかった場合は一番最初のコースを表示。
                        else
                        {
                            // Otherwise the first unflagged row is chosen, falling back to 0.
                            int selectIndex = 0;
                            for (int i = 0; i < mViewModel.TestCourseListDataSourse.Count; i++)
                            {
                                if (mViewModel.TestCourseListDataSourse[i].TestCourse.DeleteFlag != DELETE_CHECK_ON)
                                {
                                    selectIndex = i;
                                    break;
                                }
                            }
                            listViewTestCourseList.SelectedIndex = selectIndex;
                            course = mViewModel.TestCourseListDataSourse[selectIndex].TestCourse;
                        }
                        // The content is shown explicitly, because setting SelectedIndex raises
                        // SelectionChanged only when the index actually changes.
                        DisplayTestCourseContent(course);
                    }
                }
            }
        }

        /// <summary>
        /// 入力した測定コース名が既存の名前と同じかを確認し、trueの場合は重複させないようにする。
        /// </summary>
        /// <param name="testCourse"></param>
        /// <returns></returns>
        private bool GetIndexOfTestCourseList(TestCourse testCourse)
        {
            // Counts rows with the same name, hidden rows and the course itself included, so true
            // means at least one other row shares the name. A duplicated course "A" gives a count
            // of 2, so the result is true.
            int count = 0;
            for (int i = 0; i < mViewModel.TestCourseListDataSourse.Count; i++)
            {
                if (testCourse.Name.Equals(mViewModel.TestCourseListDataSourse[i].TestCourse.Name))
                {
                    count++;
                }
            }
            if (2 <= count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 複製ボタンを押した場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDuplication_Click(object sender, RoutedEventArgs e)
        {
            DuplicateTestCoutse();
        }

        /// <summary>
        /// 追加ボタンを押した場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageTestCourseAdd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CreateNewTestCourse();
        }
        #endregion

        #region 測定コースの処理
        /// <summary>
        /// 測定コースを複製する
        /// </summary>
        private void DuplicateTestCoutse()
        {
            // With no course rows there is nothing to copy.
            if (mViewModel.TestCourseListDataSourse.Count == 0)
            {
                return;
            }

            if (mSelectedTestCourseIndex != LIST_NOT_SELECTED)
            {
                ViewTestCourse newSeq = new ViewTestCourse();
                ViewTestCourse viewCourse = mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex];

                // A deep copy, so edits to the duplicate leave the source course unchanged.
                TestCourse course = Common.DeepCopy((mViewModel.TestCourseListDataSourse[mSelectedTestCourseIndex].TestCourse));
                //  自動同期されないように、最終更新日付を最小値にする
                course.UpdateDate = UtilDate.GetGregorianMinValue();

                newSeq.SmartDisplayTestCourseName = viewCourse.SmartDisplayTestCourseName;
                newSeq.TestCourseName = viewCourse.TestCourseName;
                newSeq.VisibleLumitester = viewCourse.VisibleLumitester;
                newSeq.VisibleTestCourse = viewCourse.VisibleTestCourse;
                newSeq.TestCourse = course;

                //サーバー側から取得されている測定コースのID関連を新規にする
                if (course != null)
                {
                    // Clearing the ids makes the copy a new course; its name still equals the
                    // source's, which ButtonDelete_Click checks through GetIndexOfTestCourseList.
                    course.RowId = 0;
                    course.TestCourseSeqNo = 0;

                    // The row is appended only when the copy is not null.
                    mViewModel.TestCourseListDataSourse.Add(newSeq);
                }
                // Selecting the new last row displays its content through SelectionChanged.
                this.listViewTestCourseList.SelectedIndex = mViewModel.TestCourseListDataSourse.Count - 1;
            }
        }

        /// <summary>
        /// 新規作成
        /// </summary>
        private void CreateNewTestCourse()
        {
            // Adding is refused once the rows, hidden flagged ones included, number more than
            // TEST_COURSE_MAX_NUM.
            if (mViewModel.TestCourseListDataSourse.Count > TEST_COURSE_MAX_NUM)
            {
                return;
            }

            int newUserSeq = AppPreferences.GetLoginUserSeq();
            //表示されている測定コースの最大値、現在作ったvalueの取得
            mTestCourseNum = GetNewTestCourseNumber();
            // The next number is one above the highest existing one; for names with the prefix
            // followed by 003 and 007, this gives 8.
            mTestCourseNum++;
            TestCourse testCourse = new TestCourse();
            string MeasurementCourse = Common.GetResource("WD_h12_03");
            // The format pads to three digits, so 8 becomes 008; numbers of 1000 or more print in
            // full.
            testCourse.Name = MeasurementCourse + string.Format("{0:000}", mTestCourseNum);
            
            testCourse.UserSeqNo = newUserSeq;
            // New courses start with sending on and with no delete flag.
            testCourse.SendFlag = SEND_ON;
            
            testCourse.DeleteFlag = DELETE_CHECK_OFF;

            ViewTestCourse viewCourse = new ViewTestCourse();
          
            viewCourse.TestCourseName = testCourse.Name;
            viewCourse.VisibleLumitester = Visibility.Visible;
            viewCourse.VisibleTestCourse = Visibility.Visible;
            viewCourse.TestCourse = testCourse;

            //リストに追加
            mViewModel.TestCourseListDataSourse.Add(viewCourse);

            // Selecting the new row raises SelectionChanged, which displays the empty course.
            this.listViewTestCourseList.SelectedIndex = mViewModel.TestCourseListDataSourse.Count - 1;
        }

        /// <summary>
        /// 測定コース作成時に使用できる最大の数値の取得
        /// </summary>
        /// <returns></returns>
        private int GetNewTestCourseNumber()
        {
            // Also makes the content grid visible if it was hidden, before any number is computed.
            if (gridEditTestCourseContent.Visibility == Visibility.Hidden)
            {
                gridEditTestCourseContent.Visibility = Visibility.Visible;
            }

            int maxNumber = 0;
            int num = 0;
            string testCourseNo = Common.GetResource("WD_h12_03");

            if (mViewModel.TestCourseListDataSourse.Count > 0)
            {
                foreach (ViewTestCourse viewCourse in mViewModel.TestCourseListDataSourse)
                {   
                    // Only unflagged rows whose name contains the prefix and is not exactly the
                    // prefix are counted.
                    if (viewCourse.TestCourse.DeleteFlag != DELETE_CHECK_ON
                        && viewCourse.TestCourse.Name.Contains(testCourseNo)
                        && !testCourseNo.Equals(viewCourse.TestCourse.Name))
                    {
                        // Every occurrence of the prefix is removed, and the rest is parsed as the
                        // course number.
                        string strTestCourseNo = viewCourse.TestCourse.Name.Replace(testCourseNo, "");
                        try
                        {
                            num = UtilParse.TryParseInt(strTestCourseNo);
                            if (maxNumber < num)
                            {
                                maxNumber = num;
                            }
                        }
                        catch
                        {
                            // An exception while parsing makes the whole lookup return 0.
                            return 0;
                        }
                    }
                }
            }
            else
            {
                maxNumber = 0;
            }
            return maxNumber;
        }

        #endregion
        #region HTTP通信系

        /// <summary>
		/// OKボタンを押した場合
		/// </summary>
		private void Synchronize()
        {
            // Runs the UI setup through the dispatcher: the page is disabled and the progress
            // window is shown before the background work starts.
            this.Dispatcher.Invoke(() =>
            {
                Common.SetPageEnable(this, false);
                this.mProcessingWindow = null;    //メモリ解放
                this.mProcessingWindow = new ProcessingWindow();
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
            });

            // The send and the controller calls run on a thread-pool task; results return to the
            // UI thread through Dispatcher.Invoke.
            Task.Factory.StartNew(() =>
            {
                // Built from every row in view order, flagged rows included; rows removed outright
                // in ButtonDelete_Click are absent.
                List<TestCourse> synchronizeCourseList = new List<TestCourse>();

                // 送信データ設定
                foreach (ViewTestCourse view in mViewModel.TestCourseListDataSourse)
                {
                    synchronizeCourseList.Add(view.TestCourse);
                }
                // mDBDataSource is replaced before the update, so after a failure
                // ButtonClose_Click works on this list.
                mDBDataSource = synchronizeCourseList;
                // 暫定更新を行い、同期を行う
                String errorMessage = null;
                // A null or empty message means the update succeeded.
                errorMessage = mTestCourseController.updateTestCourseList(synchronizeCourseList);
                

                if (string.IsNullOrEmpty(errorMessage))
                {
                    // The result arrives in OnDatabaseSynchronizeFinished, which this window
                    // receives as the controller's delegate; the progress window stays open until
                    // then.
                    mTestCourseController.SynchronizeDBRequest();
                }
                else
                {
                    //更新失敗時に発生する処理
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // On failure the progress window is closed, the error is shown and the
                        // page is re-enabled; the edits stay as they were.
                        if (this.mProcessingWindow != null)
                        {
                            this.mProcessingWindow.CloseWindow();
                        }                        
                        Common.ShowError(errorMessage, "");
                        Common.SetPageEnable(this, true);
                    }));

                }

            });
        }

        /// <summary>
        /// No action is taken for this callback.
        /// </summary>
        public void OnCommunicationSuccess()
        {
        }

        /// <summary>
        /// No action is taken for this callback.
        /// </summary>
        public void OnCommunicationFailed()
        {
        }

        /// <summary>
        /// No action is taken for this callback.
        /// </summary>
        public void OnDisconnected()
        {
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher, because it touches controls and the bound
        /// collections.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            //// DBから取得した結果を表示
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // The progress window is closed and the page re-enabled in both outcomes.
                    if (this.mProcessingWindow != null)
                    {
                        this.mProcessingWindow.CloseWindow();
                    }
                    Common.SetPageEnable(this, true);
                    // エラーならメッセージ表示
                    if (!result)
                    {
                        // On failure, mIsSync stays unchanged and the window keeps the edited
                        // rows.
                        Common.ShowError(errorMessage, null);
                    }
                    else
                    {
                        // 同期済みにする
                        mIsSync = true;
                        // すべてのリストが入力なしの場合はフォームを閉じるだけ
                        if (mDBDataSource.All(x => x.DeleteFlag == 1))
                        {
                            // Closes when every sent course is flagged, which is also true for an
                            // empty list; GetTestCourseList then returns the sent list.
                            this.Close();
                            return;
                        }
                        // サーバーからコールしなおす
                        mDBDataSource = mTestCourseController.GetTestCourseListAll();
                        // A fresh snapshot, so closing later restores this synced state instead of
                        // the state from when the window opened.
                        mOriginalDBSource = Common.DeepCopy(mDBDataSource);
                        // 一つ前のデータをコールして再設定
                        int preSelectIndex = mSelectedTestCourseIndex;                        
                        // 削除したものの数を取得する
                        int removedCount = 0;
                        if (preSelectIndex != 0)
                        {
                            // Counts the flagged rows above the old selection, because they
                            // disappear when the rows are rebuilt. For example, with the selection
                            // at 4 and rows 1 and 2 flagged, the count is 2.
                            for (int i = 0; i < preSelectIndex; i++)
                            {
                                if (mViewModel.TestCourseListDataSourse[i].TestCourse.DeleteFlag == 1)
                                {
                                    removedCount++;
                                }
                            }
                        }

                        // 画面上から消えるためIndex－１する
                        int displayedListIndex = 0;
                        // The selection moves up by that count, so the example above selects row
                        // 2; 0 is the fallback.
                        if (preSelectIndex >= removedCount)
                        {
                            displayedListIndex = preSelectIndex - removedCount;
                        }
                        else
                        {
                            displayedListIndex = 0;
                        }

                        // リストの再作成
                        if (mViewModel.TestCourseListDataSourse.Count > 0)
                        {
                            // Clearing the rows clears the selection; SelectionChanged then stores
                            // -1 and leaves the content as it is.
                            mViewModel.TestCourseListDataSourse.Clear();
                        }

                        // ViewTestCourseList作成
                        if (mDBDataSource.Count > 0)
                        {
                            // The rows are rebuilt the same way as in Window_Loaded, skipping
                            // flagged courses from the reloaded list.
                            foreach (TestCourse course in mDBDataSource)
                            {
                                if (course.DeleteFlag == DELETE_CHECK_ON)
                                {
                                    continue;
                                }

                                ViewTestCourse viewCourse = new ViewTestCourse();
                                viewCourse.TestCourse = course;
                                viewCourse.TestCourseName = course.Name;
                                viewCourse.SmartDisplayTestCourseName = course.DisplayName;
                                viewCourse.VisibleTestCourse = Visibility.Visible;
                                if (course.SendFlag == SEND_ON)
                                {
                                    viewCourse.VisibleLumitester = Visibility.Visible;
                                }
                                else
                                {
                                    viewCourse.VisibleLumitester = Visibility.Collapsed;
                                }
                                mViewModel.TestCourseListDataSourse.Add(viewCourse);
                            }
                        }
                        // Selecting the adjusted index raises SelectionChanged, which displays
                        // that course's content.
                        listViewTestCourseList.SelectedIndex = displayedListIndex;                   

                    }

            }));
        }
        #endregion
    }
}

/*
 * Lets the user edit an AnalysisSearchCondition for analysis searches. The caller must assign
 * Conditions before the window loads, because DisplaySearchCondition reads it at once. On load,
 * every control is filled from that object and from the controllers' lists. Most combo boxes put
 * the WD_NM_14 resource entry at index 0, then restore the saved value by IndexOf and fall back to
 * index 0. While the window is open, selection handlers and the tag and point dialogs write
 * straight into mConditions. OK copies the remaining control values in with GetCondition and hands
 * the object to MainPage for saving, while Cancel sets it to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
	/// <summary>ChangeSearchConditionWindow.xaml の相互作用ロジック</summary>
	public partial class ChangeSearchConditionWindow : Window
	{
		/// <summary>
		/// The condition object being edited; filled and shown at load, changed by the handlers,
		/// and set to null when the user cancels, so a caller reading Conditions afterwards can
		/// tell the two outcomes apart.
		/// </summary>
		private AnalysisSearchCondition mConditions;
		private MeasurementDataController mDataController;
		private MeasurementPointController mPointController;
		private GroupUserDatabaseManager mGroupManager;
		private AnalysisController mAnalysisController;
		private List<GroupUser> mGroupUserList;
		private int mLoginUserSeq;
		/// <summary>
		/// Starts false, and OnSelectionChangedGroup flips it on the first group selection change,
		/// so that first change does not rebuild the set list.
		/// </summary>
		private bool mInitSelected;
		/// <summary>
		/// The value ItemCollection.IndexOf returns when a saved value is not among a combo box's
		/// items.
		/// </summary>
		private const int NOT_FOUND_INDEX = -1;
		public AnalysisSearchCondition Conditions
		{
			set { mConditions = value; }
			get { return mConditions; }
		}
		private VMMultiSelect mViewModel;

		/// <summary>数値入力判定</summary>
		private Regex mRegex = new Regex("[0-9]");
		#region 作業グループに保存される
		/// <summary>
		/// Set name mapped to its measurement points for the selected group, rebuilt by
		/// SelectComboBoxSet; its keys fill comboBoxSet and OnSelectionChangedSet looks the chosen
		/// set up here.
		/// </summary>
		private Dictionary<string, List<MeasurementPoint>> mDictionaryKeySetNameValueMeasurementPointList;
		#endregion

		#region 「計測点」押下時のメニューの設定
		/// <summary>
		/// Point name mapped to measurement points for the current set and group, rebuilt each time
		/// the point button is clicked.
		/// </summary>
		private Dictionary<string, List<MeasurementPoint>> mDictionaryKeyPointNameValueMeasurementPointList;
		#endregion

		/// <summary>
		/// Items offered in the point dialog: index 0 is the WD_NM_14 entry, then the sorted point
		/// names, then an empty string; dialog indices are looked up in this list.
		/// </summary>
		private List<string> mDisplayPointList;
		/// <summary>
		/// Indices the point dialog returned last, each one an index into mDisplayPointList.
		/// </summary>
		private List<int> mSelectedIndexList;
		private TestCourseController mTestCourseController;
		private List<TestCourse> mTestCourseList;
		private MeasurerController mMeasurerController;
		private List<Measurer> mMeasurerList;
		private TagController mTagController;
		/// <summary>
		/// Items offered in the tag dialog, built by CreateSelectTagList; the dialog's returned
		/// indices refer to positions in this list.
		/// </summary>
		private List<string> mDisplayTagList;

		/// <summary>初期化</summary>
		public ChangeSearchConditionWindow()
		{
			// Only empty collections and controllers are created here; no control is filled until
			// Window_Loaded, by which time Conditions has to be set.
			InitializeComponent();

			WindowStartupLocation = WindowStartupLocation.CenterScreen;

			if (mConditions != null)
			{
				mConditions = new AnalysisSearchCondition();
			}
			mDataController = new MeasurementDataController();
			mGroupManager = new GroupUserDatabaseManager();
			mAnalysisController = new AnalysisController();
			mPointController = new MeasurementPointController();
			mTestCourseController = new TestCourseController();
			mMeasurerController = new MeasurerController();
			mTagController = new TagController();
			mGroupUserList = new List<GroupUser>();
			mTestCourseList = new List<TestCourse>();
			mMeasurerList = new List<Measurer>();

			// The logged-in user's sequence number, passed to the set and point queries so they
			// are scoped to that user.
			mLoginUserSeq = AppPreferences.GetLoginUserSeq();

			mDictionaryKeyPointNameValueMeasurementPointList = new Dictionary<string, List<MeasurementPoint>>();
			mDictionaryKeySetNameValueMeasurementPointList = new Dictionary<string, List<MeasurementPoint>>();
			mViewModel = new VMMultiSelect();

			mDisplayPointList = new List<string>();
			mSelectedIndexList = new List<int>();
			mDisplayTagList = new List<string>();
		}

		/// <summary>画面情報を表示する</summary>
		private void Window_Loaded(Object sender, RoutedEventArgs e)
		{
			// Runs after the controls exist, so every combo box and button can be filled from
			// mConditions.
			DisplaySearchCondition();
		}

		/// <summary>キャンセルボタンが押下されたとき。</summary>
		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			// Setting the field to null is how a caller of Conditions sees that the dialog was
			// cancelled.
			mConditions = null;
			Close();
		}

		/// <summary>OKボタンが押下されたとき</summary>
		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			// GetCondition has to run before the save so that control values not kept up to date
			// by handlers, such as dates and checkboxes, are in mConditions.
			GetCondition();
			MainPage.SharedManager().SaveAnalysisSearchCondition(mConditions);
			Close();
		}

		/// <summary>１．画面設定</summary>
		private void DisplaySearchCondition()
		{
			//日時の初期設定。nullの場合はデフォルトの設定
			if (mConditions.StartMeasureDate != null)
			{
				// Stored dates are UTC and are shown as local dates in the picker format.
				datePickerStart.Text = UtilDate.ConvertFromUtcToLocal(mConditions.StartMeasureDate, UtilDate.FORMAT_YYYYMMDD);
			}
			if (mConditions.EndMeasureDate != null)
			{
				datePickerEnd.Text = UtilDate.ConvertFromUtcToLocal(mConditions.EndMeasureDate, UtilDate.FORMAT_YYYYMMDD);
			}
			// With neither date set, the date checkbox is ticked to show that no date range
			// applies.
			if ((string.IsNullOrEmpty(datePickerEnd.Text)) && (string.IsNullOrEmpty(datePickerStart.Text)))
			{
				checkBoxDate.IsChecked = true;
			}

			//測定結果
			textBoxMinValue.Text = mConditions.ResultValueMin;
			// Both bounds are strings; the text boxes only take digits and are normalized when
			// they lose focus.
			textBoxMaxValue.Text = mConditions.ResultValueMax;

			//判定
			checkBoxPass.IsChecked = mConditions.PassChecked;
			checkBoxAttention.IsChecked = mConditions.CautionChecked;
			checkBoxNG.IsChecked = mConditions.FailChecked;
			checkBoxTrash.IsChecked = mConditions.TrashChecked;

			//タグ
			checkBoxContainsSelectedAllTags.IsChecked = mConditions.ContainsSelectedAllTagsChecked;
			checkBoxContainsAnyOfTheSelectedTags.IsChecked = mConditions.ContainsAnyOfTheSelectedTagsChecked;

			//作業グループの初期設定からスタートし、セットの選択で作業者から計測点が変更されていく。
			int userSeq = AppPreferences.GetLoginUserSeq();
			// Calls SearchCondition.Equal for the login user; its result is not stored. loginUser
			// on the next lines is also not used further in this method.
			SearchCondition.Equal("user_seq", userSeq);
			UserInformationController userController = new UserInformationController();
			UserInformation loginUser = userController.GetLoginUserInformation();
			//作業グループ
			SelectComboBoxGroup();
			//セット
			SelectComboBoxSet(true);

			//計測点
			DisplayButtonPoint();

			//実行日
			SelectComboBoxPlan();

			//測定者
			SelectComboBoxMeasurer();

			//シリアル番号
			SelectComboBoxSerialNo();

			SelectComboBoxRemasure();

			UpdateTagDisplay();

			UpdateExcludedTagDisplay();

			// Subscribed only after the initial fill, so restoring the saved set above does not
			// run OnSelectionChangedSet, which would reset the saved measurement point names.
			comboBoxSet.SelectionChanged += OnSelectionChangedSet;
		}

		/// <summary>２．ファイルデータより設定</summary>
		private void GetCondition()
		{
			// Guards against a null field, as after Cancel has cleared it.
			if (mConditions == null)
			{
				mConditions = new AnalysisSearchCondition();
			}

			// Empty picker text is passed through as well; how it converts is up to UtilDate.
			mConditions.StartMeasureDate = UtilDate.ConvertFromInputLocalTimeToUTCTime(datePickerStart.Text);
			mConditions.EndMeasureDate = UtilDate.ConvertFromInputLocalTimeToUTCTime(datePickerEnd.Text);
			mConditions.ResultValueMin = textBoxMinValue.Text;
			mConditions.ResultValueMax = textBoxMaxValue.Text;
			// Nullable<bool>.Value throws if a checkbox is in the indeterminate state, so these
			// boxes are expected to be two-state.
			mConditions.PassChecked = checkBoxPass.IsChecked.Value;
			mConditions.CautionChecked = checkBoxAttention.IsChecked.Value;
			mConditions.FailChecked = checkBoxNG.IsChecked.Value;
			mConditions.TrashChecked = checkBoxTrash.IsChecked.Value;
			// SelectionBoxItem is the item shown in the closed box, so the WD_NM_14 entry or the
			// empty entry is stored as the set name when selected.
			mConditions.MeasureSet = (string)comboBoxSet.SelectionBoxItem;
			mConditions.GroupUserUserID = (string)comboBoxGroup.SelectedItem;

			// The group's user sequence list is looked up again from the chosen group name each
			// time OK is pressed.
			mConditions.GroupUserUserSeqList = mAnalysisController.GetGroupUserSeqList(mConditions.GroupUserUserID);
			mConditions.TestCourseName = (string)comboBoxPlan.SelectionBoxItem;
			mConditions.ContainsSelectedAllTagsChecked = checkBoxContainsSelectedAllTags.IsChecked.Value;
			mConditions.ContainsAnyOfTheSelectedTagsChecked = checkBoxContainsAnyOfTheSelectedTags.IsChecked.Value;
			// Measurer, SerialNo, tag lists, point names and TestCourse are not read here; their
			// handlers have already written them into mConditions.
			mConditions.ReMeasure = (string)comboBoxRemeasure.SelectedItem;
		}

		/// <summary>入力制限</summary>
		private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Typed text is rejected unless it contains a digit, e.g. "5" is accepted and "a" is
			// blocked.
			e.Handled = !mRegex.IsMatch(e.Text);
		}

		/// <summary>パスの制限</summary>
		private void OnPasting(object sender, DataObjectPastingEventArgs e)
		{
			// Only Unicode text is checked; a paste is cancelled only when the text contains no
			// digit at all, and OnLostFocus cleans up the rest.
			if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
			{
				string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
				if (!mRegex.Match(text).Success)
				{
					e.CancelCommand();
				}
			}
		}

		/// <summary>
		/// チェック処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			// Normalizes the box to a plain integer: "007" becomes "7", while "12a", an empty box
			// or a number beyond int range becomes "".
			TextBox box = (TextBox)sender;
			try
			{
				int iValue;
				if (int.TryParse(box.Text, out iValue))
				{
					box.Text = iValue.ToString();
				}
				else
				{
					box.Text = "";
				}
			}
			catch
			{
				box.Text = "";
			}
		}

		/// <summary>「日時」チェックが変化した時</summary>
		private void checkBoxDate_Checked(object sender, RoutedEventArgs e)
		{
			//始日、終日を初期化する
			datePickerStart.Text = string.Empty;
			datePickerEnd.Text = string.Empty;
			// Ticking the box means "no date range", so both pickers are emptied first.
			SetCheckBoxDate(true);
		}

		/// <summary>「始日」が変化した時</summary>
		private void datePickerStart_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// Picking a start date means a date range applies again, so the "all dates" box is
			// unticked.
			SetCheckBoxDate(false);
		}

		/// <summary>「終日」が変化した時</summary>
		private void datePickerEnd_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			SetCheckBoxDate(false);
		}

		/// <summary>日時チェックを外す</summary>
		private void SetCheckBoxDate(bool isCheck)
		{
			checkBoxDate.IsChecked = isCheck;
		}

		/// <summary>計測種」の設定</summary>
		private void SelectComboBoxSet(bool isViewLoad)
		{
			// Cleared first because this runs both at load and on every group change.
			if (comboBoxSet.Items.Count > 0)
			{
				comboBoxSet.Items.Clear();
			}

			//作業グループが選択された時のみ初期化する
			string strSlectedGroup = comboBoxGroup.SelectedItem as string;
			// With no group selected, the set list stays empty and the dictionary keeps its
			// previous contents.
			if (strSlectedGroup == null)
			{
				return;
			}
			mDictionaryKeySetNameValueMeasurementPointList = mAnalysisController.GetSetNameListForSearchItems(mLoginUserSeq, strSlectedGroup);

			//セット情報
			List<string> lstSetName = new List<string>();
			foreach (string stValue in mDictionaryKeySetNameValueMeasurementPointList.Keys)
			{
				lstSetName.Add(stValue);
			}
			//セット名を昇順に並び替える
			lstSetName = mPointController.SortListAsc(lstSetName);

			// Layout of the list: index 0 is the WD_NM_14 entry, then set names in ascending
			// order, then an empty string; e.g. keys {B, A} give [WD_NM_14, A, B, ""].
			comboBoxSet.Items.Add(Common.GetResource("WD_NM_14", null));
			foreach (string stSetName in lstSetName)
			{
				comboBoxSet.Items.Add(stSetName);
			}

			//計測点付設定遷移時、計測点を🈚にする
			comboBoxSet.Items.Add("");

			//検索条件を保管しているクラスのメインから表示する場所を探す
			if (isViewLoad)
			{
				//_MPのセット名を検索し、どの部分を表示状態化を判断する
				int iIndexSetName = comboBoxSet.Items.IndexOf(mConditions.MeasureSet);
				// At load the saved MeasureSet is restored if present; a missing name, or any call
				// after a group change, selects index 0.
				if (iIndexSetName != ChangeSearchConditionWindow.NOT_FOUND_INDEX)
				{
					//選択されていた部分を選択する
					comboBoxSet.SelectedIndex = iIndexSetName;
				}
				else
				{
					comboBoxSet.SelectedIndex = 0;
				}
			}
			else
			{
				comboBoxSet.SelectedIndex = 0;
			}
		}

		/// <summary>作業グループ」の設定</summary>
		private void SelectComboBoxGroup()
		{
			// The list is rebuilt from scratch because this method fills it completely.
			if (comboBoxGroup.Items.Count > 0)
			{
				comboBoxGroup.Items.Clear();
			}

			UserInformationController userController = new UserInformationController();
			UserInformation loginUser = userController.GetLoginUserInformation();

			List<GroupUser> resultGroupUserList = mAnalysisController.GetGroupUsers();
			// With groups available, duplicate user names are added once each; with none, only the
			// login user's ID is shown and the box is disabled so it cannot be changed.
			if (resultGroupUserList.Count > 0)
			{
				//「〇〇(検索するユーザー名」
				comboBoxGroup.Items.Add(Common.GetResource("WD_NM_14", null));

				foreach (GroupUser user in resultGroupUserList)
				{
					if (!comboBoxGroup.Items.Contains(user.UserName))
					{
						comboBoxGroup.Items.Add(user.UserName);
					}
				}

				// Restores the saved group by name, e.g. a saved "userA" found at index 2 selects
				// index 2; if it is not found, index 0 is selected.
				int iIndexUserName = comboBoxGroup.Items.IndexOf(mConditions.GroupUserUserID);
				if (iIndexUserName != -1)
				{
					comboBoxGroup.SelectedIndex = iIndexUserName;
				}
				else
				{
					comboBoxGroup.SelectedIndex = 0;
				}

				comboBoxGroup.IsEnabled = true;
			}
			else
			{
				comboBoxGroup.Items.Add(loginUser.UserID);
				comboBoxGroup.SelectedIndex = 0;
				comboBoxGroup.IsEnabled = false;
			}
		}

		/// <summary>実行日の設定</summary>
		private void SelectComboBoxPlan()
		{
			//初期化
			if (comboBoxPlan.Items.Count > 0)
			{
				comboBoxPlan.Items.Clear();
			}

			comboBoxPlan.Items.Add(Common.GetResource("WD_NM_14", null));

			// Courses with DeleteFlag 1 are left out, and a name is added only once even if
			// several courses share it.
			mTestCourseList = mTestCourseController.GetTestCourseListAll();

			if (mTestCourseList.Count > 0)
			{
				foreach (TestCourse testCourse in mTestCourseList)
				{
					if (testCourse.DeleteFlag != 1)
					{
						if (!comboBoxPlan.Items.Contains(testCourse.Name))
						{
							comboBoxPlan.Items.Add(testCourse.Name);
						}
					}
				}

				// The saved TestCourseName is restored if it is present; if it is not, or if no
				// courses exist, index 0 (the WD_NM_14 entry) is selected.
				int iIndexTestCourseName = comboBoxPlan.Items.IndexOf(mConditions.TestCourseName);
				if (iIndexTestCourseName != -1)
				{
					comboBoxPlan.SelectedIndex = iIndexTestCourseName;
				}
				else
				{
					comboBoxPlan.SelectedIndex = 0;
				}
			}
			else
			{
				comboBoxPlan.SelectedIndex = 0;
			}
		}

		/// <summary>測定者の設定</summary>
		private void SelectComboBoxMeasurer()
		{
			//初期化
			if (comboBoxMeasurer.Items.Count > 0)
			{
				comboBoxMeasurer.Items.Clear();
			}

			comboBoxMeasurer.Items.Add(Common.GetResource("WD_NM_14", null));

			// Filtered like the plan list: deleted measurers are skipped and names are
			// de-duplicated.
			mMeasurerList = mMeasurerController.GetMeasurer();

			if (mMeasurerList.Count > 0)
			{
				foreach (Measurer measurer in mMeasurerList)
				{
					if (measurer.DeleteFlag != 1)
					{
						if (!comboBoxMeasurer.Items.Contains(measurer.MeasurerName))
						{
							comboBoxMeasurer.Items.Add(measurer.MeasurerName);
						}
					}
				}

				// An empty entry is appended last, and only when at least one measurer exists.
				comboBoxMeasurer.Items.Add("");

				//検索条件を保管しているクラスのMeasurerという測定者の名前を検索し、どの部分を表示状態化を判断する

				int iIndexMeasurer = comboBoxMeasurer.Items.IndexOf(mConditions.Measurer);

				if (iIndexMeasurer != ChangeSearchConditionWindow.NOT_FOUND_INDEX)
				{
					//選択されていた部分を選択する
					comboBoxMeasurer.SelectedIndex = iIndexMeasurer;
				}
				else
				{
					comboBoxMeasurer.SelectedIndex = 0;
				}
			}
			else
			{
				comboBoxMeasurer.SelectedIndex = 0;
			}
		}

		/// <summary>シリアル番号</summary>
		private void SelectComboBoxSerialNo()
		{
			//初期化
			if (comboBoxSerialNo.Items.Count > 0)
			{
				comboBoxSerialNo.Items.Clear();
			}

			comboBoxSerialNo.Items.Add(Common.GetResource("WD_NM_14", null));

			List<MeasurementData> lstMeasurementData = new List<MeasurementData>();
			// Serial numbers come from all measurement data fetched with null arguments, skipping
			// rows with DeleteFlg 1 and duplicate numbers.
			lstMeasurementData = mDataController.GetMeasurementData(null, null);
			if (lstMeasurementData.Count > 0)
			{
				foreach (MeasurementData measurementData in lstMeasurementData)
				{
					if (measurementData.DeleteFlg != 1)
					{
						if (!comboBoxSerialNo.Items.Contains(measurementData.SerialNo))
						{
							comboBoxSerialNo.Items.Add(measurementData.SerialNo);
						}
					}
				}

				//検索条件を格納しているクラスのファイルデータのシリアル番号を検索し、 表示する箇所を探す
				int iIndexSerialNo = comboBoxSerialNo.Items.IndexOf(mConditions.SerialNo);
				if (iIndexSerialNo != ChangeSearchConditionWindow.NOT_FOUND_INDEX)
				{
					//元の選択肢を選ぶ
					comboBoxSerialNo.SelectedIndex = iIndexSerialNo;
				}
				else
				{
					comboBoxSerialNo.SelectedIndex = 0;
				}
			}
			else
			{
				comboBoxSerialNo.SelectedIndex = 0;
			}
		}

		/// <summary>対象データ再測定」の設定</summary>
		private void SelectComboBoxRemasure()
		{
			//初期化
			if (comboBoxRemeasure.Items.Count > 0)
			{
				comboBoxRemeasure.Items.Clear();
			}
			// The list always holds three fixed resource entries, and the saved ReMeasure string
			// is selected by matching one of them.
			comboBoxRemeasure.Items.Add(Common.GetResource("WD_NM_14", null));
			// 準備再測定
			comboBoxRemeasure.Items.Add(Common.GetResource("WD_h3_2_08", null));
			// 現在表示中のデータを再測定
			comboBoxRemeasure.Items.Add(Common.GetResource("WD_NM_56", null));

			comboBoxRemeasure.SelectedItem = mConditions.ReMeasure;
		}

		/// <summary>計測点」の設定</summary>
		private void DisplayButtonPoint()
		{
			// Shows the saved point names joined with ", ", e.g. ["P1", "P2"] gives "P1, P2";
			// MeasurePointNameList must be non-null here.
			string strPointName = String.Join(", ", mConditions.MeasurePointNameList.ToArray());
			buttonPoint.Content = strPointName;
		}

		/// <summary>
		/// タグ追加ボタンを表示するメソッド
		/// </summary>
		private void DisplayButtonTag()
		{
			string strButtonName = "";
			if (mConditions.TagNameList != null && mConditions.TagNameList.Count > 0)
			{
				// Label is the tag count followed by the WD_h3_2_03 text, e.g. three tags show "3"
				// plus that text; an empty or null list shows WD_h3_2_07 instead.
				strButtonName = mConditions.TagNameList.Count.ToString() + Common.GetResource("WD_h3_2_03", null);
			}
			else
			{
				strButtonName = Common.GetResource("WD_h3_2_07", null);
			}
			buttonTag.Content = strButtonName;
		}

		/// <summary>
		/// 除外するタグボタンを表示するメソッド
		/// </summary>
		private void DisplayButtonExcludedTag()
		{
			string strButtonName = "";
			if (mConditions.ExcludedTagNameList != null && mConditions.ExcludedTagNameList.Count > 0)
			{
				// Same rule as DisplayButtonTag, but for excluded tags, with WD_h3_2_04 as the
				// empty label.
				strButtonName = mConditions.ExcludedTagNameList.Count.ToString() + Common.GetResource("WD_h3_2_03", null);
			}
			else
			{
				strButtonName = Common.GetResource("WD_h3_2_04", null);
			}
			buttonExcludedTag.Content = strButtonName;
		}

		/// <summary>
		/// datetimetagsテーブルから表示に出力するタグのみTagListに挿入
		/// </summary>
		private void CreateSelectTagList()
		{
			// 前の情報削除
			if (mDisplayTagList.Count > 0)
			{
				// Rebuilt on each dialog open so tags added elsewhere are offered.
				mDisplayTagList.Clear();
			}

			//タグデータベースからタグ情報をすべて取得
			List<Tag> arrayTags = mTagController.GetTagAllList();
			// Index 0 is the WD_NM_14 entry and index 1 is an empty string; OnTagSelectButtonClick
			// relies on both values to treat those picks specially.
			mDisplayTagList.Add(Common.GetResource("WD_NM_14", null));
			mDisplayTagList.Add("");

			foreach (Tag tagData in arrayTags)
			{
				// Each tag is shown with Common.PREFIX_TAG in front, and that prefixed form is
				// what gets stored in the condition's tag lists.
				string pointName = Common.PREFIX_TAG + tagData.TagName;
				if (!mDisplayTagList.Contains(pointName))
				{
					mDisplayTagList.Add(pointName);
				}
			}
		}

		/// <summary>
		/// 表示リストを作成して、二列以上にはみ出たらドットに4つを入れる
		/// </summary>
		/// <param name="originalList"></param>
		/// <param name="listView"></param>
		/// <returns></returns>
		private List<string> CreateDisplayList(List<string> originalList, ListView listView)
		{
			// Null, empty or missing-view input is returned unchanged.
			if (originalList == null || originalList.Count == 0 || listView == null)
			{
				return originalList;
			}

			List<string> displayList = new List<string>(originalList);

			// The copy is bound and laid out first, because real item widths only exist after
			// UpdateLayout; the caller then assigns the return value as ItemsSource.
			listView.ItemsSource = displayList;
			listView.UpdateLayout();

			double listViewActualWidth = listView.ActualWidth;

			// A view that has not been laid out yet has width 0, so the full list is returned
			// without trimming.
			if (listViewActualWidth <= 0)
			{
				return originalList;
			}

			double cumulativeWidth = 0;
			int currentDisplayLines = 1;

			for (int index = 0; index < originalList.Count; ++index)
			{
				// Items without a generated container, for example ones not realized by
				// virtualization, add no width.
				ListViewItem listViewItem = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(index);
				if (listViewItem == null)
				{
					continue;
				};

				double itemWidth = listViewItem.ActualWidth + listViewItem.Margin.Right + listViewItem.Margin.Left;

				// When the next item would overflow the row, a new row starts with that item's
				// width. Example: view width 100 and items 40 wide each. Items 0 and 1 fill row 1
				// (80); item 2 would make 120, so row 2 starts; item 4 would start row 3.
				if ((cumulativeWidth + itemWidth) > listViewActualWidth)
				{
					// 行が切り替わる時用のカウンター
					currentDisplayLines ++;
					// 累積幅を初期化
					cumulativeWidth = itemWidth;

					// 2L以上に表示可能
					if (currentDisplayLines > 2)
					{
						//直近状態の1行にドットを含めた文字列配列（エリプシスオブジェクトを含む）を作成
						List<string> calcDisplayList = originalList.Take(index).ToList();
						// calcDisplayList holds exactly index items, so inserting at index appends
						// the ellipsis after the last item of row 2.
						calcDisplayList.Insert(index, Common.ELLIPSIS_TAG);

						// 2行抜けたら終了
						listView.ItemsSource = calcDisplayList;
						// Laid out again so the ellipsis item's real width can be measured.
						listView.UpdateLayout();

						//2列以上に抜けたらドットの分を調整
						double cumulativeDotWidth = 0;
						for (int lineIndex = 0; lineIndex < calcDisplayList.Count; ++lineIndex)
						{
							ListViewItem lineListViewItem = (ListViewItem)listView.ItemContainerGenerator.ContainerFromIndex(lineIndex);
							if (lineListViewItem == null)
							{
								continue;
							}
							// Adds the width of every item in the trimmed list, both rows and the
							// ellipsis, into one total.
							cumulativeDotWidth += lineListViewItem.ActualWidth + lineListViewItem.Margin.Right + lineListViewItem.Margin.Left;
						}

						//2列目のドットがグリッドのサイズを超えたら1行を追加
						if (cumulativeDotWidth > listViewActualWidth)
						{
							// If that total is wider than the view, one more item is dropped
							// before the ellipsis; in the 40-wide example, 4 items plus the
							// ellipsis exceed 100, so the result is items 0 to 2 followed by the
							// ellipsis.
							displayList = originalList.Take(index - 1).ToList();
							displayList.Add(Common.ELLIPSIS_TAG);
						}
						else
						{
							//2列目のドットがグリッド内に収まる場合はドットを入れているリストを表示
							displayList = calcDisplayList;
						}
						// Stops at the first row beyond two; lists that fit in two rows come back
						// as the full copy.
						break;
					}
					continue;
				}
				cumulativeWidth += itemWidth;
			}
			return displayList;
		}

		/// <summary>タグ情報が変わったときにタグボタンと表示リストを更新するメソッド</summary>
		private void UpdateTagDisplay()
		{
			// 除外以外のボタンに表示されるテキスト更新
			DisplayButtonTag();
			// 除外以外のタグリスト更新
			listViewTagList.ItemsSource = CreateDisplayList(mConditions.TagNameList, listViewTagList);
			// タグがない場合の処理
			listViewTagList.IsEnabled = mConditions.TagNameList.Count > 0;
		}

		/// <summary>タグ情報が変わったときに除外するタグボタンと表示リストを更新するメソッド</summary>
		private void UpdateExcludedTagDisplay()
		{
			// 除外するボタンに表示されるテキスト更新
			DisplayButtonExcludedTag();
			// 除外するタグリスト更新
			listViewExcludedTagList.ItemsSource = CreateDisplayList(mConditions.ExcludedTagNameList, listViewExcludedTagList);
			// タグがない場合
			listViewExcludedTagList.IsEnabled = mConditions.ExcludedTagNameList.Count > 0;
		}

		/// <summary>
		///  TagListWindowを立ち上げて2列以上タグを表示する
		/// </summary>
		/// <param name="tagList">表示するタグリスト</param>
		/// <param name="style">TagListWindowのスタイルネーム</param>
		private void DisplayTagListWindow(List<string> tagList, string style = null)
		{
			// An empty list opens no window.
			if (tagList.Count == 0)
			{
				return;
			}

			TagListWindow dispTagWindow = new TagListWindow(tagList, style);
			// Setting the owner makes the dialog modal over the window that contains this one.
			dispTagWindow.Owner = Window.GetWindow(this);

			try
			{
				dispTagWindow.ShowDialog();
			}
			catch (Exception e)
			{
				// Errors while the dialog is shown are logged and not rethrown, so this window
				// stays open.
				Common.Log(e.ToString());
			}
		}

		/// <summary>
		/// タグ選択ボタンクリックイベント
		/// </summary>
		/// <param name="tagNameList">選択されたタグの数</param>
		/// <param name="isExcludeTag">タグ検索 / 除外タグ検索</param>
		private void OnTagSelectButtonClick(List<string> tagNameList, bool isExcludeTag)
		{
			// teble_datetime_tags_settingsに入っている可変タグリストを追加する
			CreateSelectTagList();

			// The second argument differs from the point dialog's false; what it controls depends
			// on SelectMultiItemWindow.
			SelectMultiItemWindow dlg = new SelectMultiItemWindow(mDisplayTagList, true);

			try
			{
				dlg.ShowDialog();
				//選択された情報があるか地位で判断
				List<int> DefaultSelectIndexList = dlg.GetSelectedIndex();

				if (DefaultSelectIndexList.Count > 0)
				{
					if (tagNameList.Count > 0)
					{
						// tagNameList is the list held in mConditions itself, so clearing and
						// refilling it in place updates the condition with no reassignment.
						tagNameList.Clear();
					}

					foreach (var base_index in DefaultSelectIndexList)
					{
						string tagName = mDisplayTagList[base_index];

						// "全て"を選んだ場合
						if (tagName.Equals(Common.GetResource("WD_NM_14", null)))
						{
							// 全体のタグリストを検索条件タグリストに追加
							tagNameList.AddRange(mDisplayTagList.Where(tag => !tag.Equals(Common.GetResource("WD_NM_14", null)) && !tag.Equals("")));
							break;
						}

						// 省略記号を含まない
						if (!tagName.Equals(""))
						{
							// Example: with [WD_NM_14, "", "#a", "#b"], picks {1, 3} store only
							// "#b", because the empty entry at index 1 is skipped.
							tagNameList.Add(mDisplayTagList[base_index]);
						}
					}
					// タグは順次整列
					tagNameList.Sort();

					// 除外タグと検索 対象タグは別々で表示
					if (isExcludeTag)
					{
						UpdateExcludedTagDisplay();
					}
					else
					{
						UpdateTagDisplay();
					}
				}
			}
			catch (Exception e)
			{
				Common.Log(e.ToString());
			}
		}

		/// <summary>セット」変更時の処理</summary>
		private void OnSelectionChangedSet(object sender, SelectionChangedEventArgs e)
		{
			// A set change drops any point data built for the previous set.
			if (mViewModel.PointDataSource.Count > 0)
			{
				mViewModel.PointDataSource.Clear();
			}

			//セット変更時、計測点を初期化する
			buttonPoint.Content = Common.GetResource("WD_NM_14", null);
			mConditions.MeasurePointNameList.Clear();
			// Points go back to the single WD_NM_14 entry, because point names from another set do
			// not apply.
			mConditions.MeasurePointNameList.Add(Common.GetResource("WD_NM_14", null));

			//何も入っていない時、nullのとき抜ける
			string selectedValue = comboBoxSet.SelectedItem as string;
			// Null occurs while the set list is cleared and refilled.
			if (selectedValue == null)
			{
				return;
			}

			//扇子にセットが無い場合はmeasurementpointlist でnullを入れる
			if (mDictionaryKeySetNameValueMeasurementPointList.Count == 0)
			{
				// With no sets for the group, no point list is applied.
				mConditions.SetNameMeasurementPointList = null;
				return;
			}

			//選択がされているかを判別する
			if (!selectedValue.Equals(Common.GetResource("WD_NM_14", null)))
			{
				// When a set other than WD_NM_14 is chosen but is not a dictionary key, such as
				// the trailing empty entry, SetNameMeasurementPointList keeps its previous value.
				if (mDictionaryKeySetNameValueMeasurementPointList.ContainsKey(selectedValue))
				{
					List<MeasurementPoint> measurementPointList = mDictionaryKeySetNameValueMeasurementPointList[selectedValue];
					//nullチェック
					if (measurementPointList != null)
					{
						mConditions.SetNameMeasurementPointList = measurementPointList;
					}
					else
					{
						mConditions.SetNameMeasurementPointList = null;
					}
				}
			}
			else
			{
				mConditions.MeasurePointNameList.Clear();
				mConditions.MeasurePointNameList.Add(Common.GetResource("WD_NM_14", null));
				mConditions.SetNameMeasurementPointList = null;
				// Choosing WD_NM_14 also drops the point-name mapping built by ButtonPoint_Click.
				mConditions.DictionaryKeyPointNameValueMeasurementPointList = null;
			}
		}

		/// <summary>「実行日」変更時の処理</summary>
		private void OnSelectionChangedPlan(object sender, SelectionChangedEventArgs e)
		{
			int iSelectedIndex = comboBoxPlan.SelectedIndex;
			string selectedName = comboBoxPlan.SelectedItem as string;
			// The course is looked up by name among courses not deleted; when duplicates exist,
			// the first match is used.
			TestCourse selectedCourse = mTestCourseList.FirstOrDefault(c => c.DeleteFlag != 1 && c.Name == selectedName);
			// Index 0 (WD_NM_14) or a name with no live course leaves TestCourse and
			// TestCourseName as they were; GetCondition later overwrites TestCourseName from the
			// box anyway.
			if (iSelectedIndex != 0 && selectedCourse != null)
			{
				mConditions.TestCourseName = selectedCourse.Name;
				mConditions.TestCourse = selectedCourse;
			}
		}

		private void OnSelectionChangedGroup(object sender, SelectionChangedEventArgs e)
		{
			// The first change is only recorded; later changes rebuild the set list with index 0
			// selected, which in turn resets the points through OnSelectionChangedSet.
			if (!mInitSelected)
			{
				mInitSelected = !mInitSelected;
				return;
			}
			SelectComboBoxSet(false);
		}

		/// <summary>「計測点」選択時にポップアップを表示する</summary>
		private void ButtonPoint_Click(object sender, RoutedEventArgs e)
		{
			if (mDisplayPointList.Count > 0)
			{
				mDisplayPointList.Clear();
			}

			string selectedSetValue = comboBoxSet.SelectedItem as string;
			string selectedGroupValue = comboBoxGroup.SelectedItem as string;

			// Points are queried for the currently selected set and group, so the choices always
			// match what the set and group boxes show.
			mDictionaryKeyPointNameValueMeasurementPointList = mAnalysisController.GetPointNameListForSearchItems(mLoginUserSeq, selectedSetValue, selectedGroupValue);

			#region セットの選択に応じて選択可能計測点のチェック
			//計測点名リスト
			List<string> lstPointName = new List<string>();
			foreach (string stValue in mDictionaryKeyPointNameValueMeasurementPointList.Keys)
			{
				lstPointName.Add(stValue);
			}
			//「計測点名」順番変更：昇順
			lstPointName = mPointController.SortListAsc(lstPointName);
			#endregion

			// Same layout as the set list: WD_NM_14 entry, ascending point names, then an empty
			// string.
			mDisplayPointList.Add(Common.GetResource("WD_NM_14", null));
			foreach (string PointName in lstPointName)
			{
				mDisplayPointList.Add(PointName);
			}

			mDisplayPointList.Add("");

			SelectMultiItemWindow dlg = new SelectMultiItemWindow(mDisplayPointList, false);
			//選択前の状態で作ってから、表示する
			try
			{
				dlg.ShowDialog();
				//選択された情報があるか地位で判断
				mSelectedIndexList = dlg.GetSelectedIndex();

				// An empty selection keeps the previous points and mapping.
				if (mSelectedIndexList.Count > 0)
				{
					if (mConditions.MeasurePointNameList.Count > 0)
					{
						mConditions.MeasurePointNameList.Clear();
					}

					Dictionary<string, List<MeasurementPoint>> dictPointNameMeasurePointZip = new Dictionary<string, List<MeasurementPoint>>();
					foreach (int DefaultSelectIndex in mSelectedIndexList)
					{
						string PointName = mDisplayPointList[DefaultSelectIndex];
						// Every chosen entry is stored by name, including WD_NM_14 or the empty
						// entry if picked.
						mConditions.MeasurePointNameList.Add(PointName);
						//「計測点」マッチング対象点リスト設定
						if (mDictionaryKeyPointNameValueMeasurementPointList.Count != 0)
						{
							// Only names that are dictionary keys with a non-null list enter the
							// mapping; e.g. picking WD_NM_14 and "P1" stores both names but maps
							// only "P1".
							if (mDictionaryKeyPointNameValueMeasurementPointList.ContainsKey(PointName))
							{
								List<MeasurementPoint> measurementPoint = mDictionaryKeyPointNameValueMeasurementPointList[PointName];
								if (measurementPoint != null)
								{
									dictPointNameMeasurePointZip.Add(PointName, measurementPoint);
								}
							}
						}
					}
					mConditions.DictionaryKeyPointNameValueMeasurementPointList = dictPointNameMeasurePointZip;

					//選択した計測点の判別
					string strPointName = string.Join(",", mConditions.MeasurePointNameList);
					// Joined with "," and no space, unlike DisplayButtonPoint's ", ".
					buttonPoint.Content = strPointName;
				}
			}
			catch (Exception ex)
			{
				Common.Log(ex.ToString());
			}
		}

		/// <summary>「測定者」変更時の処理</summary>
		private void OnSelectionMeasurer(object sender, SelectionChangedEventArgs e)
		{
			string SelectedValue = comboBoxMeasurer.SelectedItem as string;
			// A null selection, as while the list is cleared and refilled, is ignored so the saved
			// measurer is kept.
			if (SelectedValue == null)
			{
				return;
			}
			mConditions.Measurer = SelectedValue;
		}

		/// <summary>シリアル番号の変更時処理</summary>
		private void OnSelectionSerialNo(object sender, SelectionChangedEventArgs e)
		{
			string SelectedValue = comboBoxSerialNo.SelectedItem as string;
			// Ignored on null for the same reason, so clearing the list does not wipe SerialNo.
			if (SelectedValue == null)
			{
				return;
			}
			mConditions.SerialNo = SelectedValue;
		}

		/// <summary>
		/// Tagからリストクリックするとき
		/// </summary>
		/// <param name="e"></param>
		private void ListViewTagList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Opens the full tag list, since the inline view may be cut to two rows with an
			// ellipsis.
			DisplayTagListWindow(mConditions.TagNameList);
		}
		/// <summary>
		/// 除外するTagからタグリストクリックするとき
		/// </summary>
		/// <param name="e"></param>
		private void ListViewExcludedTagList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Same as the tag list, but with the excluded-tag item style.
			DisplayTagListWindow(mConditions.ExcludedTagNameList, "ExcludedTagListViewListItemStyle");
		}
		/// <summary>
		/// タグボタン選択イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonTag_Click(object sender, RoutedEventArgs e)
		{
			// Passes the condition's own list so the dialog's choice replaces it in place.
			OnTagSelectButtonClick(mConditions.TagNameList, false);
		}
		/// <summary>
		///	除外タグボタン選択イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonExcludedTag_Click(object sender, RoutedEventArgs e)
		{
			OnTagSelectButtonClick(mConditions.ExcludedTagNameList, true);
		}

		/// <summary>
		/// (全て含む)タグチェックボックスがチェックされたときのイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckBoxContainsSelectedAllTags_Checked(object sender, RoutedEventArgs e)
		{
			// The null check covers Checked events raised while the XAML is still loading, before
			// the other box exists.
			if (checkBoxContainsAnyOfTheSelectedTags != null)
			{
				// Ticking "all tags" unticks "any tag", so the two match modes exclude each other.
				checkBoxContainsAnyOfTheSelectedTags.IsChecked = false;
			}
		}
		/// <summary>
		/// (一つの含む)タグチェックボックスチェックされたときのイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckBoxContainsAnyOfTheSelectedTags_Checked(object sender, RoutedEventArgs e)
		{
			if (checkBoxContainsSelectedAllTags != null)
			{
				checkBoxContainsSelectedAllTags.IsChecked = false;
			}
		}
		/// <summary>
		/// (全て含む)タグチェックボックスチェック解除されたときのイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckBoxContainsSelectedAllTags_Unchecked(object sender, RoutedEventArgs e)
		{
			if (checkBoxContainsAnyOfTheSelectedTags != null)
			{
				// もう片方のチェックがされていない場合、自分をチェック
				if (!checkBoxContainsAnyOfTheSelectedTags.IsChecked.GetValueOrDefault())
				{
					// Unticking one box when the other is also unticked ticks it again, so one
					// match mode always stays selected.
					checkBoxContainsSelectedAllTags.IsChecked = true;
				}
			}
		}
		/// <summary>
		/// (一つ以上含む)タグチェックボックスチェック解除されたときのイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckBoxContainsAnyOfTheSelectedTags_Unchecked(object sender, RoutedEventArgs e)
		{
			if (checkBoxContainsSelectedAllTags != null)
			{
				// もう片方のチェックがされていない場合、自分をチェック
				if (!checkBoxContainsSelectedAllTags.IsChecked.GetValueOrDefault())
				{
					// Mirror of the rule above for the "any tag" box.
					checkBoxContainsAnyOfTheSelectedTags.IsChecked = true;
				}
			}
		}

		private void comboBoxRemeasure_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}
	}
}

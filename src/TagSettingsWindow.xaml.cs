/*
 * Lets the user check up to fifteen tags for one measurement record, add or remove tags in the tag
 * master, and then save or hand the selection back. In editable mode, loading the window starts a
 * database sync through TagController. When the sync finishes, the mIsExit flag picks the handler:
 * one loads the record and its tags, the other, after a save, reloads records for the delegate and
 * closes. In selection-only mode no sync runs and saving passes the checked tags to the delegate.
 * mOriginalTagList holds every tag's state, and mDisplayTagList is the filtered, sorted copy shown
 * in the list; both hold the same ViewTagItem instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LumitesterSC
{
    public partial class TagSettingsWindow : Window, TagController.TagControllerDelegate
    {
        /// <summary>
        /// Callbacks to the window's creator. OnTagSettingsSaved follows an editable save and sync,
        /// and OnTagSelectionCompleted ends selection-only mode.
        /// </summary>
        public interface TagSettingsWindowDelegate
        {
            void OnTagSettingsSaved(List<MeasurementData> measurementDataList);
            void OnTagSelectionCompleted(List<ViewTagItem> selectedTags); // 新しいメソッド
        }
        /// <summary>
        /// Compared with the owner window's runtime type name to decide which records to reload
        /// after saving.
        /// </summary>
        private const string MEASUREMENT_DATA_DETAIL_WINDOW = "MeasurementDataDetailWindow";
        private static int MAX_TAG_LENGTH = 20;
        /// <summary>
        /// Upper bound on checked tags per record, enforced in CheckBox_Checked.
        /// </summary>
        private static int MEASUREMENT_DATA_TAG_MAX_COUNT = 15;
        private readonly bool mIsTagEditable;
        /// <summary>
        /// Bound to listViewTags and rebuilt wholesale by CreateDisplayTagList from the matching
        /// items of mOriginalTagList.
        /// </summary>
        private ObservableCollection<ViewTagItem> mDisplayTagList;
        /// <summary>
        /// Every tag state for the record. Add, delete and check actions change these items, and
        /// saving writes this list.
        /// </summary>
        private List<ViewTagItem> mOriginalTagList;
        private MeasurementData mMeasurementData;
        private List<MeasurementData> mMeasurementDataList;
        private ProcessingWindow mProcessingWindow;
        private TagController mTagController;
        private MeasurementDataController mMeasurementDataController;
        /// <summary>
        /// Set before each sync request: false for the sync at open, true for the sync after
        /// saving. OnDatabaseSynchronizeFinished reads it to pick the handler.
        /// </summary>
        private bool mIsExit;
        public TagSettingsWindowDelegate Delegate;

        public TagSettingsWindow(MeasurementData measurementData, bool isTagEditable = true)
        {
            InitializeComponent();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            mIsTagEditable = isTagEditable;
            mMeasurementData = measurementData;
            mTagController = new TagController();
            mMeasurementDataController = new MeasurementDataController();
            // Assigned before any sync is requested, so the completion callback reaches this
            // window.
            mTagController.Delegate = this;
            mDisplayTagList = new ObservableCollection<ViewTagItem>();
            mOriginalTagList = new List<ViewTagItem>();
            listViewTags.ItemsSource = mDisplayTagList;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetupUI();

            if (mIsTagEditable)
            {
                DisplayProgressDialog(true);
                mIsExit = false;
                // The list stays empty until OnDatabaseSynchronizeFinished fills it, and the
                // progress dialog blocks input meanwhile.
                mTagController.SynchronizeDBRequest();
            }
            else
            {
                // Without a sync, the passed record becomes the single entry that later code reads
                // at index 0.
                mMeasurementDataList = new List<MeasurementData> { mMeasurementData };
                mOriginalTagList = mTagController.GetDisplayTagList(mMeasurementDataList[0]);
                CreateDisplayTagList(textBoxSearch.Text);
            }
        }

        private void TextBoxNewTag_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Drops the typed text when it is one of the characters #, double quote, comma or
            // single quote; Contains is a substring test on the four-character string.
            e.Handled = "#\",'".Contains(e.Text);
        }

        private void TextBoxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // The keyword is trimmed here, while other callers pass textBoxSearch.Text as
                // typed.
                CreateDisplayTagList(textBox.Text?.Trim() ?? string.Empty);
            }
        }

        private void TextBoxNewTag_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // The whole paste is cancelled if any character is one of the four blocked by the
                // typing filter.
                if ((e.DataObject.GetData(typeof(string)) as string).Any(c => "#\",'".Contains(c)))
                {
                    e.CancelCommand();
                }
            }
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                ViewTagItem tag = button.Tag as ViewTagItem;
                // After confirmation, deletion only clears IsInMaster. The item stays in
                // mOriginalTagList and is still listed if it is checked or has IsVisibility set.
                if (tag != null && Common.ShowInformationWithOptionTitle(Common.GetResource("WD_CHK_24"), Common.PREFIX_TAG + tag.TagName))
                {
                    tag.IsInMaster = false;
                    CreateDisplayTagList(textBoxSearch.Text);
                }
            }
        }


        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                object sourceDataContext = checkBox.DataContext;
                ViewTagItem tagItem = sourceDataContext as ViewTagItem;
                // Counts other checked items across the full list, not just the displayed ones.
                // With 15 others checked, 15 >= 15, so the new check is refused and the box is
                // reset.
                if (tagItem != null && mOriginalTagList.Count(item => item.IsChecked && item != tagItem) >= MEASUREMENT_DATA_TAG_MAX_COUNT)
                {
                    Common.ShowError(Common.GetResource("WD_ERR_40"));
                    checkBox.IsChecked = false;
                }
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                ViewTagItem tagItem = checkBox.DataContext as ViewTagItem;
                // A non-master tag that is unchecked would fail the display filter. Setting
                // IsVisibility keeps it listed so it can be checked again.
                if (tagItem != null && !tagItem.IsInMaster)
                {
                    tagItem.IsVisibility = true;
                }
            }
        }

        private void ButtonAddTag_Click(object sender, RoutedEventArgs e)
        {
            string tagName = textBoxNewTag.Text.Trim();
            if (string.IsNullOrEmpty(tagName))
            {
                return;
            }

            // タグの数のチェック
            int count = 0;
            ViewTagItem sameNameTagItem = null;
            // A single pass finds any same-name tag and counts the tags currently in the master.
            foreach (ViewTagItem item in mOriginalTagList) // mDisplayTagList ではなく mOriginalTagList を使用
            {
                if (item.TagName.Equals(tagName))
                {
                    sameNameTagItem = item;
                    // Hides a same-name tag that is only shown through IsVisibility. If it is
                    // restored below, IsInMaster keeps it listed.
                    item.IsVisibility = false; // 表示を false に設定
                }
                if (item.IsInMaster)
                {
                    count++; // IsInMaster が true の要素のみカウント
                }
            }

            string errorContent = string.Empty;
            // IsInMasterの数が500以上の場合
            if (count >= 500)
            {
                errorContent = Common.GetResource("WD_ERR_39");
            }

            // 同じ名前のタグが存在する場合
            if (sameNameTagItem != null)
            {
                if (sameNameTagItem.IsInMaster)
                {
                    // A name already in the master replaces any limit message with the duplicate
                    // error.
                    errorContent = Common.GetResource("WD_ERR_06");
                    errorContent += Environment.NewLine;
                    errorContent += Common.GetResource("WD_ERR_38");
                }
                else
                {
                    // Puts the existing non-master item back into the master instead of adding a
                    // second item with the same name.
                    sameNameTagItem.IsInMaster = true;
                    CreateDisplayTagList(textBoxSearch.Text);
                    textBoxNewTag.Text = string.Empty;
                    return;
                }
            }

            // エラーメッセージが設定されている場合
            if (!string.IsNullOrEmpty(errorContent))
            {
                Common.ShowError(errorContent);
                return;
            }

            // New tags start unchecked and in the master.
            mOriginalTagList.Add(new ViewTagItem(tagName, false, true));
            CreateDisplayTagList(textBoxSearch.Text);
            textBoxNewTag.Text = string.Empty;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (mIsTagEditable)
            {
                // Sorting first makes the tag string follow name order.
                SortByViewTagItem(mOriginalTagList); // sorting by tagname
                StringBuilder stringBuilder = new StringBuilder();
                foreach (ViewTagItem tagItem in mOriginalTagList)
                {
                    if (tagItem.IsChecked)
                    {
                        // Each checked tag is written as PREFIX_TAG followed by the name, with no
                        // separator. For example, checked tags B and A become prefix A prefix B.
                        stringBuilder.Append(Common.PREFIX_TAG).Append(tagItem.TagName);
                    }
                }
                // Only the first record in the list gets the new tag string. It is saved before
                // the post-save sync is requested.
                mMeasurementDataList[0].SubInformation = stringBuilder.ToString();
                mTagController.SaveTagList(mOriginalTagList);
                mMeasurementDataController.SaveMeasurementData(mMeasurementDataList);
                DisplayProgressDialog(true);
                // True routes the sync callback to HandleAfterOkSync.
                mIsExit = true;
                mTagController.SynchronizeDBRequest();
            }
            else
            {
                // Selection-only mode returns the checked items and saves nothing.
                List<ViewTagItem> selectedTags = mOriginalTagList.Where(t => t.IsChecked).ToList();
                Delegate.OnTagSelectionCompleted(selectedTags);
                Close();
                return;
            }
        }

        private void SetupUI()
        {
            textBoxNewTag.Visibility = mIsTagEditable ? Visibility.Visible : Visibility.Collapsed;
            buttonAddTag.Visibility = mIsTagEditable ? Visibility.Visible : Visibility.Collapsed;
            buttonSave.Content = mIsTagEditable ? Common.GetResource("WD_BTN_27") : Common.GetResource("WD_SEL_03");
        }

        private List<MeasurementData> GetMeasurementData()
        {
            // Finds the edited record for the logged-in user among undeleted rows. It matches on
            // server_id when ServerID > 0, otherwise on the local rowid.
            int currentUserSequence = AppPreferences.GetLoginUserSeq();
            List<string> searchConditions = new List<string>();
            searchConditions.Add(SearchCondition.Equal("user_seq", currentUserSequence));
            searchConditions.Add(SearchCondition.Equal("del_flg", 0));
            if (mMeasurementData.ServerID > 0)
            {
                searchConditions.Add(SearchCondition.Equal("server_id", mMeasurementData.ServerID));
            }
            else
            {
                searchConditions.Add(SearchCondition.Equal("rowid", mMeasurementData.RowID));
            }
            string searchCond = SearchCondition.JoinWithAndCondition(searchConditions);
            string orderBy = SortDescriptor.JoinWithOrderCondition("measure_date", true);
            return mMeasurementDataController.GetMeasurementData(orderBy, searchCond);
        }

        private List<MeasurementData> GetMeasurementDataList()
        {
            int currentUserSequence = AppPreferences.GetLoginUserSeq();
            List<string> searchConditionsList = new List<string> { SearchCondition.Equal("user_seq", currentUserSequence), SearchCondition.Equal("del_flg", 0) };
            // Builds (point_row_id > 0 AND point_row_id = X) OR (point_id > 0 AND point_id = Y),
            // so a zero id on either side never matches. The result is the user's undeleted
            // records at the same point.
            string pointRowIdCondition = SearchCondition.JoinWithAndCondition(new List<string> { SearchCondition.GreaterThanInt("point_row_id", 0), SearchCondition.Equal("point_row_id", mMeasurementData.PointRowID) });
            string pointIdCondition = SearchCondition.JoinWithAndCondition(new List<string> { SearchCondition.GreaterThanInt("point_id", 0), SearchCondition.Equal("point_id", mMeasurementData.PointID) });
            string pointCondition = SearchCondition.JoinWitOrCondition(new List<string> { pointRowIdCondition, pointIdCondition });
            searchConditionsList.Add(pointCondition);
            string searchCondition = SearchCondition.JoinWithAndCondition(searchConditionsList);
            string orderBy = SortDescriptor.JoinWithOrderCondition("measure_date", true);
            return mMeasurementDataController.GetMeasurementData(orderBy, searchCondition);
        }

        // タグの検索条件を生成
        // リストを更新
        private void CreateDisplayTagList(string keyword)
        {
            try
            {
                // Sorting mOriginalTagList in place makes the displayed order follow tag names.
                SortByViewTagItem(mOriginalTagList);
                List<ViewTagItem> newItems = mOriginalTagList.Where(tagItem =>
                    {
                        // Case-insensitive substring match through ToLower; an empty keyword
                        // matches every tag.
                        bool conformsToKeyword = string.IsNullOrEmpty(keyword) || tagItem.TagName.ToLower().Contains(keyword.ToLower());
                        // A tag is listed if it is checked, in the master, or kept visible.
                        bool isDisplayed = tagItem.IsChecked || tagItem.IsInMaster || tagItem.IsVisibility;
                        return conformsToKeyword && isDisplayed;
                    }).ToList();

                // Dispatcher.Invoke runs the bound-collection update on the UI thread, inline when
                // already there.
                Dispatcher.Invoke(() =>
                {
                    // Clear and re-add replaces the whole view; the filtered items stay the same
                    // instances as in mOriginalTagList.
                    mDisplayTagList.Clear();
                    foreach (ViewTagItem item in newItems)
                    {
                        mDisplayTagList.Add(item);
                    }
                });
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
                Dispatcher.Invoke(() =>
                {
                    Common.ShowError(Common.GetResource("WD_ERR_18"));
                });
            }
        }

        private void SortByViewTagItem(List<ViewTagItem> viewTagItemList)
        {
            // Each item's rank is the index of its name in a sorted copy of the names. For
            // example, C, A, B give C=2, A=0, B=1, which sorts to A, B, C. IndexOf returns the
            // first match, so equal names get equal rank.
            List<string> stringList = viewTagItemList.Select(x => x.TagName).ToList();
            stringList = stringList.OrderBy(x => x).ToList();
            viewTagItemList.Sort((x, y) => stringList.IndexOf(x.TagName).CompareTo(stringList.IndexOf(y.TagName)));
        }

        private void HandleAfterScreenOpenSync(bool result, string errorMessage)
        {
            // Closes the progress dialog before loading, whether or not the sync succeeded.
            DisplayProgressDialog(false);
            Dispatcher.Invoke(() =>
            {
                if (!result)
                {
                    // A failed sync is reported, but loading goes on.
                    Common.ShowError(errorMessage);
                }
                mMeasurementDataList = new List<MeasurementData>();
                mMeasurementDataList = GetMeasurementData();
                // Index 0 requires the query to find the edited record. Its tag list replaces any
                // earlier mOriginalTagList.
                mOriginalTagList = mTagController.GetDisplayTagList(mMeasurementDataList[0]);
                CreateDisplayTagList(textBoxSearch.Text);
            });
        }

        private void HandleAfterOkSync(bool result, string errorMessage)
        {
            DisplayProgressDialog(false);
            Dispatcher.Invoke(() =>
            {
                if (!result) Common.ShowError(errorMessage);
                Window owner = this.Owner;
                List<MeasurementData> measurementDataList = new List<MeasurementData>();
                if (owner != null)
                {
                    // An owner of type MeasurementDataDetailWindow gets only the edited record;
                    // any other owner gets every record at the same point. The delegate is called
                    // only when there is an owner.
                    if (owner.GetType().Name.Equals(MEASUREMENT_DATA_DETAIL_WINDOW))
                    {
                        measurementDataList = GetMeasurementData();
                    }
                    else
                    {
                        measurementDataList = new List<MeasurementData>(GetMeasurementDataList());
                    }
                    Delegate.OnTagSettingsSaved(measurementDataList);
                }
                // Closes whether or not the sync succeeded.
                Close();
            });
        }

        // プログレスによるDBの同期ダイアログを表示
        private void DisplayProgressDialog(bool isShow)
        {
            if (isShow)
            {
                Dispatcher.Invoke(() =>
                {
                    // Disables this window while the processing window is shown.
                    Common.SetPageEnable(this, false);
                    mProcessingWindow = null;
                    mProcessingWindow = new ProcessingWindow();
                    mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
                });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    // Does nothing if no processing window was ever created.
                    if (mProcessingWindow != null)
                    {
                        Common.SetPageEnable(this, true);
                        mProcessingWindow.CloseWindow();
                    }
                });
            }
        }

        /// <summary>
        /// Both handlers run their UI work through Dispatcher.Invoke, so this callback works from
        /// any thread.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            if (mIsExit)
            {
                HandleAfterOkSync(result, errorMessage);
            }
            else
            {
                HandleAfterScreenOpenSync(result, errorMessage);
            }
        }
    }
}

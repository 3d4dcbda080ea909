/*
 * Shows the login user's measurement-point sets as a selectable strip and fills the inner frame
 * with a list or card page for the selected set, chosen by a saved display preference. Page_Loaded
 * builds the strip through DisplaySetList, which restores the set last selected on the parent
 * MainPage. Each selection change navigates the frame and stores the set name back on MainPage.
 * The sync button disables the page, shows a ProcessingWindow and asks MeasurementDataController
 * to synchronize; the controller reports back through OnDatabaseSynchronizeFinished, which closes
 * the window and refreshes MainPage and its notice badge. The edit and setting buttons open the
 * point-edit dialog, behind a password prompt for users without measurer authority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows.Navigation;

namespace LumitesterSC
{
    public partial class MeasurementPage : Page, NoticeController.NoticeControllerDelegate, MeasurementDataController.MeasurementDataControllerDelegate
    {
        /// <summary>
        /// Items for listBoxPointSet in list order: the all-points entry first, then one per set
        /// name. A list box index is therefore also an index into this list, which
        /// DisplayDataListView and DisplayDataCardView rely on.
        /// </summary>
        private List<ViewMeasurement> mPointSetList = null;
        /// <summary>
        /// Navigation service of the inner frameMainPage, read after InitializeComponent has
        /// created the frame; the list and card pages are navigated through it.
        /// </summary>
        private NavigationService mNavigationService = null;
        private MeasurementPointController mPointController = null;
        private MeasurementDataController mDataController = null;
        /// <summary>
        /// Set to true when the list view was last navigated to and false after the card view.
        /// </summary>
        private bool mSwitchFlg = false;           // 切り替え処理中フラグ
        private NoticeController mNoticeController = null;
        /// <summary>
        /// Marks that the running sync was started by this page's button, so
        /// OnDatabaseSynchronizeFinished refreshes MainPage only for that sync and then clears the
        /// flag.
        /// </summary>
        private bool mIsClickedSyncButton = false;
        /// <summary>
        /// Progress window shown while a sync runs; OnDatabaseSynchronizeFinished closes it.
        /// </summary>
        private ProcessingWindow mProcessingWindow = null;

        /// <summary>
        /// Index selected when a remembered set name matches no list entry.
        /// </summary>
        private const int LIST_FIRST_SELECTED = 0;

        /// <summary>
        /// Point list held for MeasurementDataController, which reads and replaces it through
        /// GetMeasurementPointList and SaveMeasurementPointList.
        /// </summary>
        private List<MeasurementPoint> mMeasurementPointList = null;

        public MeasurementPage()
        {
            this.InitializeComponent();
            this.mNavigationService = this.frameMainPage.NavigationService;
            this.mPointController = new MeasurementPointController();
            this.mPointSetList = new List<ViewMeasurement>();
            this.mDataController = new MeasurementDataController();
            this.mNoticeController = new NoticeController();
            this.mMeasurementPointList = new List<MeasurementPoint>();

            // Both controllers call back into this page; without these assignments the sync result
            // would not reach OnDatabaseSynchronizeFinished.
            this.mNoticeController.Delegate = this;
            this.mDataController.Delegate = this;

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // 測定点セット一覧
            this.DisplaySetList();

            // 画面の表示設定を反映
            bool isDisableTop = AppPreferences.GetMeasurementTopDisplay();
            // Despite the local name, true means list view, as OnSelectionChangedMeasurementSet
            // reads the same preference; exactly one of the two toggles ends up checked.
            this.buttonList.IsChecked = isDisableTop;
            this.buttonCard.IsChecked = !isDisableTop;

            // 引き継ぎ測定者＝ゲストの場合は、サーバー同期ボタンを押せなくする
            if (AppPreferences.IsGuestUser())
            {
                // Only the sync button is disabled; every other control stays usable for a guest.
                this.buttonSyncServer.IsEnabled = false;
            }
        }

        //====================
        // Public methods
        //====================

        /// <summary>
        /// データで画面を更新
        /// </summary>
        public void UpdateDisplayData()
        {
            // メインウィンドウのMaimFrameをリフレッシュ
            MainPage mainPage = Common.FindAncestor<MainPage>(this);
            // Refreshing MainPage's frame reloads its current content, which ShowEditPage relies
            // on so that edits made in the dialog are shown.
            mainPage.frameMain.Refresh();
        }

        //====================
        // Private methods
        //====================

        /// <summary>
        /// 測定点セットを表示
        /// </summary>
        private void DisplaySetList()
        {
            // Set names are fetched only for the login user's sequence number.
            UserInformationController uc = new UserInformationController();
            int loginUserSeq = uc.GetLoginUserInformation().UserSeq;
            var pointSetList = new List<string>();
            // 全ての測定点
            pointSetList.Add(Common.GetResource("WD_NM_14"));
            foreach (string item in this.mPointController.GetSetNameList(loginUserSeq))
            {
                pointSetList.Add(item);
            }
 
            // 取得エラー
            if (pointSetList.Count > 1) {
                foreach (string item in pointSetList)
                {
                    ViewMeasurement viewmeasure = new ViewMeasurement();
                    viewmeasure.Set = item;
                    mPointSetList.Add(viewmeasure);
                }

                this.IsDisplayNoPointControl(false);
            }
            else
            {
                this.IsDisplayNoPointControl(true);

                // Any active ProcessingWindow is closed and the page re-enabled, so an empty
                // result does not leave the page blocked. SingleOrDefault throws if more than one
                // active ProcessingWindow is found.
                ProcessingWindow runningProcessWindow = Application.Current.Windows.OfType<ProcessingWindow>().SingleOrDefault(x => x.IsActive);
                
                if(runningProcessWindow != null)
                {
                    runningProcessWindow.CloseWindow();
                    Common.SetPageEnable(this, true);
                }
            }

            this.listBoxPointSet.ItemsSource = this.mPointSetList;

            // This is the name OnSelectionChangedMeasurementSet stored on MainPage, so returning
            // to this page reselects the previous set.
            string measurementTopSelectedSetName = Common.FindAncestor<MainPage>(this).GetMeasurementTopSelectedSetName();
            if (!(string.IsNullOrEmpty(measurementTopSelectedSetName)))
            {
                //氏名からオブジェクトを取得してそれを指定する
                foreach (ViewMeasurement item in this.listBoxPointSet.Items)
                {
                    if (item.Set == measurementTopSelectedSetName)
                    {
                        this.listBoxPointSet.SelectedItem = item;
                        this.listBoxPointSet.ScrollIntoView(item);
                        break;
                    }
                }
                // A stored name that matches no item, such as that of a deleted set, falls back to
                // the first entry.
                if (this.listBoxPointSet.SelectedIndex == -1)
                {
                    this.listBoxPointSet.SelectedIndex = LIST_FIRST_SELECTED;
                }
            } 
            else
            {
                // With no remembered name, the all-points entry at index 0 is selected.
                this.listBoxPointSet.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// ページ全体を有効にする
        /// </summary>
        public void SetPageEnable()
        {
            // Re-enables every control of this page; OnDatabaseSynchronizeFinished does this
            // itself only on failure.
            Common.SetPageEnable(this, true);
        }

        /// <summary>
        /// サーバー同期ボタン クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickedSyncServerButton(object sender, RoutedEventArgs e)
        {
            // スレッド実行終了後にMainPageを更新する為フラグを立てる
            this.mIsClickedSyncButton = true;

            // 同期処理中に他の操作が出来ないように画面を無効にして待機
            this.Dispatcher.Invoke(() =>
            {
                //ProcessingWindow
                Common.SetPageEnable(this, false);
                // A new window is created for each sync, so the field always refers to the one
                // OnDatabaseSynchronizeFinished must close.
                this.mProcessingWindow = null;
                this.mProcessingWindow = new ProcessingWindow();
                this.mProcessingWindow.ShowWindow(Common.GetResource("WD_COMM_STATE_10"));
            });

            // サーバーと同期
            this.mDataController.SynchronizeDBRequest();
        }

        /// <summary>
        /// 測定点編集ボタン クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickedEditMeasurementPoint(object sender, MouseButtonEventArgs e)
        {
            //auth 
            if (!this.IsMeasurerAuthority())
            {
                //パスワードの確認
                RequestPasswordBox requestPasswordBox = new RequestPasswordBox();
                // Users without measurer authority must pass the password dialog. If showing it
                // throws, the error is displayed and PasswordRequestResult still decides whether
                // to continue.
                try
                {
                    requestPasswordBox.ShowDialog();
                }
                catch (Exception ex)
                {
                    Common.ShowError(ex.ToString());
	            }
                if (!requestPasswordBox.PasswordRequestResult)
                {
                    return;
                }
            }

            // After the dialog closes, ShowEditPage refreshes MainPage so that edited sets appear.
            this.ShowEditPage();
        }

        /// <summary>
        /// 設定ボタン クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickedSettingButton(object sender, RoutedEventArgs e)
        {
            //auth 
            if (!this.IsMeasurerAuthority())
            {
                //パスワードの確認
                RequestPasswordBox requestPasswordBox = new RequestPasswordBox();
                // Same password gate as the edit image, and this path also ends in ShowEditPage.
                try
                {
                    requestPasswordBox.ShowDialog();
                }
                catch (Exception ex)
                {
                    Common.ShowError(ex.ToString());
                }
                if (!requestPasswordBox.PasswordRequestResult)
                {
                    return;
                }
            }

            this.ShowEditPage();
        }

        /// <summary>
        /// 一覧表示
        /// </summary>
        private void DisplayDataListView(int index)
        {
            // A fresh page is built for each selection and given the set name to show; navigating
            // replaces whatever the frame held.
            MeasurementListViewPage measurementListViewPage = new MeasurementListViewPage();

            // An empty list gives the page a null set instead of indexing past the end.
            if (mPointSetList.Count <= 0)
            {
                measurementListViewPage.PointSet = null;
            }
            else
            {
                measurementListViewPage.PointSet = this.mPointSetList[index].Set;
            }
            
            this.mSwitchFlg = true;
            this.mNavigationService.Navigate(measurementListViewPage);
        }

        /// <summary>
        /// カード表示
        /// </summary>
        private void DisplayDataCardView(int index)
        {
            MeasurementCardViewPage measurementCardViewPage = new MeasurementCardViewPage();
            if (mPointSetList.Count <= 0)
            {
                measurementCardViewPage.PointSet = null;
            }
            else
            {
                measurementCardViewPage.PointSet = this.mPointSetList[index].Set;
            }
            
            this.mSwitchFlg = false;
            this.mNavigationService.Navigate(measurementCardViewPage);
        }

        private void ShowEditPage()
        {
            EditMeasurementPointWindow editMeasurementPointWindow = new EditMeasurementPointWindow();
            try
            {
                // The dialog blocks until it is closed. An exception from it is only logged, and
                // the display is refreshed either way.
                editMeasurementPointWindow.ShowDialog();
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
            }

            this.UpdateDisplayData();
        }
        private void OnScrollLeft(object sender, MouseButtonEventArgs e)
        {
            // With no selection there is nothing to move from.
            if (this.listBoxPointSet.SelectedIndex == -1) return;

            // At index 0 the left arrow does nothing, so the selection never wraps around.
            if (this.listBoxPointSet.SelectedIndex != 0)
            {
                this.listBoxPointSet.SelectedIndex--;
                // Changing SelectedIndex raises the list box's SelectionChanged event, and
                // ScrollIntoView keeps the new item visible.
                this.listBoxPointSet.ScrollIntoView(listBoxPointSet.Items[listBoxPointSet.SelectedIndex]);
            }
        }

        private void OnScrollRight(object sender, MouseButtonEventArgs e)
        {
            if (this.listBoxPointSet.SelectedIndex == -1) return;

            // At the last index the right arrow does nothing; with 4 items the selection stops at
            // index 3.
            if (this.listBoxPointSet.SelectedIndex != this.listBoxPointSet.Items.Count - 1)
            {
                this.listBoxPointSet.SelectedIndex++;
                this.listBoxPointSet.ScrollIntoView(listBoxPointSet.Items[listBoxPointSet.SelectedIndex]);
            }
        }

        private void OnSelectionChangedMeasurementSet(object sender, SelectionChangedEventArgs e)
        {
            // true selects the list page and false the card page.
            bool isListView = AppPreferences.GetMeasurementTopDisplay();
            int selectedIndex = this.listBoxPointSet.SelectedIndex;
            
            if (isListView)
            {
                this.DisplayDataListView(selectedIndex);
            }
            else
            {
                this.DisplayDataCardView(selectedIndex);
            }
            
            MainPage parent = Common.FindAncestor<MainPage>(this);
            // The set name is stored on MainPage so DisplaySetList can restore this selection when
            // the page is shown again.
            ViewMeasurement viewMeasurement = listBoxPointSet.Items[selectedIndex] as ViewMeasurement;
            parent.SetMeasurementTopSelectedSetName(viewMeasurement.Set);
        }

        /// <summary>
        /// ポイントなし画面
        /// </summary>
        /// <param name="isShow"></param>
        private void IsDisplayNoPointControl(bool isShow)
        {
            if (isShow)
            {
                // The no-point panel replaces the edit image, and the strip and both arrows are
                // disabled, so no selection can be made on the empty list.
                this.stackPanelNoPoint.Visibility = Visibility.Visible;
                this.imagePointSetEdit.Visibility = Visibility.Hidden;
            }
            else
            {
                this.stackPanelNoPoint.Visibility = Visibility.Hidden;
                this.imagePointSetEdit.Visibility = Visibility.Visible;
            }

            this.listBoxPointSet.IsEnabled = !isShow;
            this.imageScrollLeft.IsEnabled = !isShow;
            this.imageScrollRight.IsEnabled = !isShow;
        }

        /// <summary>
        /// 【リストアイコン】を押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCheckedListDisplayButton(object sender, RoutedEventArgs e)
        {
            // The preference is saved and the frame switched only when a set is selected; the edit
            // controls are moved in either case.
            int selectedIndex = this.listBoxPointSet.SelectedIndex;
            if (selectedIndex != -1)
            {
                // 一覧表示で表示する
                AppPreferences.SaveMeasurementTopDisplay(true);

                // 一覧表示
                this.DisplayDataListView(selectedIndex);
            }

            //編集機能を左寄せで表示
            gridPointSetEdit.HorizontalAlignment = HorizontalAlignment.Left;
            // In list layout the edit controls sit at the left with a 250-unit left margin; the
            // card layout moves them to the right.
            gridPointSetEdit.Margin = new Thickness(250, 0, 10, 10);

        }

        /// <summary>
        /// 【カードアイコン】を押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCheckedCardDisplayButton(object sender, RoutedEventArgs e)
        {
            int selectedIndex = this.listBoxPointSet.SelectedIndex;
            if (selectedIndex != -1)
            {
                // カード表示で表示する
                AppPreferences.SaveMeasurementTopDisplay(false);

                // カード表示
                this.DisplayDataCardView(selectedIndex);
            }

            //編集機能を右寄せで表示
            gridPointSetEdit.HorizontalAlignment = HorizontalAlignment.Right;
            gridPointSetEdit.Margin = new Thickness(0, 0, 10, 10);
        }

        private bool IsMeasurerAuthority() {
            // Starts as true, so administrators and users whose MeasurerKbn has bit 0 clear have
            // authority. For example, MeasurerKbn 3 gives 3 & 1 = 1 and false, while 2 gives 0 and
            // true.
            bool result = true;
            MeasurerController mc = new MeasurerController();
            if (mc.IsNowAdministrator())
            {
                return result;
            }

            UserInformationController uc = new UserInformationController();
            UserInformation loginUserInfo = uc.GetLoginUserInformation();

            //測定者区分　（1のとき）

            int bit = loginUserInfo.MeasurerKbn & 1;
            if (bit == 1)
            {
                result =  false;
            }


            return result;
        }

        /// <summary>
        /// メイン画面の測定者お知らせアイコンの件数を更新
        /// </summary>
        private void UpdateMainPageNewNoticeCount()
        {
            MainPage mainPage = Common.FindAncestor<MainPage>(this);
            if (mainPage != null)
            {
                // The measurement menu's entry in MenuDataSource is addressed by the
                // MENU_MEASUREMENT enum value.
                int measurementMenuIndex = (int)MainPage.MENU_ID.MENU_MEASUREMENT;
                int newNoticeCount = this.mNoticeController.GetNewNoticeCount();
                // A count of 0 or less hides the new-notice badge; otherwise the badge shows the
                // count as text, so 3 shows "3".
                if (newNoticeCount <= 0)
                {
                    mainPage.mViewModel.MenuDataSource[measurementMenuIndex].VisibleNewArraivals = Visibility.Collapsed;
                }
                else
                {
                    mainPage.mViewModel.MenuDataSource[measurementMenuIndex].VisibleNewArraivals = Visibility.Visible;
                    mainPage.mViewModel.MenuDataSource[measurementMenuIndex].NewArraivalsString = newNoticeCount.ToString();
                }

                // When MainPage's measurer combo box is at index 0, the login user is saved as a
                // SavedMeasurer with UserID as the measurer name, and MainPage's admin information
                // is updated from the same user.
                if (mainPage.comboBoxMeasurer.SelectedIndex == 0)
                {   
                    UserInformationController uc = new UserInformationController();
                    UserInformation uinfo = uc.GetLoginUserInformation();

                    //SavedMeasurer保存
                    SavedMeasurerController mc = new SavedMeasurerController();
                    SavedMeasurer measurer = new SavedMeasurer();
                    measurer.MeasurerName = uinfo.UserID;
                    measurer.UserSeq = uinfo.UserSeq;
                    mc.SaveMeasurer(measurer);
                    mainPage.UpdateAdminInfo(uinfo);
                }

                mainPage.UpdateMeasurementMenu();
            }
        }

        #region 接続スレッド終了後のアクション

        /// <summary>
        /// DB受信処理正常終了後のアクション
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, string errorMessage)
        {
            // Dispatcher.Invoke runs this handling on the page's UI thread, which owns the
            // controls and windows touched here.
            this.Dispatcher.Invoke(() =>
            {
                if (this.mProcessingWindow != null)
                {
                    this.mProcessingWindow.CloseWindow();
                }

                // On success the page is not re-enabled here; only the failure branch does that,
                // after showing the error.
                if (result)
                {
                    if (this.mIsClickedSyncButton)
                    {
                        Common.FindAncestor<MainPage>(this).UpdateDisplayData();
                        this.mIsClickedSyncButton = false;
                    }

                    this.UpdateMainPageNewNoticeCount();
                }
                else
                {
                    Common.ShowError(errorMessage);
                    Common.SetPageEnable(this, true);
                }
            });
        }

        #endregion

        #region デリゲートメソッド

        /// <summary>
        /// 測定点リスト取得
        /// </summary>
        /// <returns></returns>
        public List<MeasurementPoint> GetMeasurementPointList()
        {
            return this.mMeasurementPointList;
        }
        /// <summary>
        /// 測定点リスト保存
        /// </summary>
        /// <param name="pointList"></param>
        public void SaveMeasurementPointList(List<MeasurementPoint> pointList)
        {
            // The list is replaced by reference and is not copied.
            this.mMeasurementPointList = pointList;
        }

        #endregion

    }
}

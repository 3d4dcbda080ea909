/*
 * Shows a notice list and, for the selected notice, a detail list of up to five text/photo/link
 * rows, and tracks which notices have been read. Page_Loaded checks authority, asking for a
 * password if needed, then loads the notices into mDisplayNoticeList. It mirrors them in the same
 * order into mViewModel.DataSource; the two lists are matched by index when a row is selected.
 * Selecting an unread notice marks it read in the DB and hides its New mark. It then refreshes the
 * New count badge on the enclosing MainPage menu.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Windows.Media;
namespace LumitesterSC
{
    /// <summary>
    /// Interaction logic for NoticePage.xaml
    /// </summary>
    public partial class NoticePage : Page
    {
        /// <summary>
        /// ReadFlag value that means unread; any other value is treated as read.
        /// </summary>
        private const int IS_NEW = 0;
        /// <summary>
        /// SelectedIndex value of a ListView with nothing selected.
        /// </summary>
        private const int LIST_NOT_SELECTED = -1;

        /// <summary>
        /// お知らせ設定の権限ビット
        /// </summary>
        private const int BIT_FLG_INFORMATION_SETTING = 4;

        /// <summary>
        /// ユーザー写真の種別
        /// </summary>
        private const int ALPHABET_U = 2;

        private VMNotice mViewModel;
        /// <summary>
        /// Notices in display order. Index i here is row i of mViewModel.DataSource and of
        /// listViewNotice.
        /// </summary>
        private List<Notice> mDisplayNoticeList;
        private NoticeController mNoticeController;

        public NoticePage()
        {
            InitializeComponent();
            this.mNoticeController = new NoticeController();
            this.mDisplayNoticeList = new List<Notice>();
            this.mViewModel = new VMNotice(); ;
            // The detail grid starts hidden and is shown only once a row is selected.
            IsShowNoticeDetail(false);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsMeasurerAuthority())
            {
                RequestPasswordBox window = new RequestPasswordBox();
                try
                {
                    window.ShowDialog();
                }
                catch (Exception exception)
                {
                    Common.ShowError(exception.ToString(), null);
                }

                // An exception from the dialog is only reported. A false PasswordRequestResult
                // leaves for the measurement screen before any notices are loaded.
                if (!window.PasswordRequestResult)
                {
                    Common.NavigateToMeasurement();
                    return;
                }
            }

            // DBから情報を取得して、ListViewに表示する
            this.mDisplayNoticeList = this.mNoticeController.GetDisplayNotice(false);
            DisplayNotice();
        }
        
        private void listViewInformation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 詳細の表示する
            DisplayNoticeDetail();
            // Runs after DisplayNoticeDetail, so the count is read after MarkReadFlag has updated
            // the DB.
            UpdateMainPageNewNoticeCount();
        }

        #region 一覧画面を表示する

        /// <summary>
        /// お知らせ画面を表示する
        /// </summary>
        private void DisplayNotice()
        {
            CreateDisplayData();
        }

        /// <summary>
        /// 一覧画面のListViewの表示データを作る
        /// </summary>
        private void CreateDisplayData()
        {
            // リストをクリアする
            this.mViewModel.DataSource.Clear();

            // Rows are rebuilt from scratch in the same order as mDisplayNoticeList, which keeps
            // the index match that DisplayNoticeDetail relies on.
            foreach (Notice notice in mDisplayNoticeList)
            {
                // 表示データの本文を取得
                ViewNotice viewNotice = new ViewNotice();
                viewNotice.Notice = notice.Title;

                // New表示のVisibleを設定する
                if (notice.ReadFlag == IS_NEW)
                {
                    // The New mark is visible only for ReadFlag 0.
                    viewNotice.Visible = Visibility.Visible;
                }
                else
                {
                    viewNotice.Visible = Visibility.Collapsed;
                }

                // ViewModelに設定する
                mViewModel.DataSource.Add(viewNotice);
            }

            // ListViewにデータを表示できるようにデータを紐付けする
            listViewNotice.DataContext = mViewModel;
        }
        #endregion
        #region 詳細画面を表示する

        /// <summary>
        /// お知らせの詳細情報を表示する
        /// </summary>
        private void DisplayNoticeDetail()
        {
            // 一覧で選択されている行を取得する
            int selectedIndex = listViewNotice.SelectedIndex;
            // Deselection (index -1) hides the detail grid and leaves the read state untouched.
            if (selectedIndex == LIST_NOT_SELECTED)
            {
                IsShowNoticeDetail(false);
                return;
            }
            else
            {
                // New表示されている場合、見たので、New表示を消す
                if (mDisplayNoticeList[selectedIndex].ReadFlag == IS_NEW)
                {
                    // DBを更新
                    mNoticeController.MarkReadFlag(mDisplayNoticeList[selectedIndex]);

                    //表示を更新
                    mViewModel.DataSource[selectedIndex].Visible = Visibility.Collapsed;
                }

                // For an unread notice the DB flag and the row's New mark are updated before the
                // detail is shown.
                IsShowNoticeDetail(true);

                Notice noticeDetail = mDisplayNoticeList[selectedIndex];
                CreateNoticeDetail(noticeDetail);
            }
        }

        /// <summary>
        /// 詳細画面のListViewに表示されるデータを作る
        /// </summary>
        private void CreateNoticeDetail(Notice notice)
        {
            //タイトル
            textBlockTitle.Text = notice.Title;

            //開始日時
            string startTime = UtilDate.ConvertToLocalTimeFromUtcTime(notice.InfoStartDate, UtilDate.FORMAT_YYYYMMDD);
            // Start and end dates are stored in UTC and shown as local dates in FORMAT_YYYYMMDD
            // form.
            textBlockStartDate.Text = startTime;

            //終了日時
            string endTime = UtilDate.ConvertToLocalTimeFromUtcTime(notice.InfoEndDate, UtilDate.FORMAT_YYYYMMDD);
            textBlockEndDate.Text = endTime;

            //お知らせ内容
            bool isDataExist1 = false;
            // One flag per slot; a slot becomes a detail row only if its text, photo or URL is
            // non-empty.
            bool isDataExist2 = false;
            bool isDataExist3 = false;
            bool isDataExist4 = false;
            bool isDataExist5 = false;

            //リストをクリアする
            mViewModel.DetailDataSource.Clear();

            ///
            /// リッチテキストボックスに表示されているお知らせ内容を
            /// "テキスト" "写真" "URL" の順番に詳細情報をリストに追加する
            /// 

            #region Data1
            ViewNoticeDetail n = new ViewNoticeDetail();

            //テキストが入っているか確認
            if (!string.IsNullOrEmpty(notice.Text1))
            {
                // Slot 1: each non-empty field marks the slot present and fills only its own part
                // of the row.
                isDataExist1 = true;
                n.Text = notice.Text1;
                n.TextVisible = Visibility.Visible;
            }

            //写真が入っているか確認
            if (!string.IsNullOrEmpty(notice.Photo1))
            {
                isDataExist1 = true;
                // The stored photo string is turned into an ImageSource by GetNoticePhoto.
                n.Photo = GetNoticePhoto(notice.Photo1);
                n.PhotoVisible = Visibility.Visible;
            }

            //URLリンクが入っているか確認
            if (!string.IsNullOrEmpty(notice.Url1))
            {
                isDataExist1 = true;
                // The link text falls back to the URL itself when LinkCharacter1 is empty, so a
                // bare URL is shown as its own text.
                if (!string.IsNullOrEmpty(notice.LinkCharacter1))
                {
                    n.LinkCharacter = notice.LinkCharacter1;
                }
                else
                {
                    n.LinkCharacter = notice.Url1;
                }
                n.Url = notice.Url1;
            }

            //テキストか写真かURLが入っている場合はリストに表示データを追加する
            if (isDataExist1)
            {
                // Empty slots are skipped rather than shown blank, so rows are compacted. Example:
                // with slot 1 empty and slot 2 filled, slot 2 becomes the first row.
                mViewModel.DetailDataSource.Add(n);
            }
            #endregion
            #region Data2

            // A fresh instance per slot matters because the previous instance may already be in
            // DetailDataSource, and changing it would alter that row.
            n = new ViewNoticeDetail();

            //テキストが入っているか確認
            if (!string.IsNullOrEmpty(notice.Text2))
            {
                // Slot 2 follows the same rules as slot 1, using the fields ending in 2.
                isDataExist2 = true;
                n.Text = notice.Text2;
                n.TextVisible = Visibility.Visible;
            }

            //写真が入っているか確認
            if (!string.IsNullOrEmpty(notice.Photo2))
            {
                isDataExist2 = true;
                n.Photo = GetNoticePhoto(notice.Photo2);
                n.PhotoVisible = Visibility.Visible;
            }

            //URLリンクが入っているか確認
            if (!string.IsNullOrEmpty(notice.Url2))
            {
                isDataExist2 = true;
                // An empty LinkCharacter2 shows Url2 as the link text.
                if (!string.IsNullOrEmpty(notice.LinkCharacter2))
                {
                    n.LinkCharacter = notice.LinkCharacter2;
                }
                else
                {
                    n.LinkCharacter = notice.Url2;
                }
                n.Url = notice.Url2;
            }

            //テキストか写真かURLが入っている場合はリストに表示データを追加する
            if (isDataExist2)
            {
                mViewModel.DetailDataSource.Add(n);
            }
            #endregion
            #region Data3
            // New instance for slot 3, for the same reason as slot 2.
            n = new ViewNoticeDetail();

            //テキストが入っているか確認
            if (!string.IsNullOrEmpty(notice.Text3))
            {
                // Slot 3 follows the same rules, using the fields ending in 3.
                isDataExist3 = true;
                n.Text = notice.Text3;
                n.TextVisible = Visibility.Visible;
            }

            //写真が入っているか確認
            if (!string.IsNullOrEmpty(notice.Photo3))
            {
                isDataExist3 = true;
                n.Photo = GetNoticePhoto(notice.Photo3);
                n.PhotoVisible = Visibility.Visible;
            }

            //URLリンクが入っているか確認
            if (!string.IsNullOrEmpty(notice.Url3))
            {
                isDataExist3 = true;
                if (!string.IsNullOrEmpty(notice.LinkCharacter3))
                {
                    n.LinkCharacter = notice.LinkCharacter3;
                }
                else
                {
                    n.LinkCharacter = notice.Url3;
                }
                n.Url = notice.Url3;
            }

            //テキストか写真かURLが入っている場合はリストに表示データを追加する
            if (isDataExist3)
            {
                mViewModel.DetailDataSource.Add(n);
            }
            #endregion
            #region Data4
            // New instance for slot 4, so slot 3's row is not modified.
            n = new ViewNoticeDetail();

            //テキストが入っているか確認
            if (!string.IsNullOrEmpty(notice.Text4))
            {
                // Slot 4 follows the same rules, using the fields ending in 4.
                isDataExist4 = true;
                n.Text = notice.Text4;
                n.TextVisible = Visibility.Visible;
            }

            //写真が入っているか確認
            if (!string.IsNullOrEmpty(notice.Photo4))
            {
                isDataExist4 = true;
                n.Photo = GetNoticePhoto(notice.Photo4);
                n.PhotoVisible = Visibility.Visible;
            }

            //URLリンクが入っているか確認
            if (!string.IsNullOrEmpty(notice.Url4))
            {
                isDataExist4 = true;
                if (!string.IsNullOrEmpty(notice.LinkCharacter4))
                {
                    n.LinkCharacter = notice.LinkCharacter4;
                }
                else
                {
                    n.LinkCharacter = notice.Url4;
                }
                n.Url = notice.Url4;
            }

            //テキストか写真かURLが入っている場合はリストに表示データを追加する
            if (isDataExist4)
            {
                mViewModel.DetailDataSource.Add(n);
            }
            #endregion
            #region Data5
            // New instance for slot 5, the last slot; a notice can yield at most five detail rows.
            n = new ViewNoticeDetail();

            //テキストが入っているか確認
            if (!string.IsNullOrEmpty(notice.Text5))
            {
                // Slot 5 follows the same rules, using the fields ending in 5.
                isDataExist5 = true;
                n.Text = notice.Text5;
                n.TextVisible = Visibility.Visible;
            }

            //写真が入っているか確認
            if (!string.IsNullOrEmpty(notice.Photo5))
            {
                isDataExist5 = true;
                n.Photo = GetNoticePhoto(notice.Photo5);
                n.PhotoVisible = Visibility.Visible;
            }

            //URLリンクが入っているか確認
            if (!string.IsNullOrEmpty(notice.Url5))
            {
                isDataExist5 = true;
                if (!string.IsNullOrEmpty(notice.LinkCharacter5))
                {
                    n.LinkCharacter = notice.LinkCharacter5;
                }
                else
                {
                    n.LinkCharacter = notice.Url5;
                }
                n.Url = notice.Url5;
            }

            //テキストか写真かURLが入っている場合はリストに表示データを追加する
            if (isDataExist5)
            {
                mViewModel.DetailDataSource.Add(n);
            }
            #endregion

            //詳細のListViewにデータを紐付けする
            listViewNoticeDetail.DataContext = mViewModel;
        }

        #endregion

        /// <summary>
        /// 写真を取得する
        /// </summary>
        /// <param name="photo"></param>
        /// <returns></returns>
        private ImageSource GetNoticePhoto(string photo)
        {
            // ログインユーザーのユーザー情報を取得する
            UserInformationController controller = new UserInformationController();
            // The image is looked up with the login user's UserSeq and ALPHABET_U as the photo
            // kind, not with an id taken from the notice.
            UserInformation userInformation = controller.GetLoginUserInformation();

            return UtilPhoto.GetImageSource(ALPHABET_U, userInformation.UserSeq, photo);
        }

        /// <summary>
        /// お知らせの詳細画面の表示状態を設定する
        /// </summary>
        /// <param name="isShow">表示状況</param>
        private void IsShowNoticeDetail(bool isShow)
        {
            if (isShow)
            {
                gridNotice.Visibility = Visibility.Visible;
            }
            else
            {
                gridNotice.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 権限をチェックする
        /// </summary>
        private bool IsMeasurerAuthority()
        {
            // 管理者モードでは、権限チェック処理を飛ばし、全ての機能を使えるようにする
            MeasurerController c = new MeasurerController();
            // Administrator mode skips the bit check; otherwise the result depends on bit 4 of
            // MeasurerKbn.
            if (c.IsNowAdministrator())
            {
                return true;
            }

            UserInformationController u = new UserInformationController();
            if ((u.GetLoginUserInformation().MeasurerKbn & BIT_FLG_INFORMATION_SETTING) != BIT_FLG_INFORMATION_SETTING)
            {
                // 権限（bit）が付与されていない場合
                return true;
            }

            return false;
        }

        /// <summary>
        /// メイン画面のメニューの「新着あり」数を更新する
        /// </summary>
        private void UpdateMainPageNewNoticeCount()
        {
            // FindAncestor walks up from this page; when no MainPage encloses it, the menu badge
            // is left unchanged.
            MainPage mainPage = Common.FindAncestor<MainPage>(this);
            // Index 8 is the fixed position of the notice entry in MainPage's MenuDataSource, so
            // reordering that menu means changing it here. A count of zero or less hides the badge
            // without resetting its number string; the next positive count overwrites it.
            if (mainPage != null)
            {
                // お知らせは一番底にある
                int noticeIndex = 8;

                // 新着件数を取得
                int newNoticeCount = this.mNoticeController.GetNewNoticeCount();

                // 値が０だったら、New表示を非表示する、そうでもなかったら表示する
                if (newNoticeCount <= 0)
                {
                    // New表示を隠す
                    mainPage.mViewModel.MenuDataSource[noticeIndex].VisibleNewArraivals
                        = Visibility.Collapsed;
                }
                else
                {
                    // New表示を表示する
                    mainPage.mViewModel.MenuDataSource[noticeIndex].VisibleNewArraivals
                         = Visibility.Visible;

                    // New表示の数字を更新する
                    mainPage.mViewModel.MenuDataSource[noticeIndex].NewArraivalsString
                        = newNoticeCount.ToString();
                }
            }
        }

        /// <summary>
        /// テキストのリンクがクリックとお知らせ発行HPを開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's absolute URI is passed to Process.Start as the file name to start.
            // Setting Handled stops further routing of the navigate event.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}

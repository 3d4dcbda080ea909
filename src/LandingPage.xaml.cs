/*
 * Walks the user through four introductory images with captions, then hands over to the login
 * page. mPageNumber indexes both mListImageSource and mListCaption, and it picks the
 * RadioButtonPage0 to RadioButtonPage3 indicator that marks the current page. The next button
 * advances one page and navigates to a new LoginPage when the number reaches Login (4); the skip
 * button navigates there at once. Page_Loaded clamps a number past Page4 back to 3 before showing
 * it, so loading the page again after reaching login shows the last page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    /// <summary>
    /// Interaction logic for LandingPage.xaml
    /// </summary>
    public partial class LandingPage : Page
    {
        // ページ番号
        private enum mPage {
            // ページ1
            Page1 = 0,
            // ページ2
            Page2 = 1,
            // ページ3
            Page3 = 2,
            // ページ4
            Page4 = 3,
            // ログイン
            Login = 4
        };

        // 現在ページ
        private int mPageNumber;

        // ランディング画像
        private List<string> mListImageSource;

        // キャプション
        private List<string> mListCaption;

        // 初期化
        public LandingPage() {
            // Starts on Page1 (index 0). The two lists are filled in page order so that list index
            // and page number match.
            InitializeComponent();
            // ページ番号
            this.mPageNumber = (int)mPage.Page1;
            // ランディング画像
            this.mListImageSource = new List<string>();
            mListImageSource.Add(mImageSourcePage1);
            mListImageSource.Add(mImageSourcePage2);
            mListImageSource.Add(mImageSourcePage3);
            mListImageSource.Add(mImageSourcePage4);
            // キャプション
            this.mListCaption = new List<string>();
            // The caption fields are instance field initializers, which run before this
            // constructor body, so they already hold the resource text when they are added here.
            // Each caption is two resource strings joined by a newline.
            mListCaption.Add(mCaptionPage1);
            mListCaption.Add(mCaptionPage2);
            mListCaption.Add(mCaptionPage3);
            mListCaption.Add(mCaptionPage4);
        }

        #region event

        /// <summary>
        /// Pageの読み込んだイベント
        /// </summary>
        /// <param name="sender">イベント発生する要素</param>
        /// <param name="e">イベント状態参照</param>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // ログインから戻った場合は最終ページを表示する
            if (mPageNumber > (int)mPage.Page4) {
                // Only Login (4) can exceed Page4 here, since buttonNext stops there. Without the
                // clamp, ShowPage would index past the four-entry lists.
                mPageNumber = (int)mPage.Page4;
            }
            // ページの表示
            ShowPage(mPageNumber);
        }



        /// <summary>
        /// buttonNextのクリック確認。
        /// </summary>
        /// <param name="sender">イベント発生する要素</param>
        /// <param name="e">イベント状態参照</param>
        private void buttonNext_Click(object sender, RoutedEventArgs e) {
            // ログインページへ遷移済みの場合は何もしない
            if (mPageNumber >= (int)mPage.Login) {
                // Further clicks after reaching Login are ignored. Otherwise the page advances:
                // for example, going from 2 to 3 shows the fourth image, while going from 3 to 4
                // navigates to the login page instead of showing a page.
                return;
            }
            // ページ番号更新
            mPageNumber++;
            // Page4の場合
            if (mPageNumber == (int)mPage.Login) {
                // ログインページに遷移する
                NavigateToLoginPage();
            } else {
                // ページ切り替え
                ShowPage(mPageNumber);
            }
        }

        /// <summary>
        /// buttonSkipのクリック確認。
        /// </summary>
        /// <param name="sender">イベント発生する要素</param>
        /// <param name="e">イベント状態参照</param>
        private void buttonSkip_Click(object sender, RoutedEventArgs e) {
            // ログインページに遷移する
            NavigateToLoginPage();
        }

        /// <summary>
        /// ログインページに遷移する
        /// </summary>
        private void NavigateToLoginPage() {
            // ログインページをインスタンス化する
            LoginPage loginControllerPage = new LoginPage();
            // ログインページに遷移する
            NavigationService.Navigate(loginControllerPage);
        }
        #endregion

        #region private
        /// <summary>
        /// ページを表示する
        /// </summary>
        /// <param name="pageNumber">ページ番号</param>
        private void ShowPage(int pageNumber) {
            // ラジオボタン状態を操作する
            this.ChangeRadioButtonEnable(true);
            // ページ番号のラジオボタンの表示を更新する
            ((RadioButton)this.FindName("RadioButtonPage" + pageNumber)).IsChecked = true;
            // ラジオボタン状態を操作
            this.ChangeRadioButtonEnable(false);
            // 指定ページの情報に更新を行う
            this.imageLanding.Source = CreateBitmapImage(mListImageSource[pageNumber]);
            // Captionの情報を更新する
            this.labelCaption.Text = mListCaption[pageNumber];
        }

        /// <summary>
        /// 画像のパスに基づいて、画像を表示する
        /// </summary>
        /// <param name="source">画像パス</param>
        private BitmapImage CreateBitmapImage(string source) {
            return new BitmapImage(new Uri(source, UriKind.Relative));
        }

        /// <summary>
        /// ページのラジオボタンのenable切り替えを行う
        /// </summary>
        /// <param name="isEnabled">ラジオボタンのenable状態</param>
        private void ChangeRadioButtonEnable(bool isEnabled) {
            // ラジオボタンの状態
            RadioButtonPage0.IsEnabled = isEnabled;
            // ShowPage enables these buttons only while it checks the current page's button, then
            // disables them again straight after, so they show the position but cannot be clicked
            // to change page. ShowPage finds the button by name; for example, page 2 uses
            // RadioButtonPage2 together with the third image and caption.
            RadioButtonPage1.IsEnabled = isEnabled;
            RadioButtonPage2.IsEnabled = isEnabled;
            RadioButtonPage3.IsEnabled = isEnabled;
        }
        #endregion


        #region キャプション

        /// <summary>
        ///ランディング画像のソース
        /// </summary>
        private const string mImageSourcePage1 = "/Assets/ic-landing-01@2x.png";

        /// <summary>
        ///ランディング画像のソース
        /// </summary>
        private const string mImageSourcePage2 = "/Assets/ic-landing-02@2x.png";

        /// <summary>
        ///ランディング画像のソース
        /// </summary>
        private const string mImageSourcePage3 = "/Assets/ic-landing-03@2x.png";

        /// <summary>
        ///ランディング画像のソース
        /// </summary>
        private const string mImageSourcePage4 = "/Assets/ic-landing-04@2x.png";

        /// <summary>
        /// ランディングキャプション
        /// </summary>
        private string mCaptionPage1 = Common.GetResource("WD_l1_01") + Environment.NewLine + Common.GetResource("WD_l1_02");

        /// <summary>
        /// ランディングキャプション
        /// </summary>
        private string mCaptionPage2 = Common.GetResource("WD_l2_01") + Environment.NewLine + Common.GetResource("WD_l2_02");

        /// <summary>
        /// ランディングキャプション
        /// </summary>
        private string mCaptionPage3 = Common.GetResource("WD_l3_01") + Environment.NewLine + Common.GetResource("WD_l3_02");

        /// <summary>
        /// ランディングキャプション
        /// </summary>
        private string mCaptionPage4 = Common.GetResource("WD_l4_01") + Environment.NewLine + Common.GetResource("WD_l4_02");

        #endregion
    }
}

/*
 * Walks the user through four intro pages and closes after the last one. Each page pairs an image
 * asset with a two-line localized caption. The Next handler and ShowPage share the current page
 * index: ShowPage checks the matching radio button and swaps the image and caption. The Close
 * button exits at any page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    /// <summary>
    /// LandingWindow.xaml の相互作用ロジック
    /// </summary>

    public partial class LandingWindow : Window
    {
        /// <summary>
        /// Only the ordinals matter, since they index both lists: Page1 is 0 and Page4 is 3.
        /// </summary>
        private enum mPage { Page1, Page2, Page3, Page4, Login};
        private int mPageNumber;
        private List<String> mListImageSource;
        private List<String> mListCaption;
        private const string mImageSourcePage1 = "/Assets/ic-landing-01@3x.png";
        private const string mImageSourcePage2 = "/Assets/ic-landing-02@3x.png";
        private const string mImageSourcePage3 = "/Assets/ic-landing-03@3x.png";
        private const string mImageSourcePage4 = "/Assets/ic-landing-04@3x.png";
        /// <summary>
        /// Each caption joins two resource strings with a line break and is built when the window
        /// is constructed.
        /// </summary>
        private string mCaptionPage1 = Common.GetResource("WD_l1_01") + Environment.NewLine + Common.GetResource("WD_l1_02");
        private string mCaptionPage2 = Common.GetResource("WD_l2_01") + Environment.NewLine + Common.GetResource("WD_l2_02");
        private string mCaptionPage3 = Common.GetResource("WD_l3_01") + Environment.NewLine + Common.GetResource("WD_l3_02");
        private string mCaptionPage4 = Common.GetResource("WD_l4_01") + Environment.NewLine + Common.GetResource("WD_l4_02");

        public LandingWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            mPageNumber = (int)mPage.Page1;
            // Images and captions are added in page order so that a list index equals a page
            // ordinal; reordering either list breaks the pairing.
            mListImageSource = new List<string>();
            mListImageSource.Add(mImageSourcePage1);
            mListImageSource.Add(mImageSourcePage2);
            mListImageSource.Add(mImageSourcePage3);
            mListImageSource.Add(mImageSourcePage4);
            mListCaption = new List<string>();
            mListCaption.Add(mCaptionPage1);
            mListCaption.Add(mCaptionPage2);
            mListCaption.Add(mCaptionPage3);
            mListCaption.Add(mCaptionPage4);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowPage(mPageNumber);
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            // Next advances while on pages 0 to 2 and closes the window on page 3 (Page4). For
            // example, page 2 goes to page 3, and the following click closes.
            if (mPageNumber <= (int)mPage.Page3)
            {
                mPageNumber++;
                ShowPage(mPageNumber);
            }
            else
            {
                this.Close();
            }
        }

        private void ShowPage(int pageNumber)
        {
            // Page 0 looks up the element named "RadioButtonPage0", so the XAML radio button names
            // must follow this pattern for every page index.
            RadioButton rb = (RadioButton)this.FindName("RadioButtonPage" + pageNumber.ToString());
            rb.IsChecked = true;
            imageLanding.Source = (ImageSource)CreateBitmapImage(mListImageSource[pageNumber]);
            textBlockCaption.Text = mListCaption[pageNumber];
        }

        private BitmapImage CreateBitmapImage(string source)
        {
            return new BitmapImage(new Uri(source, UriKind.Relative));
        }
    }
}

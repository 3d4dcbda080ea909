using System.Windows;

namespace LumitesterSC
{
    /// <summary>
    /// 利用規約ウィンドウ
    /// </summary>
    public partial class UserPolicyWindow : Window
    {
        /// <summary>
        /// Set only by OK, which is enabled only while the check box is ticked. NG and the close
        /// button leave it false.
        /// </summary>
        private bool mIsChecked = false;

        /// <summary>
        /// 利用規約に同意したか（ウィンドウを閉じた後に読む）
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return mIsChecked;
            }
        }

        public UserPolicyWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// 画面ロード時に利用規約を表示する
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textBlockTermsOfService.Text = Common.GetResource("language_terms_of_service");
            checkBoxAgree.Content = Common.GetResource("WD_TERMS_AGREE");
        }

        /// <summary>
        /// 同意するボタン
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            mIsChecked = checkBoxAgree.IsChecked == true;
            Close();
        }

        /// <summary>
        /// 同意しないボタン
        /// </summary>
        private void buttonNG_Click(object sender, RoutedEventArgs e)
        {
            mIsChecked = false;
            Close();
        }

        /// <summary>
        /// 閉じるボタン
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

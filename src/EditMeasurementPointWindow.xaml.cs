/*
 * Hosts the measurement point settings page in a frame for editing. On load it navigates the frame
 * to a SetMeasurementPointPage in edit mode whose Next button shows the WD_SEL_03 text. The close
 * button clears the frame's back stack and closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LumitesterSC
{
    /// <summary>
    /// EditMeasurementPoint.xaml の相互作用ロジック
    /// </summary>
    public partial class EditMeasurementPointWindow : Window
    {
        private NavigationService mNavigationService;

        /// <summary>
        /// Callback interface; the window keeps one in mDelegate for a caller to set.
        /// </summary>
        public interface EditMeasurementPointWindowDelegate
        {
            void onMenuChanged();
        }
        public EditMeasurementPointWindowDelegate mDelegate;

        public EditMeasurementPointWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Taken after InitializeComponent, because the frame is created there.
            mNavigationService = frame.NavigationService;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            NavigateToSetPoint();
        }

        private void OnClickCloseButton(object sender, RoutedEventArgs e)
        {
            PageClose();
        }

        /// <summary>
        /// 測定ポイント設定画面へ遷移
        /// </summary>
        private void NavigateToSetPoint()
        {
            // ページクラスを取得
            var setPointPage = new SetMeasurementPointPage
            {
                buttonNext = { Content = Common.GetResource("WD_SEL_03") },
                IsEditing = true
            };

            mNavigationService.Navigate(setPointPage);
        }

        /// <summary>
        /// 現在のページを終了し遷移元に戻る
        /// </summary>
        private void PageClose()
        {
            Common.RemoveAllBackStack(mNavigationService);
            this.Close();
        }
    }
}

/*
 * Hosts the group screens in an inner frame and switches between the analysis page and the
 * settings page from a list box. On load it first checks whether the user may enter without a
 * password. Page_Loaded then selects the analysis entry, which fires ListBox_SelectionChanged and
 * navigates the frame to a new GroupAnalysisPage. The settings page opens only while the network
 * is connected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace LumitesterSC
{
    /// <summary>
    /// GroupPage.xaml の相互作用ロジック
    /// </summary>
    public partial class GroupPage : Page
    {
        private const string GROUP_SETTING = "GroupSettingPage";
        private const string GROUP_ANALYSIS = "GroupAnalysisPage";

        /// <summary>
        /// グループ情報設定の権限ビット
        /// </summary>
        private const int BIT_FLG_GROUP_SETTING = 32;

        /// <summary>
        /// Navigation service of the inner frame; each page switch is a Navigate on it with a newly
        /// created page instance.
        /// </summary>
        private System.Windows.Navigation.NavigationService mNavigationService;

        /// <summary>
        /// コンボボックスのインデックス
        /// </summary>
        private enum mDisplayType
        {
            Analysis,       //分析                
            Setting,        //設定
        }

        public GroupPage()
        {
            InitializeComponent();
            this.mNavigationService = this.frame.NavigationService;
        }

        /// <summary>
        /// ページが読み取った時に、初期表示を行う
        /// 測定者の権限をチェックする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // When the check fails, a password dialog is shown. An exception from the dialog is
            // only reported, and PasswordRequestResult then decides the outcome. A false result
            // leaves for the measurement screen before any list selection is made.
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

                if (!window.PasswordRequestResult)
                {
                    Common.NavigateToMeasurement();
                    return;
                }
            }

            // Setting the index raises ListBox_SelectionChanged, which loads the analysis page
            // into the frame.
            listBoxDisplayType.SelectedIndex = (int)mDisplayType.Analysis;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = ((ListBox)sender).SelectedIndex;
            switch (index)
            {
                case (int)mDisplayType.Analysis:
                    ShowGroupAnalysis();
                    break;

                case (int)mDisplayType.Setting:
                    ShowGroupSetting();
                    break;
            }
        }

        private void ShowGroupAnalysis()
        {
            GroupAnalysisPage p = new GroupAnalysisPage();
            this.mNavigationService.Navigate(p);
        }

        private void ShowGroupSetting()
        {
            if (UtilNetwork.IsNetworkConnected())
            {
                GroupSettingPage p = new GroupSettingPage();
                this.mNavigationService.Navigate(p);
            }
            else
            {
                Common.ShowError(Common.GetResource("WD_ERR_05", null), null);
                // Without a network connection the selection is reset to the analysis entry, which
                // raises SelectionChanged again and reloads the analysis page.
                listBoxDisplayType.SelectedIndex = (int)mDisplayType.Analysis;

            }
        }

        private bool IsMeasurerAuthority()
        {
            MeasurerController c = new MeasurerController();
            // Administrators pass with no further check; otherwise the result depends on bit 32 of
            // MeasurerKbn.
            if (c.IsNowAdministrator())
            {
                return true;
            }
            UserInformationController u = new UserInformationController();
            if ((u.GetLoginUserInformation().MeasurerKbn & BIT_FLG_GROUP_SETTING) != BIT_FLG_GROUP_SETTING)
            {
                // 権限（bit）が付与されていない場合
                return true;
            }

            return false;
        }

        private void imagePrintLeft_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }
    }
}

/*
 * Guidance page shown before a measurement starts. Pressing Start first saves, when the checkbox
 * is ticked, a flag for the logged-in user through AppPreferences. It then asks the enclosing
 * MeasurementWindow to move on to the parts-confirmation step. The page does not navigate by
 * itself; it depends on being hosted inside a MeasurementWindow.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// MeasurementGuidancePage.xaml の相互作用ロジック
    /// </summary>
    public partial class MeasurementGuidancePage : Page
    {
        private MeasurementPoint mPoint;
        MeasuringPage page;

        private ErrorWindow mErrorWindow;

        /// <summary>
        /// 計測地点情報
        /// </summary>
        public MeasurementPoint Point
        {
            get { return this.mPoint; }
            set { this.mPoint = value; }
        }

        public MeasurementGuidancePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// スタートボタンクリックイベント
        /// </summary>
        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            //チェックボタンが選択されている場合はユーザ情報[false]
            if (this.checkBoxIsShowGuidance.IsChecked == true)
            {
                //計測ステップ表示フラグを格納
                AppPreferences.SaveShowMeasureStepStatus(AppPreferences.GetLoginUserSeq());
            }

            //スタートボタンクリック後
            MeasurementWindow topWindow = Common.FindAncestor<MeasurementWindow>(this);
            // If no MeasurementWindow is found among the ancestors, the click only saves the
            // preference and navigation is skipped.
            if (topWindow != null)
            {
                // Navigation is delegated to the top window, which owns the order of measurement
                // steps; this page only names the next mode.
                topWindow.OnNavigateToNextPage(MeasurementWindow.MEASUREMENT_MODE_ENUM.PARTS_COMFIRM);
            }
        }


    }
}

using System.Windows;

namespace LumitesterSC
{
    /// <summary>
    /// 一括設定のインポート・エクスポートのヘルプウィンドウ。表示内容はVMImportExportHelp（XAMLのDataContext）
    /// </summary>
    public partial class ImportExportHelpWindow : Window
    {
        public ImportExportHelpWindow()
        {
            InitializeComponent();
            // Set after InitializeComponent, so this centring takes precedence over any startup
            // location the XAML may give.
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// 閉じるボタンクリックイベント
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Only closes the window; nothing is returned to the caller.
            Close();
        }
    }
}

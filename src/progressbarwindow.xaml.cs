/*
 * A dialog with a progress bar whose maximum is either passed in or fixed at 100. The
 * parameterless version also hides the button and shows the WD_COMM_STATE_12 title. The maximum is
 * applied to the bar when the window loads. SetProgressBar updates go through the window's
 * dispatcher, so they can be called from other threads.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// ProgressBarWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressBarWindow : Window
    {
        private int mProgressBarMax;
        private const int MOVING_PROGRESS_MAX = 100;

        public ProgressBarWindow(int max)
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mProgressBarMax = max;
        }

        public ProgressBarWindow()
        {
            this.InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Center_Button.Visibility = Visibility.Hidden;
            labelTitle.Text = Common.GetResource("WD_COMM_STATE_12");
            mProgressBarMax = MOVING_PROGRESS_MAX;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The stored maximum reaches the control only at load time.
            progressBar.Maximum = mProgressBarMax;
        }

        private void CenterButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void SetProgressBar(int value, bool isEnabled)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                // Passing true both changes the title to WD_h6_9_05 and enables the button, which
                // lets the user close the window.
                if (isEnabled) labelTitle.Text = Common.GetResource("WD_h6_9_05");
                this.progressBar.Value = value;
                this.Center_Button.IsEnabled = isEnabled;
            }));
        }

        public void SetProgressBar(int value)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                this.progressBar.Value = value;
            }));
        }
    }
}

/*
 * User control that pairs a toggle button with a title label and a text label showing an on or off
 * string from the app resources, matching the toggle's state. The toggle's Checked, Unchecked and
 * preview left-button-down events are passed on to single handlers that the caller assigns, with
 * this control as the sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// ToggleButtonWithLabelControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ToggleButtonWithLabelControl : UserControl
    {
        public string Title
        {
            get { return (string)labelTitle.Content; }
            set { labelTitle.Content = value; }
        }
        public bool IsChecked
        {
            // The toggle's nullable state is cast to bool, so it must hold true or false when
            // read.
            get { return (bool)toggleButton.IsChecked; }
            set { toggleButton.IsChecked = value; }
        }
        public double ToggleButtonWidth
        {
            get { return toggleButton.Width; }
            set { toggleButton.Width = value; }
        }
        public double ToggleButtonHeight
        {
            get { return toggleButton.Height; }
            set { toggleButton.Height = value; }
        }

        /// <summary>
        /// These handler properties replace the stored handler on assignment rather than adding to
        /// it.
        /// </summary>
        private event RoutedEventHandler mChecked;
        private event RoutedEventHandler mUnChecked;
        private event MouseButtonEventHandler mMouseClickd;
        public RoutedEventHandler Checked { get => mChecked; set => mChecked = value; }
        public RoutedEventHandler UnChecked { get => mUnChecked; set => mUnChecked = value; }
        public MouseButtonEventHandler MouseClickd { get => mMouseClickd; set => mMouseClickd = value; }

        public ToggleButtonWithLabelControl()
        {
            InitializeComponent();
            // The label starts with the off text so it isn't empty before the first change of
            // state.
            ChangeToggleButtonLabel(false);
        }

        private void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // The label is updated before the handler is called, so the handler sees text that
            // already matches the new state.
            ChangeToggleButtonLabel(true);
            RoutedEventHandler checked1 = Checked;
            if (checked1 != null)
            {
                checked1(this, e);
            }
        }

        private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ChangeToggleButtonLabel(false);
            RoutedEventHandler uncheckedl = UnChecked;
            if (uncheckedl != null)
            {
                uncheckedl(this, e);
            }
        }

        /// <summary>
        /// A preview event tunnels before the toggle handles the press, so the handler runs before
        /// this click changes the state.
        /// </summary>
        private void toggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseButtonEventHandler mouseClickd = MouseClickd;
            if (mouseClickd != null)
            {
                mouseClickd(this, e);
            }
        }

        private void ChangeToggleButtonLabel(bool isChecked)
        {
            // The checked state shows resource WD_SEL_05, and the unchecked state shows WD_SEL_06.
            if (isChecked)
            {
                String on = Common.GetResource("WD_SEL_05");
                labelToggleButton.Text = on;
            }
            else
            {
                String off = Common.GetResource("WD_SEL_06");
                labelToggleButton.Text = off;
            }
        }
    }
}

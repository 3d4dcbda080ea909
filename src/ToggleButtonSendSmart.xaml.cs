/*
 * Wraps an inner toggleButton in a user control. A bindable IsChecked dependency property is
 * pushed down to the inner button, and the inner button's Checked and Unchecked events are
 * forwarded to the ON and OFF handlers as this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    public partial class ToggleButtonSendSmart : UserControl
    {
        /// <summary>
        /// Private events reached through property accessors: assigning ON or OFF replaces any
        /// earlier handler rather than adding one.
        /// </summary>
        private event RoutedEventHandler mOn;
        private event RoutedEventHandler mOff;
        private event MouseButtonEventHandler mMouseClickd;
        public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToggleButtonSendSmart), new PropertyMetadata(false, OnIsCheckedChanged)); //IsChecked を DependencyProperty に変更

        public RoutedEventHandler ON { get => mOn; set => mOn = value; }

        public RoutedEventHandler OFF { get => mOff; set => mOff = value; }

        public MouseButtonEventHandler MouseClickd { get => mMouseClickd; set => mMouseClickd = value; }
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        /// <summary>
        /// Runs only when the property value actually changes. Updating the inner button then
        /// raises its Checked or Unchecked handler, so ON or OFF fire for property changes too.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButtonSendSmart toggleButton = d as ToggleButtonSendSmart;
            if (toggleButton != null)
            {
                toggleButton.toggleButton.IsChecked = (bool)e.NewValue; // 内部の toggleButton の IsChecked プロパティを更新
            }
        }
        /// <summary>
        /// Setting the inner button first fires ON or OFF even when IsChecked already holds the
        /// value and its change callback is skipped.
        /// </summary>
        public void SetChecked(bool isChecked)
        {
            toggleButton.IsChecked = isChecked;
            IsChecked = isChecked;
        }
        public ToggleButtonSendSmart()
        {
            InitializeComponent();
        }
        private void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ON?.Invoke(this, e);
        }
        private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            OFF?.Invoke(this, e);
        }
    }

}

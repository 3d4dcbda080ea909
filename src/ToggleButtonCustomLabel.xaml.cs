/*
 * User control pairing a toggle button with a text block that shows OnLabel when checked and
 * OffLabel when not. The inner button's Checked and Unchecked handlers update the text and then
 * call the delegate properties of the same names, passing this control as sender. Changing either
 * label property re-applies the text for the current state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// ToggleButtonCustomLabel.xaml の相互作用ロジック
    /// </summary>
    public partial class ToggleButtonCustomLabel : UserControl
    {
        /// <summary>
        /// コールバック時：トグルONの場合)
        /// </summary>
        public RoutedEventHandler Checked { get; set; }

        /// <summary>
        /// コールバック時：トグルOFFの場合)
        /// </summary>
        public RoutedEventHandler UnChecked { get; set; }
        public MouseButtonEventHandler MouseClickd { get; set; }

        //トグルボタンON(True)/OFF(False)
        public string OnLabel
        {
            get { return (string)GetValue(OnLabelProperty); }
            set { SetValue(OnLabelProperty, value); }
        }

        //トグルボタンOFF(True)/ON(False)
        public string OffLabel
        {
            get { return (string)GetValue(OffLabelProperty); }
            set { SetValue(OffLabelProperty, value); }
        }

        /// <summary>
        /// 切り替えボタンの初期ラベルをセット
        /// </summary>
        public void SetChecked(bool isChecked)
        {
            // Changing IsChecked raises the inner button's Checked or Unchecked event, which
            // updates the text and runs the matching callback.
            toggleButton.IsChecked = isChecked;
        }

        /// <summary>
        /// トグルの表示名の切替処理
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ToggleButtonCustomLabel toggle=obj as ToggleButtonCustomLabel;
            if (toggle != null)
            {
                // IsChecked.Value throws if IsChecked is null.
                if (toggle.toggleButton.IsChecked.Value)
                {
                    // Either label change rewrites the text for the current state. Example:
                    // changing OffLabel while checked sets the text to OnLabel again.
                    toggle.textBlockLeft.Text = toggle.OnLabel;
                }
                else
                {
                    toggle.textBlockLeft.Text = toggle.OffLabel;
                }
            }
        }
        /// <summary>
        /// Both properties default to "" and share OnTitleChanged, so the text follows whichever
        /// one changes.
        /// </summary>
        public static readonly DependencyProperty OnLabelProperty = DependencyProperty.Register("OnLabel", typeof(string), typeof(ToggleButtonCustomLabel), new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));
        public static readonly DependencyProperty OffLabelProperty = DependencyProperty.Register("OffLabel", typeof(string), typeof(ToggleButtonCustomLabel), new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));

        public ToggleButtonCustomLabel()
        {
            InitializeComponent();
            // At construction OffLabel still holds its "" default, so the text starts empty until
            // a label is set.
            ChangeToggleButtonLabel(false);
        }
        
        private void toggleButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeToggleButtonLabel(true);
            // The callbacks are assigned delegates rather than events; null means no callback.
            if (Checked != null)
            {
                Checked(this, e);
            }
        }

        private void toggleButton_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeToggleButtonLabel(false);
            if (UnChecked != null)
            {
                UnChecked(this, e);
            }
        }

        /// <summary>
        /// トグルボタンの表示名の変更
        /// </summary>
        /// <param name="isChecked">トグルボタンがチェック状態かどうか</param>
        private void ChangeToggleButtonLabel(bool isChecked)
        {
            if (isChecked)
            {
                textBlockLeft.Text = OnLabel;
            }
            else
            {
                textBlockLeft.Text = OffLabel;
            }
        }

    }
}

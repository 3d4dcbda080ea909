using System.Windows;
using System.Windows.Controls;
using FormsDialogResult = System.Windows.Forms.DialogResult;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace LumitesterSC
{
    /// <summary>
    /// ボタンの表示文字を指定できるメッセージボックス
    /// </summary>
    public partial class CustomButtonTextMassageBox : Window
    {
        private CustomButtonText mCustomButtonText = new CustomButtonText();

        /// <summary>
        /// Button that the user pressed. Closing the window without one gives Cancel, as a
        /// message box does.
        /// </summary>
        private FormsDialogResult mResult = FormsDialogResult.Cancel;

        /// <summary>
        /// Captions of the buttons; set them before ShowDialog. A caption left null shows the
        /// button's name (for example "Yes").
        /// </summary>
        public CustomButtonText CustomButtonText
        {
            get
            {
                return mCustomButtonText;
            }
        }

        public CustomButtonTextMassageBox()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// メッセージを表示し、押されたボタンを返す
        /// </summary>
        /// <param name="text">メッセージ</param>
        /// <param name="caption">タイトル</param>
        /// <param name="buttons">表示するボタン</param>
        /// <returns>押されたボタン</returns>
        public FormsDialogResult ShowDialog(string text, string caption, MessageBoxButtons buttons)
        {
            textBlockMessage.Text = text;
            this.Title = caption;
            foreach (FormsDialogResult result in GetButtonResults(buttons))
            {
                Button button = new Button();
                button.Content = GetButtonText(result) ?? result.ToString();
                button.Click += (sender, e) =>
                {
                    mResult = result;
                    Close();
                };
                stackPanelButtons.Children.Add(button);
            }
            ShowDialog();
            return mResult;
        }

        /// <summary>
        /// The buttons of each MessageBoxButtons value, left to right.
        /// </summary>
        private static FormsDialogResult[] GetButtonResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { FormsDialogResult.OK, FormsDialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new[] { FormsDialogResult.Abort, FormsDialogResult.Retry, FormsDialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { FormsDialogResult.Yes, FormsDialogResult.No, FormsDialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { FormsDialogResult.Yes, FormsDialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new[] { FormsDialogResult.Retry, FormsDialogResult.Cancel };
                default:
                    return new[] { FormsDialogResult.OK };
            }
        }

        private string GetButtonText(FormsDialogResult result)
        {
            switch (result)
            {
                case FormsDialogResult.OK:
                    return mCustomButtonText.OK;
                case FormsDialogResult.Cancel:
                    return mCustomButtonText.Cancel;
                case FormsDialogResult.Abort:
                    return mCustomButtonText.Abort;
                case FormsDialogResult.Retry:
                    return mCustomButtonText.Retry;
                case FormsDialogResult.Ignore:
                    return mCustomButtonText.Ignore;
                case FormsDialogResult.Yes:
                    return mCustomButtonText.Yes;
                default:
                    return mCustomButtonText.No;
            }
        }
    }
}

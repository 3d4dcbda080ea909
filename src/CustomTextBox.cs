/*
 * TextBox that refuses typed or pasted text whenever UtilAppTextField.ExistsSpecialString returns
 * true for it, and that takes its default style from a style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Points the default style key at this type, so a style defined for CustomTextBox is
        /// applied instead of the plain TextBox one.
        /// </summary>
        static CustomTextBox()
        {
            //Win8だとDefultStyleKeyを再設定しないとcss読み込みされないので、ソースコードで再設定
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomTextBox), new FrameworkPropertyMetadata(typeof(CustomTextBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            DataObject.AddPastingHandler(this, OnPasting);
        }

        /// <summary>
        /// Only pastes that offer Unicode text, directly or by conversion, are checked; any other
        /// paste goes through unchanged.
        /// </summary>
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                if (UtilAppTextField.ExistsSpecialString(text))
                {
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// Marking the preview event handled keeps the typed text out of the box; base is called
        /// either way.
        /// </summary>
        protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            var inputText = e.Text;
            // CustomTextBoxでは使用可能な文字セットを通知メッセージで指定の文字セットとして必要。
            e.Handled = UtilAppTextField.ExistsSpecialString(inputText);

            base.OnPreviewTextInput(e);
        }
    }
}

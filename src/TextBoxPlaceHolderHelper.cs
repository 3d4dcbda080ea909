/*
 * Attached property that shows gray placeholder text in an empty TextBox by painting a label into
 * the box's Background as a VisualBrush. A non-empty value hooks a TextChanged handler that
 * switches between the placeholder brush and a transparent brush as the text empties or fills. If
 * the box is already empty, the placeholder is applied at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace LumitesterSC
{
    class TextBoxPlaceHolderHelper
    {
        /// <summary>
        /// 添付プロパティの定義
        /// </summary>
        public static readonly DependencyProperty TextBoxPlaceHolderTextProperty =
            DependencyProperty.RegisterAttached("TextBoxPlaceHolderText", typeof(string), typeof(TextBoxPlaceHolderHelper),
                new PropertyMetadata(null, OnTextBoxPlaceHolderChanged));

        /// <summary>
        /// 添付プロパティが変更された時に呼び出される処理
        /// </summary>
        private static void OnTextBoxPlaceHolderChanged(DependencyObject sender,
                                                        DependencyPropertyChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            // Values set on anything other than a TextBox are ignored.
            if (textBox == null) return;

            var placeHolder = e.NewValue as string;
            var eventHandler = CreateTextBoxEventHandler(placeHolder);
            // A null or empty placeholder takes this branch and leaves the current Background
            // untouched.
            if (string.IsNullOrEmpty(placeHolder)) {
                textBox.TextChanged -= eventHandler;
            } else {
                textBox.TextChanged += eventHandler;
                if (string.IsNullOrEmpty(textBox.Text)) {
                    // Only an empty box gets the brush now; a box with text keeps its background
                    // until the next TextChanged.
                    textBox.Background = CreateTextBoxVisualBrush(placeHolder);
                }
            }
        }

        private static TextChangedEventHandler CreateTextBoxEventHandler(string placeHolder)
        {
            return (sender, e) =>
            {
                var target = (TextBox)sender;
                // The placeholder text is captured by the lambda, so each handler draws the value
                // it was created with.
                if (string.IsNullOrEmpty(target.Text)) {
                    target.Background = CreateTextBoxVisualBrush(placeHolder);
                } else {
                    // Filled text gets a transparent background rather than whatever background
                    // the box had before.
                    target.Background = new SolidColorBrush(Colors.Transparent);
                }
            };
        }

        /// <summary>
        /// プレースホルダ表示に使用するブラシを取得する
        /// </summary>
        /// <returns></returns>
        private static System.Windows.Media.VisualBrush CreateTextBoxVisualBrush(string placeHolder)
        {
            // 偽測定点名称の場合はフラグをオフ
            bool bRatingPointFlag = false;
            // The text equal to resource "WD_r5_03" gets no padding, centered horizontally at the
            // top. Any other text gets 10 units of left padding and is left-aligned and vertically
            // centered.
            if (placeHolder.Equals(Common.GetResource("WD_r5_03")))
            {
                bRatingPointFlag = true;
            }

            var ret = new VisualBrush(new Label()
            {
                Content = placeHolder,
                Padding = bRatingPointFlag == true ? new Thickness(0, 0, 0, 0) : new Thickness(10, 0, 0, 0),
                Foreground = new SolidColorBrush(Colors.Gray),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,	
                VerticalContentAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("MeiryoUI")
            });
            // Stretch None keeps the label at its natural size, and TileMode None draws it once.
            ret.Stretch = Stretch.None;
            ret.TileMode = TileMode.None;
            ret.AlignmentX = bRatingPointFlag == true ? AlignmentX.Center : AlignmentX.Left;
            ret.AlignmentY = bRatingPointFlag == true ? AlignmentY.Top : AlignmentY.Center;
            return ret;
        }

        /// <summary>
        /// 添付プロパティ値の設定
        /// </summary>
        public static void SetTextBoxPlaceHolderText(TextBox textBox, string placeHolder)
        {
            // The Set/Get pair follows the attached-property pattern, so XAML can set
            // TextBoxPlaceHolderHelper.TextBoxPlaceHolderText on a TextBox.
            textBox.SetValue(TextBoxPlaceHolderTextProperty, placeHolder);
        }

        /// <summary>
        /// 添付プロパティ値の取得
        /// </summary>
        public static string GetTextBoxPlaceHolderText(TextBox textBox)
        {
            return textBox.GetValue(TextBoxPlaceHolderTextProperty) as string;
        }
    }
}

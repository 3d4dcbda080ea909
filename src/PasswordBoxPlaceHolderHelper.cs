/*
 * Adds an attached placeholder text to PasswordBox, drawn in gray as the box's background while
 * the password is empty. Setting the text runs OnPasswordBoxPlaceHolderChanged, which removes any
 * handler installed earlier. It then installs a new PasswordChanged handler for the text and
 * remembers it in a private attached property. The handler swaps the background between the
 * placeholder brush and transparent on every change, and an empty or null text only removes the
 * handler.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace LumitesterSC
{
    /// <summary>
    /// Holds only static members and is used through the attached property.
    /// </summary>
    class PasswordBoxPlaceHolderHelper
    {
        /// <summary>
        /// PasswordBox用のプレースホルダテキスト
        /// </summary>
        public static readonly DependencyProperty PasswordBoxPlaceHolderTextProperty = DependencyProperty.RegisterAttached(
                "PasswordBoxPlaceHolderText", typeof(string), typeof(PasswordBoxPlaceHolderHelper),
                new PropertyMetadata(null, OnPasswordBoxPlaceHolderChanged));

        /// <summary>
        /// 追加したPasswordChanged手続きの保持用
        /// </summary>
        private static readonly DependencyProperty PasswordBoxPlaceHolderHandlerProperty = DependencyProperty.RegisterAttached(
                "PasswordBoxPlaceHolderHandler", typeof(RoutedEventHandler), typeof(PasswordBoxPlaceHolderHelper),
                new PropertyMetadata(null));

        #region Property(Getter/Setter)...
        /// <summary>
        /// プレースホルダテキストを設定する
        /// </summary>
        /// <param name="passwordBox">PasswordBoxのインスタンス</param>
        /// <param name="placeHolder">プレースホルダテキスト</param>
        public static void SetPasswordBoxPlaceHolderText(PasswordBox passwordBox, string placeHolder)
        {
            // SetValue runs OnPasswordBoxPlaceHolderChanged when the value differs from the
            // current one.
            passwordBox.SetValue(PasswordBoxPlaceHolderTextProperty, placeHolder);
        }

        /// <summary>
        /// プレースホルダテキストを取得する
        /// </summary>
        /// <param name="passwordBox">PasswordBoxのインスタンス</param>
        /// <returns>プレースホルダテキスト</returns>
        public static string GetPasswordBoxPlaceHolderText(PasswordBox passwordBox)
        {
            return passwordBox.GetValue(PasswordBoxPlaceHolderTextProperty) as string;
        }
        #endregion

        #region DependencyProperty Action...
        /// <summary>
        /// プレースホルダーテキストが変更された時点の処理定義
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnPasswordBoxPlaceHolderChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            
            // senderがPasswordBoxじゃなかった場合は、処理中止
            PasswordBox passwordBox = sender as PasswordBox;
            // On any other element the property is stored but has no effect.
            if (passwordBox == null) return;

            // オプションを取得
            string addValue = e.NewValue as string;
            // The handler captures this text, so each new text needs a new handler.
            RoutedEventHandler eventHandler = CreatePasswordBoxEventHandler(addValue);

            // 以前に追加したイベントプロシージャを解除する
            RoutedEventHandler oldHandler = passwordBox.GetValue(PasswordBoxPlaceHolderHandlerProperty) as RoutedEventHandler;
            // Without this removal, changing the text twice would leave two handlers painting
            // different placeholders.
            if (oldHandler != null)
            {
                passwordBox.PasswordChanged -= oldHandler;
                passwordBox.ClearValue(PasswordBoxPlaceHolderHandlerProperty);
            }

            // 空文字の場合
            if (string.IsNullOrEmpty(addValue))
            {
                // Null or empty text stops here, after the old handler is gone, so no new handler
                // is installed.
                return;

            }

            // 値指定があった場合は、背景を追加する
            passwordBox.PasswordChanged += eventHandler;
            // Stored so the next change of the text can find and detach it.
            passwordBox.SetValue(PasswordBoxPlaceHolderHandlerProperty, eventHandler);

            // 初期化時背景が空の場合、独自の背景を設定する
            if (string.IsNullOrEmpty(passwordBox.Password))
            {
                // The handler runs only on later changes, so an already empty box is painted here,
                // while a box holding a password keeps its background.
                passwordBox.Background = CreatePasswordBoxVisualBrush(addValue);
            }
        }
        #endregion

        #region PasswordBoxChanged Action...
        /// <summary>
        /// PasswordBoxPlaceHolderText用PasswordChanged手続きのCreateメソッド
        /// </summary>
        /// <param name="placeHolder">プレースホルダーに表示したいテキスト</param>
        /// <returns>PasswordChanged手続き</returns>
        private static RoutedEventHandler CreatePasswordBoxEventHandler(string placeHolder)
        {
            // 無記名メソッドでイベントコードを書く
            return new RoutedEventHandler((object sender, RoutedEventArgs e) =>
            {
                // The cast holds because the handler is only attached to PasswordBox instances.
                PasswordBox passwordBox = (PasswordBox)sender;
                if (string.IsNullOrEmpty(passwordBox.Password))
                {
                    // 空文字時は背景にプレースホルダテキストが見えるようにする
                    passwordBox.Background = CreatePasswordBoxVisualBrush(placeHolder);
                }
                else
                {
                    // 文字が入っているので背景透過色
                    passwordBox.Background = new SolidColorBrush(Colors.Transparent);
                }
            });
        }

        /// <summary>
        /// PasswordBoxに乗せるVisualBrushを返す
        /// </summary>
        /// <param name="placeHolder">プレースホルダテキスト</param>
        /// <returns>背景に設定するVisualBrush</returns>
        private static VisualBrush CreatePasswordBoxVisualBrush(string placeHolder)
        {
            // プレースホルダのテキスト用Label
            Label label = new Label()
            {
                Content = placeHolder,
                Padding = new Thickness(10, 0, 0, 0),       // 左は10下げておく
                Foreground = new SolidColorBrush(Colors.Gray),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("MeiryoUI"),
            };

            // VisualBrushを作る
            var placeHolderBrush = new VisualBrush(label);
            // Stretch.None keeps the label at its natural size, and the alignments place it at the
            // left edge, centered vertically.
            placeHolderBrush.Stretch = Stretch.None;
            placeHolderBrush.TileMode = TileMode.None;
            placeHolderBrush.AlignmentX = AlignmentX.Left;
            placeHolderBrush.AlignmentY = AlignmentY.Center;

            return placeHolderBrush;

        }
        #endregion
    }
}

/*
 * Provides attached properties that stop typed or pasted characters from reaching a TextBox.
 * Setting IsRestricted hooks the text-input and paste handlers. Each handler asks
 * GetEffectiveBlockSet which characters to reject: either the override string, or the default set
 * followed by any additional characters. The block-set properties are read on every keystroke or
 * paste, so changing them later takes effect without re-hooking.
 */
namespace LumitesterSC
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public static class TextBoxInputRestrictionHelper
    {
        // DependencyPropertyを定義し、IsRestrictedProperty と紐づけて TextBox へのアタッチを完了する
        // 「public static readonly」なので、「TextBoxInputRestrictionHelper.IsRestrictedProperty」でアクセス可能
        public static readonly DependencyProperty IsRestrictedProperty =
            DependencyProperty.RegisterAttached(
                "IsRestricted",
                typeof(bool),
                typeof(TextBoxInputRestrictionHelper),
                new PropertyMetadata(defaultValue: false, propertyChangedCallback: OnIsRestrictedChanged));

        // TextBox である場合のみ実行される
        // Trueに変更されたら TextBoxを規制状態に、Falseならば規制を解除する
        // 「PreviewTextInput」と「Pasting」というイベントに対して、それぞれ検査用のメソッドをセットしている

        private static void OnIsRestrictedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Elements that are not TextBox controls accept the property but get no handlers. Both
            // handlers are removed before any re-add, so setting true twice does not attach them
            // twice, and setting false leaves none attached. Removing a handler that was never
            // added does nothing.
            if (d is TextBox tb)
            {
                // 一旦解除
                tb.PreviewTextInput -= TextBox_PreviewTextInput;
                DataObject.RemovePastingHandler(tb, TextBox_Pasting);

                // Trueの場合は再登録
                if ((bool)e.NewValue)
                {
                    tb.PreviewTextInput += TextBox_PreviewTextInput;
                    DataObject.AddPastingHandler(tb, TextBox_Pasting);
                }
            }
        }

        /// <summary>
        /// アタッチ用に必要な静的メソッド
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value">規制する場合は true</param>
        public static void SetIsRestricted(DependencyObject obj, bool value)
        {
            obj.SetValue(IsRestrictedProperty, value);
        }

        /// <summary>
        /// アタッチ用に必要な静的メソッド
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetIsRestricted(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsRestrictedProperty);
        }


        /// <summary>
        /// These four characters are blocked in every restricted box unless an override is set.
        /// </summary>
        private const string DefaultBlockCharacterSet = "#\",'"; // Excelでのコマンド作動防止のため「#」「"」「,」「'」をブロック

        /// <summary>
        /// 【追加ブロック】
        /// 基本セットに加えてブロックする文字を指定
        /// </summary>
        public static readonly DependencyProperty
            AdditionalRestrictedCharactersProperty =
                DependencyProperty.RegisterAttached(
                    "AdditionalRestrictedCharacters",
                    typeof(string),
                    typeof(TextBoxInputRestrictionHelper),
                    new PropertyMetadata(defaultValue: string.Empty));

        /// <summary>
        /// Additional characters are appended to the default set. The default empty string leaves
        /// the default set unchanged.
        /// </summary>
        public static void SetAdditionalRestrictedCharacters(DependencyObject obj, string value)
        {
            obj.SetValue(AdditionalRestrictedCharactersProperty, value);
        }
        public static string GetAdditionalRestrictedCharacters(DependencyObject obj)
        {
            return (string)obj.GetValue(AdditionalRestrictedCharactersProperty);
        }

        /// <summary>
        /// 【置き換えブロック】
        /// 指定されていれば基本セットと追加ブロックの代わりにこの文字をブロックする
        /// Nullなら基本セット＋追加ブロックを使用する
        /// </summary>
        public static readonly DependencyProperty
            OverrideRestrictedCharactersProperty =
                DependencyProperty.RegisterAttached(
                    "OverrideRestrictedCharacters",
                    typeof(string),
                    typeof(TextBoxInputRestrictionHelper),
                    new PropertyMetadata(defaultValue: null));


        /// <summary>
        /// 置き換えブロック文字を設定
        /// </summary>
        public static void SetOverrideRestrictedCharacters(DependencyObject obj, string value)
        {
            // Any non-null value, even a shorter one, replaces both the default and the additional
            // characters. Setting it back to null restores them.
            obj.SetValue(OverrideRestrictedCharactersProperty, value);
        }

        /// <summary>
        /// 置き換えブロック文字を取得
        /// </summary>
        public static string GetOverrideRestrictedCharacters(DependencyObject obj)
        {
            return (string)obj.GetValue(OverrideRestrictedCharactersProperty);
        }

        /// <summary>
        /// 入力が発生する前にブロック文字が含まれていれば入力を拒否
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // sender の中身は TextBox を想定
            if (sender is TextBox tb)
            {
                // ブロック対象になっている文字の集合体を取得
                string blockSet = GetEffectiveBlockSet(tb);

                // ブロック文字の集合体と一致する文字が含まれていたら拒否
                e.Handled = e.Text.Any(c => blockSet.Contains(c));
            }
        }

        ///<summary>
        /// 貼り付けが発生する前に貼り付ける文字があれば判定
        ///      「DataObjectPastingEventArgs」〈貼り付けが発生する前に貼り付ける文字があるか判定〉
        /// </summary>
        private static void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // sender の中身を TextBox で固定
            if (sender is TextBox tb && e.DataObject.GetDataPresent(typeof(string)))
            {
                // Only string data is checked; pastes with no string format pass through
                // untouched.
                string text = (string)e.DataObject.GetData(typeof(string));

                // ブロック対象になっている文字の集合体を取得
                var blockSet = GetEffectiveBlockSet(tb);

                // ブロック文字の集合体と一致する文字が発生したら拒否
                if (text.Any(c => blockSet.Contains(c)))
                {
                    // The whole paste is cancelled rather than filtered, so with the default set,
                    // pasting "a,b" inserts nothing. Typed text is likewise rejected as a whole by
                    // setting Handled in the input handler.
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// 有効なブロック文字の集合体を取得
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private static string GetEffectiveBlockSet(DependencyObject d)
        {
            // Both the typing and paste handlers call this. With no override and "%" as the
            // additional value, the result is the default four characters followed by "%". With an
            // override of "@", only "@" is blocked.
            var overrideCharacters = GetOverrideRestrictedCharacters(d);

            // オーバーライド設定されているならば以降の処理は行わない
            if (overrideCharacters != null)
                return overrideCharacters;

            // 追加ブロック文字
            var additional = GetAdditionalRestrictedCharacters(d);

            // 基本セットの末尾にAdditionalRestrictedCharactersを結合する
            return DefaultBlockCharacterSet + additional;
        }
    }
}

/*
 * Forwards mouse-up clicks on the user icon and the trash image to handlers that the caller
 * assigns, passing this control as the sender. Each handler sits in a private event field exposed
 * through a plain get/set property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LumitesterSC
{
    /// <summary>
    /// CardMeasurerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CardMeasurerControl : UserControl
    {
        private event MouseButtonEventHandler mIconTaped;
        private event MouseButtonEventHandler mTrashTaped;
        private event DependencyPropertyChangedEventHandler mIconChanged;
        private event TextChangedEventHandler mTextChanged;

        /// <summary>
        /// Assigning any of these properties replaces the stored handler rather than adding one, so
        /// each holds at most one caller's handler chain at a time.
        /// </summary>
        public MouseButtonEventHandler IconTaped { get => mIconTaped; set => mIconTaped = value; }
        public MouseButtonEventHandler TrashTapped { get => mTrashTaped; set => mTrashTaped = value; }
        public DependencyPropertyChangedEventHandler IconChanged { get => mIconChanged; set => mIconChanged = value; }
        public TextChangedEventHandler TextChanged { get => mTextChanged; set => mTextChanged = value; }

        public CardMeasurerControl()
        {
            InitializeComponent();
        }
        private void iconUser_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Copying the handler to a local before the null check means a reassignment between
            // the check and the call cannot lead to calling null.
            MouseButtonEventHandler iconTaped = IconTaped;
            if (iconTaped != null)
            {
                // The sender passed on is this control, not the icon element that was clicked.
                iconTaped(this, e);
            }
        }

        private void imageTrash_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MouseButtonEventHandler trashTaped = TrashTapped;
            if (trashTaped != null)
            {
                trashTaped(this, e);
            }
        }
    }
}

/*
 * Shows the available user icons in a list box and, on OK, stores the name of the chosen one in
 * Measurer.MeasurerIcon. The display code and the OK handler each call Icons.GetUserIcons, and the
 * selected list index is used directly as an index into that list, so both calls must return the
 * same order. The caller must set Measurer before OK is pressed with a selection.
 */
using System.Windows;
using System.Windows.Controls;


namespace LumitesterSC
{
    /// <summary>
    /// ChangeMeasurerIconWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ChangeMeasurerIconWindow : Window
    {
        private VMChangeIcon mViewModel;

        private Measurer mMeasurer;
        public Measurer Measurer
        {
            get { return mMeasurer; }
            set { mMeasurer = value; }
        }

        /// <summary>
        /// Starts at 0 and follows the list box through SelectionChanged; buttonOK_Click checks the
        /// list box's own SelectedIndex for -1 before reading this.
        /// </summary>
        private int mSelectedIndex;    // リスト内のアイコンの選択状態を制御

        private const int DELETE_CHECK_OFF = 0;  // 削除時に表示されているリストインデックス
        private const int DELETE_CHECK_ON = 1;
        private const int LIST_NOT_SELECTED = -1;  // リストインデックスの値
        private const int LIST_FIRST_SELECTED = 0;

        public ChangeMeasurerIconWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            mViewModel = new VMChangeIcon();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ユーザアイコンの表示
            DisplayPointIcon();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // アイコンが選択されている場合
            if (listBoxMeasurerIcon.SelectedIndex != LIST_NOT_SELECTED)
            {
                var iconList = Icons.GetUserIcons();
                mMeasurer.MeasurerIcon = iconList[mSelectedIndex];
            }

            this.Close();
        }

        private void listBoxMeasurerIcon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox myListBox = (ListBox)sender;

            mSelectedIndex = myListBox.SelectedIndex;
        }

        /// <summary>
        /// ユーザアイコンの表示
        /// </summary>
        private void DisplayPointIcon()
        {
            var imgList = Icons.GetUserIcons();

            for (int i = 0; i < imgList.Count; i++)
            {
                var source = Icons.GetUserPhoto(imgList[i]);

                var icon = new ViewIcon();
                icon.IconSource = source;

                mViewModel.DataSource.Add(icon);
            }

            listBoxMeasurerIcon.DataContext = mViewModel;
        }
    }
}

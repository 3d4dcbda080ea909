/*
 * View models for the icon selection screen. VMChangeIcon exposes an observable list of ViewIcon
 * entries, each with an image, a label and an index, and every property notifies on assignment.
 */
using System.Collections.ObjectModel;

namespace LumitesterSC
{
    /// <summary>
    /// アイコン設定画面表示用ビューモデル
    /// </summary>
    internal class VMChangeIcon :ViewModelBase
    {
        private ObservableCollection<ViewIcon> mDataSource;

        /// <summary>
        /// アイコン情報
        /// </summary>
        public ObservableCollection<ViewIcon> DataSource
        {
            get
            {
                return mDataSource;
            }

            set
            {
                mDataSource = value;
                NotifyPropertyChanged("DataSource");
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VMChangeIcon()
        {
            // The list is created empty so the view can bind to it at once. The collection itself
            // reports adds and removes, while replacing the whole list goes through the DataSource
            // setter.
            mDataSource = new ObservableCollection<ViewIcon>();

        }

    }

    internal class ViewIcon : ViewModelBase
    {
        private System.Windows.Media.Imaging.BitmapImage mIconSource;
        private string mIconLabel;
        /// <summary>
        /// Index starts at 0 and is not checked against the item's position in the list; whoever
        /// fills DataSource must assign it.
        /// </summary>
        private int mIndex;

        /// <summary>
        /// アイコン画像
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage IconSource
        {
            get
            {
                return mIconSource;
            }

            set
            {
                mIconSource = value;
                NotifyPropertyChanged("IconSource");

            }
        }
        /// <summary>
        /// アイコン名
        /// </summary>
        public string IconLabel
        {
            get
            {
                return mIconLabel;
            }

            set
            {
                mIconLabel = value;
                NotifyPropertyChanged("IconLabel");
            }
        }

        /// <summary>
        /// Index番号
        /// </summary>
        public int Index
        {
            get
            {
                return mIndex;
            }

            set
            {
                mIndex = value;
                NotifyPropertyChanged("Index");

            }
        }
    }

}

/*
 * View model for a window of expanders: a change-notifying list of ExpanderGroup objects, each
 * with a title and its own list of ExpanderItem entries. Replacing DataSource raises a
 * notification. ExpanderGroup is a plain class, so its Title and a replaced GroupItems list are
 * not announced, while items added to either collection are.
 */
using System.Collections.ObjectModel;

namespace LumitesterSC
{
    /// <summary>
    /// ExpanderItemを保持する親クラス
    /// </summary>
    class VMInstructionWindow : ViewModelBase
    {
        private ObservableCollection<ExpanderGroup> mDataSource;

        public ObservableCollection<ExpanderGroup> DataSource
        {
            set
            {
                mDataSource = value;
                NotifyPropertyChanged("DataSource");
            }
            get
            {
                return mDataSource;
            }
        }

        public VMInstructionWindow()
        {
            mDataSource = new ObservableCollection<ExpanderGroup>();
        }
    }

    /// <summary>
    /// Expanderのグループクラス
    /// </summary>
    class ExpanderGroup
    {
        private string mTitle;
        private ObservableCollection<ExpanderItem> mGroupItems;

        public string Title
        {
            set { mTitle = value; }
            get { return mTitle; }
        }

        public ObservableCollection<ExpanderItem> GroupItems
        {
            set { mGroupItems = value; }
            get { return mGroupItems; }
        }

        /// <summary>
        /// GroupItems starts as an empty collection and Title as null.
        /// </summary>
        public ExpanderGroup()
        {
            mGroupItems = new ObservableCollection<ExpanderItem>();
        }
    }
}

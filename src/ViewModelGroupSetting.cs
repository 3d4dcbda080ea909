/*
 * View model exposing the group setting rows as an observable collection created empty. Replacing
 * DataSource raises a notification, while edits inside a row are not announced.
 */
using System.Collections.ObjectModel;

namespace LumitesterSC
{
    class ViewModelGroupSetting : ViewModelBase
    {
        private ObservableCollection<ViewGroupSetting> mDataSource;

        public ObservableCollection<ViewGroupSetting> DataSource
        {
            set
            {
                mDataSource = value;
                NotifyPropertyChanged("DataSource");
            }
            get { return mDataSource; }
        }

        public ViewModelGroupSetting()
        {
            mDataSource = new ObservableCollection<ViewGroupSetting>();
        }
    }
}

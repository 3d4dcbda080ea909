/*
 * View model holding the all-data analysis rows as a change-notifying collection. Replacing
 * DataSource raises a notification, while additions to the existing collection are announced by
 * the collection itself.
 */
using System.Collections.ObjectModel;

namespace LumitesterSC
{
    public class VMAnalysisAllData : ViewModelBase
    {
        private ObservableCollection<ViewAnalysisAllData> mDataSource;

        public ObservableCollection<ViewAnalysisAllData> DataSource
        {
            set
            {
                mDataSource = value;
                NotifyPropertyChanged("DataSource");
            }
            get { return mDataSource; }
        }

        public VMAnalysisAllData()
        {
            mDataSource = new ObservableCollection<ViewAnalysisAllData>();
        }
    }
}

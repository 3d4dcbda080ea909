/*
 * VMSyncMeasurementList wraps an observable list of the same ViewMeasurementList rows used by the
 * list view model. ViewMeasurement is a minimal holder with one Set string and no notification.
 */
using System.Collections.ObjectModel;
namespace LumitesterSC
{
    /// <summary>
    /// 測定値表示用ビューモデル
    /// </summary>
    internal class VMSyncMeasurementList : ViewModelBase
    {
        private ObservableCollection<ViewMeasurementList> mDataSource;

        /// <summary>
        /// DataSource
        /// </summary>
        public ObservableCollection<ViewMeasurementList> DataSource
        {
            get
            {
                return mDataSource;
            }

            set
            {
                mDataSource = value;
                // Unlike VMMeasurementListView, this setter announces a null collection too.
                NotifyPropertyChanged("DataSource");
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VMSyncMeasurementList()
        {
            mDataSource = new ObservableCollection<ViewMeasurementList>();
        }
    }

    /// <summary>
    /// 画面表示用リストビュー
    /// </summary>
    internal class ViewMeasurement
    {
        private string mSet;

        /// <summary>
        /// セット
        /// </summary>
        public string Set
        {
            get
            {
                return mSet;
            }

            set
            {
                // Stored without notification, since ViewMeasurement does not derive from
                // ViewModelBase.
                mSet = value;
            }
        }
    }

}

/*
 * View model holding three observable collections: the test course list, the course contents and
 * the measurement points. Assigning the list or content collection through its property subscribes
 * to the new collection's CollectionChanged. Each change is then forwarded to the matching public
 * event, and PropertyChanged is raised with the property name.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LumitesterSC
{
    public class VMTestCourse : ViewModelBase
    {
        //テストコースリスト一覧のデータソース        
        private ObservableCollection<ViewTestCourse> mTestCourseListDataSourse;

        //テストコースコンテンツ一覧のデータソース
        private ObservableCollection<ViewTestCourseContent> mTestCourseContentDataSourse;

        //測定ポイントのデータソース
        private ObservableCollection<ViewPoint> mMeasurementPointDataSourse;

        public event NotifyCollectionChangedEventHandler TestCourseContentCollectionChanged;

        public event NotifyCollectionChangedEventHandler TestCourseListCollectionChanged;

        public ObservableCollection<ViewTestCourse> TestCourseListDataSourse
        {
            get
            {
                return this.mTestCourseListDataSourse;
            }
            set
            {
                this.mTestCourseListDataSourse = value;
                if (this.mTestCourseListDataSourse != null ) {
                    // The handler goes on the new collection only. The assignment itself raises no
                    // PropertyChanged; notifications come from later changes to the collection.
                    this.mTestCourseListDataSourse.CollectionChanged += (s, e) => 
                    {
                        TestCourseListCollectionChanged?.Invoke(s, e);
                        NotifyPropertyChanged("TestCourseListDataSourse");
                    };
                }
            }
        }

        public ObservableCollection<ViewTestCourseContent> TestCourseContentDataSourse
        {
            get
            {
                return this.mTestCourseContentDataSourse;
            }
            set
            {
                this.mTestCourseContentDataSourse = value;
                if (this.mTestCourseContentDataSourse != null) {
                    this.mTestCourseContentDataSourse.CollectionChanged += (s, e) =>
                    {
                        TestCourseContentCollectionChanged?.Invoke(s, e);
                        NotifyPropertyChanged("TestCourseContentDataSourse");
                    };
                }
            }
        }

        public ObservableCollection<ViewPoint> MeasurementPointDataSourse
        {
            get
            {
                return this.mMeasurementPointDataSourse;
            }
            set
            {
                this.mMeasurementPointDataSourse = value;
                // Unlike the other two, this setter notifies on assignment and does not watch
                // changes inside the collection.
                NotifyPropertyChanged("MeasurementPointDataSourse");
            }
        }

        public VMTestCourse()
        {
            // Fields are set directly rather than through the setters, so changes to these first
            // collections raise neither the events nor PropertyChanged.
            this.mTestCourseListDataSourse = new ObservableCollection<ViewTestCourse>();
            this.mTestCourseContentDataSourse = new ObservableCollection<ViewTestCourseContent>();
            this.mMeasurementPointDataSourse = new ObservableCollection<ViewPoint>();
        }
    }
}

/*
 * View models for choosing measurement points and measurers, built for WPF binding. Each property
 * setter stores the value and calls NotifyPropertyChanged with the property's name so bound
 * controls refresh. Constructors create the collections and wrapped model objects, so bindings
 * start from empty lists and non-null models; changes inside a collection rely on
 * ObservableCollection's own events, while replacing a collection goes through its setter. A few
 * setters differ: PointNumber never notifies, and ViewDataSource, MeasurerIconBitmap and
 * MeasurerName notify only for non-null values.
 */
using System.Windows;
using System.Windows.Media.Imaging;

using System.Collections.ObjectModel;

namespace LumitesterSC
{
    /// <summary>
    /// Backs a point-selection screen: PointDataSource lists the points, SetDataSource lists set
    /// names as strings, and ShowData holds the single point on display.
    /// </summary>
    class VMSetMeasurementPoint : ViewModelBase
    {
        #region Member Variable
        private ViewPoint mShowData;
        private ObservableCollection<ViewPoint> mPointDataSource;
        private ObservableCollection<string> mSetDataSource;
        #endregion

        #region Accessor
        public ViewPoint ShowData
        {
            get { return mShowData; }
            set
            {
                mShowData = value;
                // The name passed must match the property name exactly, or bindings to ShowData
                // will not refresh.
                NotifyPropertyChanged("ShowData");
            }
        }

        public ObservableCollection<ViewPoint> PointDataSource
        {
           get { return mPointDataSource; }

           set
           {
               mPointDataSource = value;

               NotifyPropertyChanged("PointDataSource");
           }
        }

        public ObservableCollection<string> SetDataSource
        {
            get { return mSetDataSource; }

            set
            {
                mSetDataSource = value;

                NotifyPropertyChanged("SetDataSource");
            }
        }

        #endregion

        #region Member Function
        public VMSetMeasurementPoint()
        {
            mPointDataSource = new ObservableCollection<ViewPoint>();
            mSetDataSource = new ObservableCollection<string>();

        }

        #endregion
    }

    /// <summary>
    /// A set label with its visibility; SetVisible starts as Visibility.Visible, since that is the
    /// enum's zero value.
    /// </summary>
    class VMSet : ViewModelBase
    {
        #region Member Variable
        private string mSet;
        private Visibility mSetVisible;
        #endregion

        #region Acessor
        public string Set
        {
            get { return mSet; }
            set
            {
                mSet = value;
                NotifyPropertyChanged("Set");
            }
        }

        public Visibility SetVisible
        {
            get { return mSetVisible; }

            set
            {
                mSetVisible = value;
                NotifyPropertyChanged("SetVisible");
            }
        }
        #endregion

        #region Member Function
        public VMSet()
        {
        }
        #endregion
    }

    /// <summary>
    /// Public, unlike the other view models here; pairs a MeasurementPoint with its display text,
    /// photo, two reference values, visibility, index and check state.
    /// </summary>
    public class ViewPoint : ViewModelBase
    {
        #region Member Variable
        private MeasurementPoint mMeasurementPoint;
        private string mPoint;
        private BitmapImage mPhoto;

        /// <summary>
        /// Both reference values start at 0 until set.
        /// </summary>
        private float mRefValue1;
        private float mRefValue2;
        private Visibility mPointVisible;
        private int mPointIndex;

        private bool mIsCheckMeasurementPoint;
        #endregion

        #region Accessor

        public MeasurementPoint MeasurementPoint
        {
           get { return mMeasurementPoint; }

           set
           {
               mMeasurementPoint = value;

               NotifyPropertyChanged("MeasurementPoint");
           }
        }

        public string Point
        {
            get { return mPoint; }

            set
            {
                mPoint = value;

                NotifyPropertyChanged("Point");
            }
        }

        public BitmapImage Photo
        {
            get { return mPhoto; }
            set
            {
                mPhoto = value;
                NotifyPropertyChanged("Photo");
            }
        }
       
        public float RefValue1
        {
            get { return mRefValue1; }
            set
            {
                mRefValue1 = value;
                NotifyPropertyChanged("RefValue1");
            }
        }

        public float RefValue2
        {
            get { return mRefValue2; }
            set
            {
                mRefValue2 = value;
                NotifyPropertyChanged("RefValue2");
            }
        }

        public Visibility PointVisible
        {
            get { return mPointVisible; }

            set
            {
                mPointVisible = value;
                NotifyPropertyChanged("PointVisible");
            }
        }

        /// <summary>
        /// Named PointNumber but backed by mPointIndex, and raises no change notification, so bound
        /// controls do not see later changes unless something else refreshes them.
        /// </summary>
        public int PointNumber
        {
            get { return mPointIndex; }

            set
            {
                mPointIndex = value;
            }
        }

        public bool IsCheckMeasurementPoint
        {
            get { return mIsCheckMeasurementPoint; }
            set
            {
                mIsCheckMeasurementPoint = value;
                NotifyPropertyChanged("IsCheckMeasurementPoint");
            }
        }

        #endregion

        #region Member Function
        public ViewPoint()
        {
            // MeasurementPoint is non-null from construction until a caller assigns null.
            mMeasurementPoint = new MeasurementPoint();
        }
        #endregion
    }

    /// <summary>
    /// Holds the list of measurers for a measurer-selection view.
    /// </summary>
    class VMSetMeasurer : ViewModelBase
    {
        #region Member Variable
        private ObservableCollection<ViewMeasurer> mViewDataSource;
        #endregion

        #region Accessor
        public ObservableCollection<ViewMeasurer> ViewDataSource
        {
            get { return mViewDataSource; }
            set
            {
                mViewDataSource = value;

                // Assigning null stores it without notifying, so bound controls keep showing the
                // previous collection.
                if (mViewDataSource != null)
                {
                    NotifyPropertyChanged("ViewDataSource");
                }
            }
        }
        #endregion

        #region Member function
        public VMSetMeasurer()
        {
            mViewDataSource = new ObservableCollection<ViewMeasurer>();
        }
        #endregion
    }

    /// <summary>
    /// One measurer entry with its enabled state, tag number, icon, name, and trash and item
    /// visibility; both visibilities start as Visible. Its Tag is a property of this view model,
    /// not a control's Tag.
    /// </summary>
    class ViewMeasurer : ViewModelBase
    {
        #region Member Variable
        private Measurer mMeasurer;
        private bool mIsEnabled;
        private int mTag;

        private BitmapImage mMeasurerIconBitmap;
        private string mMeasurerName;
        private Visibility mTrashVisible;
        private Visibility mVisible;
        #endregion

        #region Accessor
        public Measurer Measurer
        {
            get { return mMeasurer; }
            set
            {
                mMeasurer = value;
                NotifyPropertyChanged("Measurer");
            }
        }

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                mIsEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        public int Tag
        {
            get { return mTag; }
            set
            {
                mTag = value;
                NotifyPropertyChanged("Tag");
            }
        }

        public BitmapImage MeasurerIconBitmap
        {
            get { return mMeasurerIconBitmap; }
            set
            {
                mMeasurerIconBitmap = value;

                // A null icon is stored silently, so a bound image keeps showing the old bitmap.
                if (mMeasurerIconBitmap != null)
                {
                    NotifyPropertyChanged("MeasurerIconBitmap");
                }
            }
        }

        public string MeasurerName
        {
            get { return mMeasurerName; }
            set
            {
                mMeasurerName = value;

                // Likewise, clearing the name to null leaves bound text showing the old name.
                if (mMeasurerName != null)
                {
                    NotifyPropertyChanged("MeasurerName");
                }
            }
        }

        public Visibility TrashVisible
        {
            get { return mTrashVisible; }
            set
            {
                mTrashVisible = value;

                NotifyPropertyChanged("TrashVisible");
            }
        }

        public Visibility Visible
        {
            get { return mVisible; }
            set
            {
                mVisible = value;

                NotifyPropertyChanged("Visible");
            }
        }
        #endregion

        #region Member function
        public ViewMeasurer()
        {
            // Measurer starts as a new instance, so the Measurer property is non-null until a
            // caller assigns null.
            mMeasurer = new Measurer();
        }
        #endregion
    }
}

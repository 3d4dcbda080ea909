/*
 * View models for the main screen. VMMainMenu holds two observable lists, one of ViewMenu tiles
 * and one of ViewMainMeasurer entries, and Clear empties both while keeping the same collection
 * objects. ViewMenu mixes properties that notify on assignment with ones that only store the
 * value. A bound view therefore sees later changes to the lock, badge and border visibility, the
 * badge text and the index. The image paths, lock image paths, name and count reach it only if
 * they are set before binding. ViewMainMeasurer carries an icon, a name and a department, and each
 * of these notifies.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace LumitesterSC
{


public class ViewMenu : ViewModelBase
    {
        /// <summary>
        /// Image sources are kept as strings, not as image objects.
        /// </summary>
        private string mMenuImageSource;
        private string mMenuImageSourcePressed;
        private string mLockImageSource;
        private string mLockImageSourcePressed;
        private string mMenuName;
        private string mNewArraivalsString;
        private Visibility mVisibleLock;
        private Visibility mVisibleNewArraivals;
        private Visibility mVisiblityBorder;
        /// <summary>
        /// mNewArraivals and mNewArraivalsString are independent. Setting the count neither formats
        /// the text nor changes VisibleNewArraivals, so all three must be updated together.
        /// </summary>
        private int mNewArraivals;
        private int mMenuIndex;

        /// <summary>
        /// 画像
        /// </summary>
        public string MenuImageSource
        {
            get
            {
                return mMenuImageSource;
            }
            set
            {
                // No notification is raised here, so a tile already on screen keeps showing the
                // old image after this assignment.
                mMenuImageSource = value;
            }
        }

        /// <summary>
        /// 画像（押下後）
        /// </summary>
        public string MenuImageSourcePressed
        {
            get
            {
                return mMenuImageSourcePressed;
            }
            set
            {
                mMenuImageSourcePressed = value;
            }
        }

        /// <summary>
        /// ロック表示用画像
        /// </summary>
        public string LockImageSource
        {
            get
            {
                return mLockImageSource;
            }
            set
            {
                mLockImageSource = value;
            }
        }

        /// <summary>
        /// ロック表示用画像(押下後)
        /// </summary>
        public string LockImageSourcePressed
        {
            get
            {
                return mLockImageSourcePressed;
            }
            set
            {
                mLockImageSourcePressed = value;
            }
        }

        /// <summary>
        /// 項目名
        /// </summary>
        public string MenuName
        {
            get
            {
                return mMenuName;
            }
            set
            {
                // MenuName does not notify either, so a displayed tile keeps its old name.
                mMenuName = value;
            }
        }


        /// <summary>
        /// ロック表示の表示有無
        /// </summary>
        public Visibility VisibleLock
        {
            get
            {
                return mVisibleLock;
            }
            set
            {
                mVisibleLock = value;
                NotifyPropertyChanged("VisibleLock");
            }
        }
        /// <summary>
        /// 新着ランプ(表示NewArraivals)
        /// </summary>
        public Visibility VisibleNewArraivals
        {
            get
            {
                return mVisibleNewArraivals;
            }
            set
            {
                mVisibleNewArraivals = value;
                NotifyPropertyChanged("VisibleNewArraivals");
            }
        }

        /// <summary>
        /// 新着データ数を文字表示
        /// </summary>
        public string NewArraivalsString
        {
            get
            {
                return mNewArraivalsString;
            }
            set
            {
                mNewArraivalsString = value;
                NotifyPropertyChanged("NewArraivalsString");
            }
        }

        /// <summary>
        /// 新着数
        /// </summary>
        public int NewArraivals
        {
            get
            {
                return mNewArraivals;
            }
            set
            {
                // The count is stored without notification and without a range check, so negative
                // values are accepted.
                mNewArraivals = value;
            }
        }

        /// <summary>
        /// メニューのインデックス
        /// </summary>
        public int MenuIndex
        {
            get { return mMenuIndex; }
            // Unlike the image and name properties, the index notifies, so it can be renumbered
            // while shown.
            set 
            { 
                mMenuIndex = value;
                NotifyPropertyChanged("MenuIndex");
            }
        }

        /// <summary>
        /// 枠の表示/非表示
        /// </summary>
        public Visibility VisiblityBorder
        {
            get { return mVisiblityBorder; }
            set 
            { 
                mVisiblityBorder = value;
                NotifyPropertyChanged("VisiblityBorder");
            }
        }
}

 /// <summary>
    /// メイン画面用ビューモデル
    /// </summary>
public class VMMainMenu : ViewModelBase
    {
        private ObservableCollection<ViewMenu> mMenuDataSource;
        private ObservableCollection<ViewMainMeasurer> mMeasurerDataSource;

        /// <summary>
        /// 項目のリスト
        /// </summary>
        public ObservableCollection<ViewMenu> MenuDataSource
        {
            get
            {
                return mMenuDataSource;
            }

            set
            {
                mMenuDataSource = value;
                NotifyPropertyChanged("MenuDataSource");
            }
        }

        /// <summary>
        /// 測定担当者のリスト
        /// </summary>
        public ObservableCollection<ViewMainMeasurer> MeasurerDataSource
        {
            get
            {
                return mMeasurerDataSource;
            }

            set
            {
                mMeasurerDataSource = value;
                NotifyPropertyChanged("MeasurerDataSource");
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VMMainMenu()
        {
            // Both lists exist from construction on, so Clear and the getters never see null
            // unless a caller assigns null through a setter.
            mMenuDataSource = new ObservableCollection<ViewMenu>();
            mMeasurerDataSource = new ObservableCollection<ViewMainMeasurer>();
        }

        /// <summary>
        /// リストをクリアする
        /// </summary>
        public void Clear()
        {
            // Clear empties the existing collections in place rather than replacing them, so views
            // bound to them receive a Reset collection change and stay attached. The setters are
            // not called, so no property change is raised for either list.
            mMeasurerDataSource.Clear();
            mMenuDataSource.Clear();
        }
    }

     public class ViewMainMeasurer : ViewModelBase
     {
        /// <summary>
        /// All three fields start null; nothing here supplies a placeholder icon or empty strings.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage mMeasurerImageSource;
        private string mMeasurerName;
        private string mDepartment;

        /// <summary>
        /// アイコン画像
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage MeasurerImageSource
        {
            get
            {
                return mMeasurerImageSource;
            }

            set
            {
                mMeasurerImageSource = value;
                NotifyPropertyChanged("MeasurerImageSource");
            }
        }
        /// <summary>
        /// 担当者名
        /// </summary>
        public string MeasurerName
        {
            get
            {
                return mMeasurerName;
            }

            set
            {
                mMeasurerName = value;
                NotifyPropertyChanged("MeasurerName");
            }
        }
        /// <summary>
        /// 所属
        /// </summary>
        public string Department
        {
            get
            {
                return mDepartment;
            }
            set
            {
                mDepartment = value;
                NotifyPropertyChanged("Department");
            }
        }
}
}

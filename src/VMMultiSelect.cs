/*
 * Three lists of selectable items for point, set and group multi-select, plus the item type bound
 * in each list. VMMultiSelect raises no notifications, so a bound view does not see a whole list
 * being replaced; it does see items being added, and ViewMultiSelect announces each property
 * change. Checking an item also sets its Visible state, keeping the check mark's visibility in
 * step with IsChecked.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace LumitesterSC
{
    public class VMMultiSelect
    {
        private ObservableCollection<ViewMultiSelect> mPointDataSource;
        private ObservableCollection<ViewMultiSelect> mSetDataSource;
        private ObservableCollection<ViewMultiSelect> mGroupDataSource;

        public ObservableCollection<ViewMultiSelect> PointDataSource
        {
            set
            {
                mPointDataSource = value;
            }
            get { return mPointDataSource; }
        }

        public ObservableCollection<ViewMultiSelect> SetDataSource
        {
            set
            {
                mSetDataSource = value;
            }
            get { return mSetDataSource; }
        }

        public ObservableCollection<ViewMultiSelect> GroupDataSource
        {
            set
            {
                mGroupDataSource = value;
            }
            get { return mGroupDataSource; }
        }

        public VMMultiSelect()
        {
            // All three lists start empty, so callers can add items without creating them first.
            mPointDataSource = new ObservableCollection<ViewMultiSelect>();
            mSetDataSource = new ObservableCollection<ViewMultiSelect>();
            mGroupDataSource = new ObservableCollection<ViewMultiSelect>();
        }
    }

    /// <summary>
    /// マルチセレクトの見栄え
    /// </summary>
    public class ViewMultiSelect : ViewModelBase
    {
        private bool mIsChecked;		// チェック状態
        private bool mIsSelected;		// ListBoxの選択
        private Visibility mVisible;		// チェックボックスの表示(true?visible:hidden)
        private string mItemName;		// アイテム名
        private int mIndex;				// インデックス

        public bool IsChecked
        {
            set 
            {
                // Writes the Visible field directly instead of through its setter: true gives
                // Visible, false gives Hidden. That is why both names are notified here.
                mIsChecked = value;
                if (mIsChecked == true)
                {
                    mVisible = Visibility.Visible;
                }
                else
                {
                    mVisible = Visibility.Hidden;
                }
                NotifyPropertyChanged("IsChecked");
                NotifyPropertyChanged("Visible");
            }
            get
            {
                if(mIsChecked == true)
                {
                    return true;
                }
                return false;

            }
        }
        public bool IsSelected
        {
            set
            {
                mIsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
            get { return mIsSelected; }
        }
        /// <summary>
        /// Visible can also be set on its own, which can leave it out of step with IsChecked until
        /// IsChecked is set again.
        /// </summary>
        public Visibility Visible
        {
            set 
            { 
                mVisible = value;
                NotifyPropertyChanged("Visible");
            }
            get { return mVisible; }
        }
        public  string ItemName
        {
            set 
            {
                mItemName = value;
                // A null name is stored but raises no notification, so a bound label keeps showing
                // the previous name.
                if (mItemName != null)
                {
                    NotifyPropertyChanged("ItemName");
                }
                
            }
            get { return mItemName; }
        }

        public int Index
        {
            set
            {
                mIndex = value;
                NotifyPropertyChanged("Index");
            }
            get { return mIndex; }
        }
    }
}

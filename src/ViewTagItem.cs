/*
 * Holds one tag's name and three flags for the tag settings list, notifying through ViewModelBase
 * only when a value actually changes. IsChecked marks the tag as used by the record, IsInMaster
 * marks it as present in the tag master, and IsVisibility keeps it listed when neither holds.
 */
namespace LumitesterSC
{
    public class ViewTagItem : ViewModelBase
    {
        #region フィールド
        private string mTagName;    // タグ名称
        private bool mIsChecked;    // 使用しているか
        private bool mIsVisibility; // タグマスタのみのを表示する
        private bool mIsInMaster;   // タグマスタにある
        #endregion

        #region プロパティ
        public string TagName
        {
            get
            {
                return mTagName;
            }
            set
            {
                // The equality guard skips redundant notifications, so two-way bindings do not
                // re-trigger on an unchanged value.
                if (mTagName != value)
                {
                    mTagName = value;
                    NotifyPropertyChanged(nameof(TagName));
                }
            }
        }
        public bool IsChecked
        {
            get
            {
                return mIsChecked;
            }
            set
            {
                if (mIsChecked != value)
                {
                    mIsChecked = value;
                    NotifyPropertyChanged(nameof(IsChecked));
                }
            }
        }
        public bool IsVisibility
        {
            get
            {
                return mIsVisibility;
            }
            set
            {
                if (mIsVisibility != value)
                {
                    mIsVisibility = value;
                    NotifyPropertyChanged(nameof(IsVisibility));
                }
            }
        }
        public bool IsInMaster
        {
            get
            {
                return mIsInMaster;
            }
            set
            {
                if (mIsInMaster != value)
                {
                    mIsInMaster = value;
                    NotifyPropertyChanged(nameof(IsInMaster));
                }
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Fields are set directly, so no change notifications fire during construction.
        /// IsVisibility starts false, so an item that is neither checked nor in the master stays
        /// hidden until it is set.
        /// </summary>
        public ViewTagItem(string tagName, bool isChecked, bool isInMaster)
        {
            mTagName = tagName;
            mIsChecked = isChecked;
            mIsInMaster = isInMaster;
            mIsVisibility = false;
        }
        #endregion
    }
}

/*
 * View models for the notice screen. VMNotice holds two independent observable lists. One holds
 * ViewNotice rows that pair a text with a visibility, and the other holds ViewNoticeDetail items
 * that each carry text, a photo, their visibilities and a link. Both lists are created empty in
 * the constructor, and replacing either one through its setter raises a notification. Nothing here
 * links a row in one list to an item in the other.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace LumitesterSC
{
    /// <summary>
    /// お知らせ画面表示用ビューモデル
    /// </summary>
    internal class VMNotice : ViewModelBase
    {
        private ObservableCollection<ViewNotice> mDataSource;
        private ObservableCollection<ViewNoticeDetail> mDetailDataSource;

        /// <summary>
        /// 行数を管理するリスト
        /// </summary>
        public ObservableCollection<ViewNotice> DataSource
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
        /// 書かれている文字列や写真を管理するリスト
        /// </summary>
        public ObservableCollection<ViewNoticeDetail> DetailDataSource
        {
            get
            {
                return mDetailDataSource;
            }

            set
            {
                mDetailDataSource = value;
                NotifyPropertyChanged("DetailDataSource");
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VMNotice()
        {
            mDataSource = new ObservableCollection<ViewNotice>();
            mDetailDataSource = new ObservableCollection<ViewNoticeDetail>();

        }
    }

    /// <summary>
    /// 表示行管理用リストビュー
    /// </summary>
    class ViewNotice : ViewModelBase
    {
        /// <summary>
        /// Notice stores without notification, so a displayed row keeps its old text after
        /// reassignment. Visible does notify and can be toggled while the row is shown.
        /// </summary>
        private string mNotice;
        /// <summary>
        /// mVisible starts as Visibility.Visible, the enum default.
        /// </summary>
        private Visibility mVisible;

        /// <summary>
        /// 表示行数（この3行で表示する）
        /// </summary>
        public string Notice
        {
            get
            {
                return mNotice;
            }

            set
            {
                mNotice = value;
            }
        }

        /// <summary>
        /// 表示非表示
        /// </summary>
        public Visibility Visible
        {
            get
            {
                return mVisible;
            }

            set
            {
                mVisible = value;
                NotifyPropertyChanged("Visible");
            }
        }
    }

    /// <summary>
    /// 表示用リストビュー
    /// </summary>
    class ViewNoticeDetail : ViewModelBase
    {
        private string mText;
        /// <summary>
        /// TextVisible and PhotoVisible start as Visibility.Visible and are not tied to whether
        /// Text or Photo is set. An item with no photo therefore still reports its photo as visible
        /// until told otherwise.
        /// </summary>
        private Visibility mTextVisible;
        private System.Windows.Media.ImageSource mPhoto;
        private Visibility mPhotoVisible;
        /// <summary>
        /// Url and LinkCharacter are stored independently; nothing checks that LinkCharacter occurs
        /// in Text or that Url is well formed.
        /// </summary>
        private string mUrl;
        private string mLinkCharacter;

        /// <summary>
        /// 文字列
        /// </summary>
        public string Text
        {
            get
            {
                return mText;
            }

            set
            {
                mText = value;
                NotifyPropertyChanged("Text");
            }
        }

        /// <summary>
        ///文字列の表示非表示
        /// </summary>
        public Visibility TextVisible
        {
            get
            {
                return mTextVisible;
            }

            set
            {
                mTextVisible = value;
                NotifyPropertyChanged("TextVisible");
            }
        }

        /// <summary>
        /// 写真
        /// </summary>
        public System.Windows.Media.ImageSource Photo
        {
            get
            {
                return mPhoto;
            }

            set
            {
                mPhoto = value;
                NotifyPropertyChanged("Photo");
            }
        }

        /// <summary>
        /// 写真の表示非表示
        /// </summary>
        public Visibility PhotoVisible
        {
            get
            {
                return mPhotoVisible;
            }

            set
            {
                mPhotoVisible = value;
                NotifyPropertyChanged("PhotoVisible");
            }
        }

        /// <summary>
        /// URL
        /// </summary>
        public string Url
        {
            get
            {
                return mUrl;
            }

            set
            {
                mUrl = value;
                NotifyPropertyChanged("Url");
            }
        }
        /// <summary>
        /// リンク化する文字列
        /// </summary>
        public string LinkCharacter
        {
            get
            {
                return mLinkCharacter;
            }

            set
            {
                mLinkCharacter = value;
                NotifyPropertyChanged("LinkCharacter");
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ViewNoticeDetail()
        {
            // Url is the only field given a start value. It is an empty string rather than null,
            // so code reading it gets a string even when no link was set, while Text, Photo and
            // LinkCharacter stay null.
            mUrl = string.Empty;
        }
    }

}

/*
 * Holds the display state of one expandable FAQ entry for WPF binding: body text and image, a note
 * panel with its own title, border thickness and brushes, and a link text. Each property is a
 * plain field behind a setter that stores the value and then calls NotifyPropertyChanged with the
 * property's name as a string literal. The setters do no equality check, so assigning the same
 * value again still raises a notification. Nothing is computed or cross-checked between
 * properties; callers set each piece, including its matching visibility, on its own.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace LumitesterSC
{

    /// <summary>
    /// FAQエクスパンダ用の要素
    /// </summary>
    class ExpanderItem : ViewModelBase
    {
        /// <summary>
        /// The constructor sets nothing, so every Visibility field starts at default(Visibility),
        /// which is Visibility.Visible. Every string and brush starts null, and mNoteThickness
        /// starts as a zero Thickness. A caller that wants a part hidden must set its visibility
        /// explicitly.
        /// </summary>
        private string mContents;
        private BitmapImage mImage;
        private Visibility mContentsVisible;
        private Visibility mImageVisible;
        // 注意用パネル
        private Visibility mVisibleNote;
        /// <summary>
        /// Title visibility is kept apart from VisibleNote, so a note panel can be shown with its
        /// title hidden.
        /// </summary>
        private Visibility mNoteTitleVisible;
        private Thickness mNoteThickness;
        /// <summary>
        /// The three brushes are stored as given and start null; no default colour is supplied
        /// here.
        /// </summary>
        private SolidColorBrush mNoteBackground;
        private SolidColorBrush mNoteTitleForeground;
        private SolidColorBrush mNoteTitleBackground;
        private string mNoteTitle;
        private string mNoteContents;
        // リンク用
        private string mLinkContent;
        private Visibility mLinkVisible;

        /// <summary>
        /// 文章
        /// </summary>
        public string Contents
        {
            set 
            {  
                mContents = value; 
                // The literal passed here must stay equal to the property name; if the property is
                // renamed without it, bindings to the new name get no change notifications.
                NotifyPropertyChanged("Contents"); 
            }
            get{ return mContents; }
        }
        
        /// <summary>
        /// 画像
        /// </summary>
        public BitmapImage Image
        {
            set 
            {  
                mImage = value; 
                NotifyPropertyChanged("Image"); 
            }
            get{ return mImage; }
        }

        /// <summary>
        /// 文章の表示状態
        /// </summary>
        public Visibility ContentsVisible
        {
            set
            {
                mContentsVisible = value;
                NotifyPropertyChanged("ContentsVisible");
            }
            get{ return mContentsVisible; }
        }

        /// <summary>
        /// 画像の表示状態
        /// </summary>
        public Visibility ImageVisible
        {
            set
            {
                mImageVisible = value;
                NotifyPropertyChanged("ImageVisible");
            }
            get{ return mImageVisible; }
        }

        /// <summary>
        /// 注意パネルの表示、非表示
        /// </summary>
        public Visibility VisibleNote
        {
            set
            {
                mVisibleNote = value;
                NotifyPropertyChanged("VisibleNote");
            }
            get{ return mVisibleNote; }
        }

        /// <summary>
        /// 注意パネル：タイトルの表示、非表示
        /// </summary>
        public Visibility NoteTitleVisible
        {
            set
            {
                mNoteTitleVisible = value;
                NotifyPropertyChanged("NoteTitleVisible");
            }
            get{ return mNoteTitleVisible; }
        }
        /// <summary>
        /// 注意パネル：パネルの枠線の太さ
        /// </summary>
        public Thickness NoteThickness
        {
            set
            {
                mNoteThickness = value;
                NotifyPropertyChanged("NoteThickness");
            }
            get { return mNoteThickness; }
        }

        /// <summary>
        /// 注意パネル：パネルの背景色
        /// </summary>
        public SolidColorBrush NoteBackground
        {
            set
            {
                mNoteBackground = value;
                NotifyPropertyChanged("NoteBackground");
            }
            get {return  mNoteBackground;}
        }

        /// <summary>
        /// 注意パネル：タイトルの前景色
        /// </summary>
        public SolidColorBrush NoteTitleForeground
        {
            set
            {
                mNoteTitleForeground = value;
                NotifyPropertyChanged("NoteTitleForeground");
            }
            get {return  mNoteTitleForeground;}
        }
        /// <summary>
        /// 注意パネル：タイトルの背景色
        /// </summary>
        public SolidColorBrush NoteTitleBackground
        {
            set
            {
                mNoteTitleBackground = value;
                NotifyPropertyChanged("NoteTitleBackground");
            }
            get {return  mNoteTitleBackground;}
        }
        /// <summary>
        /// 注意パネル：タイトルの文字列
        /// </summary>
        public string NoteTitle
        {
            set
            {
                mNoteTitle = value;
                NotifyPropertyChanged("NoteTitle");
            }
            get{return  mNoteTitle;}
        }

        /// <summary>
        /// 注意パネル：パネル内の文字列
        /// </summary>
        public string NoteContents
        {
            set
            {
                mNoteContents = value;
                NotifyPropertyChanged("NoteContents");
            }
            get { return mNoteContents; }
        }

        /// <summary>
        /// リンク用の文字列
        /// </summary>
        public string LinkContent
        {
            set
            {
                mLinkContent = value;
                NotifyPropertyChanged("LinkContent");
            }
            get { return mLinkContent; }
        }

        /// <summary>
        /// Link visibility is independent of LinkContent, so setting a link text does not change
        /// it. Since the field starts as Visible, an item with no link text still reports Visible
        /// until this is set.
        /// </summary>
        public Visibility LinkVisible
        {
            set
            {
                mLinkVisible = value;
                NotifyPropertyChanged("LinkVisible");
            }
            get { return mLinkVisible; }
        }

        /// <summary>
        /// Empty constructor: all state comes from later property assignments.
        /// </summary>
        public ExpanderItem()
        {

        }
    }
}

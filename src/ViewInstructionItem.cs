/*
 * Plain holder for one instruction item's values, with no change notification and no validation.
 * It does not derive from ViewModelBase, so a view bound to it is not told of later assignments.
 */
namespace LumitesterSC
{
    /// <summary>
    /// XMLを読み取り格納する構造クラス
    /// </summary>
    internal class ViewInstructionItem
    {
        private string mContent;
        /// <summary>
        /// ImageSource is a string, not a loaded image.
        /// </summary>
        private string mImageSource;
        /// <summary>
        /// InstructionItemType starts at 0 and IsIndexVisible at false. The meaning of each type
        /// number is decided by the code that reads this item.
        /// </summary>
        private int mInstructionItemType;
        private bool mIsIndexVisible;
        private string mLinkText;
        /// <summary>
        /// 本文
        /// </summary>
        public string Content
        {
            get
            {
               return mContent;
            }

            set
            {
                mContent = value;
            }
        }
        /// <summary>
        /// 画像ソース
        /// </summary>
        public string ImageSource
        {
            get
            {
                return mImageSource;
            }

            set
            {
                mImageSource = value;
            }
        }
        /// <summary>
        /// Item種別
        /// </summary>
        public int InstructionItemType
        {
            get
            {
                return mInstructionItemType;
            }

            set
            {
                mInstructionItemType = value;
            }
        }
        /// <summary>
        /// インデックス表示有無
        /// </summary>
        public bool IsIndexVisible
        {
            get
            {
                return mIsIndexVisible;
            }

            set
            {
                mIsIndexVisible = value;
            }
        }
        /// <summary>
        /// リンクテキスト
        /// </summary>
        public string LinkText
        {
            get
            {
                return mLinkText;
            }

            set
            {
                mLinkText = value;
            }
        }
    }
}

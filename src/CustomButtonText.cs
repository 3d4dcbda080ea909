/*
 * Plain holder for seven button caption strings, one per standard dialog button, each exposed as a
 * read-write property over its own private field. Nothing is validated or given a default, so a
 * caption that was never set reads back as null.
 */
namespace LumitesterSC
{
    public class CustomButtonText
    {
        /// <summary>
        /// The backing fields start as null and change only through the matching property setter.
        /// </summary>
        private string mOK;
        private string mCancel;
        private string mAbort;
        private string mRetry;
        private string mIgnore;
        private string mYes;
        private string mNo;

        /// <summary>
        /// Getters and setters pass values through unchanged; an empty string is stored exactly as
        /// given.
        /// </summary>
        public string OK
        {
            get
            {
                return mOK;
            }
            set
            {
                mOK = value;
            }
        }
        public string Cancel
        {
            get
            {
                return mCancel;
            }
            set
            {
                mCancel = value;
            }
        }
        public string Abort
        {
            get
            {
                return mAbort;
            }
            set
            {
                mAbort = value;
            }
        }
        public string Retry
        {
            get
            {
                return mRetry;
            }
            set
            {
                mRetry = value;
            }
        }
        public string Ignore
        {
            get
            {
                return mIgnore;
            }
            set
            {
                mIgnore = value;
            }
        }
        public string Yes
        {
            get
            {
                return mYes;
            }
            set
            {
                mYes = value;
            }
        }
        public string No
        {
            get
            {
                return mNo;
            }
            set
            {
                mNo = value;
            }
        }
    }
}

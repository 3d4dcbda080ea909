/*
 * Carries one notice row between the t_info table and the rest of the program. Every property
 * reads or writes its own field with no checks, so any string (including null) and any integer is
 * accepted. A notice is identified by InfoSeq plus LangKbn, because one InfoSeq can have one row
 * per language. Each of the five numbered content slots groups a text, a photo, a link address and
 * a link caption under the same number. NoticeDatabase builds these objects from table rows and
 * turns them back into insert and update parameters, and NoticeController filters them and marks
 * them as read.
 */
namespace LumitesterSC
{
    class Notice
    {
        /// <summary>
        /// Shared by all language rows of one notice. GetDisplayNotice groups rows by this value,
        /// and MarkReadFlag marks every row that has it.
        /// </summary>
        private int mInfoSeq;
        /// <summary>
        /// Compared as text with the app language resource and with the fallback code "2" when the
        /// controller chooses which row to display.
        /// </summary>
        private int mLangKbn;
        /// <summary>
        /// Start and end dates stay strings because the display query compares them with a UTC now
        /// string in YYYYMMDDHHMMSS form, so stored values must use that same format for the window
        /// check to work.
        /// </summary>
        private string mInfoStartDate;
        private string mInfoEndDate;
        private string mTitle;
        private string mText1;
        private string mPhoto1;
        private string mUrl1;
        private string mLinkCharacter1;
        private string mPhoto1Value;
        private string mText2;
        private string mPhoto2;
        private string mUrl2;
        private string mLinkCharacter2;
        private string mPhoto2Value;
        private string mText3;
        private string mPhoto3;
        private string mUrl3;
        private string mLinkCharacter3;
        private string mPhoto3Value;
        private string mText4;
        private string mPhoto4;
        private string mUrl4;
        private string mLinkCharacter4;
        private string mPhoto4Value;
        private string mText5;
        private string mPhoto5;
        private string mUrl5;
        private string mLinkCharacter5;
        private string mPhoto5Value;
        /// <summary>
        /// 0 means unread. The new-only display filter keeps rows with read_flg 0, MarkReadFlag
        /// writes 1, and every save from the server resets it to 0.
        /// </summary>
        private int mReadFlag;
        /// <summary>
        /// Rows where this is anything other than 0 are left out of both display queries in
        /// NoticeController.
        /// </summary>
        private int mDelFlag;
        /// <summary>
        /// AddDBNotice and UpdateDBNotice write the current UTC time instead when
        /// UtilDate.IsInitialDateTime judges this value initial. The greatest value in a server
        /// batch is what DownloadServerData reports as the newest date.
        /// </summary>
        private string mUpdateDate;

        public int InfoSeq
        {
            get { return mInfoSeq; }
            set { mInfoSeq = value; }
        }

        public int LangKbn
        {
            get { return mLangKbn; }
            set { mLangKbn = value; }
        }

        public string InfoStartDate
        {
            get { return mInfoStartDate; }
            set { mInfoStartDate = value; }
        }

        public string InfoEndDate
        {
            get { return mInfoEndDate; }
            set { mInfoEndDate = value; }
        }

        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }

        public string Text1
        {
            get { return mText1; }
            set { mText1 = value; }
        }

        public string Photo1
        {
            get { return mPhoto1; }
            set { mPhoto1 = value; }
        }
        /// <summary>
        /// Each slot's Url and LinkCharacter are stored in the urlN and link_characterN columns,
        /// written in pairs after upd_date by both the insert and the update.
        /// </summary>
        public string Url1
        {
            get { return mUrl1; }
            set { mUrl1 = value; }
        }
        public string LinkCharacter1
        {
            get { return mLinkCharacter1; }
            set { mLinkCharacter1 = value; }
        }
        public string Photo1Value
        {
            get { return mPhoto1Value; }
            set { mPhoto1Value = value; }
        }

        public string Text2
        {
            get { return mText2; }
            set { mText2 = value; }
        }

        public string Photo2
        {
            get { return mPhoto2; }
            set { mPhoto2 = value; }
        }
        public string Url2
        {
            get { return mUrl2; }
            set { mUrl2 = value; }
        }
        public string LinkCharacter2
        {
            get { return mLinkCharacter2; }
            set { mLinkCharacter2 = value; }
        }
        public string Photo2Value
        {
            get { return mPhoto2Value; }
            set { mPhoto2Value = value; }
        }

        public string Text3
        {
            get { return mText3; }
            set { mText3 = value; }
        }

        public string Photo3
        {
            get { return mPhoto3; }
            set { mPhoto3 = value; }
        }
        public string Url3
        {
            get { return mUrl3; }
            set { mUrl3 = value; }
        }
        public string LinkCharacter3
        {
            get { return mLinkCharacter3; }
            set { mLinkCharacter3 = value; }
        }
        public string Photo3Value
        {
            get { return mPhoto3Value; }
            set { mPhoto3Value = value; }
        }

        public string Text4
        {
            get { return mText4; }
            set { mText4 = value; }
        }

        public string Photo4
        {
            get { return mPhoto4; }
            set { mPhoto4 = value; }
        }
        public string Url4
        {
            get { return mUrl4; }
            set { mUrl4 = value; }
        }
        public string LinkCharacter4
        {
            get { return mLinkCharacter4; }
            set { mLinkCharacter4 = value; }
        }
        public string Photo4Value
        {
            get { return mPhoto4Value; }
            set { mPhoto4Value = value; }
        }

        public string Text5
        {
            get { return mText5; }
            set { mText5 = value; }
        }

        public string Photo5
        {
            get { return mPhoto5; }
            set { mPhoto5 = value; }
        }
        public string Url5
        {
            get { return mUrl5; }
            set { mUrl5 = value; }
        }
        public string LinkCharacter5
        {
            get { return mLinkCharacter5; }
            set { mLinkCharacter5 = value; }
        }
        public string Photo5Value
        {
            get { return mPhoto5Value; }
            set { mPhoto5Value = value; }
        }

        public int ReadFlag
        {
            get { return mReadFlag; }
            set { mReadFlag = value; }
        }

        public int DelFlag
        {
            get { return mDelFlag; }
            set { mDelFlag = value; }
        }

        public string UpdateDate
        {
            get { return mUpdateDate; }
            set { mUpdateDate = value; }
        }
    }
}

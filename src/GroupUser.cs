/*
 * Plain data holder for one group user row. Its properties read and write their fields directly,
 * with no checks.
 */
namespace LumitesterSC {
    internal class GroupUser
    {
        private int mLoginUserSeq;
        /// <summary>
        /// DeleteGroupUserData keeps local measurement and last-update rows whose user seq matches
        /// one of these values.
        /// </summary>
        private int mUserSeq;
        private int mAuthorityKbn;
        private string mUserName;
        private string mUpdDate;
        
        public int LoginUserSeq
        {
            get { return this.mLoginUserSeq; }
            set { this.mLoginUserSeq = value; }
        }
        public int UserSeq
        {
            get { return this.mUserSeq; }
            set { this.mUserSeq = value; }
        }
        public int AuthorityKbn
        {
            get { return this.mAuthorityKbn; }
            set { this.mAuthorityKbn = value; }
        }
        public string UserName
        {
            get { return this.mUserName; }
            set { this.mUserName = value; }
        }
        public string UpdDate
        {
            get { return this.mUpdDate; }
            set { this.mUpdDate = value; }
        }
    }
}

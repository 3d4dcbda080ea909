/*
 * Plain data holder for one entry of the group status list. Every property reads and writes its
 * field directly, with no checks.
 */
namespace LumitesterSC {
    internal class GroupStatus
    {
        /// <summary>
        /// An empty string means no pending invitation: GroupSettingController then classifies the
        /// login user as MEMBER. This is also the value the join API receives.
        /// </summary>
        private string mInviteSeq;
        private int mGroupSeq;
        private string mGroupName;
        /// <summary>
        /// Compared with the login user seq to detect ADMIN.
        /// </summary>
        private int mAdminUserSeq;
        private string mAdminUserName;
        private string mAdminMailAddress;
        /// <summary>
        /// The first entry whose MemberUserSeq equals AdminUserSeq is moved to the front of the
        /// list by GroupSettingDatabaseManager.
        /// </summary>
        private int mMemberUserSeq;
        private string mMemberUserName;
        private string mMemberMailAddress;
        private string mInviteDate;
        /// <summary>
        /// Stored as a string, not a bool.
        /// </summary>
        private string mJoinFlag;
        private bool mEachReadFlag;

        public string InviteSeq
        {
            get { return this.mInviteSeq; }
            set { this.mInviteSeq = value; }
        }
        public int GroupSeq
        {
            get { return this.mGroupSeq; }
            set { this.mGroupSeq = value; }
        }
        public string GroupName
        {
            get { return this.mGroupName; }
            set { this.mGroupName = value; }
        }
        public int AdminUserSeq
        {
            get { return this.mAdminUserSeq; }
            set { this.mAdminUserSeq = value; }
        }
        public string AdminUserName
        {
            get { return this.mAdminUserName; }
            set { this.mAdminUserName = value; }
        }
        public string AdminMailAddress
        {
            get { return this.mAdminMailAddress; }
            set { this.mAdminMailAddress = value; }
        }
        public int MemberUserSeq
        {
            get { return this.mMemberUserSeq; }
            set { this.mMemberUserSeq = value; }
        }
        public string MemberUserName
        {
            get { return this.mMemberUserName; }
            set { this.mMemberUserName = value; }
        }
        public string MemberMailAddress
        {
            get { return this.mMemberMailAddress; }
            set { this.mMemberMailAddress = value; }
        }
        public string InviteDate
        {
            get { return this.mInviteDate; }
            set { this.mInviteDate = value; }
        }
        public string JoinFlag
        {
            get { return this.mJoinFlag; }
            set { this.mJoinFlag = value; }
        }
        public bool EachReadFlag
        {
            get { return this.mEachReadFlag; }
            set { this.mEachReadFlag = value; }
        }
    }


}

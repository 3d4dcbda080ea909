/*
 * Plain data row for the group administrator settings list: group status, department, mail
 * address, invitation date, status text, trash-icon visibility and an integer tag. Unlike the
 * other view classes in this document, it does not derive from ViewModelBase and raises no change
 * notifications. A bound view therefore shows new values only when the row is read again, for
 * example after the list is rebuilt.
 */
using System.Windows;

namespace LumitesterSC
{
    /// <summary>
    /// グループ：グループ管理者設定画面
    /// </summary>
    class ViewGroupSetting
    {
        private GroupStatus mGroupStatus;            // グループ状態
        private string mDepartment;             // 部署
        private string mMailAddress;            // メールアドレス
        private string mInvitationDate;         // 招待日
        private string mStatus;                 // 状態
        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value, until set.
        /// </summary>
        private Visibility mTrashVisible;          // ゴミ箱

        /// <summary>
        /// Integer tag, 0 until set.
        /// </summary>
        private int mTag;       // タグ
        

        /// <summary>
        /// グループ状態
        /// </summary>
        public GroupStatus GroupStatus
        {
            set
            {
                mGroupStatus = value;
            }
            get { return mGroupStatus; }            
        }

        /// <summary>
        /// 部署
        /// </summary>
        public string Department
        {
            set
            {
                mDepartment = value;
            }
            get { return mDepartment; }
        }

        /// <summary>
        /// メールアドレス
        /// </summary>
        public string MailAddress
        {
            set
            {
                mMailAddress = value;
            }
            get { return mMailAddress; }
        }

        /// <summary>
        /// 招待日
        /// </summary>
        public string InvitationDate
        {
            set
            {
                mInvitationDate = value;
            }
            get { return mInvitationDate; }
        }

        /// <summary>
        /// 状態
        /// </summary>
        public string Status
        {
            set
            {
                mStatus = value;
            }
            get { return mStatus; }
        }

        /// <summary>
        /// ゴミ箱アイコン
        /// </summary>
        public Visibility TrashVisible
        {
            set
            {
                mTrashVisible = value;
            }
            get { return mTrashVisible; }
        }

        /// <summary>
        /// タグ
        /// </summary>
        public int Tag
        {
            set
            {
                mTag = value;
            }
            get { return mTag; }
        }
    }
}

using System;

namespace LumitesterSC
{
    /// <summary>
    /// RowID is local to the SQLite table. ServerID is the server's key, used to match downloaded
    /// rows.
    /// </summary>
    [Serializable]
    public class Tag
    {
        // 行ID
        private int mRowID;
        // サーバーID
        private int mServerID;
        // ユーザー番号
        private int mUserSeq;
        // タグ名称
        private string mTagName;
        // 削除フラグ
        private int mDeleteFlag;
        // 更新日
        private String mUpdateDate;
        /// <summary>
        /// 行ID
        /// </summary>
        public int RowID { get => mRowID; set => mRowID = value; }

        /// <summary>
        /// サーバーID
        /// </summary>
        public int ServerID { get => mServerID; set => mServerID = value; }

        /// <summary>
        /// ユーザー番号
        /// </summary>
        public int UserSeq { get => mUserSeq; set => mUserSeq = value; }

        /// <summary>
        /// タグ名称
        /// </summary>
        public string TagName { get => mTagName; set => mTagName = value; }

        /// <summary>
        /// 削除フラグ
        /// </summary>
        public int DeleteFlag { get => mDeleteFlag; set => mDeleteFlag = value; }

        /// <summary>
        /// 更新日
        /// </summary>
        public string UpdateDate { get => mUpdateDate; set => mUpdateDate = value; }

        /// <summary>
        /// 浅いコピー
        /// </summary>
        /// <returns></returns>
        public Tag Clone()
        {
            // All fields are value types or immutable strings, so the clone shares no mutable
            // state.
            return (Tag)this.MemberwiseClone();
        }
    }
}

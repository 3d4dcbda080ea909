namespace LumitesterSC {
  /// <summary>
  /// One row of t_last_update, identified by the combination of user, group user and target table.
  /// Dates are kept as the strings read from the database.
  /// </summary>
  class LastUpdate {
    /// <summary>
    /// ユーザーSEQ
    /// </summary>
    private int mUserSeq;
    /// <summary>
    /// グループユーザーSEQ
    /// </summary>
    private int mGroupUserSeq;
    /// <summary>
    /// 対象テーブル
    /// </summary>
    private string mTargetTable;
    /// <summary>
    /// 最終更新日
    /// </summary>
    private string mLastUpdateDate;
    /// <summary>
    /// サーバー同期日時
    /// </summary>
    private string mServerSynchronizeDate;
    /// <summary>
    /// レコード更新日時
    /// </summary>
    private string mUpdateDate;

    /// <summary>
    /// ユーザーSEQ
    /// </summary>
    public int UserSeq {
      get {
        return this.mUserSeq;
      }
      set {
        this.mUserSeq = value;
      }
    }
    /// <summary>
    /// グループユーザーSEQ
    /// </summary>
    public int GroupUserSeq {
      get {
        return this.mGroupUserSeq;
      }
      set {
        this.mGroupUserSeq = value;
      }
    }
    /// <summary>
    /// 対象テーブル
    /// </summary>
    public string TargetTable {
      get {
        return this.mTargetTable;
      }
      set {
        this.mTargetTable = value;
      }
    }
    /// <summary>
    /// 最終更新日
    /// </summary>
    public string LastUpdateDate {
      get {
        return this.mLastUpdateDate;
      }
      set {
        this.mLastUpdateDate = value;
      }
    }
    /// <summary>
    /// サーバー同期日時
    /// </summary>
    public string ServerSynchronizeDate {
      get {
        return this.mServerSynchronizeDate;
      }
      set {
        this.mServerSynchronizeDate = value;
      }
    }
    /// <summary>
    /// レコード更新日時
    /// </summary>
    public string UpdateDate {
      get {
        return this.mUpdateDate;
      }
      // Add and update always write the current UTC time to the database instead of this value.
      set {
        this.mUpdateDate = value;
      }
    }
  }
}

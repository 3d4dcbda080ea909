/*
 * Reads, inserts, updates and deletes rows of the t_last_update table, which keeps a last-update
 * date and a server synchronize date for each combination of user, group user and target table.
 * Each method gets the shared Database instance, asks the shared SqlDictionary for the SQL text,
 * binds values as SQLite parameters and runs it. Begin and Commit only pass through to the shared
 * database's transaction calls. The read and write methods here never start or commit a
 * transaction themselves, so a caller places its writes between Begin and Commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace LumitesterSC {
  class LastUpdateDatabase {

    /// <summary>
    /// SQL作成クラス
    /// </summary>
    private SqlDictionary mSqlDictionary;
    /// <summary>
    /// カラム一覧
    /// </summary>
    private string[] mColumns = new string[]{
            "user_seq",
            "group_user_seq",
            "target_table",
            "last_upd_date",
            "server_synchronize_date",
            "upd_date"
        };

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public LastUpdateDatabase() {
      //SQL作成クラスのインスタンスを取得
      this.mSqlDictionary = SqlDictionary.SharedManager();
    }

    /// <summary>
    /// トランザクションコミットをし、データベースへの接続を閉じる
    /// </summary>
    /// <returns>result コミット結果</returns>
    public bool Commit() {
      //データベースのシングルトンインスタンスを取得
      Database database = Database.SharedManager();

      // The commit outcome is passed through unchanged, true only when CommitTransaction reports
      // success.
      if (database.CommitTransaction()) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// トランザクションスタート
    /// </summary>
    public void Begin() {
      //データベースのシングルトンインスタンスを取得
      Database database = Database.SharedManager();

      // This opens the transaction on the shared instance that Commit later commits, so callers
      // pair Begin with Commit around their writes.
      database.BeginTransaction();
    }

    /// <summary>
    /// データ取得
    /// </summary>
    /// <param name="searchCondition">検索条件</param>
    /// <param name="sortDescriptor">ソート順の条件</param>
    /// <returns>取得結果</returns>
    public List<LastUpdate> GetDBLastUpdate(string searchCondition = null, string sortDescriptor = null) {

      List<LastUpdate> result = new List<LastUpdate>();

      Database database = Database.SharedManager();

      // The search condition and sort order are passed in as finished SQL text, not as bound
      // values, so a caller builds them first (for example with SearchCondition); either may be
      // left null.
      string sql = this.mSqlDictionary.getSelectSQL("t_last_update", searchCondition, sortDescriptor);

      // The list stays empty because any filtering is already written into the condition text.
      List<SQLiteParameter> parameters = new List<SQLiteParameter>();

      DataTable dataTable = database.Select(sql, parameters);
      // Each row becomes a new LastUpdate; an empty result table gives an empty list, not null.
      foreach (DataRow dr in dataTable.Rows) {
        LastUpdate lastUpdateDate = new LastUpdate();

        // The sequence columns are read as text and converted with UtilParse.TryParseInt, while
        // the date columns are kept as the strings stored in the table.
        lastUpdateDate.UserSeq = UtilParse.TryParseInt(dr["user_seq"].ToString());
        lastUpdateDate.GroupUserSeq = UtilParse.TryParseInt(dr["group_user_seq"].ToString());
        lastUpdateDate.TargetTable = dr["target_table"].ToString();
        lastUpdateDate.LastUpdateDate = dr["last_upd_date"].ToString();
        lastUpdateDate.ServerSynchronizeDate = dr["server_synchronize_date"].ToString();
        lastUpdateDate.UpdateDate = dr["upd_date"].ToString();
        result.Add(lastUpdateDate);
      }

      return result;
    }

    /// <summary>
    /// 最終更新日を追加
    /// </summary>
    /// <param name="insertDate">挿入するデータ</param>
    /// <returns>追加した最終更新日</returns>
    public LastUpdate AddLastUpdate(LastUpdate insertDate) {

      Database database = Database.SharedManager();

      //登録するカラムの名前配列
      string[] columnNames = new string[]{
                "user_seq",
                "group_user_seq",
                "target_table",
                "last_upd_date",
                "server_synchronize_date",
                "upd_date"
            };

      //SQLを作成
      string sql = this.mSqlDictionary.getInsertSQL("t_last_update", columnNames);

      List<SQLiteParameter> parameters = new List<SQLiteParameter>();
      // i walks columnNames in order, so each parameter is named after its column: the first is
      // @user_seq and the sixth is @upd_date. The Add calls must stay in the same order as the
      // array.
      int i = 0;
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], insertDate.UserSeq));
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], insertDate.GroupUserSeq));
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], insertDate.TargetTable));
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], insertDate.LastUpdateDate));
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], insertDate.ServerSynchronizeDate));
      // upd_date always gets the current UTC time string rather than insertDate.UpdateDate.
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], UtilDate.GetGregorianUtcNowString()));

      //SQL実行
      database.Insert(sql, parameters);

      // The object passed in is returned as it was given, so its UpdateDate does not show the time
      // just written.
      return insertDate;
    }

    /// <summary>
    /// 最終更新日を更新
    /// </summary>
    /// <param name="updateData">更新するデータ</param>
    /// <returns>更新した最終更新日</returns>
    public LastUpdate UpdateDBLastUpdate(LastUpdate updateData) {
      Database database = Database.SharedManager();

      //更新するレコード検索用条件作成
      List<string> searchCondition = new List<string> {
                SearchCondition.Equal("user_seq", updateData.UserSeq),
                SearchCondition.Equal("group_user_seq", updateData.GroupUserSeq),
                SearchCondition.Equal("target_table", updateData.TargetTable),
          };
      // The row to change is found by the three key columns user_seq, group_user_seq and
      // target_table, joined with AND.
      string joinedSearchCondition = SearchCondition.JoinWithAndCondition(searchCondition);

      //登録するカラムの名前配列
      string[] columnNames = new string[]{
                "user_seq",
                "group_user_seq",
                "target_table",
                "last_upd_date",
                "server_synchronize_date",
                "upd_date"
            };

      //SQLを作成
      string sql = this.mSqlDictionary.getUpdateSQL("t_last_update", columnNames, joinedSearchCondition);

      List<SQLiteParameter> parameters = new List<SQLiteParameter>();
      int i = 0;

      // The key columns are written back with the same values they were matched on, so they do not
      // change; only the two dates and upd_date take new values.
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], updateData.UserSeq));
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], updateData.GroupUserSeq));
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], updateData.TargetTable));
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], updateData.LastUpdateDate));
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], updateData.ServerSynchronizeDate));
      parameters.Add(new SQLiteParameter("@" + columnNames[i++], UtilDate.GetGregorianUtcNowString()));
      database.Execute(sql, parameters);

      return updateData;
    }

    /// <summary>
    /// 最終更新日を削除
    /// </summary>
    /// <param name="searchCondition">検索条件</param>
    /// <returns></returns>
    public bool DeleteDBLastUpdate(string searchCondition) {

      Database database = Database.SharedManager();

      string sql = this.mSqlDictionary.getDeleteSQL("t_last_update", searchCondition);

      try {
        // No parameters are bound, so the whole condition must already be inside searchCondition.
        database.Execute(sql, null);
        return true;
      }
      catch (Exception e1) {
        Common.Log(e1.ToString());
        return false;
      }
    }

    /// <summary>
    /// カラム名を取得する
    /// </summary>
    /// <returns></returns>
    public string[] GetColumns() {
      // The field's own array is returned, so changes a caller makes to its elements are seen by
      // later calls.
      return this.mColumns;
    }
  }
}

/*
 * Reads, inserts and updates rows of the SQLite m_tag table through the shared Database instance,
 * using SQL text built by SqlDictionary. Each row maps to a Tag, with integer fields parsed from
 * column text. Writes bind values as named parameters whose names are the column names prefixed
 * with @. Begin and Commit only forward to the shared Database's transaction calls, and Commit
 * returns its result.
 */
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.SQLite;


namespace LumitesterSC
{
    /// <summary>
    /// タグテーブル操作クラス
    /// </summary>
    class TagDatabase
    {
        private const string TABLE_NAME = "m_tag";

        private const string COLUMN_ROWID = "rowid";
        private const string COLUMN_SERVER_ID = "server_id";
        private const string COLUMN_TAG_NAME = "tag_name";
        private const string COLUMN_USER_SEQ = "user_seq";
        private const string COLUMN_DEL_FLG = "del_flg";
        private const string COLUMN_UPD_DATE = "upd_date";

        // 操作対象DB
        private SqlDictionary mSqlDictionary;
        // テーブルカラム一覧（現在は使っていない）
        private string[] mColumns = new string[] { COLUMN_ROWID, COLUMN_SERVER_ID, COLUMN_TAG_NAME, COLUMN_USER_SEQ, COLUMN_DEL_FLG, COLUMN_UPD_DATE };


        public TagDatabase()
        {
            mSqlDictionary = SqlDictionary.SharedManager();
        }

        public bool Commit()
        {
            if (Database.SharedManager().CommitTransaction())
            {
                return true;
            }
            return false;
        }

        public void Begin()
        {
            Database.SharedManager().BeginTransaction();
        }

        /// <summary>
        /// タグテーブルから条件にあてはまるタグリストを取得し返却する
        /// </summary>
        /// <param name="searchCondition">検索条件</param>
        /// <param name="sortDescriptor">ソート順</param>
        /// <returns>タグリスト</returns>
        public List<Tag> GetDBTag(string searchCondition = null, string sortDescriptor = null)
        {
            List<Tag> resultList = new List<Tag>();

            // DBの取得
            Database db = Database.SharedManager();
            // The condition and sort order go into the SQL as text while the parameter list stays
            // empty, so searchCondition must be a complete expression with its values written in.
            string sql = mSqlDictionary.getSelectSQL(TABLE_NAME, searchCondition, sortDescriptor);

            List<SQLiteParameter> ps = new List<SQLiteParameter>();

            DataTable result = db.Select(sql, ps);
            foreach (DataRow row in result.Rows)
            {
                Tag tag = new Tag();
                // Every column is read through ToString; rowid, server_id, user_seq and del_flg
                // are parsed with UtilParse.TryParseInt, while tag_name and upd_date are kept as
                // text.
                tag.RowID = UtilParse.TryParseInt(row[COLUMN_ROWID].ToString());
                tag.ServerID = UtilParse.TryParseInt(row[COLUMN_SERVER_ID].ToString());
                tag.TagName = row[COLUMN_TAG_NAME].ToString();
                tag.UserSeq = UtilParse.TryParseInt(row[COLUMN_USER_SEQ].ToString());
                tag.DeleteFlag = UtilParse.TryParseInt(row[COLUMN_DEL_FLG].ToString());
                tag.UpdateDate = row[COLUMN_UPD_DATE].ToString();
                resultList.Add(tag);
            }
            return resultList;
        }

        /// <summary>
        /// タグテーブルにタグを追加する
        /// </summary>
        /// <param name="tag">追加するタグ</param>
        /// <returns>追加したタグ</returns>
        public Tag AddDBTag(Tag tag)
        {
            Database db = Database.SharedManager();

            // InsertにてInsertしたいカラムだけを取り出す
            string[] insertColumns = new string[] { COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_TAG_NAME, COLUMN_DEL_FLG, COLUMN_UPD_DATE };

            // rowid is left out of the insert so SQLite assigns it, and Insert's return value is
            // stored into tag.RowID.
            string query = mSqlDictionary.getInsertSQL(TABLE_NAME, insertColumns);

            List<SQLiteParameter> ps = new List<SQLiteParameter>();
            int i = 0;
            // The i++ index pairs each value with the column at the same position in
            // insertColumns, so reordering that array requires reordering these Add calls.
            ps.Add(new SQLiteParameter("@" + insertColumns[i++], tag.ServerID));
            ps.Add(new SQLiteParameter("@" + insertColumns[i++], tag.UserSeq));
            ps.Add(new SQLiteParameter("@" + insertColumns[i++], tag.TagName));
            ps.Add(new SQLiteParameter("@" + insertColumns[i++], tag.DeleteFlag));
            // When UtilDate.IsInitialDateTime reports the tag's UpdateDate as initial, the current
            // UTC time is written instead, but the returned tag keeps its original UpdateDate.
            if (!UtilDate.IsInitialDateTime(tag.UpdateDate))
            {
                ps.Add(new SQLiteParameter("@" + insertColumns[i++], tag.UpdateDate));
            }
            else
            {
                ps.Add(new SQLiteParameter("@" + insertColumns[i++], UtilDate.GetGregorianUtcNowString()));
            }
            tag.RowID = db.Insert(query, ps);
            return tag;
        }

        /// <summary>
        /// タグテーブルを更新する
        /// </summary>
        /// <param name="tag">更新対象のタグ</param>
        /// <returns>更新したタグ</returns>
        public Tag UpdateDBTag(Tag tag)
        {
            Database db = Database.SharedManager();

            // RowIdで検索をかける
            string whereClause = SearchCondition.Equal(COLUMN_ROWID, tag.RowID);

            string[] columns = new string[] { COLUMN_ROWID, COLUMN_SERVER_ID, COLUMN_TAG_NAME, COLUMN_USER_SEQ, COLUMN_DEL_FLG, COLUMN_UPD_DATE };

            // The update matches on rowid and rewrites all six columns, rowid included with its
            // own value.
            string query = mSqlDictionary.getUpdateSQL(TABLE_NAME, columns, whereClause);
            List<SQLiteParameter> ps = new List<SQLiteParameter>();
            int i = 0;
            // Values are added in the order of columns: RowID, ServerID, TagName, UserSeq,
            // DeleteFlag, then the date, each bound to the column at the same index.
            ps.Add(new SQLiteParameter("@" + columns[i++], tag.RowID));
            ps.Add(new SQLiteParameter("@" + columns[i++], tag.ServerID));
            ps.Add(new SQLiteParameter("@" + columns[i++], tag.TagName));
            ps.Add(new SQLiteParameter("@" + columns[i++], tag.UserSeq));
            ps.Add(new SQLiteParameter("@" + columns[i++], tag.DeleteFlag));
            if (!UtilDate.IsInitialDateTime(tag.UpdateDate))
            {
                ps.Add(new SQLiteParameter("@" + columns[i++], tag.UpdateDate));
            }
            else
            {
                ps.Add(new SQLiteParameter("@" + columns[i++], UtilDate.GetGregorianUtcNowString()));
            }
            // As in AddDBTag, a substituted date is not copied back, and the same tag instance is
            // returned.
            db.Execute(query, ps);

            return tag;
        }
    }
}

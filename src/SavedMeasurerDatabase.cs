/*
 * Reads, inserts and updates rows of t_saved_measurer, which keeps one measurer name per user
 * sequence number. SQL text comes from the shared SqlDictionary and runs on the shared Database
 * instance. Begin and Commit open and close a transaction on that same instance, so callers
 * bracket their writes with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;

namespace LumitesterSC
{
    /// <summary>
    /// 最後に使用した入力者（データベース操作を行う）
    /// ユーザーと入力者で領域を分ける
    /// </summary>
    class SavedMeasurerDatabase
    {
        private const string TABLE_NAME = "t_saved_measurer";
        private const string COLUMN_USER_SEQ = "user_seq";
        private const string COLUMN_MEASURER_NAME = "measurer_name";

        /// <summary>
        /// This shared builder turns table, column and condition arguments into SQL strings.
        /// </summary>
        private SqlDictionary mSqlDictionary;

        public SavedMeasurerDatabase()
        {
            this.mSqlDictionary = SqlDictionary.SharedManager();
        }

        #region トランザクション
        /// <summary>
        /// 現在のトランザクションをコミットする。
        /// </summary>
        public bool Commit()
        {
            // Returns the shared database's CommitTransaction result unchanged.
            if (Database.SharedManager().CommitTransaction())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// トランザクションを開始する。
        /// </summary>
        public void Begin()
        {
            Database.SharedManager().BeginTransaction();
        }
        #endregion

        #region メソッド
        
        /// <summary>
        /// データベースから最後に使用した入力者のデータを取得する。
        /// </summary>
        public SavedMeasurer GetDBSavedMeasurer(String searchCondition = null, String sortDescriptor = null)
        {
            // No parameters are bound here, so any values in searchCondition must already be
            // written into its text.
            Database db = Database.SharedManager();
            String sql = this.mSqlDictionary.getSelectSQL(TABLE_NAME, searchCondition, sortDescriptor);
            List<SQLiteParameter> param = new List<SQLiteParameter>();
            DataTable table = db.Select(sql, param);

            // The method returns after the first row, so extra matches are ignored; an empty
            // result gives null.
            foreach (DataRow row in table.Rows)
            {
                SavedMeasurer measurer = new SavedMeasurer();
                // user_seq is read as text and then converted with UtilParse.TryParseInt.
                measurer.UserSeq = UtilParse.TryParseInt(row[COLUMN_USER_SEQ].ToString());
                measurer.MeasurerName = row[COLUMN_MEASURER_NAME].ToString();

                return measurer;
            }
            return null;
        }

        /// <summary>
        /// データベースに前回使用した入力者を追加する。
        /// </summary>
        public SavedMeasurer AddDBSavedMeasurer(SavedMeasurer savedMeasurer)
        {
            Database db = Database.SharedManager();
            String[] columnList = { COLUMN_USER_SEQ, COLUMN_MEASURER_NAME };
            String sql = this.mSqlDictionary.getInsertSQL(TABLE_NAME, columnList);
            List<SQLiteParameter> param = new List<SQLiteParameter>();

            int i = 0;
            // Each parameter name is "@" plus its column name, e.g. "@user_seq", in the same order
            // as columnList.
            param.Add(new SQLiteParameter("@" + columnList[i++], savedMeasurer.UserSeq));
            param.Add(new SQLiteParameter("@" + columnList[i++], savedMeasurer.MeasurerName));

            // The value returned by Insert replaces UserSeq on the passed object, which is also
            // the object returned.
            savedMeasurer.UserSeq = db.Insert(sql, param);
            return savedMeasurer;
        }

        /// <summary>
        /// データベースにある前回使用した入力者を更新する。
        /// </summary>
        public SavedMeasurer UpdateDBMeasurer(SavedMeasurer savedMeasurer)
        {
            Database db = Database.SharedManager();
            // Rows are matched on user_seq and both columns are written, so user_seq is set to the
            // same value it was matched by.
            String searchCondition = SearchCondition.Equal(COLUMN_USER_SEQ, savedMeasurer.UserSeq);
            String[] allcolumnList = { COLUMN_USER_SEQ, COLUMN_MEASURER_NAME };
            String sql = this.mSqlDictionary.getUpdateSQL(TABLE_NAME, allcolumnList, searchCondition);
            List<SQLiteParameter> param = new List<SQLiteParameter>();

            int i = 0;
            param.Add(new SQLiteParameter("@" + allcolumnList[i++], savedMeasurer.UserSeq));
            param.Add(new SQLiteParameter("@" + allcolumnList[i++], savedMeasurer.MeasurerName));

            db.Execute(sql, param);
            return savedMeasurer;
        }
        #endregion
    }
}

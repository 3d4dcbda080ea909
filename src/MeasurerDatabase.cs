/*
 * Maps rows of the SQLite table m_measurer to Measurer objects and back. The SQL text comes from
 * SqlDictionary.SharedManager() and runs on Database.SharedManager(). GetDBMeasurer turns each row
 * into an object through string parsing. AddDBMeasurer and UpdateDBMeasurer bind "@" + column
 * parameters in array order and put the current UTC time into upd_date when the object holds the
 * initial date. Begin and Commit only wrap the shared database's transaction, and neither write
 * method opens one itself. This class has no delete method, unlike MeasurementPointDatabase.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace LumitesterSC
{
    class MeasurerDatabase
    {
        /// <summary>
        /// Table name passed to every SqlDictionary call in this class.
        /// </summary>
        private const string TABLE_NAME = "m_measurer";
        private const string COLUMN_ROWID = "rowid";
        private const string COLUMN_SERVER_ID = "server_id";
        private const string COLUMN_USER_SEQ = "user_seq";
        private const string COLUMN_MEASURER_NAME = "measurer_name";
        private const string COLUMN_MEASURER_ICON = "measurer_icon";
        private const string COLUMN_DEL_FLG = "del_flg";
        private const string COLUMN_UPD_DATE = "upd_date";

        /// <summary>
        /// SQL文を管理
        /// </summary>
        private SqlDictionary mSqlDictionary;

        // カラム一覧
        private string[] mColumns = { COLUMN_ROWID, COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_MEASURER_NAME, COLUMN_MEASURER_ICON, COLUMN_DEL_FLG, COLUMN_UPD_DATE };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeasurerDatabase()
        {
            // SqlDictionaryを取得
            mSqlDictionary = SqlDictionary.SharedManager();
        }

        /// <summary>
        /// コミット
        /// </summary>
        /// <returns></returns>
        public bool Commit()
        {
            // Commits on the same database accessor used by MeasurementPointDatabase, so the call
            // covers whatever was written on it since Begin.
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
        /// トランザクション開始
        /// </summary>
        public void Begin()
        {
            // トランザクション
            Database.SharedManager().BeginTransaction();
        }



        /// <summary>
        /// 計測者DB取得処理
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <param name="sortDescriptor"></param>
        /// <returns></returns>
        public List<Measurer> GetDBMeasurer(string searchCondition = null, string sortDescriptor = null)
        {
            // When no row matches, the result is an empty list rather than null.
            List<Measurer> resultList = new List<Measurer>();

            // SQLを取得
            Database database = Database.SharedManager();
            // Both arguments default to null, and their order is condition first then sort, the
            // reverse of GetDBMeasurementPoint. No parameters are bound, so values must already be
            // inside the condition string.
            string sql = mSqlDictionary.getSelectSQL(TABLE_NAME, searchCondition, sortDescriptor);
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            // Every cell is read by column name, so the select must return all seven columns in
            // mColumns.
            foreach (System.Data.DataRow row in database.Select(sql, parameters).Rows)
            {
                // bindingClassに値を格納します
                var measurer = new Measurer();
                // Number fields pass through UtilParse on the cell's string form, and a NULL
                // cell's ToString gives an empty string.
                measurer.RowID = UtilParse.TryParseInt(row[COLUMN_ROWID].ToString());
                measurer.ServerID = UtilParse.TryParseInt(row[COLUMN_SERVER_ID].ToString());
                measurer.UserSeq = UtilParse.TryParseInt(row[COLUMN_USER_SEQ].ToString());
                measurer.MeasurerName = row[COLUMN_MEASURER_NAME].ToString();
                measurer.MeasurerIcon = row[COLUMN_MEASURER_ICON].ToString();
                measurer.DeleteFlag = UtilParse.TryParseInt(row[COLUMN_DEL_FLG].ToString());
                measurer.UpdateDate = row[COLUMN_UPD_DATE].ToString();

                resultList.Add(measurer);
            }

            // resultListを返却
            return resultList;
        }

        /// <summary>
        /// 計測者データベース保存
        /// </summary>
        /// <param name="measurer"></param>
        /// <returns></returns>
        public Measurer AddDBMeasurer(Measurer measurer)
        {
            // SQLを取得
            Database database = Database.SharedManager();

            // rowid is omitted so SQLite assigns it. The order here must match the six Add calls
            // below, because i indexes into this array.
            string[] columns = {
                COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_MEASURER_NAME, COLUMN_MEASURER_ICON, COLUMN_DEL_FLG, COLUMN_UPD_DATE
            };

            string sql = mSqlDictionary.getInsertSQL(TABLE_NAME, columns);
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            int i = 0;
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.ServerID));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.UserSeq));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.MeasurerName));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.MeasurerIcon));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.DeleteFlag));
            // An initial UpdateDate is replaced by the current UTC string. Either branch uses one
            // column name, so the count stays at six.
            if (!UtilDate.IsInitialDateTime(measurer.UpdateDate))
            {
                parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.UpdateDate));
            }
            else
            {
                parameters.Add(new SQLiteParameter("@" + columns[i++], UtilDate.GetGregorianUtcNowString()));
            }
            // The rowid returned by Insert is stored on the passed object, which is then returned.
            measurer.RowID = database.Insert(sql, parameters);

            return measurer;
        }

        /// <summary>
        /// 計測者DB更新処理
        /// </summary>
        /// <param name="measurer"></param>
        /// <returns></returns>
        public Measurer UpdateDBMeasurer(Measurer measurer)
        {
            // SQLを取得
            Database database = Database.SharedManager();

            // where条件
            string searchCondition = SearchCondition.Equal(COLUMN_ROWID, measurer.RowID);

            // Seven columns, rowid first, and the where condition also selects on rowid, so the
            // row keeps its own identifier.
            string[] columns = {
                COLUMN_ROWID, COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_MEASURER_NAME, COLUMN_MEASURER_ICON, COLUMN_DEL_FLG, COLUMN_UPD_DATE
            };

            // 更新して、Rowidを返却する
            string sql = mSqlDictionary.getUpdateSQL(TABLE_NAME, columns, searchCondition);
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            int i = 0;
            // Parameter order follows the array above: rowid, server id, user seq, name, icon,
            // delete flag, date.
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.RowID));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.ServerID));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.UserSeq));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.MeasurerName));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.MeasurerIcon));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.DeleteFlag));
            // Same date rule as the insert; the returned object keeps its initial date even though
            // the column gets the current time.
            if (!UtilDate.IsInitialDateTime(measurer.UpdateDate))
            {
                parameters.Add(new SQLiteParameter("@" + columns[i++], measurer.UpdateDate));
            }
            else
            {
                parameters.Add(new SQLiteParameter("@" + columns[i++], UtilDate.GetGregorianUtcNowString()));
            }
            // The result of Execute is ignored, so the method returns the same object whether or
            // not a row was updated.
            database.Execute(sql, parameters);

            return measurer;
        }

        /// <summary>
        /// カラムリスト取得
        /// </summary>
        /// <returns></returns>
        public string[] GetColumns()
        {
            // The field's array is returned by reference, so callers share it rather than getting
            // a copy.
            return mColumns;
        }
    }
}

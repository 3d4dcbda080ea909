/*
 * Maps rows of the SQLite table m_point to MeasurementPoint objects and back. The SQL text comes
 * from SqlDictionary.SharedManager() and runs on Database.SharedManager(). Reads convert each cell
 * through its string form. Inserts and updates bind named parameters "@" + column, walking a
 * column array in the same order as the Add calls, and fill upd_date with the current UTC time
 * when the object holds the initial date. Begin and Commit only wrap the transaction on the shared
 * database, and the other methods never open one, so callers bracket writes with those two calls.
 * Delete first selects the matching rows, then executes the delete once for each of them.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace LumitesterSC
{
    class MeasurementPointDatabase
    {
        private const string TABLE_NAME = "m_point";
        /// <summary>
        /// SQLite's row identifier, selected explicitly so that it appears as a column in the
        /// result.
        /// </summary>
        private const string COLUMN_ROWID = "rowid";
        private const string COLUMN_SERVER_ID = "server_id";
        private const string COLUMN_USER_SEQ = "user_seq";
        private const string COLUMN_SET = "measure_set";
        private const string COLUMN_POINT = "measure_point";
        private const string COLUMN_PHOTO = "photo";
        private const string COLUMN_REF_VALUE1 = "ref_value1";
        private const string COLUMN_REF_VALUE2 = "ref_value2";
        private const string COLUMN_DEL_FLG = "del_flg";
        private const string COLUMN_UPD_DATE = "upd_date";

        /// <summary>
        /// SQL文を管理
        /// </summary>
        private SqlDictionary mSqlDictionary;

        // カラム一覧
        private string[] mColumns = { COLUMN_ROWID, COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_SET, COLUMN_POINT,
                                       COLUMN_PHOTO, COLUMN_REF_VALUE1, COLUMN_REF_VALUE2, COLUMN_DEL_FLG, COLUMN_UPD_DATE, "display_name"
                                    };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeasurementPointDatabase()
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
            // Returns the result of committing on Database.SharedManager(), the same accessor that
            // MeasurerDatabase and the writes here use.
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
        /// 計測ポイントDB取得処理
        /// </summary>
        /// <param name="sortDescriptor"></param>
        /// <param name="searchCondition"></param>
        /// <returns></returns>
        public List<MeasurementPoint> GetDBMeasurementPoint(string sortDescriptor, string searchCondition)
        {
            // When no row matches, the result is an empty list rather than null.
            List<MeasurementPoint> resultList = new List<MeasurementPoint>();

            // SQLを取得
            Database database = Database.SharedManager();
            // The condition and sort strings are placed into the SQL by SqlDictionary. The
            // parameter list stays empty, so any values in searchCondition must already be written
            // inside that string.
            string sql = mSqlDictionary.getSelectSQL(TABLE_NAME, searchCondition, sortDescriptor);
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            // Every cell is read by column name, so the select must return all of these columns,
            // display_name included.
            foreach (System.Data.DataRow row in database.Select(sql, parameters).Rows)
            {
                // bindingClassに値を格納します
                var measurementPoint = new MeasurementPoint();
                // Number fields go through the cell's string form with UtilParse. String fields
                // take ToString directly, so a NULL cell becomes an empty string.
                measurementPoint.RowID = UtilParse.TryParseInt(row[COLUMN_ROWID].ToString());
                measurementPoint.ServerID = UtilParse.TryParseInt(row[COLUMN_SERVER_ID].ToString());
                measurementPoint.UserSeq = UtilParse.TryParseInt(row[COLUMN_USER_SEQ].ToString());
                measurementPoint.Set = row[COLUMN_SET].ToString();
                measurementPoint.Point = row[COLUMN_POINT].ToString();
                measurementPoint.Photo = row[COLUMN_PHOTO].ToString();
                // Both reference values are parsed as floats.
                measurementPoint.RefValue1 = UtilParse.TryParseFloat(row[COLUMN_REF_VALUE1].ToString());
                measurementPoint.RefValue2 = UtilParse.TryParseFloat(row[COLUMN_REF_VALUE2].ToString());
                measurementPoint.Deleteflag = UtilParse.TryParseInt(row[COLUMN_DEL_FLG].ToString());
                measurementPoint.UpdateDate = row[COLUMN_UPD_DATE].ToString();
                // display_name has no constant, so it is spelled as a literal here, in mColumns
                // and in both write arrays.
                measurementPoint.DisplayName = row["display_name"].ToString();

                resultList.Add(measurementPoint);
            }

            // bindingClassを返却
            return resultList;
        }

        /// <summary>
        /// 計測ポイントDB保存
        /// </summary>
        /// <param name="measurementPoint"></param>
        /// <returns></returns>
        public MeasurementPoint AddDBMeasurementPoint(MeasurementPoint measurementPoint)
        {
            // SQLを取得
            Database database = Database.SharedManager();

            // rowid is left out so that SQLite assigns it. This array's order must match the order
            // of the Add calls below, because i indexes into it.
            string[] columns = {
                COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_SET, COLUMN_POINT, COLUMN_PHOTO, COLUMN_REF_VALUE1,
                COLUMN_REF_VALUE2, COLUMN_DEL_FLG, COLUMN_UPD_DATE, "display_name"
            };

            string sql = mSqlDictionary.getInsertSQL(TABLE_NAME, columns);
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            // Each Add takes the next column name through i++, so adding or reordering a column
            // needs matching changes in both the array and the calls.
            int i = 0;
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.ServerID));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.UserSeq));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.Set));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.Point));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.Photo));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.RefValue1));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.RefValue2));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.Deleteflag));
            // A stored date is kept unless IsInitialDateTime reports the initial value, in which
            // case the current UTC string is used. Both branches consume exactly one column name,
            // keeping later names aligned.
            if (!UtilDate.IsInitialDateTime(measurementPoint.UpdateDate))
            {
                parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.UpdateDate));
            }
            else
            {
                parameters.Add(new SQLiteParameter("@" + columns[i++], UtilDate.GetGregorianUtcNowString()));
            }
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.DisplayName));
            // The new rowid from Insert is written into the object passed in, and that same object
            // is returned.
            measurementPoint.RowID = database.Insert(sql, parameters);

            return measurementPoint;
        }

        /// <summary>
        /// 計測ポイントDB更新処理
        /// </summary>
        /// <param name="measurementPoint"></param>
        /// <returns></returns>
        public MeasurementPoint UpdateDBMeasurementPoint(MeasurementPoint measurementPoint)
        {
            // SQLを取得
            Database database = Database.SharedManager();

            // where条件
            string searchCondition = SearchCondition.Equal(COLUMN_ROWID, measurementPoint.RowID);

            // rowid appears both in the SET columns and in the where condition, so the row is
            // rewritten with its own rowid.
            string[] columns = {
                COLUMN_ROWID, COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_SET, COLUMN_POINT, COLUMN_PHOTO,
                COLUMN_REF_VALUE1, COLUMN_REF_VALUE2, COLUMN_DEL_FLG, COLUMN_UPD_DATE, "display_name"
            };

            // 更新して、Rowidを返却する
            string sql = mSqlDictionary.getUpdateSQL(TABLE_NAME, columns, searchCondition);
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            int i = 0;
            // The first parameter is rowid, matching the first entry of the array above.
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.RowID));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.ServerID));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.UserSeq));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.Set));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.Point));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.Photo));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.RefValue1));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.RefValue2));
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.Deleteflag));
            // The same date rule as in the insert applies, so an update with an initial date
            // stamps the current UTC time into the column. The object itself keeps its initial
            // date.
            if (!UtilDate.IsInitialDateTime(measurementPoint.UpdateDate))
            {
                parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.UpdateDate));
            }
            else
            {
                parameters.Add(new SQLiteParameter("@" + columns[i++], UtilDate.GetGregorianUtcNowString()));
            }
            parameters.Add(new SQLiteParameter("@" + columns[i++], measurementPoint.DisplayName));
            // The result of Execute is ignored, and the object is returned as passed whether or
            // not any row matched.
            database.Execute(sql, parameters);

            return measurementPoint;
        }

        /// <summary>
        /// 計測ポイントDB削除処理
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public bool DeleteDBMeasurementPoint(string condition)
        {
            // SQLを取得
            try
            {
                // Every step runs inside this try, so any exception is logged through Common.Log
                // and turned into a false result.
                Database database = Database.SharedManager();

                // Matching rows are selected first, and the loop below runs once per match. When
                // nothing matches, no delete runs and true is returned.
                List<MeasurementPoint> result = GetDBMeasurementPoint(null, condition);

                // カラムリスト
                string[] columns = mColumns;
                // The delete SQL is built from the condition alone and is the same text on every
                // pass of the loop.
                string sql = mSqlDictionary.getDeleteSQL(TABLE_NAME, condition);

                // 物理削除
                foreach (MeasurementPoint data in result)
                {
                    // All eleven mColumns values of the row are bound under their "@" names, in
                    // mColumns order.
                    List<SQLiteParameter> typeParameter = new List<SQLiteParameter>();
                    int i = 0;
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.RowID));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.ServerID));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.UserSeq));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.Set));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.Point));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.Photo));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.RefValue1));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.RefValue2));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.Deleteflag));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.UpdateDate));
                    typeParameter.Add(new SQLiteParameter("@" + columns[i++], data.DisplayName));

                    database.Execute(sql, typeParameter);
                }

                // True means no exception occurred; it does not report how many rows were removed.
                return true;
            }
            catch (System.Exception ex)
            {
                Common.Log(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// カラムリスト取得
        /// </summary>
        /// <returns></returns>
        public string[] GetColumns()
        {
            // The array itself is returned, so a caller that changes its entries also changes the
            // names the delete binds.
            return mColumns;
        }
    }
}

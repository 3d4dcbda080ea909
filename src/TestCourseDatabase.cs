/*
 * Stores test courses in SQLite across two tables: a master table with one row per course, and a
 * transaction table with one row per measurement point in that course. Reads run one query for the
 * master rows, then a second query per course to load its point rows. Writes save the master row
 * first, then write the point rows, which point back to the course through the master rowid and
 * the course sequence number. Every statement and the Begin/Commit pair use the shared Database
 * instance, so a caller can group several writes by calling Begin before them and Commit after
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace LumitesterSC
{
    internal class TestCourseDatabase
    {
        private const string MASTER_TABLE_NAME = "m_test_course";
        private const string COLUMN_MASTER_ROWID = "rowid";
        private const string COLUMN_COURSE_SEQ = "course_seq";
        private const string COLUMN_COURSE_NAME = "course_name";
        private const string COLUMN_MEASURER_ID = "measurer_id";
        private const string COLUMN_SEND_FLAG = "send_flg";
        private const string COLUMN_USER_SEQ = "user_seq";
        private const string COLUMN_UPDATE_DATE_MASTER = "upd_date";
        private const string COLUMN_MASTER_DELETE_FLAG = "delete_flg";
        private const string COLUMN_DISPLAY_NAME = "display_name";
        private const string COLUMN_MEASURER_ROW_ID = "measurer_row_id";
        private const string COLUMN_ADMIN_FLAG = "admin_flg";
        private const string TRANSACTION_TABLE_NAME = "t_test_course";
        /// <summary>
        /// Each transaction row links to its course in two ways: course_rowid holds the local
        /// master rowid and course_master_seq holds the course sequence number. GetDbTestCourse
        /// chooses between these two links when it loads points.
        /// </summary>
        private const string COLUMN_COURSE_ROWID = "course_rowid";
        private const string COLUMN_COURSE_MASTER_SEQ = "course_master_seq";
        private const string COLUMN_SERVER_ID = "server_id";
        private const string COLUMN_COURSE_INDEX = "course_index";
        /// <summary>
        /// Both tables use the same column name upd_date, so this constant and
        /// COLUMN_UPDATE_DATE_MASTER hold the same text.
        /// </summary>
        private const string COLUMN_UPDATE_DATE_TRANSACTION = "upd_date";
        private const string COLUMN_COURSE_POINT_ROWID = "point_row_id";


        /// <summary>
        /// This array is the one GetMasterColumns returns. It leaves out measurer_row_id, although
        /// reads and writes use that column, and the write methods keep their own column arrays.
        /// </summary>
        string[] mMasterColumns = new string[]{COLUMN_MASTER_ROWID, COLUMN_COURSE_SEQ,
            COLUMN_COURSE_NAME, COLUMN_MEASURER_ID, COLUMN_SEND_FLAG,
            COLUMN_USER_SEQ, COLUMN_MASTER_DELETE_FLAG,
            COLUMN_DISPLAY_NAME, COLUMN_UPDATE_DATE_MASTER, COLUMN_ADMIN_FLAG };

        /// <summary>
        /// This array is the one GetTransactionColumns returns. It leaves out point_row_id, which
        /// the writers insert and GetDbTestCourse reads.
        /// </summary>
        string[] mTransactionColumns = new string[]{ COLUMN_COURSE_ROWID, COLUMN_COURSE_MASTER_SEQ, COLUMN_SERVER_ID,
            COLUMN_COURSE_INDEX, COLUMN_UPDATE_DATE_TRANSACTION };

        private SqlDictionary mSqlDictionary;

        public TestCourseDatabase()
        {
            mSqlDictionary = SqlDictionary.SharedManager();
        }

        /// <summary>
        /// The return value is just the outcome of CommitTransaction on the shared Database
        /// instance.
        /// </summary>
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
        /// searchCondition and sortDescriptor go into getSelectSQL unchanged. The parameter list
        /// passed to Select is empty, so any filter values must already be written into the
        /// condition string, as SearchCondition.Equal does elsewhere.
        /// </summary>
        public List<TestCourse> GetDbTestCourse(string searchCondition = null, string sortDescriptor = null)
        {
            var dataList = new List<TestCourse>();

            var database = Database.SharedManager();

            string sql = mSqlDictionary.getSelectSQL(MASTER_TABLE_NAME, searchCondition, sortDescriptor);

            var sqlParameterList = new List<SQLiteParameter>();

            var dataTable = database.Select(sql, sqlParameterList);

            foreach (System.Data.DataRow row in dataTable.Rows)
            {
                TestCourse data = new TestCourse();

                // Every column is read through ToString, and numeric columns then go through
                // UtilParse.TryParseInt, so each field takes whatever value those helpers give for
                // the stored text.
                data.RowId = (UtilParse.TryParseInt(row[COLUMN_MASTER_ROWID].ToString()));
                data.TestCourseSeqNo = (UtilParse.TryParseInt(row[COLUMN_COURSE_SEQ].ToString()));
                data.Name = (row[COLUMN_COURSE_NAME].ToString());
                data.MeasurerSeqNo = (UtilParse.TryParseInt(row[COLUMN_MEASURER_ID].ToString()));
                data.SendFlag = (UtilParse.TryParseInt(row[COLUMN_SEND_FLAG].ToString()));
                data.UserSeqNo = (UtilParse.TryParseInt(row[COLUMN_USER_SEQ].ToString()));
                data.DisplayName = (row[COLUMN_DISPLAY_NAME].ToString());
                data.DeleteFlag = (UtilParse.TryParseInt(row[COLUMN_MASTER_DELETE_FLAG].ToString()));
                data.UpdateDate = (row[COLUMN_UPDATE_DATE_MASTER].ToString());
                data.AdminFlag = (UtilParse.TryParseInt(row[COLUMN_ADMIN_FLAG].ToString()));
                data.MeasurerRowId = (UtilParse.TryParseInt(row[COLUMN_MEASURER_ROW_ID].ToString()));

                //コース番号があるときコース番号で測定点情報取得、なければrowIdで取得
                string searchTransactionCondiion = "";
                // Writers store TestCourseSeqNo in course_master_seq, so courses still at sequence
                // 0 would all share that value. Such courses are matched by course_rowid instead.
                // Example: a course with rowid 7 and seq 0 loads the point rows where course_rowid
                // = 7.
                if (data.TestCourseSeqNo != 0)
                {
                    searchTransactionCondiion = SearchCondition.Equal(COLUMN_COURSE_MASTER_SEQ, data.TestCourseSeqNo);
                }
                else
                {
                    searchTransactionCondiion = SearchCondition.Equal(COLUMN_COURSE_ROWID, data.RowId);
                }

                // Point rows are ordered on course_index, which the writers fill with each point's
                // position in the list. The list therefore comes back in the order it was saved.
                var sortDescriptorTest = SortDescriptor.JoinWithOrderConditionTestCourseTransaction(COLUMN_COURSE_INDEX, true);

                string sql2 = mSqlDictionary.getSelectSQL(TRANSACTION_TABLE_NAME, searchTransactionCondiion, sortDescriptorTest);

                var sqlParameterList2 = new List<SQLiteParameter>();

                // This query runs once for every master row, so N courses cost N + 1 selects.
                var dataTable2 = database.Select(sql2, sqlParameterList2);

                List<TestCoursePoint> list = new List<TestCoursePoint>();
                foreach (System.Data.DataRow row2 in dataTable2.Rows)
                {
                    TestCoursePoint data2 = new TestCoursePoint();

                    
                    // Only the link fields are filled here. The Point object of each
                    // TestCoursePoint stays unset; the manager class attaches it later.
                    data2.PointSeqNo = UtilParse.TryParseInt(row2[COLUMN_SERVER_ID].ToString());
                    data2.Index = UtilParse.TryParseInt(row2[COLUMN_COURSE_INDEX].ToString());
                    data2.PointRowId = UtilParse.TryParseInt(row2[COLUMN_COURSE_POINT_ROWID].ToString());
                    list.Add(data2);
                }
                data.MeasurementPointList = list;


                dataList.Add(data);

            }
            return dataList;
        }

        /// <summary>
        /// AddDbTestCourse inserts the master row and sets testCourse.RowId to the value Insert
        /// returns. It then adds one point row per list entry, and returns the same object it was
        /// given, now changed.
        /// </summary>
        public TestCourse AddDbTestCourse(TestCourse testCourse)
        {
            var database = Database.SharedManager();

            // Each parameter name below is "@" + courseMasterColumns[i++], so the values must be
            // added in exactly this column order. If the array or the Add calls are reordered
            // without the other, values are bound to the wrong columns.
            string[] courseMasterColumns = new string[]{ COLUMN_COURSE_SEQ, COLUMN_COURSE_NAME,
            COLUMN_MEASURER_ID, COLUMN_SEND_FLAG,
            COLUMN_USER_SEQ,COLUMN_MASTER_DELETE_FLAG,COLUMN_DISPLAY_NAME,COLUMN_UPDATE_DATE_MASTER,
            COLUMN_ADMIN_FLAG,COLUMN_MEASURER_ROW_ID};


            string[] courseTransactionColumns = new string[]{ COLUMN_COURSE_ROWID,COLUMN_COURSE_MASTER_SEQ,
            COLUMN_SERVER_ID, COLUMN_COURSE_INDEX, COLUMN_COURSE_POINT_ROWID,
            COLUMN_UPDATE_DATE_TRANSACTION };

            string insertString = mSqlDictionary.getInsertSQL(MASTER_TABLE_NAME, courseMasterColumns);

            var sqlParameterList = new List<SQLiteParameter>();

            int i = 0;
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.TestCourseSeqNo));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.Name));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.MeasurerSeqNo));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.SendFlag));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.UserSeqNo));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.DeleteFlag));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.DisplayName));
            // An UpdateDate that is not at its initial value is stored as given. Otherwise the row
            // is stamped with the current UTC time string.
            if (!UtilDate.IsInitialDateTime(testCourse.UpdateDate))
            {
                sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.UpdateDate));
            }
            else
            {
                sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], UtilDate.GetGregorianUtcNowString()));
            }
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.AdminFlag));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.MeasurerRowId));

            // RowId has to be known before the point rows are written, because each point row
            // stores it in course_rowid.
            testCourse.RowId = database.Insert(insertString, sqlParameterList);


            // A course saved with a nonzero DeleteFlag gets its master row but no point rows.
            if (testCourse.DeleteFlag == 0)
            {

                string insertString2 = mSqlDictionary.getInsertSQL(TRANSACTION_TABLE_NAME, courseTransactionColumns);

                for (int j = 0; j < testCourse.MeasurementPointList.Count; j++)
                {

                    // k restarts at 0 for every point, so each statement binds
                    // courseTransactionColumns in the order the array lists them.
                    int k = 0;


                    var sqlParameterList2 = new List<SQLiteParameter>();

                    sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++], testCourse.RowId));
                    sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++], testCourse.TestCourseSeqNo));
                    sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++], testCourse.MeasurementPointList[j].PointSeqNo));
                    // course_index is the list position j, not the point's own Index value.
                    // Example: three points are stored with indexes 0, 1 and 2.
                    sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++], j));
                    sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++], testCourse.MeasurementPointList[j].PointRowId));
                    sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++], UtilDate.GetGregorianUtcNowString()));

                    database.Insert(insertString2, sqlParameterList2);
                }
            }

            return testCourse;
        }

        /// <summary>
        /// UpdateDbTestCourse finds the master row by rowid and updates it. It then deletes every
        /// point row whose course_rowid equals that rowid and inserts the current
        /// MeasurementPointList again.
        /// </summary>
        public TestCourse UpdateDbTestCourse(TestCourse testCourse)
        {
            var database = Database.SharedManager();

            string condition = SearchCondition.Equal(COLUMN_MASTER_ROWID, testCourse.RowId);

            string[] courseMasterColumns = new string[]{ COLUMN_MASTER_ROWID, COLUMN_COURSE_SEQ, COLUMN_COURSE_NAME,
            COLUMN_MEASURER_ID, COLUMN_SEND_FLAG,
            COLUMN_USER_SEQ,COLUMN_MASTER_DELETE_FLAG,COLUMN_DISPLAY_NAME,COLUMN_UPDATE_DATE_MASTER,
            COLUMN_ADMIN_FLAG,COLUMN_MEASURER_ROW_ID};


            string[] courseTransactionColumns = new string[]{ COLUMN_COURSE_ROWID,COLUMN_COURSE_MASTER_SEQ,
            COLUMN_SERVER_ID, COLUMN_COURSE_INDEX, COLUMN_COURSE_POINT_ROWID,
            COLUMN_UPDATE_DATE_TRANSACTION };


            string updateString = mSqlDictionary.getUpdateSQL(MASTER_TABLE_NAME, courseMasterColumns, condition);

            var sqlParameterList = new List<SQLiteParameter>();


            int i = 0;
            // The rowid is also one of the SET columns and is written with the value it is matched
            // on, so it does not change.
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.RowId));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.TestCourseSeqNo));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.Name));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.MeasurerSeqNo));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.SendFlag));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.UserSeqNo));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.DeleteFlag));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.DisplayName));
            // The same rule as in AddDbTestCourse applies: a date still at its initial value is
            // replaced with the current UTC time string.
            if (!UtilDate.IsInitialDateTime(testCourse.UpdateDate))
            {
                sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.UpdateDate));
            }
            else
            {
                sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], UtilDate.GetGregorianUtcNowString()));
            }
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.AdminFlag));
            sqlParameterList.Add(new SQLiteParameter("@" + courseMasterColumns[i++], testCourse.MeasurerRowId));

            database.Execute(updateString, sqlParameterList);


            //削除してから再登録
            List< string > conditionList= new List<string>();

            string searchCondiion = "";
            searchCondiion= SearchCondition.Equal(COLUMN_MASTER_ROWID, testCourse.RowId);
            // The course is read back by rowid to get the key for the delete. If no master row has
            // this rowid, masterData is empty and masterData[0] throws
            // ArgumentOutOfRangeException.
            var masterData = GetDbTestCourse(searchCondiion);

            conditionList.Add(SearchCondition.Equal(COLUMN_COURSE_ROWID, masterData[0].RowId));

            string condition2 = SearchCondition.JoinWithAndCondition(conditionList);
            // The delete removes every point row stored under this course's rowid, including rows
            // that the loop below will write again.
            string deleteString = mSqlDictionary.getDeleteSQL(TRANSACTION_TABLE_NAME, condition2);

            var sqlParameterList2 = new List<SQLiteParameter>();

            int k = 0;
            sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++]));
            sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++]));
            sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++]));
            sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++]));
            sqlParameterList2.Add(new SQLiteParameter("@" + courseTransactionColumns[k++]));

            database.Execute(deleteString, sqlParameterList2);

            // Deleted courses lose all their point rows, because the delete above ran and no new
            // rows are inserted.
            if (testCourse.DeleteFlag == 0)
            {

                string insertString = mSqlDictionary.getInsertSQL(TRANSACTION_TABLE_NAME, courseTransactionColumns);

                for (int j = 0; j < testCourse.MeasurementPointList.Count; j++)
                {

                    int l = 0;


                    var sqlParameterList3 = new List<SQLiteParameter>();

                    sqlParameterList3.Add(new SQLiteParameter("@" + courseTransactionColumns[l++], testCourse.RowId));
                    sqlParameterList3.Add(new SQLiteParameter("@" + courseTransactionColumns[l++], testCourse.TestCourseSeqNo));
                    sqlParameterList3.Add(new SQLiteParameter("@" + courseTransactionColumns[l++], testCourse.MeasurementPointList[j].PointSeqNo));
                    // The list position j becomes course_index again, so after an update the
                    // stored indexes always run 0..n-1.
                    sqlParameterList3.Add(new SQLiteParameter("@" + courseTransactionColumns[l++], j));
                    sqlParameterList3.Add(new SQLiteParameter("@" + courseTransactionColumns[l++], testCourse.MeasurementPointList[j].PointRowId));
                    sqlParameterList3.Add(new SQLiteParameter("@" + courseTransactionColumns[l++], UtilDate.GetGregorianUtcNowString()));

                    database.Insert(insertString, sqlParameterList3);
                }
            }


            return testCourse;
        }

        /// <summary>
        /// The field array itself is returned, not a copy, so a caller that changes its elements
        /// changes this instance's array.
        /// </summary>
        public string[] GetMasterColumns()
        {
            return mMasterColumns;
        }

        public string[] GetTransactionColumns()
        {
            return mTransactionColumns;
        }
    }
}

/*
 * Maps Notice objects to and from the t_info table through the objects returned by
 * Database.SharedManager and SqlDictionary.SharedManager. GetDBNotice turns each selected row into
 * a Notice. AddDBNotice and UpdateDBNotice each build a list of named parameters from the same
 * column array they pass to the SQL builder. Begin and Commit wrap a transaction on the shared
 * database object, so callers can group several writes into one commit. Column names appear both
 * as constants and as literals, and in each writer the order of parameters must match the column
 * array position for position.
 */
using System.Collections.Generic;
using System.Linq;

namespace LumitesterSC
{
    class NoticeDatabase
    {
        /// <summary>
        /// Every query and write here targets this one table. Column names come from these
        /// constants where one exists, and from literals for del_flg and the url and link_character
        /// columns.
        /// </summary>
        const string TABLE_NAME = "t_info";
        const string COLUMN_INFO_SEQ = "info_seq";
        const string COLUMN_LANG_KBN = "lang_kbn";
        const string COLUMN_INFO_START_DATE = "info_start_date";
        const string COLUMN_INFO_END_DATE = "info_end_date";
        const string COLUMN_TITLE = "title";
        const string COLUMN_TEXT1 = "text1";
        const string COLUMN_PHOTO1 = "photo1";
        const string COLUMN_TEXT2 = "text2";
        const string COLUMN_PHOTO2 = "photo2";
        const string COLUMN_TEXT3 = "text3";
        const string COLUMN_PHOTO3 = "photo3";
        const string COLUMN_TEXT4 = "text4";
        const string COLUMN_PHOTO4 = "photo4";
        const string COLUMN_TEXT5 = "text5";
        const string COLUMN_PHOTO5 = "photo5";
        const string COLUMN_READ_FLG = "read_flg";
        const string COLUMN_UPD_DATE = "upd_date";

        /// <summary>
        /// Taken once in the constructor from SqlDictionary.SharedManager and used to build the
        /// select, insert and update statements.
        /// </summary>
        private SqlDictionary mSqlDictionary;
        /// <summary>
        /// Lists all 28 columns and is handed out by GetColumns. The reader and the writers below
        /// keep their own column lists, so a new column has to be added to each of them separately.
        /// </summary>
        private string[] mColumns =
        {
            "info_seq"
            , "lang_kbn"
            , "info_start_date"
            , "info_end_date"
            , "title"
            , "text1"
            , "photo1"
            , "text2"
            , "photo2"
            , "text3"
            , "photo3"
            , "text4"
            , "photo4"
            , "text5"
            , "photo5"
            , "read_flg"
            , "del_flg"
            , "upd_date"
            , "url1"
            , "link_character1"
            , "url2"
            , "link_character2"
            , "url3"
            , "link_character3"
            , "url4"
            , "link_character4"
            , "url5"
            , "link_character5"
        };

        public NoticeDatabase()
        {
            mSqlDictionary = SqlDictionary.SharedManager();
        }

        /// <summary>
        /// Commits on the object returned by Database.SharedManager, the same object Begin opened
        /// the transaction on, and reports whether the commit succeeded. The manager uses this as
        /// the result of a whole batch.
        /// </summary>
        public bool Commit()
        {
            if (Database.SharedManager().CommitTransaction())
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Opens a transaction on the shared database object. In the manager, AddNoticeList,
        /// UpdateNotice and SaveServerNotice each follow this with Commit.
        /// </summary>
        public void Begin()
        {
            Database.SharedManager().BeginTransaction();
        }

        /// <summary>
        /// Both arguments pass straight to getSelectSQL and are null when not given. The parameter
        /// list sent to Select stays empty, so the condition text must already contain its values.
        /// </summary>
        public List<Notice> GetDBNotice(string sortDescriptor = null, string searchCondition = null)
        {
            List<Notice> returnList = new List<Notice>();

            Database database = Database.SharedManager();

            string sql = mSqlDictionary.getSelectSQL(TABLE_NAME, searchCondition, sortDescriptor);
            List<System.Data.SQLite.SQLiteParameter> parameterList = new List<System.Data.SQLite.SQLiteParameter>();

            // Each row becomes a new Notice. Columns are read by name, so a column missing from
            // the result throws, and a database null becomes an empty string through DBNull's
            // ToString.
            System.Data.DataTable dataTable = database.Select(sql, parameterList);

            foreach (System.Data.DataRow row in dataTable.Rows)
            {
                Notice notice = new Notice();

                // Integer fields travel through text and UtilParse.TryParseInt rather than being
                // cast from the column value.
                notice.InfoSeq = UtilParse.TryParseInt(row[COLUMN_INFO_SEQ].ToString());
                notice.LangKbn = UtilParse.TryParseInt(row[COLUMN_LANG_KBN].ToString());
                notice.InfoStartDate = row[COLUMN_INFO_START_DATE].ToString();
                notice.InfoEndDate = row[COLUMN_INFO_END_DATE].ToString();
                notice.Title = row[COLUMN_TITLE].ToString();
                notice.Text1 = row[COLUMN_TEXT1].ToString();
                notice.Photo1 = row[COLUMN_PHOTO1].ToString();
                notice.Text2 = row[COLUMN_TEXT2].ToString();
                notice.Photo2 = row[COLUMN_PHOTO2].ToString();
                notice.Text3 = row[COLUMN_TEXT3].ToString();
                notice.Photo3 = row[COLUMN_PHOTO3].ToString();
                notice.Text4 = row[COLUMN_TEXT4].ToString();
                notice.Photo4 = row[COLUMN_PHOTO4].ToString();
                notice.Text5 = row[COLUMN_TEXT5].ToString();
                notice.Photo5 = row[COLUMN_PHOTO5].ToString();
                notice.ReadFlag = UtilParse.TryParseInt(row[COLUMN_READ_FLG].ToString());
                notice.UpdateDate = row[COLUMN_UPD_DATE].ToString();
                notice.Url1 = row["url1"].ToString();
                notice.Url2 = row["url2"].ToString();
                notice.Url3 = row["url3"].ToString();
                notice.Url4 = row["url4"].ToString();
                notice.Url5 = row["url5"].ToString();
                notice.LinkCharacter1 = row["link_character1"].ToString();
                notice.LinkCharacter2 = row["link_character2"].ToString();
                notice.LinkCharacter3 = row["link_character3"].ToString();
                notice.LinkCharacter4 = row["link_character4"].ToString();
                notice.LinkCharacter5 = row["link_character5"].ToString();
                returnList.Add(notice);
            }

            return returnList;
        }
        /// <summary>
        /// Binds 28 values to the insert built from colmnName. Each parameter is named "@" plus the
        /// column at the current colIndex, so the Add calls below must follow the array entry for
        /// entry, or a value lands in the wrong column.
        /// </summary>
        public Notice AddDBNotice(Notice notice)
        {
            Database database = Database.SharedManager();
            string[] colmnName =
            {
                 COLUMN_INFO_SEQ
                ,COLUMN_LANG_KBN
                ,COLUMN_INFO_START_DATE
                ,COLUMN_INFO_END_DATE
                ,COLUMN_TITLE
                ,COLUMN_TEXT1
                ,COLUMN_PHOTO1
                ,COLUMN_TEXT2
                ,COLUMN_PHOTO2
                ,COLUMN_TEXT3
                ,COLUMN_PHOTO3
                ,COLUMN_TEXT4
                ,COLUMN_PHOTO4
                ,COLUMN_TEXT5
                ,COLUMN_PHOTO5
                ,COLUMN_READ_FLG
                ,"del_flg"
                ,COLUMN_UPD_DATE
                ,"url1"
                ,"link_character1"
                ,"url2"
                ,"link_character2"
                ,"url3"
                ,"link_character3"
                ,"url4"
                ,"link_character4"
                ,"url5"
                ,"link_character5"
            };
            // The statement from getInsertSQL has to use the same "@column" names as the
            // parameters below for the values to bind.
            string sql = mSqlDictionary.getInsertSQL(TABLE_NAME, colmnName);

            List<System.Data.SQLite.SQLiteParameter> parameterList = new List<System.Data.SQLite.SQLiteParameter>();
            // colIndex advances once per Add, including in both branches of the upd_date choice,
            // which keeps the later url and link parameters on their own columns.
            int colIndex = 0;
            {
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.InfoSeq));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.LangKbn));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.InfoStartDate));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.InfoEndDate));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Title));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Text1));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Photo1));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Text2));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Photo2));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Text3));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Photo3));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Text4));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Photo4));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Text5));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Photo5));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.ReadFlag));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.DelFlag));
                {
                    // An upd_date that UtilDate.IsInitialDateTime judges initial is replaced with
                    // the current UTC time, so the initial value itself is not stored.
                    if (UtilDate.IsInitialDateTime(notice.UpdateDate) == false)
                    {
                        parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.UpdateDate));
                    }
                    else
                    {
                        parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], UtilDate.GetGregorianUtcNowString()));
                    }
                }
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Url1));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.LinkCharacter1));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Url2));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.LinkCharacter2));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Url3));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.LinkCharacter3));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Url4));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.LinkCharacter4));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.Url5));
                parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[colIndex++], notice.LinkCharacter5));
            }

            // The caller's Notice is changed in place: InfoSeq takes whatever integer
            // Database.Insert returns, and the same object is returned.
            notice.InfoSeq = database.Insert(sql, parameterList);
            return notice;
        }

        /// <summary>
        /// Rewrites the one language row matching both info_seq and lang_kbn. Those two columns are
        /// not in the SET list, so an update never moves a row to another notice or language. For
        /// example, updating InfoSeq 7 with LangKbn 1 leaves the lang 2 row of notice 7 untouched.
        /// </summary>
        public Notice UpdateDBNotice(Notice notice)
        {
            Database database = Database.SharedManager();

            List<string> searchConstructs = new List<string>();
            {
                searchConstructs.Add(SearchCondition.Equal(COLUMN_INFO_SEQ, notice.InfoSeq));
                searchConstructs.Add(SearchCondition.Equal(COLUMN_LANG_KBN, notice.LangKbn));
            }
            string searchCondition = SearchCondition.JoinWithAndCondition(searchConstructs);

            // These are 26 columns: the insert list without the two key columns. The Add calls
            // below follow this array in the same order.
            string[] colmnName =
            {
                 COLUMN_INFO_START_DATE
                ,COLUMN_INFO_END_DATE
                ,COLUMN_TITLE
                ,COLUMN_TEXT1
                ,COLUMN_PHOTO1
                ,COLUMN_TEXT2
                ,COLUMN_PHOTO2
                ,COLUMN_TEXT3
                ,COLUMN_PHOTO3
                ,COLUMN_TEXT4
                ,COLUMN_PHOTO4
                ,COLUMN_TEXT5
                ,COLUMN_PHOTO5
                ,COLUMN_READ_FLG
                ,"del_flg"
                ,COLUMN_UPD_DATE
                ,"url1"
                ,"link_character1"
                ,"url2"
                ,"link_character2"
                ,"url3"
                ,"link_character3"
                ,"url4"
                ,"link_character4"
                ,"url5"
                ,"link_character5"
            };
            string sql = mSqlDictionary.getUpdateSQL(TABLE_NAME, colmnName, searchCondition);

            List<System.Data.SQLite.SQLiteParameter> parameterList = new List<System.Data.SQLite.SQLiteParameter>();
            int index = 0;
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.InfoStartDate));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.InfoEndDate));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Title));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Text1));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Photo1));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Text2));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Photo2));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Text3));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Photo3));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Text4));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Photo4));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Text5));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Photo5));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.ReadFlag));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.DelFlag));
            {
                // Same upd_date rule as the insert: an initial value is swapped for the current
                // UTC time, and index moves on in either branch.
                if (UtilDate.IsInitialDateTime(notice.UpdateDate) == false)
                {
                    parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.UpdateDate));
                }
                else
                {
                    parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], UtilDate.GetGregorianUtcNowString()));
                }
            }
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Url1));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.LinkCharacter1));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Url2));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.LinkCharacter2));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Url3));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.LinkCharacter3));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Url4));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.LinkCharacter4));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.Url5));
            parameterList.Add(new System.Data.SQLite.SQLiteParameter("@" + colmnName[index++], notice.LinkCharacter5));

            // The notice comes back unchanged whatever Execute does, so callers cannot tell from
            // the return value whether a row matched.
            database.Execute(sql, parameterList);
            return notice;
        }

        public bool DeleteDBNotice(string searchCondition)
        {
            Database database = Database.SharedManager();

            return true;
        }

        /// <summary>
        /// Returns the array itself rather than a copy, so a caller that changes an element changes
        /// it for every later call.
        /// </summary>
        public string[] GetColumns()
        {
            return mColumns;
        }

    }

}

/*
 * Reads, adds, updates and deletes rows of the m_user table through the shared Database instance,
 * with SQL text produced by the shared SqlDictionary. Every write runs Begin, then its statement,
 * then Commit, and reports the outcome of the commit. Values are passed as SQLite parameters named
 * "@" plus the column name, added in the same order as the statement's column array. Search
 * conditions arrive as ready SQL text. Rows read back are mapped into UserInformation, with the
 * numeric columns parsed by UtilParse.TryParseInt.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace LumitesterSC
{
    class UserDatabase
    {
        /// <summary>
        /// Obtained once in the constructor from SqlDictionary.SharedManager and used only to build
        /// statement text.
        /// </summary>
        private SqlDictionary mSqlDictionary;
        /// <summary>
        /// The fourteen columns in the same order as the insert and full-update lists. GetColumns
        /// hands out this array itself, not a copy, so a caller writing into it changes what later
        /// callers see.
        /// </summary>
        private string[] mColumns = new string[] {COLUMN_USER_SEQ ,  COLUMN_MAIL_ADDRESS  ,  COLUMN_PASSWORD ,  COLUMN_COMPANY ,  COLUMN_DEPARTMENT , COLUMN_COUNTRY_KBN  ,  COLUMN_AREA_KBN ,  COLUMN_USER_NAME ,  COLUMN_MEASURER_KBN , COLUMN_GROUP_NAME , 
                                COLUMN_ADMIN_ICON,COLUMN_DELETE_FLAG ,COLUMN_UPDATE_DATE, COLUMN_INDUSTRY_KBN};

        //---------UserテーブルのDB定義----------//
        //テーブル名
        private const string TABLE_NAME = "m_user";
        /// <summary>
        /// Key column: both update methods build their WHERE condition on it.
        /// </summary>
        private const string COLUMN_USER_SEQ = "user_seq";                              //ユーザID
        private const string COLUMN_MAIL_ADDRESS = "mail_addr";                         //メールアドレス
        private const string COLUMN_PASSWORD = "password";                              //パスワード
        private const string COLUMN_COMPANY = "company";                                //会社名
        private const string COLUMN_DEPARTMENT = "department";                          //部署名
        private const string COLUMN_COUNTRY_KBN = "country_kbn";                        //国区分
        private const string COLUMN_AREA_KBN = "area_kbn";                              //地域区分
        private const string COLUMN_USER_NAME = "user_name";                            //ユーザーネーム
        private const string COLUMN_MEASURER_KBN = "measurer_kbn";                      //測定者区分
        private const string COLUMN_GROUP_NAME = "group_name";                          //グループ名
        private const string COLUMN_ADMIN_ICON = "admin_icon";                          //管理者のみアイコン
        private const string COLUMN_DELETE_FLAG = "del_flg";                            //削除フラグ
        private const string COLUMN_UPDATE_DATE = "upd_date";                           //更新日
        /// <summary>
        /// Last entry of every column list, so its parameter is always the last one added.
        /// </summary>
        private const string COLUMN_INDUSTRY_KBN = "industry_kbn";

        //-----------------------------------------

        public UserDatabase()
        {
            // Only fetches the shared SQL builder; the database itself is looked up again on each
            // call.
            mSqlDictionary = SqlDictionary.SharedManager();
        }

        /// <summary>
        ///     コミット
        /// </summary>
        /// <returns>成功：true、失敗：false</returns>
        public bool Commit()
        {
            // Each write method calls this right after its statement and returns its result.
            if (Database.SharedManager().CommitTransaction())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///     トランザクション開始
        /// </summary>
        public void Begin()
        {
            Database.SharedManager().BeginTransaction();
        }

        /// <summary>
        ///     閉じる
        /// </summary>
        public void Close()
        {
            // The null-conditional call makes this do nothing when no shared database is
            // available.
            Database.SharedManager()?.Close();
        }

        /// <summary>
        ///     Dbからユーザ情報を取得
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <returns></returns>
        public UserInformation GetDBUserInformation(string searchCondition)
        {
            // Returns null both when no database is available and when nothing matches, so callers
            // cannot tell these cases apart from the result.
            Database database = Database.SharedManager();
            if (database == null)
            {
                return null;
            }

            // The condition text goes into the statement as given, for example one built with
            // SearchCondition.Equal.
            string selectSql = mSqlDictionary.getSelectSQL(TABLE_NAME, searchCondition, null);

            // Left empty because any values are already written into the condition text.
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            // The body returns on the first row, so when the condition matches several users, only
            // the first row the query yields is used.
            foreach (System.Data.DataRow row in database.Select(selectSql, parameters).Rows)
            {
                // UserID is filled from the user_name column; numeric columns go through
                // UtilParse.TryParseInt, and the rest keep the cell's text.
                return new UserInformation()
                {
                    UserSeq = UtilParse.TryParseInt(row[COLUMN_USER_SEQ].ToString()),
                    MailAddress = row[COLUMN_MAIL_ADDRESS].ToString(),
                    Password = row[COLUMN_PASSWORD].ToString(),
                    Company = row[COLUMN_COMPANY].ToString(),
                    Department = row[COLUMN_DEPARTMENT].ToString(),
                    CountryKbn = UtilParse.TryParseInt(row[COLUMN_COUNTRY_KBN].ToString()),
                    AreaKbn = UtilParse.TryParseInt(row[COLUMN_AREA_KBN].ToString()),
                    UserID = row[COLUMN_USER_NAME].ToString(),
                    MeasurerKbn = UtilParse.TryParseInt(row[COLUMN_MEASURER_KBN].ToString()),
                    GroupName = row[COLUMN_GROUP_NAME].ToString(),
                    AdminIcon = row[COLUMN_ADMIN_ICON].ToString(),
                    DeleteFlag = UtilParse.TryParseInt(row[COLUMN_DELETE_FLAG].ToString()),
                    UpdateDate = row[COLUMN_UPDATE_DATE].ToString(),
                    IndustryKbn = UtilParse.TryParseInt(row[COLUMN_INDUSTRY_KBN].ToString()),
                };
            }
            return null;

        }

        /// <summary>
        ///     Dbにユーザ情報を追加
        /// </summary>
        /// <param name="userInformation"></param>
        /// <returns></returns>
        public bool AddDBUserInformation(UserInformation userInformation)
        {
            Database database = Database.SharedManager();

            // Same order as mColumns. The parameters below must be added in exactly this order,
            // because each one takes its name from the next entry.
            string[] columns = new string[] {  COLUMN_USER_SEQ , 
                                            COLUMN_MAIL_ADDRESS    ,  
                                            COLUMN_PASSWORD   ,  
                                            COLUMN_COMPANY ,
                                            COLUMN_DEPARTMENT , 
                                            COLUMN_COUNTRY_KBN    ,  
                                            COLUMN_AREA_KBN ,  
                                            COLUMN_USER_NAME  ,  
                                            COLUMN_MEASURER_KBN   , 
                                            COLUMN_GROUP_NAME , 
                                            COLUMN_ADMIN_ICON , 
                                            COLUMN_DELETE_FLAG ,
                                            COLUMN_UPDATE_DATE, 
                                            COLUMN_INDUSTRY_KBN};

            string insertSql = mSqlDictionary.getInsertSQL(TABLE_NAME, columns);

            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            // ii steps through columns once per Add, so inserting or moving a column means moving
            // its Add to the same place; a mismatch pairs a value with the wrong column name.
            int ii = 0;
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.UserSeq));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.MailAddress));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.Password));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.Company));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.Department));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.CountryKbn));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.AreaKbn));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.UserID));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.MeasurerKbn));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.GroupName));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.AdminIcon));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.DeleteFlag));
            // When UtilDate.IsInitialDateTime reports UpdateDate as the initial value, the string
            // from UtilDate.GetGregorianUtcNowString is stored instead, so a new row always gets
            // an update date.
            if(!UtilDate.IsInitialDateTime(userInformation.UpdateDate))
            {
               parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.UpdateDate));
            }
            else
            {
                parameters.Add(new SQLiteParameter("@" + columns[ii++], UtilDate.GetGregorianUtcNowString()));
            }
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.IndustryKbn));


            // The insert runs inside its own transaction, and the method returns whatever Commit
            // reports.
            Begin();
            database.Insert(insertSql, parameters);

            if (Commit())
            {
                return true;
            }

            return false;

        }

        /// <summary>
        ///     Dbのユーザ情報を更新
        /// </summary>
        /// <param name="userInformation"></param>
        /// <returns></returns>
        public bool UpdateDBUserInformation(UserInformation userInformation, bool changeUpdateDate)
        {
            Database database = Database.SharedManager();
            // Matches the row by the user_seq held in userInformation, e.g. UserSeq 5 gives
            // "(user_seq = '5')".
            string conditions = SearchCondition.Equal(COLUMN_USER_SEQ, userInformation.UserSeq);

            string[] columns = null;
            // With changeUpdateDate false, upd_date is left out of both the SET list and the
            // parameters, so the stored update date stays as it was; the array then has thirteen
            // entries instead of fourteen.
            if(changeUpdateDate)
            { 
               columns = new string[] {  COLUMN_USER_SEQ , 
                                            COLUMN_MAIL_ADDRESS    ,  
                                            COLUMN_PASSWORD   ,  
                                            COLUMN_COMPANY ,
                                            COLUMN_DEPARTMENT , 
                                            COLUMN_COUNTRY_KBN    ,  
                                            COLUMN_AREA_KBN ,  
                                            COLUMN_USER_NAME  ,  
                                            COLUMN_MEASURER_KBN   , 
                                            COLUMN_GROUP_NAME , 
                                            COLUMN_ADMIN_ICON , 
                                            COLUMN_DELETE_FLAG ,
                                            COLUMN_UPDATE_DATE, 
                                            COLUMN_INDUSTRY_KBN};
            }
            else
            {
                columns = new string[] {  COLUMN_USER_SEQ , 
                                            COLUMN_MAIL_ADDRESS    ,  
                                            COLUMN_PASSWORD   ,  
                                            COLUMN_COMPANY ,
                                            COLUMN_DEPARTMENT , 
                                            COLUMN_COUNTRY_KBN    ,  
                                            COLUMN_AREA_KBN ,  
                                            COLUMN_USER_NAME  ,  
                                            COLUMN_MEASURER_KBN   , 
                                            COLUMN_GROUP_NAME , 
                                            COLUMN_ADMIN_ICON , 
                                            COLUMN_DELETE_FLAG ,
                                            COLUMN_INDUSTRY_KBN};
            }

            // The transaction is opened before the statement is built, and no code between here
            // and Commit catches exceptions, so they propagate to the caller.
            Begin();

            string updateSql = mSqlDictionary.getUpdateSQL(TABLE_NAME, columns, conditions);

            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            int ii = 0;
            // user_seq is also in the SET list and is set to the same value it was matched on.
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.UserSeq));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.MailAddress));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.Password));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.Company));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.Department));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.CountryKbn));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.AreaKbn));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.UserID));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.MeasurerKbn));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.GroupName));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.AdminIcon));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.DeleteFlag));
            // This branch must match the column choice above. With changeUpdateDate false the
            // array has no upd_date, so IndustryKbn takes index 12; with it true, IndustryKbn
            // takes index 13. Adding the date in only one place would shift the names.
            if (changeUpdateDate)
            {
                if (!UtilDate.IsInitialDateTime(userInformation.UpdateDate))
                {
                    parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.UpdateDate));
                }
                else
                {
                    parameters.Add(new SQLiteParameter("@" + columns[ii++], UtilDate.GetGregorianUtcNowString()));
                }
            }
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.IndustryKbn));

            // Any return value of Execute is not used; only Commit decides the result.
            database.Execute(updateSql,parameters);

            if (Commit())
            {
                return true;
            }

            return false;          
        }

        /// <summary>
        ///     Dbのユーザを更新
        /// </summary>
        /// <param name="userInformation"></param>
        /// <returns></returns>
        public bool UpdateDBUserSeq(UserInformation userInformation, bool changeUpdateDate, int oldSeq)
        {
            Database database = Database.SharedManager();
            // Unlike UpdateDBUserInformation, the row is found by oldSeq, so it can be given a new
            // key: oldSeq 3 with UserSeq 7 matches "(user_seq = '3')" and writes 7 into user_seq.
            string conditions = SearchCondition.Equal(COLUMN_USER_SEQ, oldSeq);

            string[] columns = null;
            // The column choice and the upd_date parameter below follow the same rule as in
            // UpdateDBUserInformation.
            if(changeUpdateDate)
            { 
               columns = new string[] {  COLUMN_USER_SEQ , 
                                            COLUMN_MAIL_ADDRESS    ,  
                                            COLUMN_PASSWORD   ,  
                                            COLUMN_COMPANY ,
                                            COLUMN_DEPARTMENT , 
                                            COLUMN_COUNTRY_KBN    ,  
                                            COLUMN_AREA_KBN ,  
                                            COLUMN_USER_NAME  ,  
                                            COLUMN_MEASURER_KBN   , 
                                            COLUMN_GROUP_NAME , 
                                            COLUMN_ADMIN_ICON , 
                                            COLUMN_DELETE_FLAG ,
                                            COLUMN_UPDATE_DATE, 
                                            COLUMN_INDUSTRY_KBN};
            }
            else
            {
                columns = new string[] {  COLUMN_USER_SEQ , 
                                            COLUMN_MAIL_ADDRESS    ,  
                                            COLUMN_PASSWORD   ,  
                                            COLUMN_COMPANY ,
                                            COLUMN_DEPARTMENT , 
                                            COLUMN_COUNTRY_KBN    ,  
                                            COLUMN_AREA_KBN ,  
                                            COLUMN_USER_NAME  ,  
                                            COLUMN_MEASURER_KBN   , 
                                            COLUMN_GROUP_NAME , 
                                            COLUMN_ADMIN_ICON , 
                                            COLUMN_DELETE_FLAG ,
                                            COLUMN_INDUSTRY_KBN};
            }

            Begin();

            string updateSql = mSqlDictionary.getUpdateSQL(TABLE_NAME, columns, conditions);

            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            int ii = 0;
            // Value for the new user_seq; the old one is used only in the condition.
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.UserSeq));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.MailAddress));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.Password));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.Company));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.Department));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.CountryKbn));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.AreaKbn));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.UserID));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.MeasurerKbn));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.GroupName));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.AdminIcon));
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.DeleteFlag));
            if (changeUpdateDate)
            {
                if (!UtilDate.IsInitialDateTime(userInformation.UpdateDate))
                {
                    parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.UpdateDate));
                }
                else
                {
                    parameters.Add(new SQLiteParameter("@" + columns[ii++], UtilDate.GetGregorianUtcNowString()));
                }
            }
            parameters.Add(new SQLiteParameter("@" + columns[ii++], userInformation.IndustryKbn));

            database.Execute(updateSql, parameters);

            if (Commit())
            {
                return true;
            }

            return false;
        }


        /// <summary>
        ///     Dbのユーザ情報を削除
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <returns></returns>
        public bool DeleteDBUserInformation(string searchCondition)
        {
            Database database = Database.SharedManager();

            // The condition is put into the DELETE text as given, so the rows removed are exactly
            // those the caller's condition matches.
            string deleteSql = mSqlDictionary.getDeleteSQL(TABLE_NAME, searchCondition);
            // Unlike the other write methods, this one catches exceptions from Begin, Execute and
            // Commit, logs them through Common.Log and returns false.
            try
            {
                Begin();

                // Passes null instead of a parameter list, as the condition already holds its
                // values.
                database.Execute(deleteSql, null);
                return Commit();
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// DB内のカラムを全て返す
        /// </summary>
        /// <returns></returns>
        public string[] GetColumns()
        {
            return mColumns;
        }




    }
}

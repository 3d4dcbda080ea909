/*
 * Reads, inserts, updates and deletes rows of the local t_account table, which holds a user
 * sequence number and a mail address. Each method gets the shared AccountDB instance and asks the
 * shared SqlDictionary to build the SQL text for this table. Values are bound as SQLiteParameter
 * objects named "@" plus the column name, and the shared connection then runs the statement. Begin
 * and Commit wrap that connection's transaction so callers can group several writes, since none of
 * the other methods opens a transaction itself.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SQLite;

namespace LumitesterSC
{
    /// <summary>
    /// アカウント(ローカルDB用)
    /// </summary>
    class AccountDatabase
    {
        private const string TABLE_NAME = "t_account";

        private const string COLUMN_USER_SEQ = "user_seq";
        private const string COLUMN_MAIL_ADDRESS = "mail_addr";

        /// <summary>
        /// SQL
        /// </summary>
        private SqlDictionary mSqlDictionary = null;

        public AccountDatabase()
        {
            // Every instance shares one SqlDictionary instead of creating its own.
            mSqlDictionary = SqlDictionary.SharedManager();
        }

        public bool Commit()
        {
            // Passes on the result of CommitTransaction, so false means the shared transaction did
            // not commit.
            if (AccountDB.SharedManager().CommitTransaction()) return true;
            return false;
        }

        public void Begin()
        {
            AccountDB.SharedManager().BeginTransaction();
        }

        /// <summary>
        /// アカウントをDBから読み込む
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <param name="sortDescriptor"></param>
        /// <returns></returns>
        public List<Account> GetDBAccount(string searchCondition = null, string sortDescriptor = null)
        {
            AccountDB accountDB = AccountDB.SharedManager();
            List<Account> accountList = new List<Account>();

            // The select binds no parameters, so any values in searchCondition must already be
            // written into its text; both arguments default to null.
            string selectSql = mSqlDictionary.getSelectSQL(TABLE_NAME, searchCondition, sortDescriptor);
            List<SQLiteParameter> listParams = new List<SQLiteParameter>();

            DataTable dataTable = accountDB.Select(selectSql, listParams);

            foreach (DataRow row in dataTable.Rows)
            {
                Account account = new Account();

                // The column is read back as text and converted with UtilParse.TryParseInt rather
                // than cast directly.
                account.UserSeq = UtilParse.TryParseInt(row[COLUMN_USER_SEQ].ToString());
                account.MailAddress = row[COLUMN_MAIL_ADDRESS].ToString();

                accountList.Add(account);
            }

            return accountList;
        }

        /// <summary>
        /// アカウントの追加処理（サーバー同期ダウンロード）
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public Account AddDBAccount(Account account)
        {
            AccountDB accountDB = AccountDB.SharedManager();
            string[] columnKeys = { COLUMN_USER_SEQ, COLUMN_MAIL_ADDRESS };

            string insertSql = mSqlDictionary.getInsertSQL(TABLE_NAME, columnKeys);

            List<SQLiteParameter> listParams = new List<SQLiteParameter>();
            int index = 0;
            // The post-increment keeps each value paired with its column in columnKeys order: the
            // first call binds "@user_seq" to UserSeq and the second binds "@mail_addr" to
            // MailAddress.
            listParams.Add(new SQLiteParameter("@" + columnKeys[index++], account.UserSeq));
            listParams.Add(new SQLiteParameter("@" + columnKeys[index++], account.MailAddress));

            // UserSeq is overwritten with whatever Insert returns, and the same object is handed
            // back to the caller.
            account.UserSeq = accountDB.Insert(insertSql, listParams);

            return account;
        }

        /// <summary>
        /// アカウントの更新処理（サーバー同期ダウンロード、メールアドレスとパス変更）
        /// </summary>
        /// <param name="account"></param>
        public Account UpdateDBAccount(Account account)
        {
            AccountDB accountManager = AccountDB.SharedManager();
            // The row is matched by user_seq, so the update writes the same user_seq back and
            // changes only the mail address in practice.
            string searchCondition = SearchCondition.Equal(COLUMN_USER_SEQ, account.UserSeq);

            string[] columnKeys = { COLUMN_USER_SEQ, COLUMN_MAIL_ADDRESS };

            string updateSql = mSqlDictionary.getUpdateSQL(TABLE_NAME, columnKeys, searchCondition);

            List<SQLiteParameter> listParams = new List<SQLiteParameter>();
            int index = 0;
            listParams.Add(new SQLiteParameter("@" + columnKeys[index++], account.UserSeq));
            listParams.Add(new SQLiteParameter("@" + columnKeys[index++], account.MailAddress));
            accountManager.Execute(updateSql, listParams);

            return account;
        }

        public void DeleteDBAccount(Account account)
        {
            AccountDB accountDB = AccountDB.SharedManager();
            // Deletion matches rows by mail address, not by user sequence.
            string searchCondition = SearchCondition.Equal(COLUMN_MAIL_ADDRESS, account.MailAddress);

            string[] columnKeys = { COLUMN_USER_SEQ, COLUMN_MAIL_ADDRESS };

            string insertSql = mSqlDictionary.getDeleteSQL(TABLE_NAME, searchCondition);

            List<SQLiteParameter> listParams = new List<SQLiteParameter>();
            int index = 0;
            listParams.Add(new SQLiteParameter("@" + columnKeys[index++], account.UserSeq));
            listParams.Add(new SQLiteParameter("@" + columnKeys[index++], account.MailAddress));

            accountDB.Execute(insertSql, listParams);
        }
    }
}

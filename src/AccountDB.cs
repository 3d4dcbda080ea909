/*
 * Manages one shared SQLite connection to the account database file under the user's local
 * application data folder. SharedManager creates the instance on first use and calls Connect on
 * every request, which opens the file only when the connection is closed and then creates the
 * account table. The constructor decrypts the password with Aes128, and Connect adds it to the
 * connection string only when it is non-empty. A single transaction field is shared by Begin,
 * Commit, Rollback and Execute, while Select does not set it on its command. Most failures are
 * logged and reported as false or 0, but Select lets exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Data;
using System.Data.SQLite;

namespace LumitesterSC
{
    class AccountDB
    {
        private const string DATABASE_NAME = "LumitesterSC_account.db";
        private const int DATABASE_VERSION = 1;
        private const int DATABASE_SQLITE_VERSION = 3;


        private string mDatabaseName { get; set; }
        private int mDatabaseVersion { get; set; }
        private string mDatabasePassword { get; set; }

        private SQLiteConnection mConnection;
        private SQLiteTransaction mTransaction;

        /// <summary>
        /// Shared instance returned by SharedManager, created once on the first call.
        /// </summary>
        private static AccountDB mDatabase = null;

        private SqlDictionary mSqlDictionary;


        public static AccountDB SharedManager()
        {
            if( mDatabase == null)
            {
                mDatabase = new AccountDB();
            }

            // Runs on every call; Connect only opens when closed, so table creation runs only
            // after an actual open.
            mDatabase.Connect(true);

            return mDatabase;
        }

        //コンストラクタ
        private AccountDB()
        {
            mConnection = new SQLiteConnection();

            mDatabaseName = DATABASE_NAME;
            mDatabaseVersion = DATABASE_SQLITE_VERSION;

            Aes128 aes = new Aes128();
            // Decrypt returns null on any cryptographic failure; the password then stays null and
            // Connect leaves out the Password key.
            byte[] v1 = aes.Decrypt(EncryptDefine.PASSWORD);
            if(v1 != null)
            {
                mDatabasePassword = System.Text.Encoding.ASCII.GetString(v1);
            }

            mSqlDictionary = SqlDictionary.SharedManager();
        }

        // デストラクタ
        ~AccountDB()
        {
            // Finalizer delegates to Dispose so the transaction and connection are released on
            // collection; Dispose logs errors rather than throwing.
            Dispose();
        }

        /// <summary>
        /// Ends with a backslash; Connect creates the folder if absent and joins the file name with
        /// Path.Combine.
        /// </summary>
        private string DATABASE_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\LumitesterSC\LumitesterData\";

        public void Dispose()
        {
            try
            {
                mTransaction?.Dispose();
                mConnection?.Dispose();
            }
            catch (Exception ex)
            {
                Common.AddLog("[AccountDB]Dispose", ex.ToString());
            }
        }

        //ソフトウェア設計仕様書P66
        //データベースに接続する
        public bool Connect(bool pCreateTable = false)
        {
            //データベース接続
            try
            {
                // State 0 is ConnectionState.Closed; an already open connection is left alone and
                // the method returns true without touching tables.
                if(mConnection.State == 0)
                {
                    string dirPath = string.Format(DATABASE_FOLDER);
                    if(Directory.Exists(dirPath) == false)
                    {
                        System.IO.Directory.CreateDirectory(dirPath);
                    }
                    string filePath = Path.Combine(dirPath, mDatabaseName);

                    //データベース接続条件を設定
                    mConnection.ConnectionString = string.Empty;
                    // Built piece by piece, giving for example "Data
                    // Source=<folder>LumitesterSC_account.db;Version=3;" before any Password key.
                    mConnection.ConnectionString += "Data Source=" + filePath + ";";
                    mConnection.ConnectionString += "Version=" + mDatabaseVersion.ToString() + ";";
                    if (!string.IsNullOrEmpty(mDatabasePassword))
                    {
                        mConnection.ConnectionString += "Password=" + mDatabasePassword + ";";
                    }

                    //データベースに接続
                    mConnection.Open();

                    // Table creation runs only right after a fresh open, so the table SQL must
                    // tolerate an existing table or it fails, rolls back and is logged.
                    if(pCreateTable)
                    {
                        CreateTable();
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure, including folder creation or opening the file, is logged and
                // reported as false.
                Common.Log(ex.ToString());
                return false;
            }

            return true;
        }

        //ソフトウェア設計仕様書P66
        //データベースから切断する
        public void Close()
        {
            //データベース接続解除
            try
            {
                mConnection.Close();
            }
            catch(Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }

        //トランザクション開始
        public void BeginTransaction()
        {
            try
            {
                if(mConnection != null)
                {
                    // An open transaction is reused, so repeated Begin calls share one transaction
                    // and the first successful Commit ends it for all of them.
                    if(mTransaction == null)
                    {
                        mTransaction = mConnection.BeginTransaction();
                    }
                }
            }
            catch(Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }

        //コミット
        public bool CommitTransaction()
        {
            try
            {
                if(mTransaction != null)
                {
                    mTransaction.Commit();
                    // Cleared so the next BeginTransaction starts a new transaction instead of
                    // reusing a committed one.
                    mTransaction = null;
                    return true;
                }
            }
            catch(Exception ex)
            {
                Common.Log(ex.ToString());
            }

            // Returns false both when no transaction is open and when Commit throws.
            return false;
        }

        //ロールバック
        public void RollbackTransaction()
        {
            try
            {
                if( mTransaction != null)
                {
                    // これは「ロールバック」です
                    mTransaction.Rollback();
                    // Cleared so later commands run without a transaction until BeginTransaction
                    // is called again.
                    mTransaction = null;
                }
            }
            catch(Exception ex)
            {
                Common.Log(ex.ToString());
            }
        }

        //テーブル作成
        public void CreateTable()
        {
            CreateTableAccount();
        }

        //テーブル作成　アカウントテーブル
        private void CreateTableAccount()
        {
            try
            {
                // Uses the shared transaction; if the caller already began one, this statement
                // joins it and the Commit below also commits the caller's earlier work.
                this.BeginTransaction();

                SQLiteCommand sqlCommand = mConnection.CreateCommand();
                string sqlText = mSqlDictionary.getCreateAccountTableSQL();
                sqlCommand.CommandText = sqlText;
                sqlCommand.Transaction = mTransaction;
                sqlCommand.ExecuteNonQuery();

                this.CommitTransaction();
            }
            catch(Exception ex)
            {
                this.RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        //リーダー実行用メソッド
        public DataTable Select(string sqlText, List<SQLiteParameter> sqlParams)
        {
            // Runs outside mTransaction and catches nothing; DataTable.Load reads the whole result
            // set into memory before returning.
            SQLiteCommand sqlCommand = mConnection.CreateCommand();

            //コマンド文字列設定
            sqlCommand.CommandText = sqlText;

            // パラメータが指定されていれば、コマンドのパラメータに設定する
            if (sqlParams != null && sqlParams.Count > 0)
            {
                foreach (SQLiteParameter sqlParam in sqlParams)
                {
                    sqlCommand.Parameters.Add(sqlParam);
                }
            }
         
            // コマンド実行
            SQLiteDataReader sqlReader = sqlCommand.ExecuteReader();

            //サーバから受け取った値を入れるための箱
            DataTable dt = new DataTable();

            // DataTable の 中に、SQLからの戻り値を入れる
            dt.Load(sqlReader);

            // 処理終了後、SQLコマンドを破棄
            sqlCommand?.Dispose();

            return dt;
        }

        //SQL実行用メソッド
        public int Execute(string sqlText, List<SQLiteParameter> sqlParams)
        {
            int ret = 0;
            // Replaced by CreateCommand inside the try; it only gives the finally block something
            // to dispose when CreateCommand itself throws.
            SQLiteCommand sqlCommand = new SQLiteCommand();

            try
            {
                sqlCommand = mConnection.CreateCommand();
                sqlCommand.CommandText = sqlText;

                // sqlParams must not be null here; a null list throws inside the try and goes down
                // the failure path below.
                foreach (SQLiteParameter sqlParam in sqlParams)
                {
                    sqlCommand.Parameters.Add(sqlParam);
                }

                // Enlists in the shared transaction, which is null when none is open, so the
                // statement then commits on its own.
                sqlCommand.Transaction = mTransaction;
                ret = sqlCommand.ExecuteNonQuery();

                sqlCommand.Dispose();
            }
            catch (Exception e)
            {
                Common.Log(e.Message);
                // Any failure rolls back the whole shared transaction, undoing earlier statements
                // in it, and the method returns 0.
                RollbackTransaction();
            }
            finally
            {
                sqlCommand?.Dispose();
            }

            return ret;
        }



        //データベースINSERTする（引数：SQL文字列、パラメータ内容）
        public int Insert(string sqlText, List<SQLiteParameter> sqlParams)
        {
            // When Execute inserts no row (including a failure) this returns 0. Ids above
            // int.MaxValue wrap on the cast.
            if (this.Execute(sqlText, sqlParams) <= 0)
            {
                return 0;
            }

            // INSERTした時にできたレコードIDを返す
            return (int)mConnection.LastInsertRowId;
        }
    }
}

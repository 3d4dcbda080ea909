using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;

namespace LumitesterSC
{
    /// <summary>
    /// SQLiteデータベースクラス
    /// </summary>
    class Database
    {
        #region 定数

        // データベース名
        private const string DATABASE_NAME = "LumitesterSC.db";

        // データベースバージョン
        private const int DATABASE_VERSION = 1;
        /// <summary>
        /// The constructor copies DATABASE_SQLITE_VERSION into mDatabaseVersion, and Connect writes
        /// it as the Version key, so with 3 the connection string contains "Version=3;".
        /// </summary>
        private const int DATABASE_SQLITE_VERSION = 3;
        private const int DATABASE_CURRENT_VERSION = 4;
        private const int VERSION1 = 1;
        /// <summary>
        /// Connect compares the stored user_version with VERSION2, VERSION3 and VERSION4 in that
        /// order. Each step runs only while the stored number is below its threshold, so a file
        /// already at 2 skips the first step and goes through the other two.
        /// </summary>
        private const int VERSION2 = 2;
        private const int VERSION3 = 3;
        private const int VERSION4 = 4;

        #endregion

        #region クラスメンバ変数

        /// <summary>
        /// Created by the constructor without a data source; Connect fills in the path before
        /// opening. Close disposes it and sets it to null, and after that Connect on the same
        /// instance throws inside its try and returns false. The static helpers therefore always
        /// build a new Database rather than reconnecting an old one.
        /// </summary>
        private SQLiteConnection mConnection;          // データベースコネクタ
        /// <summary>
        /// Shared by every step in the class. BeginTransaction reuses one that is already open, so
        /// a helper called inside a caller's transaction joins it. That helper's commit or rollback
        /// then ends the whole transaction.
        /// </summary>
        private SQLiteTransaction mTransaction;        // データベーストランザクション

        /// <summary>
        /// Null until ChangeUser or CreateUserFolderFromTemplate builds an instance, and set back
        /// to null by ResetUser and Logout.
        /// </summary>
        private static Database mDatabase;
        /// <summary>
        /// Every table-creation and migration statement here comes from this dictionary. If the
        /// constructor fails before fetching it, it stays null and each step that uses it throws.
        /// </summary>
        private SqlDictionary mSqlDictionary;

        #endregion

        #region プロパティ

        /// <summary>
        /// データベース名
        /// </summary>
        private string mDatabaseName { get; set; }

        /// <summary>
        /// データベースバージョン
        /// </summary>
        private int mDatabaseVersion { get; set; }

        /// <summary>
        /// パスワード
        /// </summary>
        private string mDatabasePassword { get; set; }


        /// <summary>
        /// シングルトンインスタンスを返します。
        /// </summary>
        /// <returns></returns>
        public static Database SharedManager()
        {
            // Returns the stored instance as it is, which may be null. Nothing is created here.
            return mDatabase;
        }

        /// <summary>
        /// 利用者情報を更新します。
        /// </summary>
        /// <param name="userSeq"></param>
        /// <returns></returns>
        public static bool ChangeUser(int userSeq)
        {
            Common.Log("Database: ChangeUser!!!");
            // The old instance is closed first so its file handle is released. Both branches end
            // with a brand-new instance, because a closed one cannot reconnect.
            if (mDatabase != null)
            {
                mDatabase.Close();
                mDatabase = null;
                mDatabase = new Database();
            }
            else
            {
                mDatabase = new Database();
            }
            // Passing true makes Connect create missing tables and run the user_version steps. On
            // failure false is returned, but mDatabase still refers to the new, unconnected
            // instance.
            return mDatabase.Connect(userSeq, true);
        }
        /// <summary>
        /// 利用者DBフォルダを作成します。
        /// </summary>
        /// <param name="userSeq"></param>
        /// <returns></returns>
        public static bool CreateUserFolderFromTemplate(int userSeq)
        {
            Common.Log("Database: ChangeUser!!!");
            try
            {
                // Folder 0 is the template. Its contents are copied to the new user's folder and
                // then deleted, so a second call finds no source and returns false.
                string sourceTemplatePath = string.Format(ST_DATABASE_PATH_FORMAT, 0);
                string newTargetPath = string.Format(ST_DATABASE_PATH_FORMAT, userSeq);
                // 此電腦已經註冊過此編號
                if (Directory.Exists(newTargetPath))
                {
                    // An existing target leaves the template and the current instance untouched.
                    return false;
                }
                if (!Directory.Exists(sourceTemplatePath))
                        {
                            Common.Log("Source folder not found: " + sourceTemplatePath);
                            return false;
                        }
                        // From here until the end of the method the static instance is null. If
                        // copying or deleting throws, it stays null.
                        if (mDatabase != null)
                        {
                            mDatabase.Close();
                            mDatabase = null;
                        }
                        // 複製整個資料夾內容
                        CopyDirectory(sourceTemplatePath, newTargetPath);

                        // 複製完成後刪除原始範本
                        Directory.Delete(sourceTemplatePath, true);

                        // Connect is called without pCreateTable, so the copied file's tables and
                        // user_version are used as they are.
                        mDatabase = new Database();
                        return mDatabase.Connect(userSeq);
            }
            catch (Exception ex)
            {
                // A partly copied target folder is left in place after an exception. A later call
                // for the same userSeq then stops at the Directory.Exists check.
                Common.Log(ex.ToString());
                return false;
            }
        }

        // 遞迴複製整個資料夾
private static void CopyDirectory(string sourcePath, string destinationPath)
{
    // 建立目標資料夾
    Directory.CreateDirectory(destinationPath);

    // 複製檔案
    foreach (string file in Directory.GetFiles(sourcePath))
    {
        string fileName = Path.GetFileName(file);
        string destFile = Path.Combine(destinationPath, fileName);
        // File.Copy without overwrite throws if the destination file exists. The caller has
        // already checked that the whole target folder is absent.
        File.Copy(file, destFile);
    }

    // 複製子資料夾
    foreach (string directory in Directory.GetDirectories(sourcePath))
    {
        string directoryName = Path.GetFileName(directory);
        string destDirectory = Path.Combine(destinationPath, directoryName);
        // Recursion follows the folder nesting. Path.GetFileName on a full folder path yields the
        // last segment, so each subfolder keeps its name under the destination.
        CopyDirectory(directory, destDirectory); // 遞迴呼叫
    }
}
        /// <summary>
        ///DB接続をリセットします。
        /// </summary>
        public static void ResetUser()
        {
            Common.Log("Database: ResetUser");
            // Afterwards SharedManager returns null until ChangeUser or
            // CreateUserFolderFromTemplate runs again.
            if (mDatabase != null)
            {
                mDatabase.Close();
                mDatabase = null;
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// {0} takes the user number, so userSeq 5 gives ...\LumitesterData\5\DB\ with a trailing
        /// separator. Connect uses this instance copy, and the static helpers use the static one
        /// below, which has the same text.
        /// </summary>
        private string DATABASE_PATH_FORMAT = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC\\LumitesterData" + "\\" + "{0}" + "\\DB\\";
        private static readonly string ST_DATABASE_PATH_FORMAT = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\LumitesterSC\\LumitesterData" + "\\" + "{0}" + "\\DB\\";


        /// <summary>
        /// SQLiteコンストラクタ
        /// </summary>
        private Database()
        {
            // Any exception in these steps is swallowed. The instance can then be left with fields
            // unset, such as no password or no SQL dictionary.
            try
            {
                SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
                builder.SyncMode = SynchronizationModes.Normal;   // SYNC
                builder.JournalMode = SQLiteJournalModeEnum.Wal; // ジャーナルファイル
                mConnection = new SQLiteConnection(builder.ToString());
                mDatabaseName = DATABASE_NAME;
                mDatabaseVersion = DATABASE_SQLITE_VERSION;


                // When Decrypt returns null, mDatabasePassword stays unset and Connect leaves the
                // Password key out.
                Aes128 cry = new Aes128();
                byte[] tmp = cry.Decrypt(EncryptDefine.PASSWORD);
                if (tmp != null)
                {
                    mDatabasePassword = Encoding.ASCII.GetString(tmp);
                }

                // Fetched once per instance. Each new Database from ChangeUser fetches it again.
                mSqlDictionary = SqlDictionary.SharedManager();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 利用者フォルダがあるかをチェックします
        /// </summary>
        /// <param name="userSeq"></param>
        /// <returns>true:あり false:なし</returns>
        public static bool ExistDBFolder(int userSeq)
        {
            // Only checks that the folder exists. An empty folder without the database file also
            // returns true.
            return Directory.Exists(string.Format(ST_DATABASE_PATH_FORMAT, userSeq));
        }

        /// <summary>
        /// UpdateUser用のtmpフォルダを作る
        /// </summary>
        /// <param name="userSeq"></param>
        /// <returns></returns>
        public static bool CreateTmpFolder(int userSeq)
        {
            // Unlike CreateUserFolderFromTemplate, the template folder 0 is only read here and is
            // not deleted.
            string tmplPath = string.Format(ST_DATABASE_PATH_FORMAT, 0);
            // The folder name gets a tmp_ prefix, so userSeq 7 gives ...\LumitesterData\tmp_7\DB\.
            string tmpUserPath = string.Format(ST_DATABASE_PATH_FORMAT, string.Format("tmp_{0}", userSeq));
            if (Directory.Exists(tmpUserPath))
            {
                return false;
            }
            // The folder is created before the copy. If the template is missing, DirectoryCopy
            // returns false and an empty tmp folder remains, so a repeat call returns false at the
            // existence check.
            Directory.CreateDirectory(tmpUserPath);
            return DirectoryCopy(tmplPath, tmpUserPath, true);
        }

        /// <summary>
        /// Recursive copy that overwrites existing files. It returns false only when the top-level
        /// source is missing; results of nested calls are not checked.
        /// </summary>
        private static bool DirectoryCopy(string sourcePath, string destPath, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourcePath);

            // ソースフォルダが存在しなかったら何もせず終了
            if (!dir.Exists)
            {
                return false;
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            // フォルダがなかったら作る
            Directory.CreateDirectory(destPath);

            // フォルダにあるファイルを全てコピー
            foreach (FileInfo file in dir.GetFiles())
            {
                string dPath = Path.Combine(destPath, file.Name);
                // The true argument overwrites a file of the same name, unlike File.Copy in
                // CopyDirectory.
                file.CopyTo(dPath, true);
            }

            // サブフォルダもコピー
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string dPath = Path.Combine(destPath, subdir.Name);
                    DirectoryCopy(subdir.FullName, dPath, copySubDirs);
                }
            }
            return true;
        }
        #endregion

        #region デストラクタ

        /// <summary>
        /// The finalizer reuses Dispose, so the connection and transaction are released even if
        /// nothing disposed this instance explicitly.
        /// </summary>
        ~Database()
        {
            Dispose();
        }

        /// <summary>
        /// トランザクションとコネクタを破棄します
        /// </summary>
        public void Dispose()
        {
            // Neither field is set to null here. After Close, mConnection is already null and is
            // skipped.
            try
            {
                // トランザクション初期化
                if (mTransaction != null)
                {
                    mTransaction.Dispose();
                }

                if (mConnection != null)
                {
                    mConnection.Dispose();
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                Common.AddLog("[Database]Dispose", ex.ToString());
            }
        }

        #endregion

        #region DBコントロール

        /// <summary>
        /// DBに接続します
        /// </summary>
        /// <returns></returns>
        public bool Connect(int userSeq, bool pCreateTable = false)
        {
            // コネクタ情報の取得と設定
            try
            {
                // Negative numbers are refused, while 0 is accepted and opens the template
                // folder's file.
                if (userSeq < 0)
                {
                    Common.Log("Database: Not Connected userSeq=" + userSeq.ToString());
                    return false;
                }
                // When the connection is already open, nothing below runs and the method still
                // returns true. No table creation or migration happens on that path.
                if (mConnection.State == ConnectionState.Closed)
                {
                    // 利用者毎でのパスを取得
                    string userPath = string.Format(DATABASE_PATH_FORMAT, userSeq);
                    try
                    {
                        // The result of this check is discarded. Only an exception from it would
                        // be shown to the user.
                        Directory.Exists(userPath);
                    }
                    catch (Exception ex) 
                    {
                        Common.ShowInformation(ex.ToString());
                    }
                    // 取得したパス内にFolderが無い場合は作成
                    if (!Directory.Exists(userPath))
                    {
                        // A failure is shown but the method continues. Opening the file below then
                        // throws and Connect returns false.
                        try
                        {
                            Directory.CreateDirectory(userPath);
                        }
                        catch(Exception ex)
                        {
                            Common.ShowInformation(ex.ToString());

                        }
                    }
                    // FilePathの作成
                    string userDBPath = Path.Combine(userPath, mDatabaseName);

                    // The string is rebuilt from scratch. With userSeq 5 and a password it reads
                    // "Data Source=...\5\DB\LumitesterSC.db;Version=3;Password=...;Convert Zero
                    // Datetime=true".
                    mConnection.ConnectionString = string.Empty;
                    mConnection.ConnectionString = mConnection.ConnectionString + "Data Source=" + userDBPath + ";";
                    mConnection.ConnectionString = mConnection.ConnectionString + "Version=" + mDatabaseVersion.ToString() + ";";
                    if (!string.IsNullOrEmpty(mDatabasePassword))
                    {
                        mConnection.ConnectionString = mConnection.ConnectionString + "Password=" + mDatabasePassword + ";";
                    }
                    mConnection.ConnectionString += "Convert Zero Datetime=true";
                    // With System.Data.SQLite's default settings a missing file is created on
                    // open, so a new user folder gets an empty database whose user_version is 0.
                    mConnection.Open();
                    if (pCreateTable)
                    {
                        // Runs before the version checks, so tables absent from an older file
                        // exist before the later steps touch them.
                        CreateTable();

                        // user_version is read again before each step, so each check sees the
                        // number set by the step before it. A new file at 0 passes through all
                        // three steps in one call.
                        if (GetDbUserVersion() < VERSION2)
                        {
                            UpdateTableVer2();
                            SetDbUserVersion(VERSION2);
                        }
                        if (GetDbUserVersion() < VERSION3)
                        {
                            // Maps a table name to the columns to copy, its create statement, and
                            // an optional follow-up statement. Item3 is null for tables that need
                            // no follow-up.
                            Dictionary<string, Tuple<string[], string, string>> tableInfoDict = new Dictionary<string, Tuple<string[], string, string>>();
                            UserDatabase userDatabase = new UserDatabase();
                            tableInfoDict.Add("m_user", new Tuple<string[], string, string>(userDatabase.GetColumns(), mSqlDictionary.getCreateUserTableSQL(), mSqlDictionary.getUpdateUserTableSQL()));
                            MeasurementPointDatabase pointDatabase = new MeasurementPointDatabase();
                            tableInfoDict.Add("m_point", new Tuple<string[], string, string>(pointDatabase.GetColumns(), mSqlDictionary.getCreatePointTableSQL(), mSqlDictionary.getUpdatePointTableSQL()));
                            MeasurerDatabase measurerDatabase = new MeasurerDatabase();
                            tableInfoDict.Add("m_measurer", new Tuple<string[], string, string>(measurerDatabase.GetColumns(), mSqlDictionary.getCreateMeasurerTableSQL(), null));
                            MeasurementDataDatabase measurementDataDatabase = new MeasurementDataDatabase();
                            tableInfoDict.Add("t_measure_data", new Tuple<string[], string, string>(measurementDataDatabase.GetColumnsVer3(), mSqlDictionary.getCreateMeasureDataTableSQL(), mSqlDictionary.getUpdateMeasureDataTableSQL()));
                            NoticeDatabase noticeDatabase = new NoticeDatabase();
                            tableInfoDict.Add("t_info", new Tuple<string[], string, string>(noticeDatabase.GetColumns(), mSqlDictionary.getCreateInfoTableSQL(), mSqlDictionary.getUpdateInfoTableSQL()));
                            GroupUserDatabase groupUserDatabase = new GroupUserDatabase();
                            tableInfoDict.Add("m_group_user", new Tuple<string[], string, string>(groupUserDatabase.GetColumns(), mSqlDictionary.getCreateGroupTableSQL(), null));
                            TestCourseDatabase testCourseDatabase = new TestCourseDatabase();
                            tableInfoDict.Add("m_test_course", new Tuple<string[], string, string>(testCourseDatabase.GetMasterColumns(), mSqlDictionary.getCreateMasterTestCourseTableSQL(), null));
                            tableInfoDict.Add("t_test_course", new Tuple<string[], string, string>(testCourseDatabase.GetTransactionColumns(), mSqlDictionary.getCreateTransactionTestCourseTableSQL(), null));
                            LastUpdateDatabase lastUpdateDatabase = new LastUpdateDatabase();
                            tableInfoDict.Add("t_last_update", new Tuple<string[], string, string>(lastUpdateDatabase.GetColumns(), mSqlDictionary.getCreateLastUpdateTableSQL(), null));
                            // UpdateDateTimeColumn returns true on error. The loop stops at the
                            // first failing table and leaves the remaining tables unprocessed.
                            bool result = false;
                            foreach (var keyValue in tableInfoDict)
                            {
                                result = UpdateDateTimeColumn(keyValue.Key, keyValue.Value.Item1, keyValue.Value.Item2, keyValue.Value.Item3);
                                if(result)
                                {
                                    break;
                                }
                            }
                            // user_version becomes 3 only when every table in the map returned
                            // false.
                            if(!result)
                            {
                                SetDbUserVersion(VERSION3);
                            }
                        }
                        // The UpdateTableVer4 steps catch their own errors, so the version is set
                        // to 4 even when one of them was only logged.
                        if (GetDbUserVersion() < VERSION4)
                        {
                            UpdateTableVer4();
                            SetDbUserVersion(VERSION4);
                        }
                    }
                    Common.Log("Database: Connect userSeq=" + userSeq.ToString());
                }
            }
            catch (Exception e)
            {
                // The table steps catch their own exceptions. What reaches here comes from opening
                // the file, reading or writing user_version, or building the table map.
                Common.Log(e.ToString());
                return false;
            }

            // True covers both a fresh open and a connection that was already open.
            return true;
        }

        /// <summary>
        /// DBを閉じる
        /// </summary>
        public void Close()
        {
            // コネクタの切断
            try
            {
                // After this the instance cannot reconnect, and mTransaction is left as it was.
                if (mConnection != null)
                {
                    mConnection.Close();
                    mConnection.Dispose();
                    mConnection = null;
                }
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
            }
        }
        /// <summary>
        /// トランザクション開始
        /// </summary>
        public void BeginTransaction()
        {
            // トランザクション開始
            try
            {
                // If starting a transaction throws, mTransaction stays null. Later commands then
                // run with no transaction and CommitTransaction returns false.
                if (mTransaction == null)
                {
                    mTransaction = mConnection.BeginTransaction();
                }
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
            }
        }

        /// <summary>
        /// トランザクションcommit
        /// </summary>
        public bool CommitTransaction()
        {
            // トランザクションコミット
            try
            {
                // Returns true only when a transaction existed and committed. If Commit throws,
                // mTransaction keeps its old value.
                if (mTransaction != null)
                {
                    mTransaction.Commit();
                    mTransaction = null;
                    return true;
                }
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// トランザクションロールバック
        /// </summary>
        public void RollbackTransaction()
        {
            // トランザクションロールバック
            try
            {
                if (mTransaction != null)
                {
                    // Clearing the field lets the next BeginTransaction start a new transaction.
                    mTransaction.Rollback();
                    mTransaction = null;
                }
            }
            catch (Exception e)
            {
                Common.Log(e.ToString());
            }
        }

        #endregion

        #region DBインスタンスコントロール

        /// <summary>
        /// DBからログアウトする（シングルトンインスタンスを空にする）
        /// </summary>
        public void Logout()
        {
            // Only the static reference is cleared. Unlike ResetUser, this instance's connection
            // and transaction are not closed here.
            mDatabase = null;
        }

        #endregion

        #region 公開メソッド

        /// <summary>
        /// データベースのユーザーバージョン情報を取得する。
        /// </summary>
        /// <returns></returns>
        private int GetDbUserVersion()
        {
            // A file that has never had its version set returns 0. A read failure is not caught
            // here and reaches Connect's catch.
            SQLiteCommand command = mConnection.CreateCommand();
            command.CommandText = string.Empty;
            command.CommandText += "PRAGMA user_version ";

            return int.Parse(command.ExecuteScalar().ToString());
        }

        /// <summary>
        /// データベースのユーザーバージョン情報を設定する。
        /// </summary>
        /// <param name="pVersion"></param>
        private void SetDbUserVersion(int pVersion)
        {
            // The command is not attached to mTransaction and runs directly on the connection.
            SQLiteCommand command = mConnection.CreateCommand();
            command.CommandText = string.Empty;
            command.CommandText += "PRAGMA user_version = " + pVersion.ToString();
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// テーブルを作成する
        /// </summary>
        public void CreateTable()
        {

            // ユーザーマスタテーブル作成
            CreateTableUser();
            // 測定者マスタテーブル作成
            CreateTableMeasurer();
            // 測定ポイントマスタテーブル作成
            CreateTablePoint();
            // 測定データトランザクションテーブル作成
            CreateTableData();
            //お知らせテーブル
            CreateTableInfo();
            //Group user info table
            CreateTableGroupUser();
            //Saved Measurer Table
            CreateTableSavedMeasurer();

            // Each create step has its own transaction and catch. A failing step is logged and the
            // following ones still run.
            CreateTableAccount();

            CreateTableLastUpdate();

            CreateTableMasterTestCourse();

            CreateTableTransactionTestCourse();


            CreateTableTag();

        }

        /// <summary>
        /// The four steps run in this order, each committed or rolled back on its own. Connect then
        /// records version 2 whatever their outcome.
        /// </summary>
        public void UpdateTableVer2()
        {
            UpdateTableUserVer2();
            UpdateTablePointVer2();
            UpdateTableDataVer2();
            UpdateTableInfoVer2();
        }
        
        /// <summary>
        /// Three independent steps. The statements come from the Ver4 getters of the dictionary.
        /// </summary>
        public void UpdateTableVer4()
        {
            // データテーブルを修正
            UpdateTableDataVer4();
            UpdateTableTestCourseVer4();

            UpdateTestCourseTransactionTableSQLVer4();
        }

        #endregion

        #region ユーザーマスタテーブル作成

        /// <summary>
        /// ユーザーマスタテーブル作成
        /// </summary>
        private void CreateTableUser()
        {
            string sqlText = "";

            // Pattern shared by every table step below: begin or join mTransaction, run one
            // statement, commit. Any exception rolls back and is logged but not rethrown.
            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateUserTableSQL();

                // The statement joins mTransaction. If BeginTransaction failed, the field is null
                // and the statement runs outside a transaction.
                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                // The exception ends here, so CreateTable and Connect go on as if this step had
                // succeeded.
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// ユーザーマスタテーブル更新
        /// </summary>
        private void UpdateTableUserVer2()
        {
            // First of the four UpdateTableVer2 steps. A failure rolls back only this statement's
            // transaction.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getUpdateUserTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

        #region 測定者マスタテーブル作成

        /// <summary>
        /// 測定者マスタテーブル作成
        /// </summary>
        private void CreateTableMeasurer()
        {
            // Second step of CreateTable. In the version-3 map this table has no follow-up
            // statement.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateMeasurerTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

        #region 測定ポイントマスタテーブル作成

        /// <summary>
        /// 測定ポイントマスタテーブル作成
        /// </summary>
        private void CreateTablePoint()
        {
            // Third step of CreateTable. Its follow-up statement in the version-3 map is the same
            // getUpdatePointTableSQL used by UpdateTablePointVer2.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreatePointTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// 測定ポイントマスタテーブル更新
        /// </summary>
        private void UpdateTablePointVer2()
        {
            // Second of the UpdateTableVer2 steps. It uses the same pattern as the user table
            // update.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getUpdatePointTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

        #region 測定データトランザクションテーブル作成

        /// <summary>
        /// 測定データトランザクションテーブル作成
        /// </summary>
        private void CreateTableData()
        {
            // Fourth step of CreateTable. The version-3 map copies this table with GetColumnsVer3
            // rather than GetColumns.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateMeasureDataTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// 測定データトランザクションテーブル更新
        /// </summary>
        private void UpdateTableDataVer2()
        {
            // Third of the UpdateTableVer2 steps. Its statement is also the follow-up for this
            // table in the version-3 map.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getUpdateMeasureDataTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// 測定データトランザクションテーブル更新
        /// </summary>
        private void UpdateTableDataVer4()
        {
            // Runs first in UpdateTableVer4 and uses the Ver4 data-table statement.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getUpdateMeasureDataTableSQLVer4();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

        #region 試験要領マスタテーブル更新

        /// <summary>
        /// 試験要領マスタテーブル更新
        /// </summary>
        private void UpdateTableTestCourseVer4()
        {
            // Second step of UpdateTableVer4. A failure is logged and the transaction-table step
            // after it still runs.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getUpdateTestCourseTableSQLVer4();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

        #region 試験要領データトランザクションテーブル更新

        /// <summary>
        /// 試験要領データトランザクションテーブル更新
        /// </summary>
        private void UpdateTestCourseTransactionTableSQLVer4()
        {
            // Last step of UpdateTableVer4. After it Connect sets user_version to 4.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getUpdateTestCourseTransactionTableSQLVer4();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

        #region お知らせテーブル作成

        /// <summary>
        /// お知らせテーブル作成
        /// </summary>
        private void CreateTableInfo()
        {
            // Fifth step of CreateTable. Its update statement is used both by UpdateTableInfoVer2
            // and by the version-3 map.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateInfoTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

       
        /// <summary>
        /// お知らせテーブル更新
        /// </summary>
        private void UpdateTableInfoVer2()
        {
            // Last of the UpdateTableVer2 steps.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getUpdateInfoTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }


        #endregion

        #region グループマスタ作成

        /// <summary>
        /// Sixth step of CreateTable. In the version-3 map this table has no follow-up statement.
        /// </summary>
        private void CreateTableGroupUser()
        {
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateGroupTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }


        #endregion

        #region saved measurer Table
        /// <summary>
        /// Seventh step of CreateTable. This table does not appear in the version-3 map.
        /// </summary>
        private void CreateTableSavedMeasurer()
        {
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateSavedMeasurerTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

        #region Account
        /// <summary>
        /// Runs after the saved-measurer step. This table is not part of the version-3 map either.
        /// </summary>
        private void CreateTableAccount()
        {
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateAccountTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }

        }

        #endregion


        #region LastUpdate

        /// <summary>
        /// Creates the table that the version-3 map also rebuilds with no follow-up statement.
        /// </summary>
        private void CreateTableLastUpdate()
        {
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateLastUpdateTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

        #region 試験要領テーブル作成

        /// <summary>
        /// 試験要領マスタテーブル作成
        /// </summary>
        private void CreateTableMasterTestCourse()
        {
            // Creates the table that the version-3 map copies with GetMasterColumns.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateMasterTestCourseTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        /// <summary>
        /// 試験要領トランザクションテーブル作成
        /// </summary>
        private void CreateTableTransactionTestCourse()
        {
            // Creates the table that the version-3 map copies with GetTransactionColumns.
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateTransactionTestCourseTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

         #region Tag

        /// <summary>
        /// Last step of CreateTable. The tag table is not in the version-3 map.
        /// </summary>
        private void CreateTableTag()
        {
            string sqlText = "";

            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // SQL設定
                sqlText = mSqlDictionary.getCreateTagTableSQL();

                command.CommandText = sqlText;
                command.Transaction = mTransaction;

                // SQL実行
                command.ExecuteNonQuery();

                // トランザクションコミット
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // トランザクションロールバック
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
        }

        #endregion

        #region そのほかのメソッド
        /// <summary>
        /// 指定されたSELECT文を実行し、結果を返します
        /// </summary>
        /// <param name="sqlText">SQL文</param>
        /// <param name="sqlParams">バインド変数の可変長配列</param>
        /// <returns></returns>
        public DataTable Select(String sqlText, List<SQLiteParameter> sqlParams)
        {
            // No transaction is assigned here, and exceptions are not caught, so a failing query
            // throws to the caller.
            SQLiteCommand command = mConnection.CreateCommand();
            command.CommandText = sqlText;

            if (sqlParams != null && sqlParams.Count > 0)
            {
                foreach (SQLiteParameter param in sqlParams)
                {
                    command.Parameters.Add(param);
                }
            }

            // DataTable.Load reads every row from the reader. A query with no rows yields a table
            // with its columns and zero rows.
            SQLiteDataReader reader = command.ExecuteReader();
            DataTable table = new DataTable();
            table.Load(reader);

            if (command != null)
            {
                command.Dispose();
            }

            return table;
        }

        /// <summary>
        /// 指定されたSQL文を実行し、影響を受けた行数を返します
        /// </summary>
        /// <param name="sqlText">SQL文</param>
        /// <param name="sqlParams">バインド変数の可変長配列</param>
        /// <returns></returns>
        public int Execute(String sqlText, List<SQLiteParameter> sqlParams)
        {
            // Stays 0 when the statement throws, so callers cannot tell a failure from a statement
            // that changed no rows.
            int result = 0;
            SQLiteCommand command = new SQLiteCommand();
            try
            {
                command = mConnection.CreateCommand();
                command.CommandText = sqlText;

                if (sqlParams != null)
                {
                    foreach (SQLiteParameter param in sqlParams)
                    {
                        command.Parameters.Add(param);
                    }
                }

                // Joins any transaction the caller opened with BeginTransaction. Without one, the
                // statement is committed on its own.
                command.Transaction = mTransaction;
                result = command.ExecuteNonQuery();

                command.Dispose();
            }
            catch (Exception)
            {
                // A failure rolls back the whole shared transaction and the exception is
                // swallowed. Earlier statements by the same caller inside that transaction are
                // undone too.
                RollbackTransaction();
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
            // Example: an UPDATE that matches 3 rows returns 3.
            return result;
        }

        /// <summary>
        /// 指定されたINSERT文を実行し、影響を受けたキーを返します
        /// </summary>
        /// <param name="sqlText">SQL文</param>
        /// <param name="sqlParams">バインド変数の可変長配列</param>
        /// <returns></returns>
        public int Insert(String sqlText, List<SQLiteParameter> sqlParams)
        {
            int affected = Execute(sqlText, sqlParams);
            // When Execute failed or inserted no row, 0 is returned instead of the id of an
            // earlier insert. The cast from long keeps the low
            // 32 bits, so a row id of 2147483648 comes back as -2147483648.
            if (affected <= 0)
            {
                return 0;
            }
            // LastInsertRowId belongs to the connection, so it is the row id of the latest insert
            // on this shared connection.
            return (int)mConnection.LastInsertRowId;
        }

        /// <summary>
        /// 指定されたItemのカラム名からDateTimeをStringに変更
        /// </summary>
        /// <param name="tableName">テーブル名</param>
        /// <param name="insertColumns">コピーするカラム名セット</param>
        /// <param name="createTableSql">テーブル作成SQL</param>
        /// <param name="updateTableSql">テーブル追加作成SQL</param>
        /// <returns>true:エラー false:正常</returns>
        public bool UpdateDateTimeColumn(string tableName, string[] insertColumns, string createTableSql, string updateTableSql)
        {
            // True means an error. Connect stops its table loop on true and then does not record
            // version 3.
            bool result = false;
            try
            {
                // トランザクションを開始する
                BeginTransaction();

                // The statements run in this order inside one transaction: the statement from
                // getCopyTableSQL, createTableSql, updateTableSql when it is not null, the insert
                // built from insertColumns, and then the statement from getDeleteTableSQL.
                string sqlText = "";
                int resultCnt = 0;

                // コマンド作成
                SQLiteCommand command = mConnection.CreateCommand();
                // バックアップテーブル作成
                sqlText = mSqlDictionary.getCopyTableSQL(tableName);
                command.CommandText = sqlText;
                command.Transaction = mTransaction;
                // ExecuteNonQuery reports the number of changed rows. A negative count makes this
                // method skip the remaining statements and roll back.
                resultCnt = command.ExecuteNonQuery();
                if(resultCnt < 0)
                {
                    result = true;
                }

                // テーブル作成
                if(!result)
                {
                    // createTableSql is run as given and must be complete SQL.
                    sqlText = createTableSql;
                    command.CommandText = sqlText;
                    command.Transaction = mTransaction;
                    command.ExecuteNonQuery();
                    if (resultCnt < 0)
                    {
                        result = true;
                    }
                }

                // テーブル追加作成
                if (!result)
                {
                    // A null updateTableSql skips this step, as for the measurer, group, test
                    // course and last-update tables.
                    if (updateTableSql != null)
                    {
                        sqlText = updateTableSql;
                        command.CommandText = sqlText;
                        command.Transaction = mTransaction;
                        command.ExecuteNonQuery();
                        if (resultCnt < 0)
                        {
                            result = true;
                        }
                    }
                }

                // データコピー
                if (!result)
                {
                    // Only the columns listed in insertColumns are passed to getInsertTableSQL.
                    sqlText = mSqlDictionary.getInsertTableSQL(tableName, insertColumns);
                    command.CommandText = sqlText;
                    command.Transaction = mTransaction;
                    command.ExecuteNonQuery();
                    if (resultCnt < 0)
                    {
                        result = true;
                    }
                }

                // バックアップテーブル削除
                if (!result)
                {
                    sqlText = mSqlDictionary.getDeleteTableSQL(tableName);
                    command.CommandText = sqlText;
                    command.Transaction = mTransaction;
                    command.ExecuteNonQuery();
                    if (resultCnt < 0)
                    {
                        result = true;
                    }
                }

                // エラー
                if(result)
                {
                    // This path shows the WD_ERR_18 message and undoes every statement of this
                    // rebuild. Because BeginTransaction reuses an open transaction, it would also
                    // undo a transaction that was already open.
                    Common.ShowError(Common.GetResource("WD_ERR_18"), "");
                    RollbackTransaction();
                }
                else
                {
                    CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                // An exception from any statement ends here. It rolls back and logs without
                // showing the error message.
                result = true;
                RollbackTransaction();
                Common.Log(ex.ToString());
            }
            
            // False only when every statement ran and the commit path was taken.
            return result;
           
        }

        #endregion
    }
}

/*
 * Reads, inserts, updates and deletes rows of the m_group_user table through the shared Database
 * and SqlDictionary, mapping each row to a GroupUser, and also declares small collection, byte,
 * error and number helper types. Every query method names the same five columns in the same order,
 * and each parameter name is "@" plus a column name, so the SQL built by SqlDictionary and the
 * parameter list must agree. Begin and Commit wrap Database transactions, and calls that must
 * succeed or fail together go between them. The helper types keep no state shared between
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace LumitesterSC
{
    /// <summary>
    /// Instances hold no per-call state, so one object can serve any number of queries; connection
    /// and transaction state lives in the shared Database.
    /// </summary>
    class GroupUserDatabase
    {
        private const string TABLE_NAME = "m_group_user";
        private const string COLUMN_LOGIN_USER_SEQ = "login_user_seq";
        private const string COLUMN_USER_SEQ = "user_seq";
        private const string COLUMN_AUTHORITY = "authority";
        private const string COLUMN_USER_NAME = "user_name";
        private const string COLUMN_UPD_DATE = "upd_date";

        /// <summary>
        /// Taken from SqlDictionary.SharedManager in the constructor, so every instance uses the
        /// same SQL builder.
        /// </summary>
        private SqlDictionary mSqlDictionary;
        /// <summary>
        /// Same names and order as the arrays built in the insert, delete and update methods;
        /// GetColumns returns this array itself, so a caller that writes into it changes it for
        /// this instance.
        /// </summary>
        string[] mColumns = new string[]
        {
            COLUMN_LOGIN_USER_SEQ ,
            COLUMN_USER_SEQ,
            COLUMN_AUTHORITY,
            COLUMN_USER_NAME,
            COLUMN_UPD_DATE
        };
        public GroupUserDatabase()
        {
            this.mSqlDictionary = SqlDictionary.SharedManager();
        }
        /// <summary>
        /// Returns whatever CommitTransaction reports; Begin must come first so there is an open
        /// transaction to commit.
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
        /// Builds a SELECT on the table using searchCondition as given, with no parameters bound,
        /// so any values must already be written into the condition text. Each returned row becomes
        /// one GroupUser, and no matching rows give an empty list, not null.
        /// </summary>
        public List<GroupUser> GetDBGroupUser(string searchCondition = null)
        {
            List<GroupUser> res = new List<GroupUser>();
            Database db = Database.SharedManager();
            string selectSql = mSqlDictionary.getSelectSQL(TABLE_NAME, searchCondition, null);
            List<System.Data.SQLite.SQLiteParameter> parameters = new List<System.Data.SQLite.SQLiteParameter>();
            DataTable dtTable = db.Select(selectSql, parameters);
            foreach (System.Data.DataRow dRow in dtTable.Rows)
            {
                GroupUser groupUser = new GroupUser();
                // Integer columns go through UtilParse.TryParseInt on the cell's text form; text
                // columns use ToString, so a database null comes back as an empty string.
                groupUser.LoginUserSeq = UtilParse.TryParseInt(dRow[COLUMN_LOGIN_USER_SEQ].ToString());
                groupUser.UserSeq = UtilParse.TryParseInt(dRow[COLUMN_USER_SEQ].ToString());
                groupUser.AuthorityKbn = UtilParse.TryParseInt(dRow[COLUMN_AUTHORITY].ToString());
                groupUser.UserName = dRow[COLUMN_USER_NAME].ToString();
                groupUser.UpdDate = dRow[COLUMN_UPD_DATE].ToString();

                res.Add(groupUser);
            }
            return res;
        }
        /// <summary>
        /// Inserts one row from insertData, writes the value Database.Insert returns into its
        /// LoginUserSeq, and returns that same object, so the caller sees the change in place.
        /// </summary>
        public GroupUser AddDBGroupUser(GroupUser insertData)
        {
            Database db = Database.SharedManager();
            string[] columns = new string[]
            {
                COLUMN_LOGIN_USER_SEQ,
                COLUMN_USER_SEQ,
                COLUMN_AUTHORITY,
                COLUMN_USER_NAME,
                COLUMN_UPD_DATE
            };
            List<System.Data.SQLite.SQLiteParameter> parameters = new List<System.Data.SQLite.SQLiteParameter>();
            string insertSql = mSqlDictionary.getInsertSQL(TABLE_NAME, columns);
            // index walks columns in step with the Add calls below, so the Adds must keep the
            // array's order; moving one line binds a value to the wrong column name.
            int index = 0;
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], insertData.LoginUserSeq));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], insertData.UserSeq));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], insertData.AuthorityKbn));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], insertData.UserName));
            // upd_date is always the current UTC time as text, never insertData.UpdDate, and the
            // returned object's UpdDate is left as it was.
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], UtilDate.GetGregorianUtcNowString()));
            insertData.LoginUserSeq = db.Insert(insertSql, parameters);
            return insertData;
        }

        /// <summary>
        /// Passes a null condition to getDeleteSQL, binds five null-valued parameters named after
        /// the columns, and returns true whenever Execute returns without throwing.
        /// </summary>
        public bool DeleteDBGroupUsers()
        {
            Database db = Database.SharedManager();
            string[] columns = new string[]
            {
                COLUMN_LOGIN_USER_SEQ,
                COLUMN_USER_SEQ,
                COLUMN_AUTHORITY,
                COLUMN_USER_NAME,
                COLUMN_UPD_DATE
            };
            List<System.Data.SQLite.SQLiteParameter> parameters = new List<System.Data.SQLite.SQLiteParameter>();
            string deleteSql = mSqlDictionary.getDeleteSQL(TABLE_NAME, null);
            int index = 0;
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], (object)null));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], (object)null));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], (object)null));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], (object)null));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], (object)null));
            db.Execute(deleteSql, parameters);
            return true;
        }

        /// <summary>
        /// Rewrites all five columns of the row whose login_user_seq equals group.LoginUserSeq;
        /// login_user_seq is set to the value it is matched on, so the key stays the same. Returns
        /// the argument itself.
        /// </summary>
        public GroupUser UpdateDBGROUP(GroupUser group)
        {
            Database db = Database.SharedManager();
            // The match condition is built as text from group.LoginUserSeq and handed to
            // getUpdateSQL, apart from the parameter list.
            string updateCond = SearchCondition.Equal(COLUMN_LOGIN_USER_SEQ, group.LoginUserSeq);
            string[] columns = new string[]
            {
                COLUMN_LOGIN_USER_SEQ,
                COLUMN_USER_SEQ,
                COLUMN_AUTHORITY,
                COLUMN_USER_NAME,
                COLUMN_UPD_DATE
            };
            string updateSql = mSqlDictionary.getUpdateSQL(TABLE_NAME, columns, updateCond);
            List<System.Data.SQLite.SQLiteParameter> parameters = new List<System.Data.SQLite.SQLiteParameter>();
            int index = 0;
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], group.LoginUserSeq));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], group.UserSeq));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], group.AuthorityKbn));
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], group.UserName));
            // As in the insert, upd_date is stamped with the current UTC time, and group.UpdDate
            // is neither read nor updated.
            parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + columns[index++], UtilDate.GetGregorianUtcNowString()));
            db.Execute(updateSql, parameters);
            return group;
        }

        public string[] GetColumns()
        {
            return this.mColumns;
        }
    }
    /// <summary>
    /// Typed view over ArrayList: the indexer casts each stored object to T, so an element of
    /// another type added through the untyped ArrayList members throws InvalidCastException when
    /// read here.
    /// </summary>
    public class NSArray<T> : System.Collections.ArrayList
    {
        public T this[int index]
        {
            get { return (T)(base[index]); }
            set { base[index] = value; }
        }
        /// <summary>
        /// Shallow copy: a new list holding the same element references in the same order.
        /// </summary>
        public NSArray<T> copy()
        {
            NSArray<T> cp = new NSArray<T>();
            for (int i = 0; i < this.Count; i++)
            {
                cp.Add(this[i]);
            }
            return cp;
        }
        /// <summary>
        /// Same shallow copy as copy, but into an NSMutableArray.
        /// </summary>
        public NSMutableArray<T> mutableCopy()
        {
            NSMutableArray<T> cp = new NSMutableArray<T>();
            for (int i = 0; i < this.Count; i++)
            {
                cp.Add(this[i]);
            }
            return cp;
        }
        public int count
        {
            get { return this.Count; }
        }

        public void addObject(T a)
        {
            this.Add(a);
        }
        /// <summary>
        /// ArrayList.Remove drops only the first element equal to a and does nothing when none
        /// matches.
        /// </summary>
        public void removeObject(T a)
        {
            this.Remove(a);
        }
        public void removeAllObjects()
        {
            this.Clear();
        }

        /// <summary>
        /// Index checks come from the indexer: outside 0 to count - 1 it throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T objectAtIndex(int a)
        {
            return this[a];
        }
    }

    /// <summary>
    /// Owns a byte array and exposes it by index, as hex text or as ASCII text; bytes() and the
    /// public data field hand out the array itself, so writes through them change this instance.
    /// </summary>
    public class NSData {
        public byte[] data;

        public byte this[int x] {
            get {
                return data[x];
            }
        }
        public byte[] bytes() {
            return data;
        }
        public int Length {
            get {
                return data.Length;
            }
        }
        /// <summary>
        /// Returns this same instance, not a new array, so a change to data shows through every
        /// copy.
        /// </summary>
        public NSData copy {
            get {
                return this;
            }
        }

        public NSData(byte[] data, int len)
            : this(data, 0, len) {
        }
        /// <summary>
        /// Copies len bytes starting at org[offset] into a new array: for org {1, 2, 3, 4}, offset
        /// 1 and len 2, data becomes {2, 3}. If offset + len runs past the end of org, it throws
        /// IndexOutOfRangeException.
        /// </summary>
        public NSData(byte[] org, int offset, int len) {
            data = new byte[len];
            for (int i = 0; i < len; i++) {
                data[i] = org[i + offset];
            }
        }
        /// <summary>
        /// BitConverter.ToString writes each byte as two uppercase hex digits joined by hyphens,
        /// the format encode reads back.
        /// </summary>
        public string description() {
            return BitConverter.ToString(data);
        }
        public static NSData dataWithBytes(byte[] data, int len) {
            return new NSData(data, len);
        }
        public static NSData dataWithBytes(byte[] data, int offset, int len) {
            return new NSData(data, offset, len);
        }

        /// <summary>
        /// ASCII decoding turns any byte above 127 into a question mark.
        /// </summary>
        public override string ToString() {
            return System.Text.Encoding.ASCII.GetString(data);
        }
        public static NSData dataWithBytes(byte[] p) {
            return dataWithBytes(p, p.Length);
        }

        // Format 02-0D-DE-AD
        public static NSData encode(string str) {
            // Text with no hyphen gives empty data, unless it is a single byte such as "0A",
            // which decode writes with no hyphen. A part that is not hex, or is above FF, throws.
            if (str.Contains("-") || str.Length == 2) {
                String[] didList = str.Split(new Char[] { '-' });
                byte[] barray = new byte[didList.Length];
                for (int i = 0; i < didList.Length; i++) {
                    barray[i] = Convert.ToByte(didList[i], 16);
                }
                return dataWithBytes(barray);
            }
            return dataWithBytes(new byte[0]);
        }
        /// <summary>
        /// Gives the same text as description, and encode of this text rebuilds equal bytes for any
        /// data, empty included.
        /// </summary>
        public string decode() {
            return BitConverter.ToString(data);
        }
        
    }
    public class NSDictionary : System.Collections.Generic.HashSet<int> {
    }

    public class NSError {
        public String str { get; private set; }
        public int no { get; private set; }

        /// <summary>
        /// Stores str and no and returns this, so the call can follow a constructor; dic is not
        /// used.
        /// </summary>
        public NSError initWithDomain(String str, int no, NSDictionary dic) {
            this.str = str;
            this.no = no;
            return this;
        }
        public String description() {
            return "str = " + this.str + ", no = " + this.no;
        }
        public override string ToString() {
            return description();
        }

    }

    public class NSInteger {
    }

    public class NSMutableArray<T> : NSArray<T> {
        public NSMutableArray<T> init() {
            return this;
        }
    }
    public class NSMutableDictionary<K,V> : System.Collections.Generic.Dictionary<K,V> {

        public NSMutableDictionary<K, V> init() {
            return this;
        }

        /// <summary>
        /// Hides the Dictionary indexer: reading a missing key gives default(V), such as 0 for int
        /// or null for a class, instead of throwing. Code that reaches the base Dictionary indexer
        /// directly still throws KeyNotFoundException.
        /// </summary>
        public new V this[K k] {
            get {
                try {
                    return base[k];
                } catch (KeyNotFoundException) {
                    return default(V);
                }
            }
            set {
                base[k] = value;
            }
        }
        /// <summary>
        /// The value comes first and the key second; an existing key is overwritten.
        /// </summary>
        public void setObject(V value, K key) {
            this[key] = value;
        }
    }
    public class NSNumber {
        private Int64 data;
        public NSNumber(Int64 data) {
            this.data = data;
        }
        /// <summary>
        /// Returns the text True or False, not a number.
        /// </summary>
        public static String numberWithBool(bool a) {
            return a.ToString();
        }
        /// <summary>
        /// Unchecked cast: a negative int wraps, so -1 gives 4294967295.
        /// </summary>
        public static uint numberWithUnsignedChar(int a) {
            return (uint)a;
        }
        public static uint numberWithUnsignedInt(uint a) {
            return (uint)a;
        }
        /// <summary>
        /// Both accessors keep only the low 32 bits, so a stored 0x100000005 gives 5; longValue
        /// also reads bit 31 as the sign.
        /// </summary>
        public uint unsignedLongValue() {
            return (uint)data;
        }
        public int longValue() {
            return (int)data;
        }
        public static NSNumber numberWithUnsignedLong(Int64 p) {
            return new NSNumber(p);
        }

        internal static NSNumber numberWithUnsignedShort(ushort p) {
            return new NSNumber(p);
        }
    }
}

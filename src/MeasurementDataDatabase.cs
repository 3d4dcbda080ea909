/*
 * Maps MeasurementData objects to and from rows of the t_measure_data table through the shared
 * Database singleton, with the SQL text built by the shared SqlDictionary. Reads turn each
 * returned DataRow into a MeasurementData by column name and parse numeric columns through
 * UtilParse. Inserts and updates bind one named parameter per column by walking a column array
 * with a running index, so the order of the array and the order of the Add calls must agree.
 * Delete first reads the rows matching its condition, then runs the delete statement once per row.
 * Begin and Commit only forward to the shared Database transaction, so a caller that wants several
 * writes in one transaction calls Begin, then the writes, then Commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Windows.Controls;

namespace LumitesterSC
{
    /// <summary>
    /// The only per-instance state is the cached SqlDictionary and the two column arrays; every
    /// method fetches Database.SharedManager() itself, so all instances work through the same
    /// shared Database object and its transaction.
    /// </summary>
    class MeasurementDataDatabase
    {

        // *********************************************************
        // テーブル名
        // *********************************************************
        private const string TABLE_NAME = "t_measure_data";

        // *********************************************************
        // カラム名
        // *********************************************************
        private const string COLUMN_ROWID = "rowid";
        /// <summary>
        /// Each constant below must match the table's column name exactly, because it is used both
        /// as the DataRow key when reading and, with an @ prefix, as the parameter name when
        /// writing; rowid just above is only read, never written, since SQLite assigns it on
        /// insert.
        /// </summary>
        private const string COLUMN_SERVER_ID = "server_id";
        private const string COLUMN_USER_SEQ = "user_seq";
        private const string COLUMN_MEASURE_DATE = "measure_date";
        private const string COLUMN_MEASURE_SET = "measure_set";
        private const string COLUMN_MEASURE_POINT = "measure_point";
        private const string COLUMN_VALUE = "value";
        private const string COLUMN_PHOTO = "photo";
        private const string COLUMN_RESULT = "result";
        private const string COLUMN_REF_VALUE1 = "ref_value1";
        private const string COLUMN_REF_VALUE2 = "ref_value2";
        private const string COLUMN_MEASURER = "measurer";
        private const string COLUMN_BIKO = "biko";
        private const string COLUMN_SERIAL_NO = "serial_no";
        private const string COLUMN_STATE_FLG = "state_flg";
        private const string COLUMN_TEMPERATURE = "temperature";
        private const string COLUMN_ZERO_CALIBRATION_VALUE = "zero_calibration_value";
        private const string COLUMN_SPAN_CALIBRATION_VALUE = "span_calibration_value";
        private const string COLUMN_DATA_SAVE_NUM = "data_save_num";
        private const string COLUMN_MAIN_FW_VER = "main_fw_ver";
        private const string COLUMN_BLE_FW_VER = "ble_fw_ver";
        private const string COLUMN_PARAMETER_VER = "parameter_ver";
        private const string COLUMN_INSERT_DATE = "insert_date";
        /// <summary>
        /// The constant's name says date but its value is the os_ver column, and every use in this
        /// class pairs it with the OsVer property.
        /// </summary>
        private const string COLUMN_OS_DATE = "os_ver";
        private const string COLUMN_DEVICE_NAME = "device_name";
        private const string COLUMN_IMEI = "imei";
        private const string COLUMN_APP_VER = "app_ver";
        private const string COLUMN_MEASURE_MODE = "measure_mode";
        private const string COLUMN_DEL_FLG = "del_flg";
        private const string COLUMN_UPD_DATE = "upd_date";
        /// <summary>
        /// The string must stay exactly as the table spells the column; in every write list this
        /// column sits between serial_no and state_flg rather than in declaration order.
        /// </summary>
        private const string COLUMN_TIMEZONE_FIELD = "measure_time_zone_filed";
        /// <summary>
        /// sub_information is the last entry of the write lists and the only column missing from
        /// mColumns_ver3.
        /// </summary>
        private const string COLUMN_SUB_INFORMATION = "sub_information";
        

        // *********************************************************
        // フィールド
        // *********************************************************
        private SqlDictionary mSqlDictionary;
        /// <summary>
        /// Lists the 38 writable columns, in the same order as the insert and update lists, with
        /// rowid left out and measure_no through state_flg2 written as literals instead of
        /// constants; GetColumns returns this array itself.
        /// </summary>
        private string[] mColumns = new string[] { COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_MEASURE_DATE, COLUMN_MEASURE_SET, COLUMN_MEASURE_POINT, COLUMN_VALUE, COLUMN_PHOTO,
            COLUMN_RESULT,COLUMN_REF_VALUE1,COLUMN_REF_VALUE2,COLUMN_MEASURER,COLUMN_BIKO,COLUMN_SERIAL_NO, COLUMN_TIMEZONE_FIELD, COLUMN_STATE_FLG,
            COLUMN_TEMPERATURE,COLUMN_ZERO_CALIBRATION_VALUE,COLUMN_SPAN_CALIBRATION_VALUE,COLUMN_DATA_SAVE_NUM,
            COLUMN_MAIN_FW_VER,COLUMN_BLE_FW_VER,COLUMN_PARAMETER_VER,COLUMN_INSERT_DATE,COLUMN_OS_DATE,COLUMN_DEVICE_NAME,
            COLUMN_IMEI,COLUMN_APP_VER,COLUMN_MEASURE_MODE, COLUMN_DEL_FLG, COLUMN_UPD_DATE,
            "measure_no","point_id","course_seq","step_no","point_row_id","course_name","state_flg2", COLUMN_SUB_INFORMATION,
        };

        /// <summary>
        /// This is mColumns without the final sub_information entry, 37 names in all, so any column
        /// added to mColumns has to be added here separately if it belongs in this list too.
        /// </summary>
        private string[] mColumns_ver3 = new string[] { COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_MEASURE_DATE, COLUMN_MEASURE_SET, COLUMN_MEASURE_POINT, COLUMN_VALUE, COLUMN_PHOTO,
            COLUMN_RESULT,COLUMN_REF_VALUE1,COLUMN_REF_VALUE2,COLUMN_MEASURER,COLUMN_BIKO,COLUMN_SERIAL_NO, COLUMN_TIMEZONE_FIELD, COLUMN_STATE_FLG,
            COLUMN_TEMPERATURE,COLUMN_ZERO_CALIBRATION_VALUE,COLUMN_SPAN_CALIBRATION_VALUE,COLUMN_DATA_SAVE_NUM,
            COLUMN_MAIN_FW_VER,COLUMN_BLE_FW_VER,COLUMN_PARAMETER_VER,COLUMN_INSERT_DATE,COLUMN_OS_DATE,COLUMN_DEVICE_NAME,
            COLUMN_IMEI,COLUMN_APP_VER,COLUMN_MEASURE_MODE, COLUMN_DEL_FLG, COLUMN_UPD_DATE,
            "measure_no","point_id","course_seq","step_no","point_row_id","course_name","state_flg2",
        };

        // *********************************************************
        // メソッド //初期化
        // *********************************************************
        public MeasurementDataDatabase()
        {
            // The SqlDictionary is cached once here, while Database is fetched fresh inside each
            // method.
            mSqlDictionary = SqlDictionary.SharedManager();
        }

        // *********************************************************
        // コミットし、トランザクション終了
        // *********************************************************
        public bool Commit()
        {
            // Hands back the result of CommitTransaction unchanged; the if only spells it out as
            // an explicit true or false.
            if (Database.SharedManager().CommitTransaction()) {  return true; }
            return false;
        }

        // *********************************************************
        // トランザクション開始
        // *********************************************************
        public void Begin()
        {
            // Nothing in this class tracks whether a transaction is already open, so pairing Begin
            // with Commit is up to the caller.
            Database.SharedManager().BeginTransaction();
        }

        //***********************************************************/
        // データベースからデータ取得
        //***********************************************************/
        public List<MeasurementData> GetDBMeasurementData(String sortDescriptor = null, String searchCondition = null)
        {
            // An empty list, not null, is what the caller gets when no row matches.
            List<MeasurementData> ret = new List<MeasurementData>();
            Database db = Database.SharedManager();
           
            // searchCondition and sortDescriptor end up in the SQL text itself, since no
            // parameters are bound, so they must be complete SQL fragments such as those built by
            // SearchCondition.Equal; null for either is passed straight through to getSelectSQL.
            string query = mSqlDictionary.getSelectSQL(TABLE_NAME, searchCondition, sortDescriptor);

            // Stays empty: the select binds no parameters, and the list exists only because Select
            // takes one.
            List<SQLiteParameter> parms = new List<SQLiteParameter>();
     
            // データベースに保存されている情報を取得
            foreach (DataRow row in db.Select(query, parms).Rows)
            {
                // Every column is looked up by name, so the select must return rowid plus each
                // column read below; DataRow throws ArgumentException for a name missing from the
                // result. Each value goes through ToString first, so a database NULL arrives as an
                // empty string before parsing.
                MeasurementData data = new MeasurementData();
                // RowID comes from SQLite's implicit rowid and is the key UpdateDBMeasurementData
                // later uses in its WHERE condition.
                data.RowID = UtilParse.TryParseInt(row[COLUMN_ROWID].ToString());
                data.ServerID = UtilParse.TryParseInt(row[COLUMN_SERVER_ID].ToString());
                data.UserSeq = UtilParse.TryParseInt(row[COLUMN_USER_SEQ].ToString());
                // Date columns are kept as their stored strings with no parsing, so their format
                // is whatever was written, for upd_date often the UTC string from
                // GetGregorianUtcNowString.
                data.MeasureDate = row[COLUMN_MEASURE_DATE].ToString();
                data.Set = row[COLUMN_MEASURE_SET].ToString();
                data.Point = row[COLUMN_MEASURE_POINT].ToString();
                // Value, both reference values, Temperature and SpanCalibrationValue are parsed as
                // float from the text form of what SQLite returned.
                data.Value = UtilParse.TryParseFloat(row[COLUMN_VALUE].ToString());
                data.Photo = row[COLUMN_PHOTO].ToString();
                data.Result = row[COLUMN_RESULT].ToString();
                data.RefValue1 = UtilParse.TryParseFloat(row[COLUMN_REF_VALUE1].ToString());
                data.RefValue2 = UtilParse.TryParseFloat(row[COLUMN_REF_VALUE2].ToString());
                data.Measurer = row[COLUMN_MEASURER].ToString();
                data.Biko = row[COLUMN_BIKO].ToString();
                data.SerialNo = row[COLUMN_SERIAL_NO].ToString();
                data.StateFlg = UtilParse.TryParseInt(row[COLUMN_STATE_FLG].ToString());
                data.Temperature = UtilParse.TryParseFloat(row[COLUMN_TEMPERATURE].ToString());
                data.MeasureTimeZoneFiled = row[COLUMN_TIMEZONE_FIELD].ToString();
                // ZeroCalibrationValue is parsed as unsigned, while SpanCalibrationValue just
                // below is parsed as float; measure_no is also parsed as unsigned.
                data.ZeroCalibrationValue = UtilParse.TryParseUInt(row[COLUMN_ZERO_CALIBRATION_VALUE].ToString());
                data.SpanCalibrationValue = UtilParse.TryParseFloat(row[COLUMN_SPAN_CALIBRATION_VALUE].ToString());
                data.DataSaveNum = UtilParse.TryParseInt(row[COLUMN_DATA_SAVE_NUM].ToString());
                data.MainFwVer = row[COLUMN_MAIN_FW_VER].ToString();
                data.BleFwVer = row[COLUMN_BLE_FW_VER].ToString();
                data.ParameterVer = UtilParse.TryParseInt(row[COLUMN_PARAMETER_VER].ToString());
                data.InsertDate = row[COLUMN_INSERT_DATE].ToString();
                data.OsVer = row[COLUMN_OS_DATE].ToString();
                data.DeviceName = row[COLUMN_DEVICE_NAME].ToString();
                data.Imei = row[COLUMN_IMEI].ToString();
                data.MeasureMode = UtilParse.TryParseInt(row[COLUMN_MEASURE_MODE].ToString());
                data.AppVer = row[COLUMN_APP_VER].ToString();
                data.DeleteFlg = UtilParse.TryParseInt(row[COLUMN_DEL_FLG].ToString());
                data.UpdateDate = row[COLUMN_UPD_DATE].ToString();
                // These names are literals here and in every column list, so renaming one means
                // changing each copy by hand.
                data.MeasureNo = UtilParse.TryParseUInt(row["measure_no"].ToString());
                data.PointID = UtilParse.TryParseInt(row["point_id"].ToString());
                data.CourseSeq = UtilParse.TryParseInt(row["course_seq"].ToString());
                data.StepNo = UtilParse.TryParseInt(row["step_no"].ToString());
                data.PointRowID = UtilParse.TryParseInt(row["point_row_id"].ToString());
                data.CourseName = row["course_name"].ToString();
                data.StateFlag2 = UtilParse.TryParseInt(row["state_flg2"].ToString());
                data.SubInformation = row[COLUMN_SUB_INFORMATION].ToString();
                ret.Add(data);
            }
            
            return ret;
        }


        //***********************************************************/
        // データベースにデータ保存
        //***********************************************************/
        public MeasurementData AddDBMeasurementData(MeasurementData measurementData)
        {
            Database db = Database.SharedManager();

            // This array sets both the column list handed to getInsertSQL and, through idx, the
            // name of each parameter, so the Add calls below must follow it one to one; it matches
            // mColumns entry for entry.
            string[] updateColumns = { 
                COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_MEASURE_DATE, COLUMN_MEASURE_SET, COLUMN_MEASURE_POINT, COLUMN_VALUE ,COLUMN_PHOTO,
                COLUMN_RESULT,COLUMN_REF_VALUE1,COLUMN_REF_VALUE2,COLUMN_MEASURER,COLUMN_BIKO,COLUMN_SERIAL_NO, COLUMN_TIMEZONE_FIELD,COLUMN_STATE_FLG,
                COLUMN_TEMPERATURE,COLUMN_ZERO_CALIBRATION_VALUE,COLUMN_SPAN_CALIBRATION_VALUE,COLUMN_DATA_SAVE_NUM,
                COLUMN_MAIN_FW_VER,COLUMN_BLE_FW_VER,COLUMN_PARAMETER_VER,COLUMN_INSERT_DATE,COLUMN_OS_DATE,COLUMN_DEVICE_NAME,
                COLUMN_IMEI,COLUMN_APP_VER,COLUMN_MEASURE_MODE, COLUMN_DEL_FLG, COLUMN_UPD_DATE,
                "measure_no","point_id","course_seq","step_no","point_row_id","course_name","state_flg2", COLUMN_SUB_INFORMATION,
            };                                                           

            // The parameters are named with @ plus each name from this same array, so the
            // statement and the bindings take their names from a single source.
            string query = mSqlDictionary.getInsertSQL(TABLE_NAME, updateColumns);

            List<SQLiteParameter> parms = new List<SQLiteParameter>();
            // idx walks updateColumns and ends at 38, the array's length. Inserting a column into
            // the middle of the array without a matching Add shifts each later value onto the next
            // column's name; an Add beyond the 38 entries throws IndexOutOfRangeException.
            int idx = 0;

            // For example, this first call binds @server_id to ServerID and leaves idx at 1, so
            // the next call binds @user_seq.
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.ServerID));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.UserSeq));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureDate));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Set));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Point));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Value));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Photo));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Result));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.RefValue1));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.RefValue2));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Measurer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Biko));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.SerialNo));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureTimeZoneFiled));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.StateFlg));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Temperature));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.ZeroCalibrationValue));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.SpanCalibrationValue));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.DataSaveNum));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MainFwVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.BleFwVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.ParameterVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.InsertDate));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.OsVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.DeviceName));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Imei));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.AppVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureMode));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.DeleteFlg));
            // When UtilDate judges UpdateDate to be the initial date-time value, the current UTC
            // time string is stored instead. Either branch uses exactly one idx slot, keeping the
            // upd_date position, and the substituted time is not written back into
            // measurementData.
            if(UtilDate.IsInitialDateTime(measurementData.UpdateDate))
            {
                parms.Add(new SQLiteParameter("@" + updateColumns[idx++],UtilDate.GetGregorianUtcNowString()));
            }
            else
            {
                parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.UpdateDate));
            }
            // measure_no binds the unsigned MeasureNo, matching how GetDBMeasurementData parses it
            // back.
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureNo));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.PointID));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.CourseSeq));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.StepNo));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.PointRowID));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.CourseName));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.StateFlag2));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.SubInformation));

            // Whatever db.Insert returns is stored as RowID, and the same object rather than a
            // copy is returned, so the caller's instance now carries that value.
            measurementData.RowID = db.Insert(query, parms);
            return measurementData;
        }


        //***********************************************************/
        // データベースの情報を更新する(measurementDataで1件のデータを更新)
        //***********************************************************/
        public MeasurementData UpdateDBMeasurementData(MeasurementData measurementData)
        {
            Database db = Database.SharedManager();

            // The row is located by rowid alone, so RowID must hold the value from an earlier read
            // or insert.
            string condition = SearchCondition.Equal(COLUMN_ROWID, measurementData.RowID);
            // Same 38 columns in the same order as the insert list; rowid is not among them, so
            // the update never rewrites a row's id.
            string[] updateColumns = { 
                COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_MEASURE_DATE, COLUMN_MEASURE_SET, COLUMN_MEASURE_POINT, COLUMN_VALUE ,COLUMN_PHOTO,
                COLUMN_RESULT,COLUMN_REF_VALUE1,COLUMN_REF_VALUE2,COLUMN_MEASURER,COLUMN_BIKO,COLUMN_SERIAL_NO, COLUMN_TIMEZONE_FIELD,COLUMN_STATE_FLG,
                COLUMN_TEMPERATURE,COLUMN_ZERO_CALIBRATION_VALUE,COLUMN_SPAN_CALIBRATION_VALUE,COLUMN_DATA_SAVE_NUM,
                COLUMN_MAIN_FW_VER,COLUMN_BLE_FW_VER,COLUMN_PARAMETER_VER,COLUMN_INSERT_DATE,COLUMN_OS_DATE,COLUMN_DEVICE_NAME,
                COLUMN_IMEI,COLUMN_APP_VER,COLUMN_MEASURE_MODE, COLUMN_DEL_FLG, COLUMN_UPD_DATE,
                "measure_no","point_id","course_seq","step_no","point_row_id","course_name","state_flg2", COLUMN_SUB_INFORMATION,
            };

            // getUpdateSQL gets the same column array plus the rowid condition, and the @-named
            // parameters below must line up with those columns position by position.
            string query = mSqlDictionary.getUpdateSQL(TABLE_NAME, updateColumns, condition);

            List<SQLiteParameter> parms = new List<SQLiteParameter>();
            int idx = 0;

            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.ServerID));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.UserSeq));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureDate));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Set));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Point));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Value));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Photo));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Result));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.RefValue1));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.RefValue2));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Measurer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Biko));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.SerialNo));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureTimeZoneFiled));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.StateFlg));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Temperature));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.ZeroCalibrationValue));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.SpanCalibrationValue));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.DataSaveNum));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MainFwVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.BleFwVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.ParameterVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.InsertDate));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.OsVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.DeviceName));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Imei));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.AppVer));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureMode));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.DeleteFlg));
            // Same rule as the insert: an initial UpdateDate is replaced by the current UTC time
            // in the statement only, and the object keeps its original value.
            if (UtilDate.IsInitialDateTime(measurementData.UpdateDate))
            {
                parms.Add(new SQLiteParameter("@" + updateColumns[idx++], UtilDate.GetGregorianUtcNowString()));
            }
            else
            {
                parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.UpdateDate));
            }
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureNo));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.PointID));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.CourseSeq));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.StepNo));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.PointRowID));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.CourseName));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.StateFlag2));
            parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.SubInformation));

            // The result of Execute is discarded; the method returns the argument as given, with
            // RowID and UpdateDate unchanged.
            db.Execute(query, parms);
   
            return measurementData;
        }


        //***********************************************************/
        // データベースの情報を消す
        //***********************************************************/
        public bool DeleteDBMeasurementData(string condition)
        {
            // Every step, including the read, runs inside the try, so an exception from fetching,
            // building or executing is logged and reported as false instead of being thrown.
            try
            {
                Database db = Database.SharedManager();
                // The matching rows are read first, with the same condition string that is later
                // passed to getDeleteSQL; if none match, the loop never runs and the method
                // returns true without executing any statement.
                List<MeasurementData> measurementDataList = GetDBMeasurementData(null, condition);

                // Unlike the insert and update lists, this one starts with rowid and holds 39
                // names, so each row's RowID is bound as @rowid ahead of the other values.
                string[] updateColumns = { 
                                        COLUMN_ROWID,COLUMN_SERVER_ID, COLUMN_USER_SEQ, COLUMN_MEASURE_DATE, COLUMN_MEASURE_SET, COLUMN_MEASURE_POINT, COLUMN_VALUE ,COLUMN_PHOTO,
                                        COLUMN_RESULT,COLUMN_REF_VALUE1,COLUMN_REF_VALUE2,COLUMN_MEASURER,COLUMN_BIKO,COLUMN_SERIAL_NO, COLUMN_TIMEZONE_FIELD,COLUMN_STATE_FLG,
                                        COLUMN_TEMPERATURE,COLUMN_ZERO_CALIBRATION_VALUE,COLUMN_SPAN_CALIBRATION_VALUE,COLUMN_DATA_SAVE_NUM,
                                        COLUMN_MAIN_FW_VER,COLUMN_BLE_FW_VER,COLUMN_PARAMETER_VER,COLUMN_INSERT_DATE,COLUMN_OS_DATE,COLUMN_DEVICE_NAME,
                                        COLUMN_IMEI,COLUMN_APP_VER,COLUMN_MEASURE_MODE, COLUMN_DEL_FLG, COLUMN_UPD_DATE,
                                        "measure_no","point_id","course_seq","step_no","point_row_id","course_name","state_flg2",COLUMN_SUB_INFORMATION,
                };

                // The delete statement is built once from condition and reused unchanged for every
                // row; only the bound parameters differ between iterations.
                string query = mSqlDictionary.getDeleteSQL(TABLE_NAME, condition);

                // There is one Execute per fetched row: with three matching rows, the same
                // statement runs three times, each time with that row's 39 values bound.
                foreach (var measurementData in measurementDataList)
                {
                    List<SQLiteParameter> parms = new List<SQLiteParameter>();
                    int idx = 0;

                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.RowID));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.ServerID));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.UserSeq));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureDate));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Set));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Point));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Value));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Photo));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Result));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.RefValue1));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.RefValue2));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Measurer));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Biko));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.SerialNo));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureTimeZoneFiled));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.StateFlg));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Temperature));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.ZeroCalibrationValue));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.SpanCalibrationValue));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.DataSaveNum));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MainFwVer));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.BleFwVer));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.ParameterVer));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.InsertDate));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.OsVer));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.DeviceName));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.Imei));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.AppVer));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureMode));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.DeleteFlg));
                    // Here upd_date is always bound to the current UTC time, without the
                    // IsInitialDateTime check that the insert and update apply.
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], UtilDate.GetGregorianUtcNowString()));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.MeasureNo));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.PointID));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.CourseSeq));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.StepNo));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.PointRowID));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.CourseName));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.StateFlag2));
                    parms.Add(new SQLiteParameter("@" + updateColumns[idx++], measurementData.SubInformation));

                    db.Execute(query, parms);
                }  

                // True means the read and every Execute finished without throwing; it does not
                // report how many rows were removed.
                return true;
            
            }
            catch (Exception e)
            {
                // Exception.ToString includes the message and stack trace, so the full text goes
                // to Common.Log.
                Common.Log(e.ToString());
                return false;
            }


        }

        //***********************************************************/
        // カラム名の取得
        //***********************************************************/
        public string[] GetColumns()
        {
            // Returns the field itself rather than a copy, so a caller that changes an element
            // changes it for every later caller.
            return mColumns;
        }
        public string[] GetColumnsVer3()
        {
            // Returns the 37-name list without sub_information, again as the shared array itself.
            return mColumns_ver3;
        }
    }

}

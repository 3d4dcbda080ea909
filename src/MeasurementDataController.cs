/*
 * Moves measurement data between the local database manager and server synchronization, and writes
 * exports to the user's Personal folder. Each Synchronize method picks a bitmask of tables for
 * ServerDataSynchronize and registers this object as its delegate. The result comes back through
 * OnDatabaseSynchronizeFinished, which turns error codes into messages before passing them on to
 * Delegate. Offline or guest sessions skip the server and report success at once. Save, add and
 * query calls go straight to MeasurementDataDatabaseManager, and the remeasure helpers change one
 * bit of StateFlag2.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace LumitesterSC
{
    class MeasurementDataController
        : ServerDataSynchronize.ServerDataSyncDelegate
    {
        private MeasurementDataDatabaseManager mMeasurementDataDBManager;
        private ServerDataSynchronize mServerDataSync;
        /// <summary>
        /// Bit value 8 inside StateFlag2; the helpers below leave the other bits alone.
        /// </summary>
        private const byte REMEASURE_FLAG = 0x08;
        /// <summary>
        /// Receives every sync outcome. It must be set before any Synchronize call, because the
        /// offline and guest path calls it without the null check used in
        /// OnDatabaseSynchronizeFinished.
        /// </summary>
        public MeasurementDataControllerDelegate Delegate
           = null;
        public interface MeasurementDataControllerDelegate
        {
            void OnDatabaseSynchronizeFinished(bool result, String errorMessage);
        }
        public MeasurementDataController()
        {
            this.mMeasurementDataDBManager = new MeasurementDataDatabaseManager();
            this.mServerDataSync = new ServerDataSynchronize();
        }
        /// <summary>
        /// Requests the widest sync: the eight table flags are OR-ed and cast to byte for one
        /// SyncRequest.
        /// </summary>
        public void SynchronizeDBRequest()
        {
            if (UtilNetwork.IsNetworkConnected() == false || AppPreferences.IsGuestUser() == true) {
                Delegate.OnDatabaseSynchronizeFinished(true, "");
                return;
            }
            // Set on every request so the server's reply reaches OnDatabaseSynchronizeFinished in
            // this class.
            mServerDataSync.Delegate = this;
            mServerDataSync.SyncRequest((byte)(
                  mServerDataSync.DB_USER
                | mServerDataSync.DB_GROUP_USER
                | mServerDataSync.DB_MEASURER
                | mServerDataSync.DB_MEASUREMENT_POINT
                | mServerDataSync.DB_MEASUREMENT_DATA
                | mServerDataSync.DB_NOTICE
                | mServerDataSync.DB_TEST_COURSE
                | mServerDataSync.DB_TAG
                ));
        }
        /// <summary>
        /// Limited to measurement points and measurement data; SynchronizeDeviceSync and
        /// SynchronizeMeasurementDataDetail request the same two tables.
        /// </summary>
        public void SynchronizeMeasurementResult()
        {
            if (UtilNetwork.IsNetworkConnected() == false || AppPreferences.IsGuestUser() == true) {
                Delegate.OnDatabaseSynchronizeFinished(true, "");
                return;
            }
            mServerDataSync.Delegate = this;
            mServerDataSync.SyncRequest((byte)(
                mServerDataSync.DB_MEASUREMENT_POINT |
                mServerDataSync.DB_MEASUREMENT_DATA
                ));
        }
        public void SynchronizeDeviceSync() {
            if (UtilNetwork.IsNetworkConnected() == false || AppPreferences.IsGuestUser() == true) {
                Delegate.OnDatabaseSynchronizeFinished(true, "");
                return;
            }
            mServerDataSync.Delegate = this;
            mServerDataSync.SyncRequest((byte)(
                mServerDataSync.DB_MEASUREMENT_POINT
                | mServerDataSync.DB_MEASUREMENT_DATA
                ));
        }
        public void SynchronizeMeasurementDataDetail()
        {
            if (UtilNetwork.IsNetworkConnected() == false || AppPreferences.IsGuestUser() == true) {
                Delegate.OnDatabaseSynchronizeFinished(true, "");
                return;
            }
            mServerDataSync.Delegate = this;
            mServerDataSync.SyncRequest((byte)(
                mServerDataSync.DB_MEASUREMENT_POINT
                | mServerDataSync.DB_MEASUREMENT_DATA
                ));
        }
        public bool SaveMeasurementData(List<MeasurementData> dataList)
        {
            bool result = mMeasurementDataDBManager.SaveInputMeasurementDataList(dataList);
            return result;
        }
        public MeasurementData AddMeasurementData(MeasurementData insertData)
        {
            return mMeasurementDataDBManager.AddMeasurementData(insertData);
        }
        public List<MeasurementData> GetMeasurementData(String sortDescriptor = null
                , String searchCondition = null)
        {
            return mMeasurementDataDBManager.GetMeasurementData(sortDescriptor, searchCondition);
        }
        /// <summary>
        /// Finds the logged-in user's rows that are not deleted (del_flg 0) and whose measure point
        /// is null or empty, ordered by measure_date.
        /// </summary>
        public List<MeasurementData> GetPointEmptyData()
        {
            int userSeq = AppPreferences.GetLoginUserSeq();
            string searchCondition = SearchCondition.JoinWithAndCondition(new List<string>(){
                SearchCondition.NullOrEmpty("measure_point"),
                SearchCondition.Equal("user_seq",userSeq),
                SearchCondition.Equal("del_flg",0)
            });
            string sortCondition = SortDescriptor.JoinWithOrderCondition("measure_date", true);
            List<MeasurementData> data = new List<MeasurementData>();
            data = GetMeasurementData(sortCondition, searchCondition);
            return data;
        }
        /// <summary>
        /// Captures jpegSource to a file named mes_point_jpeg_ plus the local time to the second,
        /// so two saves within one second get the same file name; returns what TakeCapture reports.
        /// </summary>
        public bool SaveJpeg(Grid jpegSource) {
            String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            String datetime = UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDDHHMMSS_WITHOUT_HYPHEN);
            String fileName = string.Format("mes_point_jpeg_{0}", datetime);
            fileName += ".jpg";
            return JpegMarker.TakeCapture(folderPath, fileName, jpegSource);
        }
        /// <summary>
        /// Writes a header row from four resource strings, then one row per point with Set, Point,
        /// RefValue1 and RefValue2. Every field, the last included, is followed by a comma, and no
        /// line break follows the final point; for two points the text is header, break, row,
        /// break, row.
        /// </summary>
        public bool WriteCsvFile(List<MeasurementPoint> measurementPointList) {
            String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            String datetime = UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDDHHMMSS_WITHOUT_HYPHEN);
            String fileName = string.Format("mes_point_csv_{0}", datetime);
            fileName += ".csv";

            String DELIMITER = ",";
            StringBuilder sb = new StringBuilder();
            // Last throws InvalidOperationException on an empty list, so callers must pass at
            // least one point.
            MeasurementPoint lastPoint = measurementPointList.Last();
            sb.Append(Common.GetResource("WD_NM_10")).Append(DELIMITER);
            sb.Append(Common.GetResource("WD_NM_11")).Append(DELIMITER);
            sb.Append(Common.GetResource("WD_NM_12")).Append(DELIMITER);
            sb.Append(Common.GetResource("WD_NM_13")).Append(DELIMITER);
            sb.Append(System.Environment.NewLine);
            foreach(MeasurementPoint point in measurementPointList) {
                sb.Append(point.Set).Append(DELIMITER);
                sb.Append(point.Point).Append(DELIMITER);
                sb.Append(point.RefValue1).Append(DELIMITER);
                sb.Append(point.RefValue2).Append(DELIMITER);
                // Skips the break for any point that Equals the last one, which is how the file
                // ends without a trailing newline.
                if (!point.Equals(lastPoint)) {
                    sb.Append(System.Environment.NewLine);
                }
            }
            String content = sb.ToString();
            return FileReaderWriter.WriteFile(folderPath, fileName, content);
        }
        /*
         * state_flag2の再計測フラグON/OFF
         */
        public bool IsRemeasure(MeasurementData data) {
            // Example: StateFlag2 0x0A has the 0x08 bit set, so this returns true; ClearRemeasure
            // then leaves 0x02.
            return (data.StateFlag2 & REMEASURE_FLAG) != 0;
        }
        public void SetRemeasure(MeasurementData data) {
            data.StateFlag2 |= REMEASURE_FLAG;
        }
        public void ClearRemeasure(MeasurementData data) {
            data.StateFlag2 &= ~REMEASURE_FLAG;
        }
        /// <summary>
        /// Fills the fields every new measurement shares: the logged-in user, the local time zone
        /// offset, the application's file version and normal measure mode. It writes them into data
        /// and returns that same object.
        /// </summary>
        private MeasurementData MakeMeasurementData(MeasurementData data)
        {
            data.UserSeq = AppPreferences.GetLoginUserSeq();
            TimeZone time_zone = TimeZone.CurrentTimeZone;
            data.MeasureTimeZoneFiled = UtilDate.GetTimeZoneOffset();
            FileVersionInfo asmVersion = FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location);
            data.AppVer = asmVersion.FileVersion;
            data.MeasureMode = MeasurementData.MeasurementDataMeasureMode.MCMEASURE_MODE_NORMAL;
            return data;
        }
        /// <summary>
        /// On success the code is passed on unchanged. On failure ApiManager maps it to a message,
        /// and an empty result falls back to the WD_ERR_18 resource text. With no Delegate set, the
        /// result is dropped.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, String apiErrorCode)
        {
            if (result) {
                if (CheckDelegateMethodIsImplemented()) {
                    Delegate.OnDatabaseSynchronizeFinished(result, apiErrorCode);
                }
            } else {
                String errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
                if (errorMessage.Length > 0) {
                    if (CheckDelegateMethodIsImplemented()) {
                        Delegate.OnDatabaseSynchronizeFinished(result, errorMessage);
                    }
                } else {
                    if (CheckDelegateMethodIsImplemented()) {
                        Delegate.OnDatabaseSynchronizeFinished(result, Common.GetResource("WD_ERR_18"));
                    }
                }
            }
        }
        private bool CheckDelegateMethodIsImplemented() {
            if (Delegate != null) {
                return true;
            }
            return false;
        }
    }
}

/*
 * Holds one measurement record as a serializable set of properties, each a plain get and set over
 * a private field, together with the nested codes that give meaning to some of them: RESULT for
 * Result, MeasurementDataStateFlag2 for the bits of StateFlag2 and MeasurementDataMeasureMode for
 * MeasureMode. No property checks or converts its value, so dates and codes held as text stay
 * strings. Until assigned, strings read as null and numbers as zero. Equals compares two records
 * field by field in a fixed order and stops at the first difference. PhotoValue and UpdateDate are
 * left out of that comparison.
 */
namespace LumitesterSC
{
    using System;

    /// <summary>
    /// Runtime serialization covers every private field below, including PhotoValue and UpdateDate,
    /// which Equals ignores; all of them are strings or primitive numbers.
    /// </summary>
    [Serializable]
    public class MeasurementData
    {
        /// <summary>
        /// Judgement of a result; the values are the codes that Result holds ("0", "1", "2").
        /// </summary>
        public enum RESULT { PASS = 0, FAIL = 1, CAUTION = 2 }

        /// <summary>
        /// Bits of StateFlag2 that tell how the result was measured: bit 0x04 is a plan (test
        /// course) measurement, either of the low two bits a regular one, none of them a normal one.
        /// </summary>
        [Flags]
        public enum MeasurementDataStateFlag2 { REGULAR_TYPE = 0x03, PLAN_TYPE = 0x04 }

        /// <summary>
        /// Values of MeasureMode.
        /// </summary>
        public static class MeasurementDataMeasureMode
        {
            /// <summary>A measurement taken in this program, the value MeasuringPage stores.</summary>
            public const int MCMEASURE_MODE_NORMAL = 1;
        }

        /// <summary>
        /// Row key of the record, zero until assigned; it is the first field Equals checks, so
        /// records with different RowID fail at once without any other field being read.
        /// </summary>
        public int RowID
        {
            get
            {
                return mRowID;
            }

            set
            {
                mRowID = value;
            }
        }

        /// <summary>
        /// Separate from RowID; Equals requires both to match, so the same row under two server IDs
        /// compares unequal.
        /// </summary>
        public int ServerID
        {
            get
            {
                return mServerID;
            }

            set
            {
                mServerID = value;
            }
        }

        public int UserSeq
        {
            get
            {
                return mUserSeq;
            }

            set
            {
                mUserSeq = value;
            }
        }

        /// <summary>
        /// Kept as text, not parsed; Equals compares it character by character, so the same moment
        /// written in two formats makes two records unequal.
        /// </summary>
        public string MeasureDate
        {
            get
            {
                return mMeasureDate;
            }

            set
            {
                mMeasureDate = value;
            }
        }

        public string Set
        {
            get
            {
                return mSet;
            }

            set
            {
                mSet = value;
            }
        }

        public string Point
        {
            get
            {
                return mPoint;
            }

            set
            {
                mPoint = value;
            }
        }

        /// <summary>
        /// Single-precision value with no range check; Equals compares it exactly, so 1.0f and
        /// 1.0000001f differ, and a NaN here makes Equals false even against the same object.
        /// </summary>
        public float Value
        {
            get
            {
                return mValue;
            }

            set
            {
                mValue = value;
            }
        }

        public string Photo
        {
            get
            {
                return mPhoto;
            }

            set
            {
                mPhoto = value;
            }
        }

        /// <summary>
        /// Apart from UpdateDate, the only value Equals does not compare, so two records differing
        /// just in PhotoValue count as equal.
        /// </summary>
        public string PhotoValue
        {
            get
            {
                return mPhotoValue;
            }

            set
            {
                mPhotoValue = value;
            }
        }

        /// <summary>
        /// Stored as a string rather than as RESULT, so any text is accepted. Checking it against a
        /// code means comparing text, e.g. against ((int)RESULT.CAUTION).ToString(), which is "2".
        /// </summary>
        public string Result
        {
            get
            {
                return mResult;
            }

            set
            {
                mResult = value;
            }
        }

        public float RefValue1
        {
            get
            {
                return mRefValue1;
            }

            set
            {
                mRefValue1 = value;
            }
        }

        public float RefValue2
        {
            get
            {
                return mRefValue2;
            }

            set
            {
                mRefValue2 = value;
            }
        }

        public string Measurer
        {
            get
            {
                return mMeasurer;
            }

            set
            {
                mMeasurer = value;
            }
        }

        public string Biko
        {
            get
            {
                return mBiko;
            }

            set
            {
                mBiko = value;
            }
        }

        public string SerialNo
        {
            get
            {
                return mSerialNo;
            }

            set
            {
                mSerialNo = value;
            }
        }

        public string MeasureTimeZoneFiled
        {
            get
            {
                return mMeasureTimeZoneFiled;
            }

            set
            {
                mMeasureTimeZoneFiled = value;
            }
        }

        public int StateFlg
        {
            get
            {
                return mStateFlg;
            }

            set
            {
                mStateFlg = value;
            }
        }

        public float Temperature
        {
            get
            {
                return mTemperature;
            }

            set
            {
                mTemperature = value;
            }
        }

        /// <summary>
        /// Unsigned, so it cannot hold a negative value; assigning from an int needs a cast, and in
        /// the default unchecked context -1 becomes 4294967295.
        /// </summary>
        public uint ZeroCalibrationValue
        {
            get
            {
                return mZeroCalibrationValue;
            }

            set
            {
                mZeroCalibrationValue = value;
            }
        }

        public float SpanCalibrationValue
        {
            get
            {
                return mSpanCalibrationValue;
            }

            set
            {
                mSpanCalibrationValue = value;
            }
        }

        public int DataSaveNum
        {
            get
            {
                return mDataSaveNum;
            }

            set
            {
                mDataSaveNum = value;
            }
        }

        public string MainFwVer
        {
            get
            {
                return mMainFwVer;
            }

            set
            {
                mMainFwVer = value;
            }
        }

        public string BleFwVer
        {
            get
            {
                return mBleFwVer;
            }

            set
            {
                mBleFwVer = value;
            }
        }

        public int ParameterVer
        {
            get
            {
                return mParameterVer;
            }

            set
            {
                mParameterVer = value;
            }
        }

        public string InsertDate
        {
            get
            {
                return mInsertDate;
            }

            set
            {
                mInsertDate = value;
            }
        }

        public string OsVer
        {
            get
            {
                return mOsVer;
            }

            set
            {
                mOsVer = value;
            }
        }

        public string DeviceName
        {
            get
            {
                return mDeviceName;
            }

            set
            {
                mDeviceName = value;
            }
        }

        public string Imei
        {
            get
            {
                return mImei;
            }

            set
            {
                mImei = value;
            }
        }

        public string AppVer
        {
            get
            {
                return mAppVer;
            }

            set
            {
                mAppVer = value;
            }
        }

        /// <summary>
        /// Plain int code; MeasurementDataMeasureMode names only the value 1, and nothing here
        /// stops other values being stored.
        /// </summary>
        public int MeasureMode
        {
            get
            {
                return mMeasureMode;
            }

            set
            {
                mMeasureMode = value;
            }
        }

        public int DeleteFlg
        {
            get
            {
                return mDeleteFlg;
            }

            set
            {
                mDeleteFlg = value;
            }
        }

        /// <summary>
        /// Written only through this setter; Equals skips it, so a record whose UpdateDate alone
        /// has changed still equals its earlier copy.
        /// </summary>
        public string UpdateDate
        {
            get
            {
                return mUpdateDate;
            }

            set
            {
                mUpdateDate = value;
            }
        }

        public uint MeasureNo
        {
            get
            {
                return mMeasureNo;
            }

            set
            {
                mMeasureNo = value;
            }
        }

        public int PointID
        {
            get
            {
                return mPointID;
            }

            set
            {
                mPointID = value;
            }
        }

        public int CourseSeq
        {
            get
            {
                return mCourseSeq;
            }

            set
            {
                mCourseSeq = value;
            }
        }

        public int StepNo
        {
            get
            {
                return mStepNo;
            }

            set
            {
                mStepNo = value;
            }
        }

        public int PointRowID
        {
            get
            {
                return mPointRowID;
            }

            set
            {
                mPointRowID = value;
            }
        }

        /// <summary>
        /// Int holding MeasurementDataStateFlag2 bits, so testing one needs a cast, e.g.
        /// (StateFlag2 &amp; (int)MeasurementDataStateFlag2.PLAN_TYPE) != 0 is true for 4 or 5 and
        /// false for 3, while the REGULAR_TYPE mask 3 matches 1, 2 or 3.
        /// </summary>
        public int StateFlag2
        {
            get
            {
                return mStateFlag2;
            }

            set
            {
                mStateFlag2 = value;
            }
        }

        public string CourseName
        {
            get
            {
                return mCourseName;
            }

            set
            {
                mCourseName = value;
            }
        }

        public string SubInformation
        {
            get
            {
                return mSubInformation;
            }

            set
            {
                mSubInformation = value;
            }
        }

        /// <summary>
        /// Checks the exact runtime type, then walks one else-if chain over the compared fields in
        /// declaration order. The first mismatch sets the result to false and skips the rest, so
        /// only a record matching on all of them returns true.
        /// </summary>
        public override bool Equals(object obj)
        {
            // GetType() must match exactly, so an instance of a derived class never equals a plain
            // MeasurementData, even with identical fields; null gives false instead of throwing.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // The cast cannot fail here because the type check above has already passed.
            MeasurementData instance = (MeasurementData)obj;
            // Starts true and is only ever set to false, so the result is true exactly when no
            // branch below fires.
            bool isEqual = true;
            if (mRowID != instance.RowID)
            {
                // Some checks read the other side's field directly and some read its property;
                // both give the same value because every property returns its field unchanged.
                isEqual = false;
            }
            else if (mServerID != instance.mServerID)
            {
                isEqual = false;
            }
            else if (mUserSeq != instance.mUserSeq)
            {
                isEqual = false;
            }
            else if (MeasureDate != instance.MeasureDate)
            {
                isEqual = false;
            }
            else if (mSet != instance.Set)
            {
                isEqual = false;
            }
            else if (mPoint != instance.Point)
            {
                isEqual = false;
            }
            else if (mValue != instance.Value)
            {
                // Value, RefValue1, RefValue2, Temperature and SpanCalibrationValue are all
                // compared with !=, so a NaN in any of them makes the records unequal.
                isEqual = false;
            }
            else if (mPhoto != instance.Photo)
            {
                // String != compares contents ordinally; null equals null, but null and the empty
                // string differ, so a record with Photo unset does not equal one whose Photo is an
                // empty string.
                isEqual = false;
            }
            else if (mResult != instance.Result)
            {
                isEqual = false;
            }
            else if (mRefValue1 != instance.RefValue1)
            {
                isEqual = false;
            }
            else if (mRefValue2 != instance.RefValue2)
            {
                isEqual = false;
            }
            else if (mMeasurer != instance.mMeasurer)
            {
                isEqual = false;
            }
            else if (mBiko != instance.Biko)
            {
                isEqual = false;
            }
            else if (mSerialNo != instance.SerialNo)
            {
                isEqual = false;
            }
            else if (mMeasureTimeZoneFiled != instance.MeasureTimeZoneFiled)
            {
                isEqual = false;
            }
            else if (mStateFlg != instance.StateFlg)
            {
                // The whole flag int is compared, so records differing in any single bit are
                // unequal.
                isEqual = false;
            }
            else if (mTemperature != instance.Temperature)
            {
                isEqual = false;
            }
            else if (mZeroCalibrationValue != instance.ZeroCalibrationValue)
            {
                isEqual = false;
            }
            else if (mSpanCalibrationValue != instance.SpanCalibrationValue)
            {
                isEqual = false;
            }
            else if (mDataSaveNum != instance.DataSaveNum)
            {
                isEqual = false;
            }
            else if (mMainFwVer != instance.MainFwVer)
            {
                isEqual = false;
            }
            else if (mBleFwVer != instance.BleFwVer)
            {
                isEqual = false;
            }
            else if (mParameterVer != instance.ParameterVer)
            {
                isEqual = false;
            }
            else if (mInsertDate != instance.InsertDate)
            {
                isEqual = false;
            }
            else if (mOsVer != instance.OsVer)
            {
                isEqual = false;
            }
            else if (mDeviceName != instance.DeviceName)
            {
                isEqual = false;
            }
            else if (mImei != instance.Imei)
            {
                isEqual = false;
            }
            else if (mAppVer != instance.AppVer)
            {
                isEqual = false;
            }
            else if (mMeasureMode != instance.MeasureMode)
            {
                isEqual = false;
            }
            else if (mDeleteFlg != instance.DeleteFlg)
            {
                isEqual = false;
            }
            else if (mMeasureNo != instance.MeasureNo)
            {
                isEqual = false;
            }
            else if (mPointID != instance.PointID)
            {
                isEqual = false;
            }
            else if (mCourseSeq != instance.CourseSeq)
            {
                isEqual = false;
            }
            else if (mStepNo != instance.StepNo)
            {
                isEqual = false;
            }
            else if (mPointRowID != instance.PointRowID)
            {
                isEqual = false;
            }
            else if (mStateFlag2 != instance.StateFlag2)
            {
                isEqual = false;
            }
            else if (mCourseName != instance.CourseName)
            {
                isEqual = false;
            }
            else if (mSubInformation != instance.SubInformation)
            {
                isEqual = false;
            }

            return isEqual;
        }

        /// <summary>
        /// Backing fields, read and written only by their properties and by Equals; reference
        /// fields start as null and numeric ones as zero until assigned.
        /// </summary>
        private int mRowID;
        private int mServerID;
        private int mUserSeq;
        private string mMeasureDate;
        private string mSet;
        private string mPoint;
        private float mValue;
        private string mPhoto;
        private string mPhotoValue;
        private string mResult;
        private float mRefValue1;
        private float mRefValue2;
        private string mMeasurer;
        private string mBiko;
        private string mSerialNo;
        private string mMeasureTimeZoneFiled;
        private int mStateFlg;
        private float mTemperature;
        private uint mZeroCalibrationValue;
        private float mSpanCalibrationValue;
        private int mDataSaveNum;
        private string mMainFwVer;
        private string mBleFwVer;
        private int mParameterVer;
        private string mInsertDate;
        private string mOsVer;
        private string mDeviceName;
        private string mImei;
        private string mAppVer;
        private int mMeasureMode;
        private int mDeleteFlg;
        private string mUpdateDate;
        private uint mMeasureNo;
        private int mPointID;
        private int mCourseSeq;
        private int mStepNo;
        private int mPointRowID;
        private int mStateFlag2;
        private string mCourseName;
        private string mSubInformation;
    }
}

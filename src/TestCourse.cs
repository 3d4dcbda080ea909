/*
 * Serializable data holder for a test course: its ids, name, flags and last update, the measurer
 * it uses, and its measurement points both as objects and as sequence numbers. The constructor
 * starts both lists empty and DisplayName as an empty string, so those are non-null unless a
 * setter assigns null. Clone is shallow: the copy shares the Measurer object and both list
 * instances with the original, so adding a point to one shows in the other. No property checks or
 * links its values; for example, setting Measurer leaves MeasurerSeqNo and MeasurerRowId as they
 * were.
 */
#pragma warning disable CA2211
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// Lets serializers that honour this attribute handle instances; every object reachable from
    /// the fields, such as the points and the measurer, must be serializable too.
    /// </summary>
    [Serializable()]
    public class TestCourse
    {
        //テストコース行Id
        private int mRowId;

        //テストコースSeqNo
        private int mTestCourseSeqNo;

        //使用測定器
        private Measurer mMeasurer;

        //使用測定器SeqNo
        private int mMeasurerSeqNo;

        //使用測定器行Id
        private int mMeasurerRowId;

        //名称
        private string mName;

        //送信フラグ
        private int mSendFlag;

        //最終更新者チームSeqNo
        private int mUserSeqNo;

        //最終更新日時
        private string mUpdateDate;

        //削除フラグ
        private int mDeleteFlag;

        //測定ポイントリスト
        private List<TestCoursePoint> mMeasurementPointList;

        //名前表示用
        private string mDisplayName;

        //測定ポイントSEQリスト
        private List<int> mMeasurementPointNoList;

        //管理者フラグ
        private int mAdminFlag;

        /// <summary>
        /// 測定コース クローン作成用メソッド
        /// </summary>
        /// <returns></returns>
        public TestCourse Clone()
        {
            // MemberwiseClone copies field values only; give the copy new lists before changing
            // its points if the original must stay as it is.
            return (TestCourse)this.MemberwiseClone();
        }

        /// <summary>
        /// テストコースRowId
        /// </summary>
        public int RowId
        {
            set { mRowId = value; }
            get { return mRowId; }
        }

        /// <summary>
        /// テストコースNo
        /// </summary>
        public int TestCourseSeqNo
        {
            set { mTestCourseSeqNo = value; }
            get { return mTestCourseSeqNo; }
        }

        /// <summary>
        /// 使用測定器
        /// </summary>
        public Measurer Measurer
        {
            get
            {
                return this.mMeasurer;
            }
            set
            {
                // Only the reference is stored; MeasurerSeqNo and MeasurerRowId must be updated
                // separately to match.
                this.mMeasurer = value;
            }
        }

        /// <summary>
        /// 使用測定器SeqNo
        /// </summary>
        public int MeasurerSeqNo
        {
            get
            {
                return this.mMeasurerSeqNo;
            }
            set
            {
                this.mMeasurerSeqNo = value;
            }
        }

        /// <summary>
        /// 使用測定器RowId
        /// </summary>
        public int MeasurerRowId
        {
            get
            {
                return this.mMeasurerRowId;
            }
            set
            {
                this.mMeasurerRowId = value;
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return this.mName;
            }
            set
            {
                this.mName = value;
            }
        }

        /// <summary>
        /// 送信フラグ
        /// </summary>
        public int SendFlag
        {
            get
            {
                return this.mSendFlag;
            }
            set
            {
                this.mSendFlag = value;
            }
        }

        /// <summary>
        /// 最終更新者チームSeqNo
        /// </summary>
        public int UserSeqNo
        {
            get
            {
                return this.mUserSeqNo;
            }
            set
            {
                this.mUserSeqNo = value;
            }
        }

        /// <summary>
        /// 最終更新日時
        /// </summary>
        public string UpdateDate
        {
            get
            {
                return this.mUpdateDate;
            }
            set
            {
                // Stored as the given string; no date format is checked.
                this.mUpdateDate = value;
            }
        }

        /// <summary>
        /// 削除フラグ
        /// </summary>
        public int DeleteFlag
        {
            get
            {
                return this.mDeleteFlag;
            }
            set
            {
                this.mDeleteFlag = value;
            }
        }

        /// <summary>
        /// 測定ポイントリスト
        /// </summary>
        public List<TestCoursePoint> MeasurementPointList
        {
            get
            {
                return this.mMeasurementPointList;
            }
            set
            {
                // Accepts null, which would replace the empty list made by the constructor.
                this.mMeasurementPointList = value;
            }
        }

        /// <summary>
        /// 名前表示用
        /// </summary>
        public string DisplayName
        {
            get
            {
                return mDisplayName;
            }
            set
            {
                mDisplayName = value;
            }
        }

        /// <summary>
        /// 測定ポイントSEQリスト
        /// </summary>
        public List<int> MeasurementPointNoList
        {
            get { return mMeasurementPointNoList; }
            // Kept apart from MeasurementPointList; nothing here keeps the two lists the same
            // length or in the same order.
            set { mMeasurementPointNoList = value; }
        }

        /// <summary>
        /// 管理者フラグ
        /// </summary>
        public int AdminFlag
        {
            get { return mAdminFlag; }
            set { mAdminFlag = value; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public TestCourse()
        {
            // The lists are made here so callers can add to them straight after construction.
            mMeasurementPointList = new List<TestCoursePoint>();
            mMeasurementPointNoList = new List<int>();
            mDisplayName = string.Empty;
        }
    }
}

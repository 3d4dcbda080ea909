/*
 * Serializable data holder linking a test course to one measurement point. It holds its row id,
 * the point object, the point's sequence number, a position index and a detail row id, all stored
 * as given without checks.
 */
namespace LumitesterSC
{
    [System.Serializable()]
    public class TestCoursePoint
    {
        //テストコース測定ポイント行Id
        private int mRowId;

        //測定ポイント
        private MeasurementPoint mPoint;

        //測定ポイントSeqNo
        private int mPointSeqNo;

        //インデックス
        private int mIndex;

        //明細行Id
        private int mPointRowId;

        /// <summary>
        /// テストコース測定ポイントRowId
        /// </summary>
        public int RowId
        {
            set { mRowId = value; }
            get { return mRowId; }
        }

        /// <summary>
        /// 測定ポイント
        /// </summary>
        public MeasurementPoint Point
        {
            // Setting Point does not change PointSeqNo or PointRowId; callers must keep them in
            // step.
            set { mPoint = value; }
            get { return mPoint; }
        }

        /// <summary>
        ///  測定ポイントSeqNo
        /// </summary>
        public int PointSeqNo
        {
            set { mPointSeqNo = value; }
            get { return mPointSeqNo; }
        }

        /// <summary>
        /// 測定ポイントインデックス
        /// </summary>
        public int Index
        {
            // Index is stored as given; nothing here orders points by it or checks it for
            // duplicates.
            set { mIndex = value; }
            get { return mIndex; }
        }

        /// <summary>
        ///  明細行Id
        /// </summary>
        public int PointRowId
        {
            set { mPointRowId = value; }
            get { return mPointRowId; }
        }
    }
}

/*
 * Holds a user sequence number and the last chosen measurer name, mirroring one row of the
 * saved-measurer table.
 */
using System;

namespace LumitesterSC
{
    /// <summary>
    /// 最後に選択した入力者
    /// </summary>
    class SavedMeasurer
    {
        private int mUserSeq;
        private String mMeasurerName;

        public int UserSeq
        {
            get { return mUserSeq; }
            set { mUserSeq = value; }
        }
        public String MeasurerName
        {
            get { return mMeasurerName; }
            set { mMeasurerName = value; }
        }
    }
}

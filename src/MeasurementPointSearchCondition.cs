/*
 * Stores the same four string properties as MeasurementDataSearchCondition, each passing straight
 * through to a private field, but the two classes are unrelated types, so neither converts to the
 * other.
 */
using System;

namespace LumitesterSC
{
    class MeasurementPointSearchCondition
    {
        private String mUserSeq;			// user sequence no
																					                       
        private String mMeasureSet;		// measure setting id												                
        private String mMeasurePoint;		// measure point												                
        private String mResult;

        public string UserSeq { get => mUserSeq; set => mUserSeq = value; }
        public string MeasureSet { get => mMeasureSet; set => mMeasureSet = value; }
        public string MeasurePoint { get => mMeasurePoint; set => mMeasurePoint = value; }
        /// <summary>
        /// Any string, null or empty included, is stored and returned unchanged.
        /// </summary>
        public string Result { get => mResult; set => mResult = value; }
    }
}

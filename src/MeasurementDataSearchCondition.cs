/*
 * Holds four string values as plain read/write properties, each backed by its own private field
 * with no validation or conversion.
 */
using System;

namespace LumitesterSC
{
    class MeasurementDataSearchCondition
    {
        private String mUserSeq;			// user sequence no
																					                       
        private String mMeasureSet;		// measure setting id												                
        private String mMeasurePoint;		// measure point												                
        /// <summary>
        /// Starts as null, like the other fields, until its property is assigned.
        /// </summary>
        private String mResult;

        public string UserSeq { get => mUserSeq; set => mUserSeq = value; }
        public string MeasureSet { get => mMeasureSet; set => mMeasureSet = value; }
        public string MeasurePoint { get => mMeasurePoint; set => mMeasurePoint = value; }
        public string Result { get => mResult; set => mResult = value; }
    }
}

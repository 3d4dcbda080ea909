/*
 * Holds one set of analysis search criteria as a plain mutable object. It keeps date and
 * result-value ranges as unparsed strings, along with result-category and tag check states and
 * user, set, point, course, measurer and serial filters. It also has lists and a dictionary that
 * hold measurement points found for the criteria. Every property reads and writes its backing
 * field directly, with no validation or cross-field rule. The constructor creates the point-name,
 * user-sequence, tag and dictionary collections so callers can add to them at once, while other
 * reference members start null.
 */
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// Because the class is marked serializable, every field is serialized, including the
    /// MeasurementPoint and TestCourse members, so a field type added here that is not itself
    /// serializable makes serializing the whole object fail.
    /// </summary>
    [Serializable()]
    public class AnalysisSearchCondition
    {
        /// <summary>
        /// Both date bounds are kept as text; no parsing or range check happens here, so a null or
        /// empty bound is stored exactly as given.
        /// </summary>
        private string mStartMeasureDate; //測定日時開始
        private string mEndMeasureDate; //測定日時終了
        private string mMeasureSet;
        private string mGroupUserUserID;
        /// <summary>
        /// A single user sequence and a list of sequences are kept side by side, and nothing here
        /// keeps the two consistent.
        /// </summary>
        private int mGroupUserUserSeq;
        private List <int> mGroupUserUserSeqList;
        /// <summary>
        /// The result bounds are strings too, so a Min above Max or a non-numeric value is accepted
        /// unchanged.
        /// </summary>
        private string mResultValueMin; //結果値：Min
        private string mResultValueMax; //結果値：Max
        /// <summary>
        /// The four result check states are independent flags; any combination, including all
        /// false, can be stored.
        /// </summary>
        private bool mPassChecked; //基準内（OK）チェックボックスチェック状態
        private bool mCautionChecked; //基準内（HC）チェックボックスチェック状態
        private bool mFailChecked; //基準外（NG）チェックボックスチェック状態
        private bool mTrashChecked; //破棄チェックボックスチェック状態
        private List<string> mMeasurePointNameList; //測定箇所名：計測箇所名(itemKey)
        /// <summary>
        /// Starts null, unlike the collections created in the constructor, so readers must check it
        /// before use.
        /// </summary>
        private List<MeasurementPoint> mSetNameMeasurementPointList;  //データベース検索結果格納用
        private Dictionary<string, List<MeasurementPoint>> mDictionaryKeyPointNameValueMeasurementPointList;
        private string mTestCourseName;
        private TestCourse mTestCourse;
        private string mMeasurer;
        private string mSerialNo;
        private List<string> mTagNameList;
        private List<string> mExcludedTagNameList;
        /// <summary>
        /// The all-tags and any-tag flags can both be true at once; no rule here makes them
        /// exclusive.
        /// </summary>
        private bool mContainsSelectedAllTagsChecked;
        private bool mContainsAnyOfTheSelectedTagsChecked;
        private string mReMeasure;
        public string StartMeasureDate { get => mStartMeasureDate; set => mStartMeasureDate = value; }
        public string EndMeasureDate { get => mEndMeasureDate; set => mEndMeasureDate = value; }
        public string MeasureSet { get => mMeasureSet; set => mMeasureSet = value; }
        public string GroupUserUserID { get => mGroupUserUserID; set => mGroupUserUserID = value; }
        public int GroupUserUserSeq { get => mGroupUserUserSeq; set => mGroupUserUserSeq = value; }
        public List<int> GroupUserUserSeqList { get => mGroupUserUserSeqList; set => mGroupUserUserSeqList = value; }
        public string ResultValueMin { get => mResultValueMin; set => mResultValueMin = value; }
        public string ResultValueMax { get => mResultValueMax; set => mResultValueMax = value; }
        public bool PassChecked { get => mPassChecked; set => mPassChecked = value; }
        public bool CautionChecked { get => mCautionChecked; set => mCautionChecked = value; }
        public bool FailChecked { get => mFailChecked; set => mFailChecked = value; }
        public bool TrashChecked { get => mTrashChecked; set => mTrashChecked = value; }
        public List<string> MeasurePointNameList { get => mMeasurePointNameList; set => mMeasurePointNameList = value; }
        public List<MeasurementPoint> SetNameMeasurementPointList { get => mSetNameMeasurementPointList; set => mSetNameMeasurementPointList = value; }
        public Dictionary<string, List<MeasurementPoint>> DictionaryKeyPointNameValueMeasurementPointList { get => mDictionaryKeyPointNameValueMeasurementPointList; set => mDictionaryKeyPointNameValueMeasurementPointList = value; }
        public string TestCourseName { get => mTestCourseName; set => mTestCourseName = value; }
        public TestCourse TestCourse { get => mTestCourse; set => mTestCourse = value; }
        public string Measurer { get => mMeasurer; set => mMeasurer = value; }
        public string SerialNo { get => mSerialNo; set => mSerialNo = value; }
        public List<string> TagNameList { get => mTagNameList; set => mTagNameList = value; }
        public List<string> ExcludedTagNameList { get => mExcludedTagNameList; set => mExcludedTagNameList = value; }
        public bool ContainsSelectedAllTagsChecked { get => mContainsSelectedAllTagsChecked; set => mContainsSelectedAllTagsChecked = value; }
        public bool ContainsAnyOfTheSelectedTagsChecked { get => mContainsAnyOfTheSelectedTagsChecked; set => mContainsAnyOfTheSelectedTagsChecked = value; }
        public string ReMeasure { get => mReMeasure; set => mReMeasure = value;}

        public AnalysisSearchCondition()
        {
            mMeasurePointNameList = new List<string>();
            mDictionaryKeyPointNameValueMeasurementPointList = new Dictionary<string, List<MeasurementPoint>>();
            mGroupUserUserSeqList = new List<int>();
            mTagNameList = new List<string>();
            mExcludedTagNameList = new List<string>();
        }
    }
}

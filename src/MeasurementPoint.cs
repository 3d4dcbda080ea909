/*
 * Holds one measurement point: its local and server row IDs, owner, set stamp, point ID, photo
 * path and server file name, two reference values, a deletion flag, an update date, its latest and
 * full measurement results, and a display name. The properties read and write their fields
 * directly. Equals compares the scalar fields one by one and GetHashCode combines a subset of the
 * same fields, so points that Equals treats as equal also hash alike. The result list and latest
 * result take part in neither, so two points with different measurement histories can still be
 * equal.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    //点群情報
    [Serializable]
    public class MeasurementPoint
    {
        /// <summary>
        /// Judgement of a result; the values are the result codes ("0", "1", "2").
        /// </summary>
        public enum RESULT { PASS = 0, FAIL = 1, CAUTION = 2 }

        private int mRowID;               // point_dataテーブルの行ID
        private int mServerID;            // サーバのpoint_dataテーブルの行ID
        private int mUserSeq;             // 使用者のuser_seq
        private string mSet;              // 日時(yyyy/MM/dd HH:mm:ss.SSS)
        private string mPoint;            // 点群ID
        private string mPhoto;            // 写真データのファイルパス
        private string mPhotoValue;       // サーバに保存されている写真ファイル名
        private float mRefValue1;          // サーバ登録生値
        private float mRefValue2;          // アナライザー値
        private int mDeleteflag;
        private string mUpdateDate;       // 更新日時
        private MeasurementData mNewMeasurementData;   // 最新の測定結果
        private List<MeasurementData> mMeasurementDataList; // 最新ポイントも含んだ測定結果
        private string mDisplayName;      //表示名（点群一覧の表示に使う）

        public int RowID
        {
            get { return mRowID; }
            set { mRowID = value; }
        }

        public int ServerID
        {
            get { return mServerID; }
            set { mServerID = value; }
        }

        public int UserSeq
        {
            get { return mUserSeq; }
            set { mUserSeq = value; }
        }

        public string Set
        {
            get { return mSet; }
            set { mSet = value; }
        }

        public string Point
        {
            get { return mPoint; }
            set { mPoint = value; }
        }

        public string Photo
        {
            get { return mPhoto; }
            set { mPhoto = value; }
        }

        public string PhotoValue
        {
            get { return mPhotoValue; }
            set { mPhotoValue = value; }
        }

        public float RefValue1
        {
            get { return mRefValue1; }
            set { mRefValue1 = value; }
        }

        public float RefValue2
        {
            get { return mRefValue2; }
            set { mRefValue2 = value; }
        }

        public int Deleteflag
        {
            get { return mDeleteflag; }
            set { mDeleteflag = value; }
        }

        public string UpdateDate
        {
            get { return mUpdateDate; }
            set { mUpdateDate = value; }
        }

        /// <summary>
        /// The newest entry among MeasurementDataList, held separately so it can be read without
        /// searching the list.
        /// </summary>
        public MeasurementData LatestMeasurementData
        {
            get { return mNewMeasurementData; }
            set { mNewMeasurementData = value; }
        }

        public List<MeasurementData> MeasurementDataList
        {
            get { return mMeasurementDataList; }
            set { mMeasurementDataList = value; }
        }

        public string DisplayName
        {
            get { return mDisplayName; }
            set { mDisplayName = value; }
        }

        /// <summary>
        /// XORs the hash codes of fields that Equals also compares. Leaving out PhotoValue and the
        /// two result members keeps equal points hashing alike.
        /// </summary>
        public override int GetHashCode()
        {
            return mUserSeq.GetHashCode() ^ mSet.GetHashCode() ^ mPoint.GetHashCode() ^ mSet.GetHashCode() ^ mRefValue1.GetHashCode() ^ mRefValue2.GetHashCode() ^ mDeleteflag.GetHashCode() ^ mUpdateDate.GetHashCode() ^ mServerID.GetHashCode() ^ mRowID.GetHashCode() ^ mPhoto.GetHashCode() ^ mDisplayName.GetHashCode();
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived class is never equal
        /// to a base instance. Strings compare by value with !=, and the two floats compare by
        /// exact value, so a reference value of 1.0f and one of 1.0000001f are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            else
            {
                MeasurementPoint tmpMeasurementPoint = (MeasurementPoint)obj;

                // The chain stops at the first differing field. Only one difference needs to be
                // found to return false.
                bool isEqual = true;

                if (this.mUserSeq != tmpMeasurementPoint.UserSeq)
                {
                    isEqual = false;
                }
                else if (this.mSet != tmpMeasurementPoint.Set)
                {
                    isEqual = false;
                }
                else if (this.mPoint != tmpMeasurementPoint.Point)
                {
                    isEqual = false;
                }
                else if (this.mRefValue1 != tmpMeasurementPoint.RefValue1)
                {
                    isEqual = false;
                }
                else if (this.mRefValue2 != tmpMeasurementPoint.RefValue2)
                {
                    isEqual = false;
                }
                else if (this.mDeleteflag != tmpMeasurementPoint.Deleteflag)
                {
                    isEqual = false;
                }
                else if (this.mUpdateDate != tmpMeasurementPoint.UpdateDate)
                {
                    isEqual = false;
                }
                else if (this.mServerID != tmpMeasurementPoint.ServerID)
                {
                    isEqual = false;
                }
                else if (this.mRowID != tmpMeasurementPoint.RowID)
                {
                    isEqual = false;
                }
                else if (this.mPhotoValue != tmpMeasurementPoint.PhotoValue)
                {
                    isEqual = false;
                }
                else if (this.mPhoto != tmpMeasurementPoint.Photo)
                {
                    isEqual = false;
                }
                else if (this.mDisplayName != tmpMeasurementPoint.DisplayName)
                {
                    isEqual = false;
                }

                return isEqual;
            }
        }
    }
}

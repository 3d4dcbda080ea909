/*
 * Serializable data record for one measurer with plain get/set properties. Only the name and icon
 * raise PropertyChanged, and only once both are non-null. Both raise it with an empty property
 * name, which tells WPF bindings that every property changed.
 */
using System;
using System.ComponentModel;

namespace LumitesterSC
{
    [Serializable]
    public class Measurer : INotifyPropertyChanged
    {

        #region event
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defaults to the empty name, which bindings read as all properties.
        /// </summary>
        private void NotifyPropertyChanged(String info = "")
        {
            // Null while nobody is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        private int mRowID;
        private int mServerID;
        private int mUserSeq;
        private String mMeasurerName;
        private String mMeasurerIcon;
        private int mDeleteFlag;
        private string mUpdateDate;

        /**** Properties Start ****/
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
        public String MeasurerName
        {
            get { return mMeasurerName; }
            set {
                mMeasurerName = value;
                // Notification waits until both are set: on a new object, setting the name raises
                // nothing, and setting the icon afterwards raises one change.
                if (mMeasurerIcon != null)
                {
                    NotifyPropertyChanged("");
                }
            }
        }
        public String MeasurerIcon
        {
            get { return mMeasurerIcon; }
            set {
                mMeasurerIcon = value;
                if (mMeasurerName != null)
                {
                    NotifyPropertyChanged("");
                }
            }
        }
        public int DeleteFlag
        {
            get { return mDeleteFlag; }
            set { mDeleteFlag = value; }
        }
        public string UpdateDate
        {
            get { return mUpdateDate; }
            set { mUpdateDate = value; }
        }
        /**** Properties End ****/
    }
}

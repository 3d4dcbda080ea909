/*
 * Carries one test course record to and from JSON with Newtonsoft.Json. Each public property is
 * named to match a JSON key and stores its value in a private string field. The course value is
 * the exception. It is hidden from normal serialization, and a private JRaw property bound to the
 * "course" key moves it instead. As a result, its text is written and read as raw nested JSON
 * instead of as a quoted, escaped string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LumitesterSC
{
    /// <summary>
    /// All ten fields are strings, so IDs, flags and the update date keep whatever text the JSON or
    /// caller supplies. No parsing or validation happens in this class.
    /// </summary>
    class JsonTestCourse
    {
        // 測定コースシーケンス番号（主キー）
        private string mTestCourseSeqNo;

        // 測定コース名
        private string mName;

        // 計測者ID
        private string mMeasurerSeqNo;

        // 送信フラグ
        private string mSendFlag;

        // ユーザーシーケンス番号
        private string mUserSeqNo;

        // 表示名
        private string mDisplayName;

        // 更新日
        private string mUpdateDate;

        // 削除フラグ
        private string mDeleteFlag;

        // 管理者フラグ
        private string mAdminFlag;

        // 測定コース情報
        private string mCourse;

        /// <summary>
        /// 測定コースシーケンス番号
        /// </summary>
        public string course_seq
        {
            get
            {
                return mTestCourseSeqNo;
            }
            set
            {
                mTestCourseSeqNo = value;
            }
        }

        /// <summary>
        /// 測定コース名
        /// </summary>
        public string course_name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
            }
        }

        /// <summary>
        /// 計測者ID
        /// </summary>
        public string measurer_id
        {
            get
            {
                return mMeasurerSeqNo;
            }
            set
            {
                mMeasurerSeqNo = value;
            }
        }

        /// <summary>
        /// 送信フラグ
        /// </summary>
        public string send_flg
        {
            get
            {
                return mSendFlag;
            }
            set
            {
                mSendFlag = value;
            }
        }

        /// <summary>
        /// ユーザーシーケンス番号
        /// </summary>
        public string user_seq
        {
            get
            {
                return mUserSeqNo;
            }
            set
            {
                mUserSeqNo = value;
            }
        }

        /// <summary>
        /// 表示名
        /// </summary>
        public string display_name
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
        /// 更新日
        /// </summary>
        public string upd_date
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

        /// <summary>
        /// 削除フラグ
        /// </summary>
        public string delete_flg
        {
            get
            {
                return mDeleteFlag;
            }
            set
            {
                mDeleteFlag = value;
            }
        }

        /// <summary>
        /// 管理者フラグ
        /// </summary>
        public string admin_flg
        {
            get
            {
                return mAdminFlag;
            }
            set
            {
                mAdminFlag = value;
            }
        }

        /// <summary>
        /// 測定コース情報
        /// </summary>
        [JsonIgnore]
        public string course
        {
            // Holds the course payload as JSON text. Because of JsonIgnore, only MyJson below
            // carries it to and from JSON.
            get
            {
                return mCourse;
            }
            set
            {
                mCourse = value;
            }
        }

        /// <summary>
        /// Newtonsoft.Json serializes this private property because it has JsonProperty. It
        /// therefore replaces course under the same "course" key.
        /// </summary>
        [JsonProperty("course")]
        private JRaw MyJson
        {
            get
            {
                // JRaw writes its string verbatim, so course must already contain valid JSON text
                // or the surrounding output will not be valid JSON.
                return new JRaw(course);
            }
            set
            {
                // On reading, the nested JSON under "course" arrives as a raw token, and its text
                // form is stored as a string.
                course = value.ToString();
            }
        }
    }
}

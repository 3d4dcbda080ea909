/*
 * Turns API response rows, each a dictionary from column name to string, into the app's model
 * objects: user information, measurement data, points, measurers, notices, group users, group
 * status, industries, tags and test courses. Most column names come from the ApiManager instance
 * fetched in the constructor, and a few keys are written as string literals. Each Get method walks
 * its rows, builds one object per row, and copies a column only when its value is not null.
 * Integer columns must also pass int.TryParse, and flag columns become 1 or 0 through the
 * DELETE_CHECK constants. Point and notice rows that carry a photo value have that photo written
 * to a folder through UtilPhoto while they are read. Test courses arrive as typed objects whose
 * course text is a JSON array, which is decoded a second time into per-course point entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LumitesterSC
{
    #region データ解析を行うクラス
    /// <summary>
    /// The only instance field is the ApiManager used for key names, and no Get method writes to
    /// any field. The Get methods therefore share no state through this class and can be called in
    /// any order. Each call returns a fresh list or object built only from its arguments.
    /// </summary>
    class ApiResponseResult
    {
        #region ■ private フィールド

        //  ◆ 各カラムの値をセットする際、削除フラグがONの場合は1を、OFFの場合は0をセット
        private const int DELETE_CHECK_OFF = 0;
        /// <summary>
        /// Also reused for SendFlag and AdminFlag in GetTestCourseList, so those flags are stored
        /// as 1 or 0 in the same way as the delete flags.
        /// </summary>
        private const int DELETE_CHECK_ON = 1;
        #endregion
        #region ■ private フィールド

        /// <summary>
        /// APIマネージャ
        /// </summary>
        private ApiManager mApiManager;

        #endregion
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ApiResponseResult()
        {
            // Every column lookup in the Get methods reads an API_ITEM_* member of this instance.
            // Those methods depend on it being assigned here before any of them runs.
            mApiManager = ApiManager.SharedManager();
        }

        #endregion

        #region ユーザ情報

        /// <summary>
        /// ユーザ情報
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public UserInformation GetUserInformation(List<Dictionary<string, string>> result)
        {
            // ユーザ情報
            UserInformation mUserInformation = new UserInformation();
            // Only the first row is read, and any further rows are ignored. An empty list returns
            // a UserInformation that keeps whatever defaults its constructor gives. result is used
            // here without a null check, so callers must pass a list and not null.
            if (result.Count > 0)
            {
                // Set to 0 and never changed, so every lookup below reads row 0.
                int countCal = 0;

                //  メールアドレス
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_MAIL_ADDRESS]))
                {
                    mUserInformation.MailAddress = result[countCal][mApiManager.API_ITEM_MAIL_ADDRESS];
                }
                //  会社名
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_COMPANY]))
                {
                    mUserInformation.Company = result[countCal][mApiManager.API_ITEM_COMPANY];
                }
                //  部署名
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_DEPARTMENT]))
                {
                    mUserInformation.Department = result[countCal][mApiManager.API_ITEM_DEPARTMENT];
                }
                //   国区分
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_COUNTRY_KBN]))
                {
                    // Numeric columns pass two gates: the value is not null, and int.TryParse
                    // accepts it. For example, "3" reaches UtilParse.TryParseInt and is stored in
                    // CountryKbn. "", "3.5" or "abc" fail the second gate, and CountryKbn is left
                    // untouched.
                    if (ToIntFromString(result[countCal][mApiManager.API_ITEM_COUNTRY_KBN]))
                    {
                        mUserInformation.CountryKbn = UtilParse.TryParseInt(result[countCal][mApiManager.API_ITEM_COUNTRY_KBN]);
                    }
                }
                //   地域区分
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_AREA_KBN]))
                {
                    if (ToIntFromString(result[countCal][mApiManager.API_ITEM_AREA_KBN]))
                    {
                        mUserInformation.AreaKbn = UtilParse.TryParseInt(result[countCal][mApiManager.API_ITEM_AREA_KBN]);
                    }
                }

                //  ユーザー名
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_USER_NAME]))
                {
                    // The user-name column is stored in UserID, not in a separate name property.
                    mUserInformation.UserID = result[countCal][mApiManager.API_ITEM_USER_NAME];
                }
                //   測定区分
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_MEASURER_KBN]))
                {
                    if (ToIntFromString(result[countCal][mApiManager.API_ITEM_MEASURER_KBN]))
                    {
                        mUserInformation.MeasurerKbn = UtilParse.TryParseInt(result[countCal][mApiManager.API_ITEM_MEASURER_KBN]);
                    }
                }

                //  管理者アイコン
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_ADMIN_ICON]))
                {
                    mUserInformation.AdminIcon = result[countCal][mApiManager.API_ITEM_ADMIN_ICON];
                }
                //  更新日時
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_UPDATE_DATE]))
                {
                    mUserInformation.UpdateDate = result[countCal][mApiManager.API_ITEM_UPDATE_DATE];
                }
                //  削除フラグ
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_DELETE_FLAG]))
                {
                    // The flag text goes through UtilParse.TryParseBool and is stored as
                    // DELETE_CHECK_ON (1) or DELETE_CHECK_OFF (0). When the column is null,
                    // DeleteFlag is not assigned at all and keeps its default.
                    if (ToBoolFromString(result[countCal][mApiManager.API_ITEM_DELETE_FLAG]))
                    {
                        mUserInformation.DeleteFlag = DELETE_CHECK_ON;
                    }
                    else
                    {
                        mUserInformation.DeleteFlag = DELETE_CHECK_OFF;
                    }
                }
                //  業界区分
                if (StringIsNotNull(result[countCal][mApiManager.API_ITEM_INDUSTRY_KBN]))
                {
                    // Industry is the last column read. A missing key here still throws after all
                    // the earlier properties were set, and the partly filled object is never
                    // returned.
                    if (ToIntFromString(result[countCal][mApiManager.API_ITEM_INDUSTRY_KBN]))
                    {
                        mUserInformation.IndustryKbn = UtilParse.TryParseInt(result[countCal][mApiManager.API_ITEM_INDUSTRY_KBN]);
                    }
                }
            }
            // Returned even when result is empty, so a successful call always yields an object,
            // never null.
            return mUserInformation;
        }
        #endregion

        #region 測定データ

        /// <summary>
        /// 測定データ
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<MeasurementData> GetDataList(List<Dictionary<string, string>> result)
        {
            // 測定データ
            List<MeasurementData> mMeasurementData_List = new List<MeasurementData>();
            // Null or empty input gives an empty list rather than null. Otherwise one
            // MeasurementData is appended per row, in row order, even for a row whose columns are
            // all null.
            if (result != null && result.Count > 0)
            {
                foreach (Dictionary<string, string> data in result)
                {
                    // Photo and PhotoValue are set to empty strings further down whatever the row
                    // holds. Measurement rows therefore never trigger a photo save, unlike rows in
                    // GetPointList and GetInfoList.
                    MeasurementData mData = new MeasurementData();

                    //  サーバーID
                    if (StringIsNotNull(data[mApiManager.API_ITEM_SERVER_ID]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_SERVER_ID]))
                        {
                            mData.ServerID = UtilParse.TryParseInt(data[mApiManager.API_ITEM_SERVER_ID]);
                        }
                    }
                    //  ユーザー番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_USER_SEQ]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_USER_SEQ]))
                        {
                            // UserSeq comes from the row here, unlike GetMeasurerList, which takes
                            // it from the logged-in user.
                            mData.UserSeq = UtilParse.TryParseInt(data[mApiManager.API_ITEM_USER_SEQ]);
                        }
                    }
                    //  測定日
                    if (StringIsNotNull(data[mApiManager.API_ITEM_MEASURE_DATE]))
                    {
                        // Dates and the time-zone field are copied as raw text. No date parsing or
                        // format check happens in this class.
                        mData.MeasureDate = data[mApiManager.API_ITEM_MEASURE_DATE];
                    }
                    //  測定日タイムゾーン
                    if (StringIsNotNull(data[mApiManager.API_ITEM_TIME_ZONE_FIELD]))
                    {
                        mData.MeasureTimeZoneFiled = data[mApiManager.API_ITEM_TIME_ZONE_FIELD];
                    }
                    //  測定結果
                    if (StringIsNotNull(data[mApiManager.API_ITEM_RLU_VALUE]))
                    {
                        // Float columns have no TryParse gate. Any non-null text, including an
                        // empty string, is handed to UtilParse.TryParseFloat, and whatever it
                        // returns is stored.
                        mData.Value = ToFloatFromString(data[mApiManager.API_ITEM_RLU_VALUE]);
                    }
                    //  合否判定
                    if (StringIsNotNull(data[mApiManager.API_ITEM_STATE_FLAG]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_STATE_FLAG]))
                        {
                            // StateFlg is kept as an integer code, while the Result column further
                            // down is kept as text. Both are copied independently, and no check
                            // ties one to the other.
                            mData.StateFlg = UtilParse.TryParseInt(data[mApiManager.API_ITEM_STATE_FLAG]);
                        }
                    }
                    //  工場
                    if (StringIsNotNull(data[mApiManager.API_ITEM_SET]))
                    {
                        mData.Set = data[mApiManager.API_ITEM_SET];
                    }
                    //  ポイント
                    if (StringIsNotNull(data[mApiManager.API_ITEM_POINT]))
                    {
                        mData.Point = data[mApiManager.API_ITEM_POINT];
                    }
                    //  写真
                    mData.Photo = string.Empty;
                    //  写真
                    mData.PhotoValue = string.Empty;

                    //  基準値1
                    if (StringIsNotNull(data[mApiManager.API_ITEM_REF_VALUE1]))
                    {
                        mData.RefValue1 = ToFloatFromString(data[mApiManager.API_ITEM_REF_VALUE1]);
                    }
                    //  基準値2
                    if (StringIsNotNull(data[mApiManager.API_ITEM_REF_VALUE2]))
                    {
                        mData.RefValue2 = ToFloatFromString(data[mApiManager.API_ITEM_REF_VALUE2]);
                    }
                    //  測定結果合否判定
                    if (StringIsNotNull(data[mApiManager.API_ITEM_RESULT]))
                    {
                        mData.Result = data[mApiManager.API_ITEM_RESULT];
                    }
                    //  測定者名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_DATA_MEASURER_NAME]))
                    {
                        mData.Measurer = data[mApiManager.API_ITEM_DATA_MEASURER_NAME];
                    }
                    //  備考
                    if (StringIsNotNull(data[mApiManager.API_ITEM_BIKO]))
                    {
                        mData.Biko = data[mApiManager.API_ITEM_BIKO];
                    }
                    //  更新日時
                    if (StringIsNotNull(data[mApiManager.API_ITEM_UPDATE_DATE]))
                    {
                        mData.UpdateDate = data[mApiManager.API_ITEM_UPDATE_DATE];
                    }
                    //  削除フラグ
                    if (StringIsNotNull(data[mApiManager.API_ITEM_DELETE_FLAG]))
                    {
                        if (ToBoolFromString(data[mApiManager.API_ITEM_DELETE_FLAG]))
                        {
                            mData.DeleteFlg = DELETE_CHECK_ON;
                        }
                        else
                        {
                            mData.DeleteFlg = DELETE_CHECK_OFF;
                        }
                    }
                    // 測定NO
                    if (StringIsNotNull(data["measure_no"]))
                    {
                        // measure_no, point_id, course_seq, step_no, course_name and state_flg2
                        // are looked up by literal strings rather than ApiManager members.
                        // Renaming any of these columns means editing the strings here, and each
                        // one must still be present in every row.
                        if (ToIntFromString(data["measure_no"]))
                        {
                            // The gate above is int.TryParse while the value is parsed with
                            // TryParseUInt. A number above int.MaxValue, such as "3000000000",
                            // fails the gate, and MeasureNo stays unset.
                            mData.MeasureNo = UtilParse.TryParseUInt(data["measure_no"]);
                        }
                    }
                    // ポイントID
                    if (StringIsNotNull(data["point_id"]))
                    {
                        if (ToIntFromString(data["point_id"]))
                        {
                            mData.PointID = UtilParse.TryParseInt(data["point_id"]);
                        }
                    }
                    // コース番号
                    if (StringIsNotNull(data["course_seq"]))
                    {
                        if (ToIntFromString(data["course_seq"]))
                        {
                            mData.CourseSeq = UtilParse.TryParseInt(data["course_seq"]);
                        }
                    }
                    // ステップ番号
                    if (StringIsNotNull(data["step_no"]))
                    {
                        if (ToIntFromString(data["step_no"]))
                        {
                            mData.StepNo = UtilParse.TryParseInt(data["step_no"]);
                        }
                    }
                    // コース名
                    if (StringIsNotNull(data["course_name"]))
                    {
                        mData.CourseName = data["course_name"];
                    }
                    // 判定コース内での判定
                    if (StringIsNotNull(data["state_flg2"]))
                    {
                        if (ToIntFromString(data["state_flg2"]))
                        {
                            // StateFlag2 is filled only from state_flg2 and is independent of
                            // StateFlg above. A row can carry either one, both or neither.
                            mData.StateFlag2 = UtilParse.TryParseInt(data["state_flg2"]);
                        }
                    }
                    // 補足情報
                    if (StringIsNotNull(data[mApiManager.API_ITEM_SUB_INFORMATION]))
                    {
                        mData.SubInformation = data[mApiManager.API_ITEM_SUB_INFORMATION];
                    }
                    // 端末製造番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_SERIAL_NO]))
                    {
                        mData.SerialNo = data[mApiManager.API_ITEM_SERIAL_NO];
                    }
                    // Reached only after every column above was read without an exception, so the
                    // list never holds a half-read row.
                    mMeasurementData_List.Add(mData);
                }
            }
            // The list order matches the input row order, and no de-duplication by ServerID or any
            // other field is done.
            return mMeasurementData_List;
        }
        #endregion

        #region ポイント情報

        /// <summary>
        /// ポイント情報
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<MeasurementPoint> GetPointList(List<Dictionary<string, string>> result)
        {
            // ポイント情報

            List<MeasurementPoint> mMeasurementPoint_List = new List<MeasurementPoint>();
            // Null or empty input returns an empty list without touching the file system.
            if (result != null && result.Count > 0)
            {
                foreach (Dictionary<string, string> data in result)
                {
                    MeasurementPoint mPoint = new MeasurementPoint();
                    //  サーバーID
                    if (StringIsNotNull(data[mApiManager.API_ITEM_SERVER_ID]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_SERVER_ID]))
                        {
                            mPoint.ServerID = UtilParse.TryParseInt(data[mApiManager.API_ITEM_SERVER_ID]);
                        }
                    }
                    //  測定者番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_USER_SEQ]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_USER_SEQ]))
                        {
                            // UserSeq must be read before the photo block below, because the save
                            // call passes mPoint.UserSeq. A null or non-numeric user column leaves
                            // the default value to be passed instead.
                            mPoint.UserSeq = UtilParse.TryParseInt(data[mApiManager.API_ITEM_USER_SEQ]);
                        }
                    }
                    //   工場名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_SET]))
                    {
                        mPoint.Set = data[mApiManager.API_ITEM_SET];
                    }
                    //   ポイント名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_POINT]))
                    {
                        mPoint.Point = data[mApiManager.API_ITEM_POINT];
                    }
                    //   写真
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO]))
                    {
                        // Photo is read before PhotoValue because the save call passes
                        // mPoint.Photo. If the photo column is null, the save receives whatever
                        // default Photo has.
                        mPoint.Photo = data[mApiManager.API_ITEM_PHOTO];
                    }
                    //   写真
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO_VALUE]))
                    {
                        //パソコン上に画像を保存し、pathのみを取得
                        mPoint.PhotoValue = data[mApiManager.API_ITEM_PHOTO_VALUE];
                        // Runs once for each point that has a photo value, with 1 as the second
                        // argument; GetInfoList makes the same call with 2. The save happens
                        // during parsing, so files written for earlier rows are not removed by
                        // this method if a later row throws.
                        UtilPhoto.SavePointIconPhotoToFolder(mPoint.UserSeq, 1, mPoint.Photo, mPoint.PhotoValue);
                    }
                    //   基準値1
                    if (StringIsNotNull(data[mApiManager.API_ITEM_REF_VALUE1]))
                    {
                        // RefValue1 and RefValue2 go through ToFloatFromString without an
                        // int-style gate, the same way as in GetDataList.
                        mPoint.RefValue1 = ToFloatFromString(data[mApiManager.API_ITEM_REF_VALUE1]);
                    }
                    //   基準値2
                    if (StringIsNotNull(data[mApiManager.API_ITEM_REF_VALUE2]))
                    {
                        mPoint.RefValue2 = ToFloatFromString(data[mApiManager.API_ITEM_REF_VALUE2]);
                    }
                    //   更新日時
                    if (StringIsNotNull(data[mApiManager.API_ITEM_UPDATE_DATE]))
                    {
                        mPoint.UpdateDate = data[mApiManager.API_ITEM_UPDATE_DATE];
                    }
                    //  削除フラグ
                    if (StringIsNotNull(data[mApiManager.API_ITEM_DELETE_FLAG]))
                    {
                        if (ToBoolFromString(data[mApiManager.API_ITEM_DELETE_FLAG]))
                        {
                            // The property here is spelled Deleteflag. It uses the same 1/0
                            // mapping as the other classes' delete flags.
                            mPoint.Deleteflag = DELETE_CHECK_ON;
                        }
                        else
                        {
                            mPoint.Deleteflag = DELETE_CHECK_OFF;
                        }
                    }
                    // 表示名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_DISPLAY_NAME]))
                    {
                        // DisplayName is read last, so a row lacking this key throws only after
                        // the photo for that row has already been saved.
                        mPoint.DisplayName = data[mApiManager.API_ITEM_DISPLAY_NAME];
                    }
                    // Each point is added after its photo save, so the returned list and the files
                    // written stay in the same row order.
                    mMeasurementPoint_List.Add(mPoint);
                }
            }
            return mMeasurementPoint_List;
        }
        #endregion

        #region 測定者情報

        /// <summary>
        /// 測定者情報
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<Measurer> GetMeasurerList(List<Dictionary<string, string>> result, UserInformation loginUserInformation)
        {
            // 測定者情報
            List<Measurer> mMeasurer_List = new List<Measurer>();
            // loginUserInformation is not touched for null or empty input, so only a call with
            // rows needs it to be non-null.
            if (result != null && result.Count > 0)
            {
                foreach (Dictionary<string, string> data in result)
                {
                    // UserSeq is not read from the row. Every measurer gets
                    // loginUserInformation.UserSeq, so all returned measurers share the logged-in
                    // user's number.
                    Measurer mMeasurer = new Measurer();
                    // サーバーID
                    if (StringIsNotNull(data[mApiManager.API_ITEM_SERVER_ID]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_SERVER_ID]))
                        {
                            mMeasurer.ServerID = UtilParse.TryParseInt(data[mApiManager.API_ITEM_SERVER_ID]);
                        }
                    }
                    //  ユーザー番号

                    mMeasurer.UserSeq = loginUserInformation.UserSeq;

                    //  測定者名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_MEASURER_NAME]))
                    {
                        // The measurer name and icon are copied as text. No icon file is saved
                        // here, unlike point and notice photos.
                        mMeasurer.MeasurerName = data[mApiManager.API_ITEM_MEASURER_NAME];
                    }
                    //  測定者アイコン
                    if (StringIsNotNull(data[mApiManager.API_ITEM_MEASURER_ICON]))
                    {
                        mMeasurer.MeasurerIcon = data[mApiManager.API_ITEM_MEASURER_ICON];
                    }
                    //  更新日時
                    if (StringIsNotNull(data[mApiManager.API_ITEM_UPDATE_DATE]))
                    {
                        mMeasurer.UpdateDate = data[mApiManager.API_ITEM_UPDATE_DATE];
                    }
                    //  削除フラグ
                    if (StringIsNotNull(data[mApiManager.API_ITEM_DELETE_FLAG]))
                    {
                        if (ToBoolFromString(data[mApiManager.API_ITEM_DELETE_FLAG]))
                        {
                            mMeasurer.DeleteFlag = DELETE_CHECK_ON;
                        }
                        else
                        {
                            mMeasurer.DeleteFlag = DELETE_CHECK_OFF;
                        }
                    }
                    // One Measurer is added per row, including rows where every column was null.
                    mMeasurer_List.Add(mMeasurer);
                }
            }
            return mMeasurer_List;
        }
        #endregion

        #region お知らせ情報
        /// <summary>
        /// userSeq is used only as the first argument to the photo saves and is not stored on any
        /// Notice. All photos from one call are saved under this one value.
        /// </summary>
        public List<Notice> GetInfoList(List<Dictionary<string, string>> result, int userSeq)
        {
            // お知らせ情報
            List<Notice> mNotice_List = new List<Notice>();
            // Null or empty input returns an empty list, and no photos are saved.
            if (result != null && result.Count > 0)
            {
                foreach (Dictionary<string, string> data in result)
                {
                    Notice mInfomation = new Notice();

                    //  連番
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INFO_SEQ]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_INFO_SEQ]))
                        {
                            // InfoSeq and LangKbn are the only numeric columns in a notice, and
                            // both use the int.TryParse gate.
                            mInfomation.InfoSeq = UtilParse.TryParseInt(data[mApiManager.API_ITEM_INFO_SEQ]);
                        }
                    }
                    //  開始日時
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INFO_START_DATE]))
                    {
                        // The start and end dates are copied as text. No check is made here that
                        // the start date comes before the end date.
                        mInfomation.InfoStartDate = data[mApiManager.API_ITEM_INFO_START_DATE];
                    }
                    //  終了日時
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INFO_END_DATE]))
                    {
                        mInfomation.InfoEndDate = data[mApiManager.API_ITEM_INFO_END_DATE];
                    }
                    //  言語区分
                    if (StringIsNotNull(data[mApiManager.API_ITEM_LANG_KBN]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_LANG_KBN]))
                        {
                            mInfomation.LangKbn = UtilParse.TryParseInt(data[mApiManager.API_ITEM_LANG_KBN]);
                        }
                    }
                    //  タイトル
                    if (StringIsNotNull(data[mApiManager.API_ITEM_TITLE]))
                    {
                        mInfomation.Title = data[mApiManager.API_ITEM_TITLE];
                    }
                    //  テキスト1
                    if (StringIsNotNull(data[mApiManager.API_ITEM_TEXT1]))
                    {
                        mInfomation.Text1 = data[mApiManager.API_ITEM_TEXT1];
                    }
                    //  写真1
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO1]))
                    {
                        mInfomation.Photo1 = data[mApiManager.API_ITEM_PHOTO1];
                    }
                    //  写真1(パス)
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO1_VALUE]))
                    {
                        // Photo1 is assigned from its own column before this block, so the save
                        // receives its name. Each of the five photo pairs repeats this order, and
                        // a pair whose value column is null is not saved.
                        mInfomation.Photo1Value = data[mApiManager.API_ITEM_PHOTO1_VALUE];
                        //パソコン上に画像を保存し、pathのみを取得
                        UtilPhoto.SavePointIconPhotoToFolder(userSeq, 2, mInfomation.Photo1, mInfomation.Photo1Value);
                    }
                    //  テキスト2
                    if (StringIsNotNull(data[mApiManager.API_ITEM_TEXT2]))
                    {
                        mInfomation.Text2 = data[mApiManager.API_ITEM_TEXT2];
                    }
                    //  写真2
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO2]))
                    {
                        mInfomation.Photo2 = data[mApiManager.API_ITEM_PHOTO2];
                    }
                    //  写真2(パス)
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO2_VALUE]))
                    {
                        // Same pattern for the second photo. The second argument stays 2 for every
                        // notice photo, matching what GetPointList passes as 1 for points.
                        mInfomation.Photo2Value = data[mApiManager.API_ITEM_PHOTO2_VALUE];
                        //パソコン上に画像を保存し、pathのみを取得
                        UtilPhoto.SavePointIconPhotoToFolder(userSeq, 2, mInfomation.Photo2, mInfomation.Photo2Value);
                    }
                    //  テキスト3
                    if (StringIsNotNull(data[mApiManager.API_ITEM_TEXT3]))
                    {
                        mInfomation.Text3 = data[mApiManager.API_ITEM_TEXT3];
                    }
                    //  写真3
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO3]))
                    {
                        mInfomation.Photo3 = data[mApiManager.API_ITEM_PHOTO3];
                    }
                    //  写真3
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO3_VALUE]))
                    {
                        // A notice with all five photo values present causes five separate saves
                        // for the same userSeq.
                        mInfomation.Photo3Value = data[mApiManager.API_ITEM_PHOTO3_VALUE];
                        //パソコン上に画像を保存し、pathのみを取得
                        UtilPhoto.SavePointIconPhotoToFolder(userSeq, 2, mInfomation.Photo3, mInfomation.Photo3Value);
                    }
                    //  テキスト4
                    if (StringIsNotNull(data[mApiManager.API_ITEM_TEXT4]))
                    {
                        mInfomation.Text4 = data[mApiManager.API_ITEM_TEXT4];
                    }
                    //  写真4
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO4]))
                    {
                        mInfomation.Photo4 = data[mApiManager.API_ITEM_PHOTO4];
                    }
                    //  写真4
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO4_VALUE]))
                    {
                        mInfomation.Photo4Value = data[mApiManager.API_ITEM_PHOTO4_VALUE];
                        //パソコン上に画像を保存し、pathのみを取得
                        UtilPhoto.SavePointIconPhotoToFolder(userSeq, 2, mInfomation.Photo4, mInfomation.Photo4Value);
                    }
                    //  テキスト5
                    if (StringIsNotNull(data[mApiManager.API_ITEM_TEXT5]))
                    {
                        mInfomation.Text5 = data[mApiManager.API_ITEM_TEXT5];
                    }
                    //  写真5
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO5]))
                    {
                        mInfomation.Photo5 = data[mApiManager.API_ITEM_PHOTO5];
                    }
                    //  写真5
                    if (StringIsNotNull(data[mApiManager.API_ITEM_PHOTO5_VALUE]))
                    {
                        // The fifth and last photo pair. Because the saves happen as columns are
                        // read, a missing later key in the same row throws after these files were
                        // already written.
                        mInfomation.Photo5Value = data[mApiManager.API_ITEM_PHOTO5_VALUE];
                        //パソコン上に画像を保存し、pathのみを取得
                        UtilPhoto.SavePointIconPhotoToFolder(userSeq, 2, mInfomation.Photo5, mInfomation.Photo5Value);
                    }
                    //  更新日時
                    if (StringIsNotNull(data[mApiManager.API_ITEM_UPDATE_DATE]))
                    {
                        mInfomation.UpdateDate = data[mApiManager.API_ITEM_UPDATE_DATE];
                    }
                    //  削除フラグ
                    if (StringIsNotNull(data[mApiManager.API_ITEM_DELETE_FLAG]))
                    {
                        // The same TryParseBool mapping as elsewhere, but this class names the
                        // property DelFlag.
                        if (ToBoolFromString(data[mApiManager.API_ITEM_DELETE_FLAG]))
                        {
                            mInfomation.DelFlag = DELETE_CHECK_ON;
                        }
                        else
                        {
                            mInfomation.DelFlag = DELETE_CHECK_OFF;
                        }
                    }
                    // url1
                    if (StringIsNotNull(data["url1"]))
                    {
                        // url1 to url5 and link_character1 to link_character5 are literal keys.
                        // Each must be present in every notice row, and each link text is paired
                        // with its URL by number alone.
                        mInfomation.Url1 = data["url1"];
                    }
                    // link_character1
                    if (StringIsNotNull(data["link_character1"]))
                    {
                        mInfomation.LinkCharacter1 = data["link_character1"];
                    }
                    // url2
                    if (StringIsNotNull(data["url2"]))
                    {
                        mInfomation.Url2 = data["url2"];
                    }
                    // link_character2
                    if (StringIsNotNull(data["link_character2"]))
                    {
                        mInfomation.LinkCharacter2 = data["link_character2"];
                    }
                    // url3
                    if (StringIsNotNull(data["url3"]))
                    {
                        mInfomation.Url3 = data["url3"];
                    }
                    // link_character3
                    if (StringIsNotNull(data["link_character3"]))
                    {
                        mInfomation.LinkCharacter3 = data["link_character3"];
                    }
                    // url4
                    if (StringIsNotNull(data["url4"]))
                    {
                        mInfomation.Url4 = data["url4"];
                    }
                    // link_character4
                    if (StringIsNotNull(data["link_character4"]))
                    {
                        mInfomation.LinkCharacter4 = data["link_character4"];
                    }
                    // url5
                    if (StringIsNotNull(data["url5"]))
                    {
                        mInfomation.Url5 = data["url5"];
                    }
                    // link_character5
                    if (StringIsNotNull(data["link_character5"]))
                    {
                        mInfomation.LinkCharacter5 = data["link_character5"];
                    }
                    // Added only after all photo saves and link fields for this row have run.
                    mNotice_List.Add(mInfomation);
                }
            }
            return mNotice_List;
        }
        #endregion

        #region グループユーザー情報

        /// <summary>
        /// グループユーザー情報
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<GroupUser> GetGroupUserList(List<Dictionary<string, string>> result, int loginUserSeq)
        {
            // グループユーザー情報
            List<GroupUser> mGroupUser_List = new List<GroupUser>();
            // loginUserSeq is copied onto every entry, so it is needed even for rows that carry no
            // user data.
            if (result != null && result.Count > 0)
            {
                foreach (Dictionary<string, string> data in result)
                {
                    GroupUser mGroup_User = new GroupUser();
                    //  権限区分
                    if (StringIsNotNull(data[mApiManager.API_ITEM_AUTHORITY_KBN]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_AUTHORITY_KBN]))
                        {
                            // AuthorityKbn is kept as a raw integer. This class does not map it to
                            // any named role.
                            mGroup_User.AuthorityKbn = UtilParse.TryParseInt(data[mApiManager.API_ITEM_AUTHORITY_KBN]);
                        }
                    }
                    //  メンバーユーザー番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_USER_SEQ]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_USER_SEQ]))
                        {
                            // Here the USER_SEQ column is the member's own number, while
                            // GetGroupStatusList reads the same column as the admin's number.
                            mGroup_User.UserSeq = UtilParse.TryParseInt(data[mApiManager.API_ITEM_USER_SEQ]);
                        }
                    }
                    //  利用者名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_USER_NAME]))
                    {
                        mGroup_User.UserName = data[mApiManager.API_ITEM_USER_NAME];
                    }
                    //  ログインしているユーザー
                    mGroup_User.LoginUserSeq = loginUserSeq;
                    // Every entry carries the same LoginUserSeq, the value passed in, not a value
                    // from the row.
                    mGroupUser_List.Add(mGroup_User);
                }
            }
            return mGroupUser_List;
        }
        #endregion

        #region グループ情報

        /// <summary>
        /// グループ情報
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<GroupStatus> GetGroupStatusList(List<Dictionary<string, string>> result)
        {
            // グループ情報
            List<GroupStatus> mGroupStatus_List = new List<GroupStatus>();
            // Null or empty input returns an empty list.
            if (result != null && result.Count > 0)
            {
                foreach (Dictionary<string, string> data in result)
                {
                    GroupStatus mGroup_Status = new GroupStatus();

                    //  招待番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INVITE_SEQ]))
                    {
                        // InviteSeq is kept as text and is not checked with int.TryParse, unlike
                        // GroupSeq below.
                        mGroup_Status.InviteSeq = data[mApiManager.API_ITEM_INVITE_SEQ];
                    }
                    //  グループ番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_GROUP_SEQ]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_GROUP_SEQ]))
                        {
                            mGroup_Status.GroupSeq = UtilParse.TryParseInt(data[mApiManager.API_ITEM_GROUP_SEQ]);
                        }
                    }
                    //  グループ名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_GROUP_NAME]))
                    {
                        mGroup_Status.GroupName = data[mApiManager.API_ITEM_GROUP_NAME];
                    }
                    //  管理者ユーザー番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_USER_SEQ]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_USER_SEQ]))
                        {
                            // In this method the USER_SEQ and USER_NAME columns fill the admin
                            // fields, not the member fields. The member fields come from the
                            // INVITEES columns instead.
                            mGroup_Status.AdminUserSeq = UtilParse.TryParseInt(data[mApiManager.API_ITEM_USER_SEQ]);
                        }
                    }
                    //  管理者名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_USER_NAME]))
                    {
                        mGroup_Status.AdminUserName = data[mApiManager.API_ITEM_USER_NAME];
                    }
                    //  管理者メールアドレス
                    if (StringIsNotNull(data[mApiManager.API_ITEM_ADMIN_MAIL_ADDRESS]))
                    {
                        mGroup_Status.AdminMailAddress = data[mApiManager.API_ITEM_ADMIN_MAIL_ADDRESS];
                    }
                    //  承認ユーザー番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INVITEES_SEQ]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_INVITEES_SEQ]))
                        {
                            // MemberUserSeq comes from the invitees column and uses the same null
                            // and int.TryParse gates.
                            mGroup_Status.MemberUserSeq = UtilParse.TryParseInt(data[mApiManager.API_ITEM_INVITEES_SEQ]);
                        }
                    }
                    //  承認ユーザー名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INVITEES_NAME]))
                    {
                        mGroup_Status.MemberUserName = data[mApiManager.API_ITEM_INVITEES_NAME];
                    }
                    //  承認ユーザーメールアドレス
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INVITEES_MAIL_ADDRESS]))
                    {
                        mGroup_Status.MemberMailAddress = data[mApiManager.API_ITEM_INVITEES_MAIL_ADDRESS];
                    }
                    //   招待日時
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INVITE_DATE]))
                    {
                        mGroup_Status.InviteDate = data[mApiManager.API_ITEM_INVITE_DATE];
                    }
                    //  承認フラグ
                    if (StringIsNotNull(data[mApiManager.API_ITEM_JOIN_FLAG]))
                    {
                        // JoinFlag is stored as the raw text. It is not mapped to 1 or 0 like the
                        // delete flags.
                        mGroup_Status.JoinFlag = data[mApiManager.API_ITEM_JOIN_FLAG];
                    }
                    // A null value here leaves the flag false. The test is an ordinal, case-sensitive
                    // match against "True". Only that exact text sets the flag; "true", "TRUE" or
                    // "1" all leave it false.
                    mGroup_Status.EachReadFlag = "True".Equals(data[mApiManager.API_ITEM_EACH_READ_FLAG]) ? true : false;
                    // The row is added after EachReadFlag is set, so every entry has that flag
                    // decided, and it is false when the column is null.
                    mGroupStatus_List.Add(mGroup_Status);
                }
            }
            return mGroupStatus_List;
        }
        #endregion

        #region 業界情報

        /// <summary>
        /// 業界情報
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<Industry> GetIndustryList(List<Dictionary<string, string>> result)
        {
            // 業界情報
            List<Industry> mIndustry_List = new List<Industry>();
            // Null or empty input returns an empty list.
            if (result != null && result.Count > 0)
            {
                foreach (Dictionary<string, string> data in result)
                {
                    Industry mIndustry = new Industry();
                    //  業界
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INDUSTRY_TYPE]))
                    {
                        // IndustryType is stored as text, and IndustryKbn is the numeric code read
                        // next.
                        mIndustry.IndustryType = data[mApiManager.API_ITEM_INDUSTRY_TYPE];
                    }
                    //  業界区分
                    if (StringIsNotNull(data[mApiManager.API_ITEM_INDUSTRY_KBN]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_INDUSTRY_KBN]))
                        {
                            mIndustry.IndustryKbn = UtilParse.TryParseInt(data[mApiManager.API_ITEM_INDUSTRY_KBN]);
                        }
                    }
                    // No check is made for duplicate IndustryKbn values across rows.
                    mIndustry_List.Add(mIndustry);
                }
            }
            return mIndustry_List;
        }
        #endregion

        #region タグ情報

        /// <summary>
        /// タグ情報
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<Tag> GetTagList(List<Dictionary<string, string>> result)
        {
            // タグ情報
            List<Tag> mTag_List = new List<Tag>();
            // Null or empty input returns an empty list.
            if (result != null && result.Count > 0)
            {
                foreach (Dictionary<string, string> data in result)
                {
                    Tag mTag = new Tag();

                    //  連番
                    if (StringIsNotNull(data[mApiManager.API_ITEM_SERVER_ID]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_SERVER_ID]))
                        {
                            // The tag's number comes from the SERVER_ID column.
                            mTag.ServerID = UtilParse.TryParseInt(data[mApiManager.API_ITEM_SERVER_ID]);
                        }
                    }
                    //  ユーザー番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_USER_SEQ]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_USER_SEQ]))
                        {
                            mTag.UserSeq = UtilParse.TryParseInt(data[mApiManager.API_ITEM_USER_SEQ]);
                        }
                    }
                    //  タグ名
                    if (StringIsNotNull(data[mApiManager.API_ITEM_TAG_NAME]))
                    {
                        mTag.TagName = data[mApiManager.API_ITEM_TAG_NAME];
                    }
                    //  更新日時
                    if (StringIsNotNull(data[mApiManager.API_ITEM_UPDATE_DATE]))
                    {
                        mTag.UpdateDate = data[mApiManager.API_ITEM_UPDATE_DATE];
                    }
                    //  削除フラグ
                    if (StringIsNotNull(data[mApiManager.API_ITEM_DELETE_FLAG]))
                    {
                        // The same 1/0 delete-flag mapping as the other lists.
                        if (ToBoolFromString(data[mApiManager.API_ITEM_DELETE_FLAG]))
                        {
                            mTag.DeleteFlag = DELETE_CHECK_ON;
                        }
                        else
                        {
                            mTag.DeleteFlag = DELETE_CHECK_OFF;
                        }
                    }
                    // Tags are added in row order, with no sorting or filtering on the delete
                    // flag.
                    mTag_List.Add(mTag);
                }
            }
            return mTag_List;
        }
        #endregion

        #region テストコース

        /// <summary>
        /// テストコースデータ取得
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<int> GetTestCourseSeq(List<Dictionary<string, string>> result)
        {
            //テストコース配列
            List<int> mTestCourseSeq_List = new List<int>();
            // Returns only the numbers, one per row, without building TestCourse objects.
            if (result != null && result.Count > 0)
            {
                foreach (Dictionary<string, string> data in result)
                {
                    // テストコース番号
                    int testCourseSeq = 0;
                    //  テストコース番号
                    if (StringIsNotNull(data[mApiManager.API_ITEM_TEST_COURSE_SEQ]))
                    {
                        if (ToIntFromString(data[mApiManager.API_ITEM_TEST_COURSE_SEQ]))
                        {
                            // The value is reached only after int.TryParse accepts the text.
                            testCourseSeq = UtilParse.TryParseInt(data[mApiManager.API_ITEM_TEST_COURSE_SEQ]);
                        }
                    }
                    // The entry is added even when the column is null or not numeric, so the list
                    // has one entry per row. For example, rows holding null and "x" each add 0.
                    mTestCourseSeq_List.Add(testCourseSeq);
                }
            }
            // An empty list is returned for null or empty input.
            return mTestCourseSeq_List;
        }
        /// <summary>
        /// テストコースデータ取得
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public List<TestCourse> GetTestCourseList(List<JsonTestCourse> result, UserInformation loginUserInformation)
        {
            //テストコース配列
            List<TestCourse> mTestCourse_List = new List<TestCourse>();
            // Input here is already typed JsonTestCourse objects, so missing fields surface as
            // null properties rather than KeyNotFoundException. Only the nested course text is
            // read by dictionary key.
            if (result != null && result.Count > 0)
            {
                foreach (JsonTestCourse data in result)
                {
                    TestCourse mTestCourse = new TestCourse();
                    // テストコース番号
                    if (StringIsNotNull(data.course_seq))
                    {
                        if (ToIntFromString(data.course_seq))
                        {
                            // Each typed field still goes through the same null and int.TryParse
                            // gates used for the dictionary rows.
                            mTestCourse.TestCourseSeqNo = UtilParse.TryParseInt(data.course_seq);
                        }
                    }
                    // テストコース名
                    if (StringIsNotNull(data.course_name))
                    {
                        mTestCourse.Name = data.course_name;
                    }
                    // 測定者番号
                    if (StringIsNotNull(data.measurer_id))
                    {
                        if (ToIntFromString(data.measurer_id))
                        {
                            mTestCourse.MeasurerSeqNo = UtilParse.TryParseInt(data.measurer_id);
                        }
                    }
                    // 送信フラグ
                    if (StringIsNotNull(data.send_flg))
                    {
                        // SendFlag reuses the delete-flag constants, so a true value is stored as
                        // 1 and a false value as 0.
                        if (ToBoolFromString(data.send_flg))
                        {
                            mTestCourse.SendFlag = DELETE_CHECK_ON;
                        }
                        else
                        {
                            mTestCourse.SendFlag = DELETE_CHECK_OFF;
                        }
                    }
                    // ユーザ番号
                    if (StringIsNotNull(data.user_seq))
                    {
                        if (ToIntFromString(data.user_seq))
                        {
                            mTestCourse.UserSeqNo = UtilParse.TryParseInt(data.user_seq);
                        }
                    }
                    // 表示名
                    if (StringIsNotNull(data.display_name))
                    {
                        mTestCourse.DisplayName = data.display_name;
                    }
                    // 更新日時
                    if (StringIsNotNull(data.upd_date))
                    {
                        // The update date is copied as text, as in every other list.
                        mTestCourse.UpdateDate = data.upd_date;
                    }
                    // 削除フラグ
                    if (StringIsNotNull(data.delete_flg))
                    {
                        if (ToBoolFromString(data.delete_flg))
                        {
                            mTestCourse.DeleteFlag = DELETE_CHECK_ON;
                        }
                        else
                        {
                            mTestCourse.DeleteFlag = DELETE_CHECK_OFF;
                        }
                    }
                    // 管理者フラグ
                    if (StringIsNotNull(data.admin_flg))
                    {
                        // AdminFlag is mapped the same way: true becomes 1 and false becomes 0,
                        // and a null value leaves it unassigned.
                        if (ToBoolFromString(data.admin_flg))
                        {
                            mTestCourse.AdminFlag = DELETE_CHECK_ON;
                        }
                        else
                        {
                            mTestCourse.AdminFlag = DELETE_CHECK_OFF;
                        }
                    }
                    // Created for every course, so MeasurementPointList is never null. A course
                    // with no point data gets an empty list.
                    List<TestCoursePoint> coursePoint_List = new List<TestCoursePoint>();  //一つのテストコース番号に対応するレコード(ポイント情報)保存用
                    // ポイント情報
                    if (StringIsNotNull(data.course))
                    {
                        // デコードした配列格納用リスト
                        List<Dictionary<string, string>> tmpList = new List<Dictionary<string, string>>();
                        // Replaces the empty list created just above. The course text must be a
                        // JSON array of objects; malformed text makes JsonConvert throw, and the
                        // whole call fails. The JSON literal null yields null, which the check
                        // below handles.
                        tmpList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(data.course);
                        // ポイント情報
                        if (tmpList != null && tmpList.Count > 0)
                        {
                            // Each nested object becomes one TestCoursePoint, in array order.
                            foreach (Dictionary<string, string> data2 in tmpList)
                            {
                                TestCoursePoint coursePoint = new TestCoursePoint();
                                // 表示順
                                if (StringIsNotNull(data2[mApiManager.API_ITEM_TEST_COURSE_INDEX]))
                                {
                                    // The nested keys come from ApiManager as well. Each nested
                                    // object must contain both keys, or the indexer throws.
                                    if (ToIntFromString(data2[mApiManager.API_ITEM_TEST_COURSE_INDEX]))
                                    {
                                        coursePoint.Index = UtilParse.TryParseInt(data2[mApiManager.API_ITEM_TEST_COURSE_INDEX]);
                                    }
                                }
                                // ポイント番号
                                if (StringIsNotNull(data2[mApiManager.API_ITEM_TEST_COURSE_SERVER_ID]))
                                {
                                    if (ToIntFromString(data2[mApiManager.API_ITEM_TEST_COURSE_SERVER_ID]))
                                    {
                                        // PointSeqNo is read from the nested server-id key and
                                        // links the course entry to a point number.
                                        coursePoint.PointSeqNo = UtilParse.TryParseInt(data2[mApiManager.API_ITEM_TEST_COURSE_SERVER_ID]);
                                    }
                                }
                                // The point is added even when both its fields failed their gates,
                                // leaving the defaults in place.
                                coursePoint_List.Add(coursePoint);
                            }
                        }
                    }
                    // The list is always assigned, even when empty, right before the course is
                    // added.
                    mTestCourse.MeasurementPointList = coursePoint_List;
                    mTestCourse_List.Add(mTestCourse);
                }
            }
            // Courses come back in input order, each carrying its own decoded point list.
            return mTestCourse_List;
        }
        #endregion
        #region バリデーションチェック
        /// <summary>
        /// stringがnullでないかどうか
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool StringIsNotNull(string value)
        {
            // Only null is rejected. An empty or blank string counts as present, so string columns
            // can end up as "" while numeric columns rely on the int.TryParse gate.
            if (value != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 文字列のパースが出来るかどうか
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ToIntFromString(string value)
        {
            int result;
            // Used only as a yes or no check; the parsed number is discarded, and callers parse
            // again with UtilParse.TryParseInt. int.TryParse uses the current culture and accepts
            // surrounding white space and a leading sign, so " 42" and "-7" pass. "4.0", "", null
            // and "2147483648" fail.
            return int.TryParse(value, out result);
        }
        /// <summary>
        /// 文字列をfloatに変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private float ToFloatFromString(string value)
        {
            // Floats have no validation gate, so every caller stores whatever
            // UtilParse.TryParseFloat returns, including for unparsable text.
            return UtilParse.TryParseFloat(value);

        }
        /// <summary>
        /// 削除フラグ取得
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ToBoolFromString(string value)
        {
            // Used for the delete, send and admin flags alike. Callers turn its result into
            // DELETE_CHECK_ON or DELETE_CHECK_OFF.
            return UtilParse.TryParseBool(value);
        }
        #endregion
    }
    #endregion
}

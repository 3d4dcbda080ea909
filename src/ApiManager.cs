/*
 * Wraps one JSON-over-HTTP POST endpoint, where an APINo header picks the operation, and turns
 * each call into a request and each reply into a typed completion event. Each request method
 * except ExecDeviceApi first waits until CommunicateController stops sending device information.
 * It then builds a header dictionary with HttpHeader and a body of key/value rows, attaches a
 * one-shot handler to OnResponseReceived (or OnTestCourseListResponseReceived) and calls the
 * matching sender. The sender posts through HttpPostRequest, unpacks the
 * Status/Value/ErrCode/Result envelope and raises the shared event. The handler there detaches
 * itself, often converts rows through ApiResponseResult, and raises its own ...Finished event, so
 * every handler still attached when a reply is raised receives it. Server error codes become
 * resource messages or indexes through two static lookups over ApiErrorCodeList.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Text;
using System.Windows;

using Newtonsoft.Json;
using ApiResponseHandler = System.Action<int, string, System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>, string, string>;
using TestCourseResponseHandler = System.Action<int, string, System.Collections.Generic.List<LumitesterSC.JsonTestCourse>, string, string>;

namespace LumitesterSC
{
    /// <summary>
    /// Reached mostly through the lazily created instance from SharedManager, but the public
    /// constructor also allows separate instances, each with its own event subscribers and request
    /// flag.
    /// </summary>
    class ApiManager
    {
        /// <summary>
        /// Holds the instance handed out by SharedManager; it stays null until the first call there
        /// and is not reassigned afterwards.
        /// </summary>
        private static ApiManager mApiManager = null;
        /// <summary>
        /// Endpoint for every request, read once when the class is first used from the
        /// CloudServerUrl application setting; the built-in address applies only when that setting
        /// is absent, since ?? reacts to null alone.
        /// </summary>
        private static readonly string SERVER_URL = System.Configuration.ConfigurationManager.AppSettings["CloudServerUrl"] ?? "https://api.example/lsc/r-api-sp-01";
        private const string API_KEY_NAME = "R-API-Key-01";
        /// <summary>
        /// Sent on every request as the x-api-key header through HttpHeader; MaskForLog replaces it
        /// with *** in the logged copy of the headers.
        /// </summary>
        private const string API_KEY = "YOUR_API_KEY";

        private const Int32 REQUEST_TIMEOUT_WAIT_TIME = 60;

        // APINo
        private const string API_REGIST_USER = "RegistUser";
        /// <summary>
        /// These names travel in the APINo header rather than in the URL, so all operations post to
        /// the same SERVER_URL and differ only in this header value and the body.
        /// </summary>
        private const string API_CAN_LOGIN = "CanLogin";
        private const string API_REISSUE_PASSWORD = "ReissuePassword";
        private const string API_CHANGE_PASSWORD = "ChangePassword";
        private const string API_UPDATE_USER = "UpdateUser";
        private const string API_GET_USER_INFO = "GetUserInfo";
        private const string API_CHECK_UPDATE = "CheckUpdate";
        private const string API_EXEC_DATA = "ExecData";
        private const string API_DATA_LIST = "DataList";
        private const string API_EXEC_POINT = "ExecPoint";
        private const string API_POINT_LIST = "PointList";
        private const string API_EXEC_MEASURER = "ExecMeasurer";
        private const string API_MEASURER_LIST = "MeasurerList";
        private const string API_EXEC_DEVICE = "ExecDevice";
        private const string API_INFO_LIST = "InfoList";
        private const string API_GROUP_USER_LIST = "GroupUserList";
        private const string API_INVITE_LIST = "InviteList";
        private const string API_REGIST_GROUP = "RegistGroup";
        private const string API_INVITE_GROUP = "InviteGroup";
        private const string API_GROUP_JOIN = "GroupJoin";
        private const string API_UNSUBSCRIBE_GROUP = "UnsubscribeGroup";
        private const string API_CHECK_APP_VERSION = "CheckAppVersion";
        private const string API_EXEC_TEST_COURSE = "ExecTestCourse";
        private const string API_TEST_COURSE_LIST = "TestCourseList";
        private const string API_INDUSTRY_LIST = "IndustryList";
        public const string API_EXEC_TAG = "ExecTag";
        public const string API_TAG_LIST = "TagList";
        public const string API_CHECK_USER_EXISTS = "CheckUserExists";

        // data
        public readonly string API_ITEM_SERVER_ID = "id";
        /// <summary>
        /// Wire keys for body rows and for reading result rows; they are instance fields, reached
        /// through an ApiManager instance, and changing a value changes the JSON key sent to or
        /// read from the server.
        /// </summary>
        public readonly string API_ITEM_USER_SEQ = "user_seq";
        public readonly string API_ITEM_USER_NAME = "user_name";
        public readonly string API_ITEM_PASSWORD = "password";
        public readonly string API_ITEM_NEW_PASSWORD = "NewPassword";
        public readonly string API_ITEM_UPDATE_DATE = "upd_date";
        public readonly string API_ITEM_DELETE_FLAG = "del_flg";
        public readonly string API_ITEM_MAIL_ADDRESS = "mail_addr";
        public readonly string API_ITEM_COMPANY = "company";
        public readonly string API_ITEM_DEPARTMENT = "department";
        public readonly string API_ITEM_COUNTRY_KBN = "country_kbn";
        public readonly string API_ITEM_AREA_KBN = "area_kbn";
        public readonly string API_ITEM_MEASURER_KBN = "measurer_kbn";
        public readonly string API_ITEM_ADMIN_ICON = "admin_icon";

        /// <summary>
        /// group_user_seq and target_table are the two body keys of CheckUpdateApi; the measurer
        /// and measurer_icon keys are written by ExecMeasurerApi.
        /// </summary>
        public readonly string API_ITEM_GROUP_USER_SEQ = "group_user_seq";
        public readonly string API_ITEM_TARGET_TABLE = "target_table";
        public readonly string API_ITEM_MEASURER_NAME = "measurer";
        public readonly string API_ITEM_MEASURER_ICON = "measurer_icon";

        public readonly string API_ITEM_INFO_SEQ = "info_seq";
        public readonly string API_ITEM_INFO_START_DATE = "info_start_date";
        public readonly string API_ITEM_INFO_END_DATE = "info_end_date";
        public readonly string API_ITEM_LANG_KBN = "lang_kbn";
        public readonly string API_ITEM_TITLE = "title";
        public readonly string API_ITEM_TEXT1 = "text1";
        public readonly string API_ITEM_PHOTO1 = "photo1";
        public readonly string API_ITEM_PHOTO1_VALUE = "photo1_value";
        public readonly string API_ITEM_TEXT2 = "text2";
        public readonly string API_ITEM_PHOTO2 = "photo2";
        public readonly string API_ITEM_PHOTO2_VALUE = "photo2_value";
        public readonly string API_ITEM_TEXT3 = "text3";
        public readonly string API_ITEM_PHOTO3 = "photo3";
        public readonly string API_ITEM_PHOTO3_VALUE = "photo3_value";
        public readonly string API_ITEM_TEXT4 = "text4";
        public readonly string API_ITEM_PHOTO4 = "photo4";
        public readonly string API_ITEM_PHOTO4_VALUE = "photo4_value";
        public readonly string API_ITEM_TEXT5 = "text5";
        public readonly string API_ITEM_PHOTO5 = "photo5";
        public readonly string API_ITEM_PHOTO5_VALUE = "photo5_value";

        /// <summary>
        /// Keys shared by measurement data and measurement point rows: ExecMeamentDataApi and
        /// ExecMeamentPointApi both write set_place, point, photo, photo_value, ref_value1 and
        /// ref_value2.
        /// </summary>
        public readonly string API_ITEM_SET = "set_place";
        public readonly string API_ITEM_POINT = "point";
        public readonly string API_ITEM_PHOTO = "photo";
        public readonly string API_ITEM_PHOTO_VALUE = "photo_value";
        public readonly string API_ITEM_REF_VALUE1 = "ref_value1";
        public readonly string API_ITEM_REF_VALUE2 = "ref_value2";
        public readonly string API_ITEM_DISPLAY_NAME = "display_name";

        /// <summary>
        /// Per-measurement device and result fields written by ExecMeamentDataApi;
        /// API_ITEM_DATA_MEASURER_NAME holds the same "measurer" key as API_ITEM_MEASURER_NAME, and
        /// the data upload writes through the latter.
        /// </summary>
        public readonly string API_ITEM_SERIAL_NO = "serial_no";
        public readonly string API_ITEM_MAIN_FW_VERSION = "main_fw_ver";
        public readonly string API_ITEM_BLE_FW_VERSION = "ble_fw_ver";
        public readonly string API_ITEM_PARAMETER_VERSION = "parameter_ver";
        public readonly string API_ITEM_DATA_SAVE_NUM = "data_save_num";
        public readonly string API_ITEM_MEASURE_DATE = "measure_date";
        public readonly string API_ITEM_TIME_ZONE_FIELD = "time_zone_field";
        public readonly string API_ITEM_ZERO_CALIBRATION_VALUE = "zero_calibration_value";
        public readonly string API_ITEM_SPAN_CALIBRATION_VALUE = "span_calibration_value";
        public readonly string API_ITEM_RLU_VALUE = "value";
        public readonly string API_ITEM_TEMPERATURE = "temperature";
        public readonly string API_ITEM_STATE_FLAG = "state_flg";
        public readonly string API_ITEM_RESULT = "result";
        public readonly string API_ITEM_DATA_MEASURER_NAME = "measurer";
        public readonly string API_ITEM_BIKO = "biko";
        public readonly string API_ITEM_INSERT_DATE = "insert_date";
        public readonly string API_ITEM_DEVICE_NAME = "device_name";
        public readonly string API_ITEM_OS_VERSION = "os_ver";
        public readonly string API_ITEM_APP_VERSION = "app_ver";
        public readonly string API_ITEM_IMEI = "imei";
        public readonly string API_ITEM_MEASURE_MODE = "measure_mode";
        public readonly string API_ITEM_SUB_INFORMATION = "sub_information";

        /// <summary>
        /// Keys for group and invitation bodies: InviteGroupApi and GroupJoinApi both put
        /// invite_seq into the body, and GroupJoinApi adds join_flg.
        /// </summary>
        public readonly string API_ITEM_INVITE_SEQ = "invite_seq";
        public readonly string API_ITEM_GROUP_SEQ = "group_seq";
        public readonly string API_ITEM_GROUP_NAME = "group_name";
        public readonly string API_ITEM_EACH_READ_FLAG = "each_read_flg";
        public readonly string API_ITEM_AUTHORITY_KBN = "authority_kbn";
        public readonly string API_ITEM_JOIN_FLAG = "join_flg";
        public readonly string API_ITEM_ADMIN_MAIL_ADDRESS = "admin_mail_addr";
        public readonly string API_ITEM_INVITEES_SEQ = "invitees_seq";
        public readonly string API_ITEM_INVITEES_NAME = "invitees_name";
        /// <summary>
        /// Same "mail_addr" key as API_ITEM_MAIL_ADDRESS, so either name addresses the same JSON
        /// field.
        /// </summary>
        public readonly string API_ITEM_INVITEES_MAIL_ADDRESS = "mail_addr";
        public readonly string API_ITEM_INVITE_DATE = "invite_date";

        /// <summary>
        /// Keys for ExecDeviceApi, which fills all eight from fixed positions of its list; the
        /// first four repeat the values of API_ITEM_SERIAL_NO through API_ITEM_PARAMETER_VERSION.
        /// </summary>
        public readonly string API_ITEM_DEVICE_SERIALNO = "serial_no";
        public readonly string API_ITEM_DEVICE_MAIN_FW_VER = "main_fw_ver";
        public readonly string API_ITEM_DEVICE_BLE_FW_VER = "ble_fw_ver";
        public readonly string API_ITEM_DEVICE_PARAMETER_VER = "parameter_ver";
        public readonly string API_ITEM_DEVICE_KANRI_BLOCK = "kanri_block";
        public readonly string API_ITEM_DEVICE_DEVICE_BLOCK = "device_block";
        public readonly string API_ITEM_DEVICE_ERR_RIREKI = "err_rireki";
        public readonly string API_ITEM_DEVICE_PERSONAL_RIREKI = "personal_rireki";

        /// <summary>
        /// Test course keys; ExecTestCourseApi writes the course fields through JsonTestCourse
        /// property names and uses only the master seq, index, server id and update date keys for
        /// its nested point rows.
        /// </summary>
        public readonly string API_ITEM_TEST_COURSE_SEQ = "course_seq";
        public readonly string API_ITEM_TEST_COURSE_COURSE_NAME = "course_name";
        public readonly string API_ITEM_TEST_COURSE_MEASURER_ID = "measurer_id";
        public readonly string API_ITEM_TEST_COURSE_SEND_FLAG = "send_flg";
        public readonly string API_ITEM_TEST_COURSE_USER_SEQ = "user_seq";
        public readonly string API_ITEM_TEST_COURSE_UPDATE_DATE = "upd_date";
        public readonly string API_ITEM_TEST_COURSE_DELETE_FLAG = "delete_flg";
        public readonly string API_ITEM_TEST_COURSE_DISPLAY_NAME = "display_name";
        public readonly string API_ITEM_TEST_COURSE = "course";
        public readonly string API_ITEM_TEST_COURSE_ADMIN_FLAG = "admin_flg";
        public readonly string API_ITEM_TEST_COURSE_MASTER_SEQ = "course_master_seq";
        public readonly string API_ITEM_TEST_COURSE_SERVER_ID = "server_id";
        public readonly string API_ITEM_TEST_COURSE_INDEX = "course_index";

        /// <summary>
        /// cloud_enabled_flg goes into the CanLoginApi and RegisterUserApi bodies; cloud_status is
        /// written by UpdateUserApi.
        /// </summary>
        public readonly string API_ITEM_CLOUD_ENABLED_FLG = "cloud_enabled_flg";
        public readonly string API_ITEM_CLOUD_STATUS = "cloud_status";

        /// <summary>
        /// os is sent by CheckAppVersionApi together with API_ITEM_OS_VALUE; industry_kbn is
        /// written by UpdateUserApi.
        /// </summary>
        public readonly string API_ITEM_OS = "os";
        public readonly string API_ITEM_INDUSTRY_KBN = "industry_kbn";
        public readonly string API_ITEM_INDUSTRY_TYPE = "industry_type";

        public readonly string API_ITEM_TAG_NAME = "tag_name";

        /// <summary>
        /// Fixed value that CheckAppVersionApi sends under the os key; unlike the readonly key
        /// fields it is a private const.
        /// </summary>
        const string API_ITEM_OS_VALUE = "1";

        // results
        public readonly int SUCCESS = 1;
        /// <summary>
        /// Status numbers reaching the one-shot handlers are either the envelope's parsed Status
        /// (1, 0 or -1) or UNEXPECTED_ERROR for a non-200 reply or an exception, so a server "-1"
        /// and a local failure both arrive as -1. API_ERROR has no initializer and therefore holds
        /// 0, the same number a "0" Status produces.
        /// </summary>
        public readonly int UNEXPECTED_ERROR = -1;
        public readonly int INTERNET_DISCONNECT = -2;
        public readonly int API_ERROR;

        // error codes
        public enum NS_ENUM
        {
            /// <summary>
            /// Members follow the order of ApiErrorCodeList, so an int cast of a member equals what
            /// GetIntApiErrorCode returns: (int)NS_ENUM.E00014 is 10 and
            /// GetIntApiErrorCode("E00014") is also 10. A new code has to be added at the same
            /// position in both.
            /// </summary>
            E00001,
            E00002,
            E00003,
            E00004,
            E00005,
            E00006,
            E00007,
            E00008,
            E00009,
            E00010,
            E00014,
            X00001
        }

        /// <summary>
        /// Lookup table for both static converters; what matters is the position, not the digits in
        /// the code, so reordering entries changes every mapping in GetApiErrorMessage and every
        /// value of GetIntApiErrorCode.
        /// </summary>
        private static String[] ApiErrorCodeList =
        {
            "E00001",
            "E00002",
            "E00003",
            "E00004",
            "E00005",
            "E00006",
            "E00007",
            "E00008",
            "E00009",
            "E00010",
            "E00014",
            "X00001"
        };

        /// <summary>
        /// ChangeGroupApi writes DELETE or NOT_DELETE into del_flg from its deleteFlag argument,
        /// and EACH_READ_ON or EACH_READ_OFF into each_read_flg from eachReadFlag.
        /// </summary>
        const string DELETE = "1";
        const string NOT_DELETE = "0";
        const string EACH_READ_ON = "1";
        const string EACH_READ_OFF = "0";

        /// <summary>
        /// GroupJoinApi sends GROUP_JOIN_ACCEPT as join_flg when isJoin is true and GROUP_JOIN_DENY
        /// otherwise.
        /// </summary>
        const string GROUP_JOIN_DENY = "0";
        const string GROUP_JOIN_ACCEPT = "1";

        /// <summary>
        /// Sent as upd_date by DataListApi, PointListApi, MeasurerListApi and TagListApi when
        /// updateDate is null, and by InfoListApi and TestCourseListApi when
        /// UtilDate.IsInitialDateTime reports an initial date.
        /// </summary>
        const string DEFAULT_REQUEST_DATE = "2000-01-01 00:00:00.000";

        /// <summary>
        /// Top-level envelope keys read by both senders with the dictionary indexer. A reply of an
        /// accepted size that lacks Status, Value or ErrCode throws KeyNotFoundException, which
        /// lands in the sender's catch and is reported as UNEXPECTED_ERROR.
        /// </summary>
        const string RETURN_STATUS = "Status";
        const string RETURN_VALUE = "Value";
        const string RETURN_ERROR_CODE = "ErrCode";
        const string RETURN_RESULT = "Result";

        /// <summary>
        /// Accepted envelope sizes: 3 keys means Status, Value and ErrCode, and 4 means Result is
        /// present too. Result is read only at 4, and an envelope of any other size makes the
        /// senders raise no event at all.
        /// </summary>
        const int RETURN_COUNT_MIN = 3;
        const int RETURN_COUNT_MAX = 4;

        // ログに値を出さない項目
        private static readonly string[] LOG_MASK_KEYS = { "Password", "x-api-key", "password", "NewPassword" };

        /// <summary>
        /// Set true by SendTestCourseListApiRequest just before its POST and back to false once the
        /// HTTP status has been read.
        /// </summary>
        private bool mSendingHttpRequestFlag;

        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check even with no
        /// outside subscriber. OnResponseReceived and OnTestCourseListResponseReceived carry
        /// status, Value, Result rows, ErrCode and an error text from the two senders to the
        /// one-shot handlers; the ...Finished events carry the converted outcome onward.
        /// </summary>
        public event ApiResponseHandler OnResponseReceived = delegate { };
        public event TestCourseResponseHandler OnTestCourseListResponseReceived = delegate { };
        public event Action<int, string, int> OnCanLoginFinished = delegate { };
        public event Action<int, string> OnReissuePasswordFinished = delegate { };
        public event Action<int, string, int> OnRegisterUserFinished = delegate { };
        public event Action<int, string> OnChangePasswordFinished = delegate { };
        public event Action<int, string> OnUpdateUserFinished = delegate { };
        public event Action<int, string, UserInformation> OnGetUserInfoFinished = delegate { };
        public event Action<int, string> OnChangeGroupFinished = delegate { };
        public event Action<int, string> OnInviteGroupFinished = delegate { };
        public event Action<int, string, string, List<GroupUser>> OnGetGroupUserFinished = delegate { };
        public event Action<int, string> OnGroupJoinFinished = delegate { };
        public event Action<int, string> OnUnsubsribeGroupFinished = delegate { };
        public event Action<int, string, List<GroupStatus>> OnInviteListFinished = delegate { };
        public event Action<int, string, string> OnCheckUpdateFinished = delegate { };
        public event Action<int, string, List<int>> OnExecMeasurementPointFinished = delegate { };
        public event Action<int, string, List<MeasurementPoint>> OnPointListFinished = delegate { };
        public event Action<int, string, List<int>> OnExecMeasurerFinished = delegate { };
        public event Action<int, string, List<Measurer>> OnMeasurerListFinished = delegate { };
        public event Action<int, string, List<Notice>> OnInfoListFinished = delegate { };
        public event Action<int, string, List<int>> OnExecMeamentDataFinished = delegate { };
        public event Action<int, string, List<MeasurementData>> OnDataListFinished = delegate { };
        /// <summary>
        /// Raised with true whenever ExecDeviceApi receives any response, whatever its status.
        /// </summary>
        public event Action<bool> OnExecDeviceFinished = delegate { };
        public event Action<int, string, string> OnCheckAppVersion = delegate { };
        public event Action<int, string, List<int>> OnExecTestCourseFinished = delegate { };
        public event Action<int, string, List<TestCourse>> OnTestCourseListFinished = delegate { };
        public event Action<int, string, List<Industry>> OnIndustryListFinished = delegate { };
        public event Action<int, string, List<int>> OnExecTagFinished = delegate { };
        public event Action<int, string, List<Tag>> OnTagListFinished = delegate { };
        public event Action<int, string> OnCheckUserExistsFinished = delegate { };

        public ApiManager()
        {

        }

        /// <summary>
        /// インスタンス取得
        /// </summary>
        public static ApiManager SharedManager()
        {
            // Lazy creation: the first caller constructs the instance and every later call returns
            // that same object, so subscriptions made on it are shared by all callers.
            if (mApiManager == null)
            {
                mApiManager = new ApiManager();
            }
            return mApiManager;
        }

        /// <summary>
        /// APIエラーコードをアプリケーションエラーメッセージに変換する。
        /// </summary>
        public static string GetApiErrorMessage(string apiErrorCode)
        {
            // Stays empty when the code is unknown or null, because Array.IndexOf then returns -1
            // and no case matches; callers get an empty message rather than an exception.
            String message = String.Empty;
            int pos = Array.IndexOf(ApiErrorCodeList, apiErrorCode);
            // Switches on the table position, e.g. "E00003" sits at index 2 and yields the
            // WD_ERR_02 resource, while "X00001" sits at index 11. The case labels need not be in
            // order; each only has to match its table index.
            switch (pos)
            {
                case 0:
                    message = Common.GetResource("WD_ERR_21");    // ユーザーIDに該当する情報がありません。
                    break;
                case 1:
                    message = Common.GetResource("WD_ERR_03");    // すでに登録済みのメールアドレスです。
                    break;
                case 2:
                    message = Common.GetResource("WD_ERR_02");    // パスワードに誤りがあります。
                    break;
                case 3:
                    message = Common.GetResource("WD_CHK_12");    // メールアドレスまたはパスワードが間違っています。
                    break;
                case 4:
                    message = Common.GetResource("WD_ERR_24");    // グループ分けに該当する情報がありません。
                    break;
                case 5:
                    message = Common.GetResource("WD_ERR_16");    // ユーザー情報に誤りがあります。
                    break;
                case 6:
                    message = Common.GetResource("WD_ERR_25");    // 計測者情報に該当するユーザーがありません。
                    break;
                case 7:
                    message = Common.GetResource("WD_CHK_13");    // 他端末でログインされているかメールアドレスまたはパスワードが間違っています。
                    break;
                case 8:
                    message = Common.GetResource("WD_ERR_26");    // メールアドレスに該当するユーザーは見つかりませんでした。
                    break;
                case 9:
                    message = Common.GetResource("WD_ERR_23");    // 招待に必要な情報に足りないものがあります。
                    break;
                case 11:
                    message = Common.GetResource("WD_ERR_36");    // クラウドサーバーとの不整合ため、ログインに失敗しました。
                    break;
                case 10:
                    message = Common.GetResource("WD_ERR_18");    // テストコースの上限に達しています。\n新規登録したい場合、既に登録されている\nテストコースを削除してください。
                    break;
            }
            return message;
        }

        /// <summary>
        /// APIエラーコードをInt値に変換する。
        /// </summary>
        public static Int32 GetIntApiErrorCode(string apiErrorCode)
        {
            // Returns the position in ApiErrorCodeList, or -1 for any code not in it: "E00001"
            // gives 0 and "E00014" gives 10, which callers can compare with an int cast of an
            // NS_ENUM member.
            Int32 returnValue = Array.IndexOf(ApiErrorCodeList, apiErrorCode);
            return returnValue;
        }

        /// <summary>
        /// Posts mail address, password and cloud flag with empty UserSeq and Password headers. On
        /// Status 1 the Value text is converted with UtilParse.TryParseInt and becomes the third
        /// argument of OnCanLoginFinished; on any other status that argument is 0.
        /// </summary>
        public async Task CanLoginApi(string mailAddress, string password, int cloudEnabledFlg)
        {
            // Waits until CommunicateController reports no device information being sent, so this
            // request never starts during that transfer; the same wait opens every request method
            // except ExecDeviceApi.
            await CheckSendingDeviceInfoHttpRequest();

            // The two empty strings fill the UserSeq and Password slots, so those headers are sent
            // with empty values; Language comes from the app_language resource.
            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_CAN_LOGIN, string.Empty, string.Empty,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            var dict = new Dictionary<string, string>();
            dict.Add(API_ITEM_PASSWORD, password);
            dict.Add(API_ITEM_MAIL_ADDRESS,  mailAddress);
            dict.Add(API_ITEM_CLOUD_ENABLED_FLG, cloudEnabledFlg.ToString());
            targetBody.Add(dict);

            ApiResponseHandler handler = null;
            // Declared as null first so the lambda can refer to its own delegate and detach
            // itself; it runs on the first response raised on OnResponseReceived after it is
            // attached.
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                // Detaching before anything else keeps this handler from running again on a later
                // request's response, even if the code below throws.
                OnResponseReceived -= handler;

                var returnValue = 0;

                if (status == SUCCESS)
                {
                    returnValue = ToIntFromString(value);
                    OnCanLoginFinished(status, apiErrorCode, returnValue);
                }
                else
                {
                    OnCanLoginFinished(status, apiErrorCode, returnValue);
                }
            });

            // Attached before sending because SendApiRequest raises the event as soon as the reply
            // has been read; attaching afterwards would miss it.
            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Sends only the mail address with empty credentials and reports the raw status and error
        /// code through OnReissuePasswordFinished, without looking at Value or Result.
        /// </summary>
        public async Task ReissuePasswordApi(string mailAddress)
        {
            await CheckSendingDeviceInfoHttpRequest();

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_REISSUE_PASSWORD, string.Empty, string.Empty,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            var dict = new Dictionary<string, string>();
            dict.Add(API_ITEM_MAIL_ADDRESS, mailAddress);
            targetBody.Add(dict);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int statusCode, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                OnReissuePasswordFinished(statusCode, apiErrorCode);
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Same shape as CanLoginApi: mail address and cloud flag in the body, empty credentials in
        /// the header, and on Status 1 the Value text parsed into the int passed to
        /// OnRegisterUserFinished; otherwise 0 is passed.
        /// </summary>
        public async Task RegisterUserApi(string mailAddress, int cloudEnableFlg)
        {
            await CheckSendingDeviceInfoHttpRequest();

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_REGIST_USER, string.Empty, string.Empty,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            var dict = new Dictionary<string, string>();
            dict.Add(API_ITEM_MAIL_ADDRESS, mailAddress);
            dict.Add(API_ITEM_CLOUD_ENABLED_FLG, cloudEnableFlg.ToString());
            targetBody.Add(dict);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                var returnValue = 0;

                if (status == SUCCESS)
                {
                    returnValue = ToIntFromString(value);
                    OnRegisterUserFinished(status, apiErrorCode, returnValue);
                }
                else
                {
                    OnRegisterUserFinished(status, apiErrorCode, 0);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Signs the request with the current user's UserSeq and Password headers and sends the new
        /// password under NewPassword; both the header Password and the body NewPassword are
        /// replaced with *** when the request is logged.
        /// </summary>
        public async Task ChangePasswordApi(UserInformation loginUserInformation, string newPassword)
        {
            await CheckSendingDeviceInfoHttpRequest();

            // UserSeq becomes text here because every header and body value in this class is a
            // string.
            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_CHANGE_PASSWORD, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            var dict = new Dictionary<string, string>();
            dict.Add(API_ITEM_NEW_PASSWORD, newPassword);
            targetBody.Add(dict);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                OnChangePasswordFinished(status, apiErrorCode);
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Sends the whole profile as one body row built from userInformation, including update
        /// date and delete flag, and reports only status and error code.
        /// </summary>
        public async Task UpdateUserApi(UserInformation userInformation)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = userInformation.UserSeq.ToString();
            var password = userInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_UPDATE_USER, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            var dict = new Dictionary<string, string>();
            // Dictionary.Add throws on a repeated key, so each key can appear only once in this
            // row; a null property value is still added and serialized as JSON null.
            dict.Add(API_ITEM_COMPANY, userInformation.Company);
            dict.Add(API_ITEM_DEPARTMENT, userInformation.Department);
            dict.Add(API_ITEM_COUNTRY_KBN, userInformation.CountryKbn.ToString());
            dict.Add(API_ITEM_AREA_KBN, userInformation.AreaKbn.ToString());
            dict.Add(API_ITEM_USER_NAME, userInformation.UserID);
            dict.Add(API_ITEM_MAIL_ADDRESS, userInformation.MailAddress);
            dict.Add(API_ITEM_MEASURER_KBN, userInformation.MeasurerKbn.ToString());
            dict.Add(API_ITEM_ADMIN_ICON, userInformation.AdminIcon.ToString());
            dict.Add(API_ITEM_CLOUD_STATUS, userInformation.CloudStatus.ToString());
            dict.Add(API_ITEM_UPDATE_DATE, userInformation.UpdateDate);
            dict.Add(API_ITEM_DELETE_FLAG, userInformation.DeleteFlag.ToString());
            dict.Add(API_ITEM_INDUSTRY_KBN, userInformation.IndustryKbn.ToString());

            targetBody.Add(dict);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                OnUpdateUserFinished(status, apiErrorCode);
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Takes its credentials from the arguments rather than from a UserInformation. On Status 1
        /// ApiResponseResult.GetUserInformation builds a UserInformation from the Result rows; any
        /// other status passes null.
        /// </summary>
        public async Task GetUserInfoApi(int userSeq, string password)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userID = userSeq.ToString();
            var loginPassword = password;
            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_GET_USER_INFO, userID, loginPassword,
                                                                           Common.GetResource("app_language"), API_KEY);

            // An empty list serializes to [] and is posted as the whole body.
            List<Dictionary<string, string>> emptyTargetBody = new List<Dictionary<string, string>>();

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    UserInformation resultInfo = apiResult.GetUserInformation(result);

                    OnGetUserInfoFinished(status, apiErrorCode, resultInfo);
                }
                else
                {
                    OnGetUserInfoFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, emptyTargetBody);
        }

        /// <summary>
        /// Sends the seq to check as user_seq with empty credentials; both branches raise
        /// OnCheckUserExistsFinished with the same arguments, so listeners tell the outcome apart
        /// only by status and error code.
        /// </summary>
        public async Task CheckUserExistsApi(int userSeq)
        {
            await CheckSendingDeviceInfoHttpRequest();

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_CHECK_USER_EXISTS, string.Empty, string.Empty,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            var dict = new Dictionary<string, string>();
            dict.Add(API_ITEM_USER_SEQ, userSeq.ToString());
            targetBody.Add(dict);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    OnCheckUserExistsFinished(status, apiErrorCode);
                }
                else
                {
                    OnCheckUserExistsFinished(status, apiErrorCode);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Posts a body holding one empty row, serialized as [{}], with empty credentials. On
        /// Status 1 the Result rows become Industry objects through
        /// ApiResponseResult.GetIndustryList; otherwise the list argument is null.
        /// </summary>
        public async Task IndustryListApi()
        {
            await CheckSendingDeviceInfoHttpRequest();

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_INDUSTRY_LIST, string.Empty, string.Empty,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            var dict = new Dictionary<string, string>();
            targetBody.Add(dict);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    List<Industry> resultList  = apiResult.GetIndustryList(result);

                    OnIndustryListFinished(status, apiErrorCode, resultList);
                }
                else
                {
                    OnIndustryListFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its exceptions and learn of completion
        /// only through OnCheckUpdateFinished. Value is passed on when Status is 1 and Value is
        /// non-empty; an empty or missing Value and every other status produce null.
        /// </summary>
        public async void CheckUpdateApi(UserInformation loginUserInformation, int groupUserSeq, string targetTableName)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_CHECK_UPDATE, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            var dict = new Dictionary<string, string>();
            dict.Add(API_ITEM_GROUP_USER_SEQ, groupUserSeq.ToString());
            dict.Add(API_ITEM_TARGET_TABLE, targetTableName);
            targetBody.Add(dict);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        OnCheckUpdateFinished(status, apiErrorCode, value);
                    }
                    else
                    {
                        OnCheckUpdateFinished(status, apiErrorCode, null);
                    }
                }
                else
                {
                    OnCheckUpdateFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Uploads one body row per MeasurementData, in list order, and on Status 1 hands the ids
        /// from the Result rows to OnExecMeamentDataFinished.
        /// </summary>
        public async Task ExecMeamentDataApi(UserInformation loginUserInformation, List<MeasurementData> measurementDataList)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_EXEC_DATA, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            foreach (MeasurementData measurementData in measurementDataList)
            {
                var updateDate = measurementData.UpdateDate;
                // GetRequestServerID sends positive ids as text and anything else, negatives
                // included, as an empty string: 15 becomes "15", -1 becomes "".
                var serverID = GetRequestServerID(measurementData.ServerID);    // 0なら未指定扱い

                Dictionary<string, string> item = new Dictionary<string, string>();
                item.Add(API_ITEM_SERVER_ID, serverID);
                item.Add(API_ITEM_USER_SEQ, measurementData.UserSeq.ToString());
                item.Add(API_ITEM_SERIAL_NO, measurementData.SerialNo.ToString());
                item.Add(API_ITEM_MAIN_FW_VERSION, measurementData.MainFwVer);
                item.Add(API_ITEM_BLE_FW_VERSION, measurementData.BleFwVer);
                item.Add(API_ITEM_PARAMETER_VERSION, measurementData.ParameterVer.ToString());
                item.Add(API_ITEM_DATA_SAVE_NUM, measurementData.DataSaveNum.ToString());
                item.Add(API_ITEM_MEASURE_DATE, measurementData.MeasureDate);
                item.Add(API_ITEM_TIME_ZONE_FIELD, measurementData.MeasureTimeZoneFiled);
                item.Add(API_ITEM_ZERO_CALIBRATION_VALUE, measurementData.ZeroCalibrationValue.ToString());
                item.Add(API_ITEM_SPAN_CALIBRATION_VALUE, measurementData.SpanCalibrationValue.ToString());
                item.Add(API_ITEM_RLU_VALUE, measurementData.Value.ToString());
                item.Add(API_ITEM_TEMPERATURE, measurementData.Temperature.ToString());
                item.Add(API_ITEM_STATE_FLAG, measurementData.StateFlg.ToString());
                item.Add(API_ITEM_SET, measurementData.Set);
                item.Add(API_ITEM_POINT, measurementData.Point);
                // The photo key is always sent empty; the image text travels under photo_value,
                // taken from PhotoValue.
                item.Add(API_ITEM_PHOTO, "");
                item.Add(API_ITEM_PHOTO_VALUE, measurementData.PhotoValue);
                item.Add(API_ITEM_REF_VALUE1, measurementData.RefValue1.ToString());
                item.Add(API_ITEM_REF_VALUE2, measurementData.RefValue2.ToString());
                item.Add(API_ITEM_RESULT, measurementData.Result);
                item.Add(API_ITEM_MEASURER_NAME, measurementData.Measurer);
                item.Add(API_ITEM_BIKO, measurementData.Biko);
                item.Add(API_ITEM_INSERT_DATE, measurementData.InsertDate);
                item.Add(API_ITEM_DEVICE_NAME, measurementData.DeviceName);
                item.Add(API_ITEM_OS_VERSION, measurementData.OsVer);
                item.Add(API_ITEM_APP_VERSION, measurementData.AppVer);
                item.Add(API_ITEM_IMEI, measurementData.Imei);
                item.Add(API_ITEM_MEASURE_MODE, measurementData.MeasureMode.ToString());
                item.Add(API_ITEM_UPDATE_DATE, updateDate);
                item.Add(API_ITEM_DELETE_FLAG, measurementData.DeleteFlg.ToString());
                // These keys are written as literals rather than through API_ITEM fields, so
                // changing one of them means editing it here.
                item.Add("measure_no", measurementData.MeasureNo.ToString());
                item.Add("point_id", measurementData.PointID.ToString());
                item.Add("course_seq", measurementData.CourseSeq.ToString());
                item.Add("step_no", measurementData.StepNo.ToString());
                item.Add("course_name", measurementData.CourseName);
                item.Add("state_flg2", measurementData.StateFlag2.ToString());
                item.Add(API_ITEM_SUB_INFORMATION, measurementData.SubInformation);
                targetBody.Add(item);
            }

            ApiResponseHandler handler = null;

            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var serverIDList = new List<int>();

                    // A null or empty Result still yields an empty list on success; null reaches
                    // the listener only when Status is not 1.
                    if (result != null && result.Count > 0)
                    {
                        for (var i = 0; i < result.Count; i++)
                        {
                            // Every row must contain the id key. A row without it makes the
                            // indexer throw inside this handler; the exception reaches
                            // SendApiRequest's catch, which raises OnResponseReceived again, but
                            // this handler has already detached, so OnExecMeamentDataFinished is
                            // not raised. Otherwise the list keeps the order of the Result rows.
                            var serverID = UtilParse.TryParseInt(result[i][API_ITEM_SERVER_ID]);
                            serverIDList.Add(serverID);
                        }
                    }

                    OnExecMeamentDataFinished(status, apiErrorCode, serverIDList);
                }
                else
                {
                    OnExecMeamentDataFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Asks for the data rows of userSeq, which may differ from the login user whose
        /// credentials sign the header, sending updateDate as upd_date. On Status 1
        /// ApiResponseResult.GetDataList converts the Result rows.
        /// </summary>
        public async Task DataListApi(UserInformation loginUserInformation, int userSeq, string updateDate)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var loginUserSeq = loginUserInformation.UserSeq.ToString();

            // GET request header.
            var password = loginUserInformation.Password;
            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_DATA_LIST, loginUserSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            // 日付の指定がなければ2000-01-01 00:00:00.000で初期化
            var requestUpdateDate = DEFAULT_REQUEST_DATE;
            // Only null brings in DEFAULT_REQUEST_DATE; an empty string is sent as it is.
            if (updateDate != null)
            {
                requestUpdateDate = updateDate;
            }

            // GET request message.
            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_USER_SEQ, userSeq.ToString());
            item.Add(API_ITEM_UPDATE_DATE, requestUpdateDate);
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    List<MeasurementData> measurementList = apiResult.GetDataList(result);

                    OnDataListFinished(status, apiErrorCode, measurementList);
                }
                else
                {
                    OnDataListFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Uploads measurement points in list order; photo_value is produced from the point's Photo
        /// and the login user's seq by Icons.GetPointIconPhotoString. Returned ids are collected
        /// exactly as in ExecMeamentDataApi.
        /// </summary>
        public async Task ExecMeamentPointApi(UserInformation loginUserInformation, List<MeasurementPoint> measurementPointList)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_EXEC_POINT, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            foreach (MeasurementPoint measurementPoint in measurementPointList)
            {
                var updateDate = measurementPoint.UpdateDate;
                var serverID = GetRequestServerID(measurementPoint.ServerID);    // 0なら未指定扱い

                Dictionary<string, string> item = new Dictionary<string, string>();
                item.Add(API_ITEM_SERVER_ID, serverID);
                item.Add(API_ITEM_USER_SEQ, measurementPoint.UserSeq.ToString());
                item.Add(API_ITEM_SET, measurementPoint.Set);
                item.Add(API_ITEM_POINT, measurementPoint.Point);
                item.Add(API_ITEM_PHOTO, measurementPoint.Photo);
                var pointIcon = Icons.GetPointIconPhotoString(loginUserInformation.UserSeq, measurementPoint.Photo);
                item.Add(API_ITEM_PHOTO_VALUE, pointIcon);
                item.Add(API_ITEM_REF_VALUE1, measurementPoint.RefValue1.ToString());
                item.Add(API_ITEM_REF_VALUE2, measurementPoint.RefValue2.ToString());
                item.Add(API_ITEM_UPDATE_DATE, updateDate);
                item.Add(API_ITEM_DELETE_FLAG, measurementPoint.Deleteflag.ToString());
                // DisplayName goes through ToString, so a null DisplayName throws here, before any
                // handler is attached or request is sent.
                item.Add(API_ITEM_DISPLAY_NAME, measurementPoint.DisplayName.ToString());
                targetBody.Add(item);
            }

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var serverIDList = new List<int>();

                    if (result != null && result.Count > 0)
                    {
                        for (var i = 0; i < result.Count; i++)
                        {
                            var serverID = UtilParse.TryParseInt(result[i][API_ITEM_SERVER_ID]);
                            serverIDList.Add(serverID);
                        }
                    }

                    OnExecMeasurementPointFinished(status, apiErrorCode, serverIDList);
                }
                else
                {
                    OnExecMeasurementPointFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// async void, so the outcome arrives only through OnPointListFinished. userSeq goes into
        /// the body through GetRequestParamFromInt, and a null updateDate is replaced by
        /// DEFAULT_REQUEST_DATE as in DataListApi.
        /// </summary>
        public async void PointListApi(UserInformation loginUserInformation, int userSeq, string updateDate)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var loginUserSeq = loginUserInformation.UserSeq.ToString();

            // GET request header.
            var password = loginUserInformation.Password;
            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_POINT_LIST, loginUserSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            // 日付の指定がなければ2000-01-01 00:00:00.000で初期化
            var requestUpdateDate = DEFAULT_REQUEST_DATE;
            if (updateDate != null)
            {
                requestUpdateDate = updateDate;
            }

            // GET request message.
            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_USER_SEQ, GetRequestParamFromInt(userSeq));
            item.Add(API_ITEM_UPDATE_DATE, requestUpdateDate);
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    List<MeasurementPoint> measurementPointList = apiResult.GetPointList(result);

                    OnPointListFinished(status, apiErrorCode, measurementPointList);
                }
                else
                {
                    OnPointListFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Uploads measurer rows (name, icon, update date, delete flag, and an empty id when
        /// ServerID is 0 or less) and collects the returned ids the same way as ExecMeamentDataApi.
        /// </summary>
        public async Task ExecMeasurerApi(UserInformation loginUserInformation, List<Measurer> measurerList)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_EXEC_MEASURER, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            foreach (Measurer measurer in measurerList)
            {
                var updateDate = measurer.UpdateDate;
                var serverID = GetRequestServerID(measurer.ServerID);    // 0なら未指定扱い

                Dictionary<string, string> item = new Dictionary<string, string>();
                item.Add(API_ITEM_SERVER_ID, serverID);
                item.Add(API_ITEM_USER_SEQ, measurer.UserSeq.ToString());
                item.Add(API_ITEM_MEASURER_NAME, measurer.MeasurerName);
                item.Add(API_ITEM_MEASURER_ICON, measurer.MeasurerIcon);
                item.Add(API_ITEM_UPDATE_DATE, updateDate);
                item.Add(API_ITEM_DELETE_FLAG, measurer.DeleteFlag.ToString());
                targetBody.Add(item);
            }

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var serverIDList = new List<int>();

                    if (result != null && result.Count > 0)
                    {
                        for (var i = 0; i < result.Count; i++)
                        {
                            var serverID = UtilParse.TryParseInt(result[i][API_ITEM_SERVER_ID]);
                            serverIDList.Add(serverID);
                        }
                    }

                    OnExecMeasurerFinished(status, apiErrorCode, serverIDList);
                }
                else
                {
                    OnExecMeasurerFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// async void; the body carries only upd_date, so the header UserSeq is the only user
        /// identity in the request. loginUserInformation is passed on to
        /// ApiResponseResult.GetMeasurerList when the Measurer objects are built.
        /// </summary>
        public async void MeasurerListApi(UserInformation loginUserInformation, string updateDate)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_MEASURER_LIST, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            // 日付の指定がなければ2000-01-01 00:00:00.000で初期化
            var requestUpdateDate = DEFAULT_REQUEST_DATE;
            if (updateDate != null)
            {
                requestUpdateDate = updateDate;
            }

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_UPDATE_DATE, requestUpdateDate);
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    List<Measurer> measurerList = apiResult.GetMeasurerList(result, loginUserInformation);

                    OnMeasurerListFinished(status, apiErrorCode, measurerList);
                }
                else
                {
                    OnMeasurerListFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);      // APIコール
        }

        /// <summary>
        /// async void that sends eight values taken by position from deviceInformation: 0 serial
        /// number, 1 main firmware, 2 BLE firmware, 3 parameter version, then kanri_block,
        /// device_block, err_rireki and personal_rireki at 4 to 7. The list needs at least eight
        /// entries, or the indexer throws before any request. This method does not wait on
        /// CheckSendingDeviceInfoHttpRequest.
        /// </summary>
        public async void ExecDeviceApi(UserInformation loginUserInformation, List<string> deviceInformation)
        {
            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_EXEC_DEVICE, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_DEVICE_SERIALNO, deviceInformation[0]);
            item.Add(API_ITEM_DEVICE_MAIN_FW_VER, deviceInformation[1]);
            item.Add(API_ITEM_DEVICE_BLE_FW_VER, deviceInformation[2]);
            item.Add(API_ITEM_DEVICE_PARAMETER_VER, deviceInformation[3]);
            item.Add(API_ITEM_DEVICE_KANRI_BLOCK, deviceInformation[4]);
            item.Add(API_ITEM_DEVICE_DEVICE_BLOCK, deviceInformation[5]);
            item.Add(API_ITEM_DEVICE_ERR_RIREKI, deviceInformation[6]);
            item.Add(API_ITEM_DEVICE_PERSONAL_RIREKI, deviceInformation[7]);
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                // Reports true for every response, failures included, so listeners learn only that
                // the exchange has ended.
                OnExecDeviceFinished(true);
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);      // APIコール
        }

        /// <summary>
        /// async void. Here UtilDate.IsInitialDateTime decides the date, so any value it treats as
        /// initial is replaced by DEFAULT_REQUEST_DATE, not just null. GetInfoList receives the
        /// login user's seq along with the Result rows.
        /// </summary>
        public async void InfoListApi(UserInformation loginUserInformation, string updateDate)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_INFO_LIST, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            // 日付の指定がなければ2000-01-01 00:00:00.000で初期化
            var requestUpdateDate = DEFAULT_REQUEST_DATE;
            if (UtilDate.IsInitialDateTime(updateDate) == false)
            {
                requestUpdateDate = updateDate;
            }

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_UPDATE_DATE, requestUpdateDate);
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    List<Notice> notices = apiResult.GetInfoList(result, loginUserInformation.UserSeq);

                    OnInfoListFinished(status, apiErrorCode, notices);
                }
                else
                {
                    OnInfoListFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);      // APIコール
        }

        /// <summary>
        /// CreateGroupApi and UpdateGroupApi send identical requests with del_flg "0"; only
        /// DeleteGroupApi sends "1". All three go through ChangeGroupApi under the RegistGroup
        /// APINo.
        /// </summary>
        public async Task CreateGroupApi(UserInformation loginUserInformation, string groupName, bool eachReadFlag)
        {
            await ChangeGroupApi(loginUserInformation, groupName, eachReadFlag, false);
        }

        public async Task UpdateGroupApi(UserInformation loginUserInformation, string groupName, bool eachReadFlag)
        {
            await ChangeGroupApi(loginUserInformation, groupName, eachReadFlag, false);
        }
        
        public async Task DeleteGroupApi(UserInformation loginUserInformation, string groupName, bool eachReadFlag)
        {
            await ChangeGroupApi(loginUserInformation, groupName, eachReadFlag, true);
        }

        /// <summary>
        /// Builds one row with group_name, each_read_flg and del_flg, the two flags mapped from
        /// bools to "1" or "0", and reports status and error code through OnChangeGroupFinished.
        /// </summary>
        public async Task ChangeGroupApi(UserInformation loginUserInformation, string groupName, bool eachReadFlag, bool deleteFlag)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_REGIST_GROUP, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_GROUP_NAME, groupName);
            if (eachReadFlag)
            {
                item.Add(API_ITEM_EACH_READ_FLAG, EACH_READ_ON);
            }
            else
            {
                item.Add(API_ITEM_EACH_READ_FLAG, EACH_READ_OFF);
            }
            if (deleteFlag)
            {
                item.Add(API_ITEM_DELETE_FLAG, DELETE);                     // 削除を含んでいる
            }
            else
            {
                item.Add(API_ITEM_DELETE_FLAG, NOT_DELETE);                 // 削除を含まない
            }

            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                OnChangeGroupFinished(status, apiErrorCode);
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Sends the invite seq as given, already a string, together with the invitee's mail
        /// address; only status and error code come back.
        /// </summary>
        public async Task InviteGroupApi(UserInformation loginUserInformation, string inviteSeq, string inviteUserMailAddress)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_INVITE_GROUP, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_INVITE_SEQ, inviteSeq);
            item.Add(API_ITEM_MAIL_ADDRESS, inviteUserMailAddress);
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                OnInviteGroupFinished(status, apiErrorCode);
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Answers an invitation: join_flg carries "1" when isJoin is true and "0" otherwise, next
        /// to the invite seq.
        /// </summary>
        public async Task GroupJoinApi(UserInformation loginUserInformation, string inviteSeq, bool isJoin)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_GROUP_JOIN, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_INVITE_SEQ, inviteSeq);
            if (isJoin)
            {
                item.Add(API_ITEM_JOIN_FLAG, GROUP_JOIN_ACCEPT);           // 参加
            }
            else
            {
                item.Add(API_ITEM_JOIN_FLAG, GROUP_JOIN_DENY);             // 不参加
            }
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                OnGroupJoinFinished(status, apiErrorCode);
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Sends unsubscribeUserSeq as user_seq in the body, separate from the login seq in the
        /// header, and reports status and error code.
        /// </summary>
        public async Task UnsubscribeGroupApi(UserInformation loginUserInformation, int unsubscribeUserSeq)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_UNSUBSCRIBE_GROUP, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_USER_SEQ, unsubscribeUserSeq.ToString());
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                OnUnsubsribeGroupFinished(status, apiErrorCode);
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// Posts one empty row. On Status 1 the Value text becomes the group name ("" when null)
        /// and GetGroupUserList converts the Result rows with the login seq; the error code
        /// argument is then "" rather than the received value. On failure group name and list are
        /// both null.
        /// </summary>
        public async Task GetGroupUserApi(UserInformation loginUserInformation)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_GROUP_USER_LIST, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var groupName = "";
                    if (value != null)
                    {
                        groupName = value;
                    }
                    var apiResult = new ApiResponseResult();
                    List<GroupUser> groupUsers = apiResult.GetGroupUserList(result, loginUserInformation.UserSeq);

                    OnGetGroupUserFinished(status, "", groupName, groupUsers);
                }
                else
                {
                    OnGetGroupUserFinished(status, apiErrorCode, null, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);      // APIコール
        }

        /// <summary>
        /// Posts an empty list ([]). On Status 1 it passes "" as error code with the GroupStatus
        /// list from GetGroupStatusList; otherwise the received error code and null.
        /// </summary>
        public async Task InviteListApi(UserInformation loginUserInformation)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_INVITE_LIST, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int statusCode, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (statusCode == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    List<GroupStatus> groupStatusList = apiResult.GetGroupStatusList(result);

                    OnInviteListFinished(statusCode, "", groupStatusList);
                }
                else
                {
                    OnInviteListFinished(statusCode, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);      // APIコール
        }

        /// <summary>
        /// Unlike the other uploads, the body is a list of JsonTestCourse objects serialized in
        /// advance and sent through the serializeBody parameter of SendApiRequest; the empty
        /// targetBody only fills the required argument.
        /// </summary>
        public async Task ExecTestCourseApi(UserInformation loginUserInformation, List<TestCourse> courseList)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_EXEC_TEST_COURSE, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<JsonTestCourse> targetBodyArray = new List<JsonTestCourse>();
            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();

            foreach (TestCourse testCourse in courseList)
            {
                var updateDate = testCourse.UpdateDate;
                // GetRequestCourseSeq turns 0 or less into "", so a course without a master seq
                // sends an empty course_seq, and that same value is copied into each of its point
                // rows.
                var masterCourseSeqNo = GetRequestCourseSeq(testCourse.TestCourseSeqNo);    // 0なら未指定扱い

                var js = new JsonTestCourse();
                js.course_seq = masterCourseSeqNo;
                js.course_name = testCourse.Name;
                js.measurer_id = testCourse.MeasurerSeqNo.ToString();
                js.send_flg = testCourse.SendFlag.ToString();
                js.user_seq = testCourse.UserSeqNo.ToString();
                js.display_name = testCourse.DisplayName;
                js.upd_date = updateDate;
                js.delete_flg = testCourse.DeleteFlag.ToString();
                js.admin_flg = testCourse.AdminFlag.ToString();

                // 計測ポイント一覧をjson文字列に変換
                List<Dictionary<string, string>> arrayList = new List<Dictionary<string, string>>();
                // Each point becomes a row holding the course seq, its zero-based position as
                // course_index, its PointSeqNo as server_id and the course's update date;
                // course_index is what carries the order of the points.
                for (var i = 0; i < testCourse.MeasurementPointList.Count; i++)
                {
                    Dictionary<string, string> item = new Dictionary<string, string>();
                    item.Add(API_ITEM_TEST_COURSE_MASTER_SEQ, masterCourseSeqNo);
                    item.Add(API_ITEM_TEST_COURSE_INDEX, i.ToString());
                    item.Add(API_ITEM_TEST_COURSE_SERVER_ID, testCourse.MeasurementPointList[i].PointSeqNo.ToString());
                    item.Add(API_ITEM_TEST_COURSE_UPDATE_DATE, testCourse.UpdateDate);
                    arrayList.Add(item);
                }
                // The point rows are serialized into a string stored in the course field, so they
                // are encoded twice in the final body. For course seq 7 with two points, course
                // holds the text
                // [{"course_master_seq":"7","course_index":"0",...},{...,"course_index":"1",...}]
                // as a string value.
                var arrayJson = JsonConvert.SerializeObject(arrayList);
                js.course = arrayJson;
                targetBodyArray.Add(js);
            }

            var jsonString = JsonConvert.SerializeObject(targetBodyArray);

            ApiResponseHandler handler = null;

            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    // GetTestCourseSeq reads the master seq numbers from the Result rows.
                    List<int> masterSeqNoList = apiResult.GetTestCourseSeq(result);

                    OnExecTestCourseFinished(status, apiErrorCode, masterSeqNoList);
                }
                else
                {
                    OnExecTestCourseFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody, jsonString);
        }

        /// <summary>
        /// async void that uses its own event and sender, because its Result rows are read as
        /// JsonTestCourse objects rather than string dictionaries. The body's user_seq is the login
        /// user's seq, the same value as the UserSeq header.
        /// </summary>
        public async void TestCourseListApi(UserInformation loginUserInformation, string updateDate)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_TEST_COURSE_LIST, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            // 日付の指定がなければ2000-01-01 00:00:00.000で初期化
            var requestUpdateDate = DEFAULT_REQUEST_DATE;
            if (UtilDate.IsInitialDateTime(updateDate) == false)
            {
                requestUpdateDate = updateDate;
            }

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_USER_SEQ, userSeq.ToString());
            item.Add(API_ITEM_UPDATE_DATE, requestUpdateDate);
            targetBody.Add(item);

            TestCourseResponseHandler handler = null;
            handler = new TestCourseResponseHandler((int status, string value, List<JsonTestCourse> result, string apiErrorCode, string error) =>
            {
                OnTestCourseListResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    List<TestCourse> testCourseList = apiResult.GetTestCourseList(result, loginUserInformation);

                    OnTestCourseListFinished(status, apiErrorCode, testCourseList);
                }
                else
                {
                    OnTestCourseListFinished(status, apiErrorCode, null);
                }
            });

            OnTestCourseListResponseReceived += handler;
            await SendTestCourseListApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// async void; credentials come from the arguments, and the body carries only the fixed os
        /// value. On Status 1 the Value text goes to OnCheckAppVersion, otherwise null.
        /// </summary>
        public async void CheckAppVersionApi(int userSeq, string password)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userId = userSeq.ToString();
            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_CHECK_APP_VERSION, userId, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_OS, API_ITEM_OS_VALUE);
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    // 取得したバージョンをセットする
                    OnCheckAppVersion(status, apiErrorCode, value);
                }
                else
                {
                    OnCheckAppVersion(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);      // APIコール
        }

        /// <summary>
        /// Uploads tag rows (name, update date, delete flag, and an empty id when ServerID is 0 or
        /// less) and collects the returned ids as in ExecMeamentDataApi.
        /// </summary>
        public async Task ExecTagApi(UserInformation loginUserInformation, List<Tag> tagList)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var userSeq = loginUserInformation.UserSeq.ToString();
            var password = loginUserInformation.Password;

            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_EXEC_TAG, userSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            foreach (Tag tag in tagList)
            {
                var updateDate = tag.UpdateDate;
                var serverID = GetRequestServerID(tag.ServerID);    // 0なら未指定扱い

                Dictionary<string, string> item = new Dictionary<string, string>();
                item.Add(API_ITEM_SERVER_ID, serverID);
                item.Add(API_ITEM_USER_SEQ, tag.UserSeq.ToString());
                item.Add(API_ITEM_TAG_NAME, tag.TagName);
                item.Add(API_ITEM_UPDATE_DATE, updateDate);
                item.Add(API_ITEM_DELETE_FLAG, tag.DeleteFlag.ToString());
                targetBody.Add(item);
            }

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var serverIDList = new List<int>();

                    if (result != null && result.Count > 0)
                    {
                        for (var i = 0; i < result.Count; i++)
                        {
                            var serverID = UtilParse.TryParseInt(result[i][API_ITEM_SERVER_ID]);
                            serverIDList.Add(serverID);
                        }
                    }

                    OnExecTagFinished(status, apiErrorCode, serverIDList);
                }
                else
                {
                    OnExecTagFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// async void with the same request shape as PointListApi under the TagList APINo; on
        /// Status 1 the Result rows are converted by GetTagList.
        /// </summary>
        public async void TagListApi(UserInformation loginUserInformation, int userSeq, string updateDate)
        {
            await CheckSendingDeviceInfoHttpRequest();

            var loginUserSeq = loginUserInformation.UserSeq.ToString();

            // GET request header.
            var password = loginUserInformation.Password;
            Dictionary<string, string> targetHeaderParameters = HttpHeader("application/json", "application/json", API_TAG_LIST, loginUserSeq, password,
                                                                           Common.GetResource("app_language"), API_KEY);

            // 日付の指定がなければ2000-01-01 00:00:00.000で初期化
            var requestUpdateDate = DEFAULT_REQUEST_DATE;
            if (updateDate != null)
            {
                requestUpdateDate = updateDate;
            }

            // GET request message.
            List<Dictionary<string, string>> targetBody = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add(API_ITEM_USER_SEQ, GetRequestParamFromInt(userSeq));
            item.Add(API_ITEM_UPDATE_DATE, requestUpdateDate);
            targetBody.Add(item);

            ApiResponseHandler handler = null;
            handler = new ApiResponseHandler((int status, string value, List<Dictionary<string, string>> result, string apiErrorCode, string error) =>
            {
                OnResponseReceived -= handler;

                if (status == SUCCESS)
                {
                    var apiResult = new ApiResponseResult();
                    List<Tag> tagList = apiResult.GetTagList(result);

                    OnTagListFinished(status, apiErrorCode, tagList);
                }
                else
                {
                    OnTagListFinished(status, apiErrorCode, null);
                }
            });

            OnResponseReceived += handler;
            await SendApiRequest(targetHeaderParameters, targetBody);
        }

        /// <summary>
        /// 共通的にリクエストヘッダーを生成する。
        /// </summary>
        private Dictionary<string, string> HttpHeader(string contentType, string acceptType, string apiNo, string userSeq,
                                                      string password, string language, string xApiKey)
        {
            // Content-Type is kept here only so HttpPostRequest can apply it to the body content.
            // The other six entries become request headers as they are, including Password, which
            // MaskForLog replaces only in the logged copy.
            var headerParameters = new Dictionary<string, string>()
            {
                {"Content-Type", contentType},
                {"Accept", acceptType},
                {"APINo", apiNo},
                {"UserSeq", userSeq},
                {"Password", password},
                {"Language", language},
                {"x-api-key", xApiKey}
            };

            return headerParameters;
        }

        /// <summary>
        /// Posts the request and reports its outcome on OnResponseReceived. A non-200 reply or any
        /// exception gives UNEXPECTED_ERROR; unparsable JSON gives the HTTP status with the
        /// exception text. A valid envelope gives its parsed Status, with Value and Result on
        /// success or ErrCode on failure. An empty body or an envelope of another size raises
        /// nothing.
        /// </summary>
        private async Task SendApiRequest(Dictionary<string, string> headerParameters, List<Dictionary<string, string>> body, string serializeBody = null)
        {
            // API Request.
            HttpResponseMessage response = null;
            try
            {
                // A non-null serializeBody is posted as the exact body text, as ExecTestCourseApi
                // does; otherwise HttpPostRequest serializes the row list.
                if (serializeBody != null)
                {
                    response = await HttpPostRequest(SERVER_URL, headerParameters, serializeBody);
                }
                else
                {
                    response = await HttpPostRequest(SERVER_URL, headerParameters, body);
                }

                // Data Check.
                int status = -99;
                // -99 stays only when HttpPostRequest returned null; it is logged and then handled
                // like any other non-200 status.
                if (response != null)
                {
                    status = (int)response.StatusCode;
                }
                Common.AddLog("HTTP Response Status Code ", status.ToString());

                // HTTPのResponse Status:200
                if (status == 200)
                {
                    string apiStatus = null;
                    string value = null;
                    string returnCode = null;
                    List<Dictionary<string, string>> result = null;
                    Dictionary<string, Object> dict = null;

                    // .Result waits synchronously for the body text; the content is disposed when
                    // this block ends, after all reading is done.
                    using (HttpContent content = response.Content)
                    {
                        string changeType = content.ReadAsStringAsync().Result;
                        Common.AddLog("[response data]", changeType);
                        // An empty body skips parsing and leaves dict null, so the envelope check
                        // below fails and no event is raised for this reply.
                        if (changeType.Length > 0)
                        {
                            try
                            {
                                // Parsed into Dictionary<string, Object>, nested values such as
                                // the Result array arrive as Json.NET tokens whose ToString gives
                                // JSON text, which is why Result is deserialized again from that
                                // text below.
                                dict = JsonConvert.DeserializeObject<Dictionary<string, Object>>(changeType);
                            }
                            catch (Exception ex)
                            {
                                returnCode = ex.ToString();
                                Common.Log(ex.ToString());
                            }

                            var errorMessage = string.Empty;
                            if (returnCode != null)
                            {
                                errorMessage = returnCode;
                                Common.AddLog("JSON変換失敗", errorMessage);

                                // A parse failure is reported with the HTTP status 200, which is
                                // neither SUCCESS nor UNEXPECTED_ERROR, and the exception text as
                                // the last argument; handlers that test for SUCCESS take the
                                // failure branch.
                                OnResponseReceived(status, null, null, null, errorMessage);
                                return;
                            }
                        }

                        // JSONのステータスチェック
                        if (dict != null && (dict.Count == RETURN_COUNT_MIN || dict.Count == RETURN_COUNT_MAX))
                        {
                            // A JSON null leaves the variable null here. A null Status then throws
                            // at apiStatus.Equals below and ends in the catch as UNEXPECTED_ERROR.
                            if (dict[RETURN_STATUS] != null)
                            {
                                apiStatus = dict[RETURN_STATUS].ToString();
                            }

                            if (dict[RETURN_VALUE] != null)
                            {
                                value = dict[RETURN_VALUE].ToString();
                            }


                            // ErrCode defaults to an empty string, so a "0" Status without ErrCode
                            // reaches handlers as "" rather than null.
                            var errorCode = string.Empty;
                            if (dict[RETURN_ERROR_CODE] != null)
                            {
                                errorCode = dict[RETURN_ERROR_CODE].ToString();
                            }

                            // Result is read only from a four-key envelope; with three keys result
                            // stays null, and handlers either treat that as no rows or pass it on
                            // to ApiResponseResult.
                            if (dict.Count.Equals(RETURN_COUNT_MAX) && dict[RETURN_RESULT] != null)
                            {
                                result = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(dict[RETURN_RESULT].ToString());
                            }

                            // * Resultのパターン
                            // 成功時はValueとResultを返す場合と、Resultのみを返す場合がある。
                            // エラー時はErrCodeを返す
                            // 全ての結果を通知する
                            const string statusSuccess = "1"; //成功
                            // Status is compared as text: "1" is forwarded with Value and Result,
                            // "0" with ErrCode only, "-1" with nothing. Any other Status text
                            // raises no event.
                            const string statusFailures = "0"; //失敗
                            const string statusError = "-1"; //エラー

                            if (apiStatus.Equals(statusSuccess))
                            {
                                // The number passed on is parsed from the Status text, so "1"
                                // arrives as 1, equal to SUCCESS, and the handlers' success test
                                // passes.
                                OnResponseReceived(UtilParse.TryParseInt(apiStatus), value, result, null, null);
                            }
                            else if (apiStatus.Equals(statusFailures))
                            {
                                OnResponseReceived(UtilParse.TryParseInt(apiStatus), null, null, errorCode, null);
                            }
                            else if (apiStatus.Equals(statusError))
                            {
                                OnResponseReceived(UtilParse.TryParseInt(apiStatus), null, null, null, null);
                            }
                        }
                    }
                }
                else
                {
                    // API Error.
                    OnResponseReceived(UNEXPECTED_ERROR, null, null, null, null);
                }
            }
            catch (Exception ex)
            {
                // Reached for request failures and for exceptions thrown by the JSON handling or
                // by handlers run from the raises above; each is logged and then reported as
                // UNEXPECTED_ERROR.
                Common.Log(ex.ToString());

                // Http Request Error.
                OnResponseReceived(UNEXPECTED_ERROR, null, null, null, null);
            }
        }

        /// <summary>
        /// Counterpart of SendApiRequest for TestCourseListApi, with the same envelope rules and
        /// status mapping, except that the Result array is deserialized into JsonTestCourse objects
        /// and raised on OnTestCourseListResponseReceived. It always posts the row list through the
        /// list overload of HttpPostRequest.
        /// </summary>
        private async Task SendTestCourseListApiRequest(Dictionary<string, string> headerParameters, List<Dictionary<string, string>> body, string serializeBody = null)
        {
            // API Request.
            HttpResponseMessage response = null;
            try
            {
                // True from here until the HTTP status has been read a few steps below.
                mSendingHttpRequestFlag = true;

                response = await HttpPostRequest(SERVER_URL, headerParameters, body);

                // Data Check.
                int status = -99;
                if (response != null)
                {
                    status = (int)response.StatusCode;
                }
                Common.AddLog("HTTP Response Status Code ", status.ToString());
                mSendingHttpRequestFlag = false;

                // HTTPのResponse Status:200
                if (status == 200)
                {
                    string apiStatus = null;
                    string value = null;
                    string returnCode = null;
                    List<JsonTestCourse> result = null;
                    Dictionary<string, Object> dict = null;

                    using (HttpContent content = response.Content)
                    {
                        string changeType = content.ReadAsStringAsync().Result;
                        Common.AddLog("[response data]", changeType);
                        if (changeType.Length > 0)
                        {
                            try
                            {
                                dict = JsonConvert.DeserializeObject<Dictionary<string, Object>>(changeType);
                            }
                            catch (Exception ex)
                            {
                                returnCode = ex.ToString();
                                Common.Log(ex.ToString());
                            }

                            var errorMessage = string.Empty;
                            if (returnCode != null)
                            {
                                errorMessage = returnCode;
                                Common.AddLog("JSON変換失敗", errorMessage);

                                OnTestCourseListResponseReceived(status, null, null, null, errorMessage);
                                return;
                            }
                        }

                        // JSONのステータスチェック
                        if (dict != null)
                        {
                            // Same size rule as SendApiRequest: only 3- or 4-key envelopes are
                            // processed, and any other size raises nothing.
                            if (dict.Count == RETURN_COUNT_MIN || dict.Count == RETURN_COUNT_MAX)
                            {
                                if (dict[RETURN_STATUS] != null)
                                {
                                    apiStatus = dict[RETURN_STATUS].ToString();
                                }

                                if (dict[RETURN_VALUE] != null)
                                {
                                    value = dict[RETURN_VALUE].ToString();
                                }


                                var errorCode = string.Empty;
                                if (dict[RETURN_ERROR_CODE] != null)
                                {
                                    errorCode = dict[RETURN_ERROR_CODE].ToString();
                                }

                                if (dict.Count.Equals(RETURN_COUNT_MAX) && dict[RETURN_RESULT] != null)
                                {
                                    // The typed deserialization maps each Result row's fields onto
                                    // JsonTestCourse properties by name.
                                    result = JsonConvert.DeserializeObject<List<JsonTestCourse>>(dict[RETURN_RESULT].ToString());
                                }

                                // * Resultのパターン
                                // 成功時はValueとResultを返す場合と、Resultのみを返す場合がある。
                                // エラー時はErrCodeを返す
                                // 全ての結果を通知する
                                var statusSuccess = "1";    //成功
                                // Same text comparison as in SendApiRequest: "1", "0" and "-1"
                                // each choose which values are forwarded.
                                var statusFailures = "0";   //失敗
                                var statusError = "-1";     //エラー

                                if (apiStatus.Equals(statusSuccess))
                                {
                                    OnTestCourseListResponseReceived(UtilParse.TryParseInt(apiStatus), value, result, null, null);
                                }
                                else if (apiStatus.Equals(statusFailures))
                                {
                                    OnTestCourseListResponseReceived(UtilParse.TryParseInt(apiStatus), null, null, errorCode, null);
                                }
                                else if (apiStatus.Equals(statusError))
                                {
                                    OnTestCourseListResponseReceived(UtilParse.TryParseInt(apiStatus), null, null, null, null);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // API Error.
                    OnTestCourseListResponseReceived(UNEXPECTED_ERROR, null, null, null, null);
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString());

                // Http Request Error.
                OnTestCourseListResponseReceived(UNEXPECTED_ERROR, null, null, null, null);
            }
        }

        /// <summary>
        /// Serializes the row list as the JSON body and logs masked copies of the headers and of
        /// every row; a new HttpClient is created and disposed for each call.
        /// </summary>
        private async Task<HttpResponseMessage> HttpPostRequest(string url, Dictionary<string, string> headerParameters, List<Dictionary<string, string>> body)
        {
            HttpClient httpClient = null;

            var headerJson = JsonConvert.SerializeObject(MaskForLog(headerParameters));
            var bodyJson = JsonConvert.SerializeObject(body);
            // ConvertAll applies MaskForLog to each row and yields new dictionaries, so masking
            // for the log never alters the rows that are sent.
            var bodyLogJson = JsonConvert.SerializeObject(body != null ? body.ConvertAll(item => MaskForLog(item)) : null);

            using (httpClient = new HttpClient())
            {
                Common.Log("---HTTP Request---");
                Common.Log(url.ToString());
                Common.AddLog("Header", headerJson);
                Common.AddLog("Body", bodyLogJson);

                var req = new HttpRequestMessage(HttpMethod.Post, url);
                // Content-Type is set on the StringContent because HttpRequestMessage.Headers
                // rejects content headers; the loop below skips that key for the same reason.
                req.Content = new StringContent(bodyJson, Encoding.UTF8, headerParameters["Content-Type"]);

                // headerparametersで受け取ったデータをヘッダへセットする。
                foreach (var httpHeader in headerParameters)
                {
                    if (!httpHeader.Key.Equals("Content-Type"))
                    {
                        // Headers.Add validates names and values, so an invalid header value
                        // throws here and reaches the caller's catch.
                        req.Headers.Add(httpHeader.Key, httpHeader.Value);
                    }
                }

                // SendAsync with the default completion option buffers the whole response body, so
                // the content can still be read after the using block disposes the client;
                // ConfigureAwait(false) affects only this method's continuation.
                var response = await httpClient.SendAsync(req).ConfigureAwait(false);
                Common.AddLog("Response", response);

                return response;
            }
        }

        /// <summary>
        /// Variant for a body already serialized by the caller: the text is sent and logged exactly
        /// as given, and only the headers are masked for the log.
        /// </summary>
        private async Task<HttpResponseMessage> HttpPostRequest(string url, Dictionary<string, string> headerParameters, string body)
        {
            HttpClient httpClient = null;

            var headerJson = JsonConvert.SerializeObject(MaskForLog(headerParameters));

            using (httpClient = new HttpClient())
            {
                Common.Log("---HTTP Request---");
                Common.Log(url.ToString());
                Common.AddLog("Header", headerJson);
                Common.AddLog("Body", body);

                var req = new HttpRequestMessage(HttpMethod.Post, url);
                req.Content = new StringContent(body, Encoding.UTF8, headerParameters["Content-Type"]);
                
                // headerparametersで受け取ったデータをヘッダへセットする。
                foreach (var httpHeader in headerParameters)
                {
                    if (!httpHeader.Key.Equals("Content-Type"))
                    {
                        req.Headers.Add(httpHeader.Key, httpHeader.Value);
                    }
                }

                var response = await httpClient.SendAsync(req).ConfigureAwait(false);
                Common.AddLog("Response", response);

                return response;
            }
        }

        /// <summary>
        /// ログ出力用にパスワード・APIキーを伏せた写しを作る。
        /// </summary>
        private Dictionary<string, string> MaskForLog(Dictionary<string, string> source)
        {
            // A null source yields null, which Json.NET writes as null in the log.
            if (source == null)
            {
                return null;
            }

            // Works on a copy because the caller's dictionary is still used to build the real
            // request and must keep its values.
            var masked = new Dictionary<string, string>(source);
            // Key matching uses the dictionary's default case-sensitive comparer, so Password and
            // password are both listed: headers use Password and x-api-key, bodies use password
            // and NewPassword.
            foreach (var key in LOG_MASK_KEYS)
            {
                if (masked.ContainsKey(key))
                {
                    masked[key] = "***";
                }
            }
            return masked;
        }

        /// <summary>
        /// Plain ToString for int body values, so 0 becomes "0", unlike GetRequestServerID, which
        /// turns 0 into "".
        /// </summary>
        private string GetRequestParamFromInt(int value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Used by CanLoginApi and RegisterUserApi to turn the Value text into the int passed to
        /// their listeners.
        /// </summary>
        private int ToIntFromString(string value)
        {
            return UtilParse.TryParseInt(value);
        }

        /// <summary>
        /// Positive ids are sent as text and anything else as an empty string: 42 gives "42", while
        /// 0 and -1 both give "".
        /// </summary>
        private string GetRequestServerID(int serverId)
        {
            if (serverId > 0)
            {
                return serverId.ToString();
            }
            return "";
        }

        /// <summary>
        /// Same rule as GetRequestServerID, applied to test course seqs.
        /// </summary>
        private string GetRequestCourseSeq(int courseSeq)
        {
            if (courseSeq > 0)
            {
                return courseSeq.ToString();
            }
            return "";
        }

        /// <summary>
        /// Runs the wait loop on a thread-pool thread so the caller's thread is free while waiting;
        /// the loop spins until IsSendingDeviceInfo returns false and ends at once when nothing is
        /// being sent.
        /// </summary>
        private async Task CheckSendingDeviceInfoHttpRequest()
        {
            var communicateController = CommunicateController.SharedManager();
            await Task.Run(() =>
            {
                while (communicateController.IsSendingDeviceInfo()) ;
            });
        }

        private async Task CheckSendingHttpRequest()
        {
            await Task.Run(() =>
            {
                while (mSendingHttpRequestFlag == false) ;
            });
        }

    }

}

/*
 * Builds SQL text for a local database from table and column name constants and from per-table
 * column definition arrays. The statements are CREATE TABLE, ALTER TABLE ADD, INSERT, SELECT,
 * UPDATE, DELETE and a rename-copy-drop set. Callers reach the class through SharedManager, which
 * creates one instance on the first call and returns that same instance afterwards; the instance
 * holds only the definition arrays. Each public create method pairs a definition array with a
 * primary key list and passes both to getCreateTableSQL. Each update method builds a local
 * four-field array and passes it to getUpdateTableSQL. The INSERT and UPDATE builders write @name
 * placeholders that match the column names, so callers bind parameters by those names.
 */
using System;
using System.Linq;

namespace LumitesterSC {
    /// <summary>
    /// DB関連に使うメソッドをまとめたクラスです
    /// </summary>
    internal class SqlDictionary {
        /// <summary>
        /// Singletonオブジェクト
        /// </summary>
        private static SqlDictionary mSqlDictionary;
        // Version11、12
        #region ユーザーマスタ
        /// <summary>
        /// ユーザーマスタ
        /// </summary>
        public const string TABLE_M_USER = "m_user";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_USER_USER_SEQ = "user_seq";
        /// <summary>
        /// メールアドレス
        /// </summary>
        public const string COL_USER_MAIL_ADDRESS = "mail_addr";
        /// <summary>
        /// パスワード
        /// </summary>
        public const string COL_USER_PASSWORD = "password";
        /// <summary>
        /// 会社名
        /// </summary>
        public const string COL_USER_COMPANY = "company";
        /// <summary>
        /// 部署名
        /// </summary>
        public const string COL_USER_DEPARTMENT = "department";
        /// <summary>
        /// 国区分
        /// </summary>
        public const string COL_USER_COUNTRY_KBN = "country_kbn";
        /// <summary>
        /// 都道府県区分
        /// </summary>
        public const string COL_USER_AREA_KBN = "area_kbn";
        /// <summary>
        /// ユーザー名
        /// </summary>
        public const string COL_USER_USER_NAME = "user_name";
        /// <summary>
        /// 測定者区分
        /// </summary>
        public const string COL_USER_MEASURER_KBN = "measurer_kbn";
        /// <summary>
        /// グループ名
        /// </summary>
        public const string COL_USER_GROUP_NAME = "group_name";
        /// <summary>
        /// 管理者マーク
        /// </summary>
        public const string COL_USER_ADMIN_ICON = "admin_icon";
        /// <summary>
        /// 削除フラグ
        /// </summary>
        public const string COL_USER_DELETE_FLAG = "del_flg";
        /// <summary>
        /// 更新時間
        /// </summary>
        public const string COL_USER_UPDATE_DATE = "upd_date";
        /// <summary>
        /// 産業区分
        /// </summary>
        public const string COL_USER_INDUSTRY_KBN = "industry_kbn";
        #endregion

        #region 測定者マスタ
        /// <summary>
        /// 測定者マスタ
        /// </summary>
        public const string TABLE_M_MEASURER = "m_measurer";
        /// <summary>
        /// ROW ID
        /// </summary>
        public const string COL_MEASURER_ROW_ID = "rowid";
        /// <summary>
        /// サーバID
        /// </summary>
        public const string COL_MEASURER_SERVER_ID = "server_id";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_MEASURER_USER_SEQ = "user_seq";
        /// <summary>
        /// 測定者名
        /// </summary>
        public const string COL_MEASURER_MEASURER_NAME = "measurer_name";
        /// <summary>
        /// 測定者マーク
        /// </summary>
        public const string COL_MEASURER_MEASURER_ICON = "measurer_icon";
        /// <summary>
        /// 削除フラグ
        /// </summary>
        public const string COL_MEASURER_DEL_FLG = "del_flg";
        /// <summary>
        /// 更新時間
        /// </summary>
        public const string COL_MEASURER_UPD_DATE = "upd_date";
        #endregion

        #region 測定ポイントマスタ
        /// <summary>
        /// 測定ポイントマスタ
        /// </summary>
        public const string TABLE_M_POINT = "m_point";
        /// <summary>
        /// ROW ID
        /// </summary>
        public const string COL_POINT_ROW_ID = "rowid";
        /// <summary>
        /// サーバID
        /// </summary>
        public const string COL_POINT_SERVER_ID = "server_id";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_POINT_USER_SEQ = "user_seq";
        /// <summary>
        /// 測定セット
        /// </summary>
        public const string COL_POINT_SET = "measure_set";
        /// <summary>
        /// 測定ポイント
        /// </summary>
        public const string COL_POINT_POINT = "measure_point";
        /// <summary>
        /// 写真
        /// </summary>
        public const string COL_POINT_PHOTO = "photo";
        /// <summary>
        /// 基準値1
        /// </summary>
        public const string COL_POINT_REF_VALUE1 = "ref_value1";
        /// <summary>
        /// 基準値2
        /// </summary>
        public const string COL_POINT_REF_VALUE2 = "ref_value2";
        /// <summary>
        /// 削除フラグ
        /// </summary>
        public const string COL_POINT_DEL_FLG = "del_flg";
        /// <summary>
        /// 更新日
        /// </summary>
        public const string COL_POINT_UPD_DATE = "upd_date";
        /// <summary>
        /// 表示用測定ポイント名
        /// </summary>
        public const string COL_POINT_DISPLAY_NAME = "display_name";
        #endregion


        #region ユーザー測定データテーブル
        /// <summary>
        /// 測定データマスタ
        /// </summary>
        public const string TABLE_MEASURE_DATA = "t_measure_data";
        /// <summary>
        /// ROW ID
        /// </summary>
        public const string COL_MEASURE_DATA_ROW_ID = "rowid";
        /// <summary>
        /// サーバーID
        /// </summary>
        public const string COL_MEASURE_DATA_SERVER_ID = "server_id";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_MEASURE_DATA_USER_SEQ = "user_seq";
        /// <summary>
        /// 測定日
        /// </summary>
        public const string COL_MEASURE_DATA_MEASURE_DATE = "measure_date";
        /// <summary>
        /// 測定セット
        /// </summary>
        public const string COL_MEASURE_DATA_MEASURE_SET = "measure_set";
        /// <summary>
        /// 測定ポイント
        /// </summary>
        public const string COL_MEASURE_DATA_MEASURE_POINT = "measure_point";
        /// <summary>
        /// 測定値
        /// </summary>
        public const string COL_MEASURE_DATA_VALUE = "value";
        /// <summary>
        /// 写真
        /// </summary>
        public const string COL_MEASURE_DATA_PHOTO = "photo";
        /// <summary>
        /// 良否判定
        /// </summary>
        public const string COL_MEASURE_DATA_RESULT = "result";
        /// <summary>
        /// 基準値1
        /// </summary>
        public const string COL_MEASURE_DATA_REF_VALUE1 = "ref_value1";
        /// <summary>
        /// 基準値2
        /// </summary>
        public const string COL_MEASURE_DATA_REF_VALUE2 = "ref_value2";
        /// <summary>
        /// 測定者
        /// </summary>
        public const string COL_MEASURE_DATA_MEASURER = "measurer";
        /// <summary>
        /// 備考
        /// </summary>
        public const string COL_MEASURE_DATA_BIKO = "biko";
        /// <summary>
        /// 機器シリアル
        /// </summary>
        public const string COL_MEASURE_DATA_SERIAL_NO = "serial_no";
        /// <summary>
        /// 計測時刻まるめ化フィールド
        /// </summary>
        public const string COL_MEASURE_DATA_MEASURE_TIME_ZONE_FILED = "measure_time_zone_filed";
        /// <summary>
        /// ステータスフラグ
        /// </summary>
        public const string COL_MEASURE_DATA_STATE_FLG = "state_flg";
        /// <summary>
        /// 温度
        /// </summary>
        public const string COL_MEASURE_DATA_TEMPERATURE = "temperature";
        /// <summary>
        /// 0点校正値
        /// </summary>
        public const string COL_MEASURE_DATA_ZERO_CALIBRATION_VALUE = "zero_calibration_value";
        /// <summary>
        /// スパン校正値
        /// </summary>
        public const string COL_MEASURE_DATA_SPAN_CALIBRATION_VALUE = "span_calibration_value";
        /// <summary>
        /// データ保存枚数
        /// </summary>
        public const string COL_MEASURE_DATA_SAVE_NUM = "data_save_num";
        /// <summary>
        /// メインFWバージョン
        /// </summary>
        public const string COL_MEASURE_DATA_MAIN_FW_VER = "main_fw_ver";
        /// <summary>
        /// BLE_FWバージョン
        /// </summary>
        public const string COL_MEASURE_DATA_BLE_FW_VER = "ble_fw_ver";
        /// <summary>
        /// パラメータバージョン
        /// </summary>
        public const string COL_MEASURE_DATA_PARAMETER_VER = "parameter_ver";
        /// <summary>
        /// 登録日時
        /// </summary>
        public const string COL_MEASURE_DATA_INSERT_DATE = "insert_date";
        /// <summary>
        /// OSバージョン
        /// </summary>
        public const string COL_MEASURE_DATA_OS_VER = "os_ver";
        /// <summary>
        /// デバイス名
        /// </summary>
        public const string COL_MEASURE_DATA_DEVICE_NAME = "device_name";
        /// <summary>
        /// IMEIコード
        /// </summary>
        public const string COL_MEASURE_DATA_IMEI = "imei";
        /// <summary>
        /// アプリバージョン
        /// </summary>
        public const string COL_MEASURE_DATA_APP_VER = "app_ver";
        /// <summary>
        /// 測定モード
        /// </summary>
        public const string COL_MEASURE_DATA_MEASURE_MODE = "measure_mode";
        /// <summary>
        /// 削除フラグ
        /// </summary>
        public const string COL_MEASURE_DATA_DEL_FLG = "del_flg";
        /// <summary>
        /// 更新日時
        /// </summary>
        public const string COL_MEASURE_DATA_UPD_DATE = "upd_date";
        /// <summary>
        /// サブ情報
        /// </summary>
        public const string COL_MEASURE_DATA_SUB_INFORMATION = "sub_information";
        /// <summary>
        /// 測定番号
        /// </summary>
        public const string COL_MEASURE_DATA_MEASURE_NO = "measure_no";
        /// <summary>
        /// 測定ポイントID
        /// </summary>
        public const string COL_MEASURE_DATA_POINT_ID = "point_id";
        /// <summary>
        /// コースシーケンス
        /// </summary>
        public const string COL_MEASURE_DATA_COURSE_SEQ = "course_seq";
        /// <summary>
        /// ステップNo
        /// </summary>
        public const string COL_MEASURE_DATA_STEP_NO = "step_no";
        /// <summary>
        /// 測定ポイントマスタ行ID
        /// </summary>
        public const string COL_MEASURE_DATA_POINT_ROW_ID = "point_row_id";
        /// <summary>
        /// 試験コース名
        /// </summary>
        public const string COL_MEASURE_DATA_COURSE_NAME = "course_name";
        /// <summary>
        /// ステータスフラグ２
        /// </summary>
        public const string COL_MEASURE_DATA_STATE_FLG_2 = "state_flg2";
        #endregion

        #region 情報テーブル
        /// <summary>
        /// 情報テーブルテーブル名
        /// </summary>
        public const string TABLE_T_INFO = "t_info";
        /// <summary>
        /// お知らせシーケンス
        /// </summary>
        public const string COL_INFO_INFO_SEQ = "info_seq";
        /// <summary>
        /// 言語区分
        /// </summary>
        public const string COL_INFO_LANG_KBN = "lang_kbn";
        /// <summary>
        /// 掲載開始日
        /// </summary>
        public const string COL_INFO_INFO_START_DATE = "info_start_date";
        /// <summary>
        /// 掲載終了日
        /// </summary>
        public const string COL_INFO_INFO_END_DATE = "info_end_date";
        /// <summary>
        /// お知らせタイトル
        /// </summary>
        public const string COL_INFO_INFO_TITLE = "title";
        /// <summary>
        /// テキスト１
        /// </summary>
        public const string COL_INFO_INFO_TEXT1 = "text1";
        /// <summary>
        /// 写真１
        /// </summary>
        public const string COL_INFO_INFO_PHOTO1 = "photo1";
        /// <summary>
        /// テキスト２
        /// </summary>
        public const string COL_INFO_INFO_TEXT2 = "text2";
        /// <summary>
        /// 写真２
        /// </summary>
        public const string COL_INFO_INFO_PHOTO2 = "photo2";
        /// <summary>
        /// テキスト３
        /// </summary>
        public const string COL_INFO_INFO_TEXT3 = "text3";
        /// <summary>
        /// 写真３
        /// </summary>
        public const string COL_INFO_INFO_PHOTO3 = "photo3";
        /// <summary>
        /// テキスト４
        /// </summary>
        public const string COL_INFO_INFO_TEXT4 = "text4";
        /// <summary>
        /// 写真４
        /// </summary>
        public const string COL_INFO_INFO_PHOTO4 = "photo4";
        /// <summary>
        /// テキスト５
        /// </summary>
        public const string COL_INFO_INFO_TEXT5 = "text5";
        /// <summary>
        /// 写真５
        /// </summary>
        public const string COL_INFO_INFO_PHOTO5 = "photo5";
        /// <summary>
        /// 既読フラグ
        /// </summary>
        public const string COL_INFO_INFO_READ_FLG = "read_flg";
        /// <summary>
        /// 削除フラグ
        /// </summary>
        public const string COL_INFO_INFO_DEL_FLG = "del_flg";
        /// <summary>
        /// 更新日時
        /// </summary>
        public const string COL_INFO_INFO_UPD_DATE = "upd_date";
        /// <summary>
        /// URL１
        /// </summary>
        public const string COL_INFO_INFO_URL1 = "url1";
        /// <summary>
        /// URL２
        /// </summary>
        public const string COL_INFO_INFO_URL2 = "url2";
        /// <summary>
        /// URL３
        /// </summary>
        public const string COL_INFO_INFO_URL3 = "url3";
        /// <summary>
        /// URL４
        /// </summary>
        public const string COL_INFO_INFO_URL4 = "url4";
        /// <summary>
        /// URL５
        /// </summary>
        public const string COL_INFO_INFO_URL5 = "url5";
        /// <summary>
        /// リンク文字１
        /// </summary>
        public const string COL_INFO_INFO_LINK1 = "link_character1";
        /// <summary>
        /// リンク文字２
        /// </summary>
        public const string COL_INFO_INFO_LINK2 = "link_character2";
        /// <summary>
        /// リンク文字３
        /// </summary>
        public const string COL_INFO_INFO_LINK3 = "link_character3";
        /// <summary>
        /// リンク文字４
        /// </summary>
        public const string COL_INFO_INFO_LINK4 = "link_character4";
        /// <summary>
        /// リンク文字５
        /// </summary>
        public const string COL_INFO_INFO_LINK5 = "link_character5";
        #endregion

        #region グループ所属ユーザーマスタ
        /// <summary>
        /// グループ所属ユーザーマスタ
        /// </summary>
        public const string TABLE_M_GROUP_USER = "m_group_user";
        /// <summary>
        /// ログインユーザーシーケンス
        /// </summary>
        public const string COL_GROUP_LOGIN_USER_SEQ = "login_user_seq";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_GROUP_USER_SEQ = "user_seq";
        /// <summary>
        /// 権限区分
        /// </summary>
        public const string COL_GROUP_AUTHORITY = "authority";
        /// <summary>
        /// ユーザー名
        /// </summary>
        public const string COL_GROUP_USER_NAME = "user_name";
        /// <summary>
        /// 更新日
        /// </summary>
        public const string COL_GROUP_UPD_DATE = "upd_date";
        #endregion

        #region 測定者名保存テーブル
        /// <summary>
        /// 測定者名保存テーブル
        /// </summary>
        public const string TABLE_T_SAVED_MEASURER = "t_saved_measurer";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_SAVED_MEASURER_USER_SEQ = "user_seq";
        /// <summary>
        /// 測定者名
        /// </summary>
        public const string COL_SAVED_MEASURER_NAME = "measurer_name";
        #endregion

        #region アカウント情報テーブル
        /// <summary>
        /// アカウント情報テーブル
        /// </summary>
        public const string TABLE_T_ACCOUNT = "t_account";
        /// <summary>
        /// メールアドレス情報
        /// </summary>
        public const string COL_ACCOUNT_MAIL_ADDRESS = "mail_addr";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_ACCOUNT_USER_SEQ = "user_seq";
        #endregion

        #region 最終更新日テーブル
        /// <summary>
        /// 最終更新日テーブル
        /// </summary>
        public const string TABLE_T_LAST_UPDATE = "t_last_update";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_LAST_UPDATE_USER_SEQ = "user_seq";
        /// <summary>
        /// グループシーケンス
        /// </summary>
        public const string COL_LAST_UPDATE_GROUP_USER_SEQ = "group_user_seq";
        /// <summary>
        /// 対象テーブル
        /// </summary>
        public const string COL_LAST_UPDATE_TARGET_TABLE = "target_table";
        /// <summary>
        /// 最終更新日
        /// </summary>
        public const string COL_LAST_UPDATE_LAST_UPD_DATE = "last_upd_date";
        /// <summary>
        /// サーバ連携最終更新日
        /// </summary>
        public const string COL_LAST_UPDATE_SERVER_SYNCHRONIZE_DATE = "server_synchronize_date";
        /// <summary>
        /// 更新日
        /// </summary>
        public const string COL_LAST_UPDATE_UPD_DATE = "upd_date";
        #endregion
        // End of Version11、12

        // 需要:T20-099対応
        #region 試験コースマスタ

        /// <summary>
        /// 試験コースマスタテーブル名
        /// </summary>
        public const string TABLE_M_TEST_COURSE = "m_test_course";
        /// <summary>
        /// ローカルディバイスデータベース項目：試験コースマスタのROW ID
        /// </summary>
        public const string COL_TEST_COURSE_ROWID = "rowid";
        /// <summary>
        /// 試験シーケンス
        /// </summary>
        public const string COL_TEST_COURSE_SEQ = "course_seq";
        /// <summary>
        /// 試験コース名
        /// </summary>
        public const string COL_TEST_COURSE_COURSE_NAME = "course_name";
        /// <summary>
        /// 測定者ID
        /// </summary>
        public const string COL_TEST_COURSE_MEASURER_ID = "measurer_id";
        /// <summary>
        /// 送信済フラグ
        /// </summary>
        public const string COL_TEST_COURSE_SEND_FLAG = "send_flg";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_TEST_COURSE_USER_SEQ = "user_seq";
        /// <summary>
        /// 更新日時
        /// </summary>
        public const string COL_TEST_COURSE_UPDATE_DATE = "upd_date";
        /// <summary>
        /// 削除フラグ
        /// </summary>
        public const string COL_TEST_COURSE_DELETE_FLAG = "delete_flg";
        /// <summary>
        /// 表示用測定者名
        /// </summary>
        public const string COL_TEST_COURSE_DISPLAY_NAME = "display_name";
        /// <summary>
        /// 管理者フラグ
        /// </summary>
        public const string COL_TEST_COURSE_ADMIN_FLAG = "admin_flg";
        /// <summary>
        /// 測定者テーブル行ID
        /// </summary>
        public const string COL_TEST_COURSE_MEASURER_ROW_ID = "measurer_row_id";
        #endregion

        #region 試験コーストランザクション
        /// <summary>
        /// 試験コーストランザクションテーブル名
        /// </summary>
        public const string TABLE_T_TEST_COURSE = "t_test_course";
        /// <summary>
        /// 試験コーストランザクション:試験コースマスタ行ID
        /// </summary>
        public const string COL_TEST_COURSE_COURSE_ROWID = "course_rowid";
        /// <summary>
        /// 試験コーストランザクション:試験コースマスタシーケンス
        /// </summary>
        public const string COL_TEST_COURSE_MASTER_SEQ = "course_master_seq";
        /// <summary>
        /// 試験コーストランザクション:サーバー上の測定ポイントのID
        /// </summary>
        public const string COL_TEST_COURSE_MEASUREMENT_POINT_ID = "server_id";
        /// <summary>
        /// 試験コーストランザクション:試験コース内で利用されている測定ポイントのインデックス
        /// </summary>
        public const string COL_TEST_COURSE_INDEX = "course_index";
        /// <summary>
        /// 試験コーストランザクション：更新日付
        /// </summary>
        public const string COL_TEST_UPDATE_UPD_DATE = "upd_date";
        /// <summary>
        /// 測定ポイントマスタD
        /// </summary>
        public const string COL_TEST_COURSE_POINT_ROW_ID = "point_row_id";
        #endregion
        // End 需要:T20-099対応

        #region ユーザータグマスタ

        /// <summary>
        /// ユーザータグマスタ
        /// </summary>
        public const string TABLE_M_TAG = "m_tag";
        /// <summary>
        /// ROW ID
        /// </summary>
        public const string COL_TAG_ROW_ID = "rowid";
        /// <summary>
        /// サーバID
        /// </summary>
        public const string COL_TAG_SERVER_ID = "server_id";
        /// <summary>
        /// ユーザーシーケンス
        /// </summary>
        public const string COL_TAG_USER_SEQ = "user_seq";
        /// <summary>
        /// タグ名
        /// </summary>
        public const string COL_TAG_TAG_NAME = "tag_name";
        /// <summary>
        /// 削除フラグ
        /// </summary>
        public const string COL_TAG_DEL_FLG = "del_flg";
        /// <summary>
        /// 更新時間
        /// </summary>
        public const string COL_TAG_UPD_DATE = "upd_date";
        #endregion
        // End of ユーザータグマスタ


        /// <summary>
        /// カラムの型：INTEGER
        /// </summary>
        public const string COL_TYPE_INTEGER = "INTEGER";
        /// <summary>
        /// カラムの型：UNSIGNED INTEGER
        /// </summary>
        public const string COL_TYPE_UNSIGNED_INTEGER = "UNSIGNED INTEGER";
        /// <summary>
        /// カラムの型：TEXT
        /// </summary>
        public const string COL_TYPE_TEXT = "TEXT";
        /// <summary>
        /// カラムの型：REAL
        /// </summary>
        public const string COL_TYPE_REAL = "REAL";
        /// <summary>
        /// カラムの制約：NOT NULL
        /// </summary>
        public const string CONSTRAINT_NOT_NULL = "NOT NULL";
        /// <summary>
        /// カラムの制約：PRIMARY KEY
        /// </summary>
        public const string CONSTRAINT_PRIMARY_KEY = "PRIMARY KEY";

        /// <summary>
        /// Singleton
        /// </summary>
        /// <returns></returns>
        public static SqlDictionary SharedManager() {
            // The instance is created on the first call only. Every later call finds the field
            // already set and gets back the same object, so all callers share one set of
            // definition arrays.
            if (mSqlDictionary == null) {
                mSqlDictionary = new SqlDictionary();
            }
            // No reset exists, so the object returned here lives for the rest of the process.
            return mSqlDictionary;
        }

        // Version11、12
        /// <summary>
        /// ユーザー情報テーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_USER_MASTER = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_USER_USER_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_USER_MAIL_ADDRESS, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL },
            new string[] { COL_USER_PASSWORD, COL_TYPE_TEXT },
            new string[] { COL_USER_COMPANY, COL_TYPE_TEXT },
            new string[] { COL_USER_DEPARTMENT, COL_TYPE_TEXT },
            new string[] { COL_USER_COUNTRY_KBN, COL_TYPE_INTEGER },
            new string[] { COL_USER_AREA_KBN, COL_TYPE_INTEGER },
            new string[] { COL_USER_USER_NAME, COL_TYPE_TEXT },
            new string[] { COL_USER_MEASURER_KBN, COL_TYPE_INTEGER },
            new string[] { COL_USER_GROUP_NAME, COL_TYPE_TEXT },
            new string[] { COL_USER_ADMIN_ICON, COL_TYPE_TEXT },
            new string[] { COL_USER_DELETE_FLAG, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_USER_UPDATE_DATE, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL },
        };
        /// <summary>
        /// 測定者テーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_MEASURER_MASTER = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_MEASURER_ROW_ID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_MEASURER_SERVER_ID, COL_TYPE_INTEGER},
            new string[] { COL_MEASURER_USER_SEQ, COL_TYPE_INTEGER},
            new string[] { COL_MEASURER_MEASURER_NAME, COL_TYPE_TEXT},
            new string[] { COL_MEASURER_MEASURER_ICON, COL_TYPE_TEXT},
            new string[] { COL_MEASURER_DEL_FLG, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_MEASURER_UPD_DATE, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL },
        };
        /// <summary>
        /// 測定ポイントテーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_POINT_MASTER = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_POINT_ROW_ID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_POINT_SERVER_ID, COL_TYPE_INTEGER},
            new string[] { COL_POINT_USER_SEQ, COL_TYPE_INTEGER,CONSTRAINT_NOT_NULL},
            new string[] { COL_POINT_SET, COL_TYPE_TEXT},
            new string[] { COL_POINT_POINT, COL_TYPE_TEXT},
            new string[] { COL_POINT_PHOTO, COL_TYPE_TEXT},
            new string[] { COL_POINT_REF_VALUE1, COL_TYPE_REAL},
            new string[] { COL_POINT_REF_VALUE2, COL_TYPE_REAL},
            new string[] { COL_POINT_DEL_FLG, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
            new string[] { COL_POINT_UPD_DATE, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL },
        };
        /// <summary>
        /// 測定データテーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_MEASURE_DATA_MASTER = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_MEASURE_DATA_ROW_ID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_MEASURE_DATA_SERVER_ID, COL_TYPE_INTEGER},
            new string[] { COL_MEASURE_DATA_USER_SEQ, COL_TYPE_INTEGER,CONSTRAINT_NOT_NULL},
            new string[] { COL_MEASURE_DATA_MEASURE_DATE, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_MEASURE_SET, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_MEASURE_POINT, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_VALUE, COL_TYPE_REAL},
            new string[] { COL_MEASURE_DATA_PHOTO, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_RESULT, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_REF_VALUE1, COL_TYPE_REAL},
            new string[] { COL_MEASURE_DATA_REF_VALUE2, COL_TYPE_REAL},
            new string[] { COL_MEASURE_DATA_MEASURER, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_BIKO, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_SERIAL_NO, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_MEASURE_TIME_ZONE_FILED, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_STATE_FLG, COL_TYPE_INTEGER},
            new string[] { COL_MEASURE_DATA_TEMPERATURE, COL_TYPE_REAL},
            new string[] { COL_MEASURE_DATA_ZERO_CALIBRATION_VALUE, COL_TYPE_UNSIGNED_INTEGER},
            new string[] { COL_MEASURE_DATA_SPAN_CALIBRATION_VALUE, COL_TYPE_REAL},
            new string[] { COL_MEASURE_DATA_SAVE_NUM, COL_TYPE_INTEGER},
            new string[] { COL_MEASURE_DATA_MAIN_FW_VER, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_BLE_FW_VER, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_PARAMETER_VER, COL_TYPE_INTEGER},
            new string[] { COL_MEASURE_DATA_INSERT_DATE, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_OS_VER, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_DEVICE_NAME, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_IMEI, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_APP_VER, COL_TYPE_TEXT},
            new string[] { COL_MEASURE_DATA_MEASURE_MODE, COL_TYPE_INTEGER},
            new string[] { COL_MEASURE_DATA_DEL_FLG, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
            new string[] { COL_MEASURE_DATA_UPD_DATE, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL },
        };
        /// <summary>
        /// 情報テーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_INFO_MASTER = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_INFO_INFO_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_INFO_LANG_KBN, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_INFO_INFO_START_DATE, COL_TYPE_TEXT},
            new string[] { COL_INFO_INFO_END_DATE, COL_TYPE_TEXT },
            new string[] { COL_INFO_INFO_TITLE, COL_TYPE_TEXT },
            new string[] { COL_INFO_INFO_TEXT1, COL_TYPE_TEXT},
            new string[] { COL_INFO_INFO_PHOTO1, COL_TYPE_TEXT },
            new string[] { COL_INFO_INFO_TEXT2, COL_TYPE_TEXT},
            new string[] { COL_INFO_INFO_PHOTO2, COL_TYPE_TEXT },
            new string[] { COL_INFO_INFO_TEXT3, COL_TYPE_TEXT},
            new string[] { COL_INFO_INFO_PHOTO3, COL_TYPE_TEXT },
            new string[] { COL_INFO_INFO_TEXT4, COL_TYPE_TEXT},
            new string[] { COL_INFO_INFO_PHOTO4, COL_TYPE_TEXT },
            new string[] { COL_INFO_INFO_TEXT5, COL_TYPE_TEXT},
            new string[] { COL_INFO_INFO_PHOTO5, COL_TYPE_TEXT },
            new string[] { COL_INFO_INFO_READ_FLG, COL_TYPE_INTEGER,CONSTRAINT_NOT_NULL},
            new string[] { COL_INFO_INFO_DEL_FLG, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_INFO_INFO_UPD_DATE, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL }
        };

        /// <summary>
        /// グループ所属ユーザーマスタのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_GROUP_MASTER = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_GROUP_LOGIN_USER_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_GROUP_USER_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_GROUP_AUTHORITY, COL_TYPE_INTEGER },
            new string[] { COL_GROUP_USER_NAME, COL_TYPE_TEXT },
            new string[] { COL_GROUP_UPD_DATE, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL }
        };

        /// <summary>
        /// 測定者名保存テーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_SAVED_MEASURER = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_SAVED_MEASURER_USER_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_SAVED_MEASURER_NAME, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL }
        };

        /// <summary>
        /// アカウント情報テーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_ACCOUNT = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_ACCOUNT_USER_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_ACCOUNT_MAIL_ADDRESS, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL }
        };

        /// <summary>
        /// 最終更新日テーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_LAST_UPDATE = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_LAST_UPDATE_USER_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_LAST_UPDATE_GROUP_USER_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_LAST_UPDATE_TARGET_TABLE, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL },
            new string[] { COL_LAST_UPDATE_LAST_UPD_DATE, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL },
            new string[] { COL_LAST_UPDATE_SERVER_SYNCHRONIZE_DATE, COL_TYPE_TEXT },
            new string[] { COL_LAST_UPDATE_UPD_DATE, COL_TYPE_TEXT },
        };
        // End of Version11、12


        // 需要:T20-099対応
        /// <summary>
        /// マスタ：試験コーステーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_MASTER_TEST_COURSE = new string[][] {
                new string[] {COL_TEST_COURSE_ROWID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
                new string[] {COL_TEST_COURSE_SEQ, COL_TYPE_INTEGER},
                new string[] {COL_TEST_COURSE_COURSE_NAME, COL_TYPE_TEXT},
                new string[] {COL_TEST_COURSE_MEASURER_ID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
                new string[] {COL_TEST_COURSE_SEND_FLAG, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
                new string[] {COL_TEST_COURSE_USER_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
                new string[] {COL_TEST_COURSE_DISPLAY_NAME, COL_TYPE_TEXT},
                new string[] {COL_TEST_COURSE_UPDATE_DATE, COL_TYPE_TEXT},
                new string[] {COL_TEST_COURSE_DELETE_FLAG, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
                new string[] {COL_TEST_COURSE_ADMIN_FLAG, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
        };

        /// <summary>
        /// トランザクション：試験コーステーブルのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_TRANSACTION_TEST_COURSE = new string[][] {
                new string[] {COL_TEST_COURSE_COURSE_ROWID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
                new string[] {COL_TEST_COURSE_MASTER_SEQ, COL_TYPE_INTEGER},
                new string[] {COL_TEST_COURSE_INDEX, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL},
                new string[] {COL_TEST_COURSE_MEASUREMENT_POINT_ID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
                new string[] {COL_TEST_UPDATE_UPD_DATE, COL_TYPE_TEXT}
        };

        // End 需要:T20-099対応

        // Version13
        /// <summary>
        /// ユーザータグマスタのコラム定義一覧
        /// </summary>
        private readonly string[][] COLUMN_DEFINE_TAG_MASTER = new string[][]{
            //カラム名, 型, 制約
            new string[] { COL_TAG_ROW_ID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_TAG_SERVER_ID, COL_TYPE_INTEGER},
            new string[] { COL_TAG_TAG_NAME, COL_TYPE_TEXT},
            new string[] { COL_TAG_USER_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL},
            new string[] { COL_TAG_DEL_FLG, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL },
            new string[] { COL_TAG_UPD_DATE, COL_TYPE_TEXT, CONSTRAINT_NOT_NULL },
        };
        // End of Version13

        /// <summary>
        /// Initializer
        /// </summary>
        private SqlDictionary() {
        }

        // Version11、12
        /// <summary>
        /// ユーザー情報テーブル作成文を作る
        /// </summary>
        /// <returns>ユーザー情報テーブル作成文を取得</returns>
        public string getCreateUserTableSQL() {
            // The primary key goes in a separate PRIMARY KEY clause after the column list, not in
            // user_seq's own definition.
            string[] PRIMARY_KEY = { COL_USER_USER_SEQ };
            // The result begins "CREATE TABLE IF NOT EXISTS m_user(user_seq INTEGER NOT
            // NULL,mail_addr TEXT NOT NULL,password TEXT," and ends "upd_date TEXT NOT
            // NULL,PRIMARY KEY(user_seq));". Because of IF NOT EXISTS, an existing m_user is left
            // as it is. industry_kbn is absent from the definition array, so a table created here
            // lacks that column until getUpdateUserTableSQL's statement has run.
            return getCreateTableSQL(TABLE_M_USER, this.COLUMN_DEFINE_USER_MASTER, PRIMARY_KEY);
        }
        // Version19
        /// <summary>
        /// ユーザー情報テーブル更新文を作る
        /// </summary>
        /// <returns>ユーザー情報テーブル更新文を取得</returns>
        public string getUpdateUserTableSQL() {
            // Update entries have four fields: name, type, constraint and default. When a NOT NULL
            // column is added to a table that already holds rows, those rows need a value, and the
            // default "0" supplies it. getUpdateTableSQL writes the DEFAULT part only when the
            // constraint field is non-empty.
            string[][] NEW_COLUMN_DEFINE_USER_MASTER = new string[][] {
            // 産業区分:Version19
            new string[] { COL_USER_INDUSTRY_KBN, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL, "0" }
            };
            // This yields one statement, "ALTER TABLE m_user ADD industry_kbn INTEGER DEFAULT 0
            // NOT NULL;". Nothing here checks whether the column already exists, so the caller
            // controls when and how often it runs.
            return getUpdateTableSQL(TABLE_M_USER, NEW_COLUMN_DEFINE_USER_MASTER);
        }

        /// <summary>
        /// 測定者テーブル作成文を作る
        /// </summary>
        /// <returns>測定者テーブル作成文を取得</returns>
        public string getCreateMeasurerTableSQL() {
            // rowid is declared as an ordinary INTEGER NOT NULL column and is then named as the
            // only primary key column.
            string[] PRIMARY_KEY = { COL_MEASURER_ROW_ID};
            // The traced output is "CREATE TABLE IF NOT EXISTS m_measurer(rowid INTEGER NOT
            // NULL,server_id INTEGER,user_seq INTEGER,measurer_name TEXT,measurer_icon
            // TEXT,del_flg INTEGER NOT NULL,upd_date TEXT NOT NULL,PRIMARY KEY(rowid));". Columns
            // without a constraint have only two array entries, so Join leaves no trailing space
            // for them.
            return getCreateTableSQL(TABLE_M_MEASURER, this.COLUMN_DEFINE_MEASURER_MASTER, PRIMARY_KEY);
        }

        /// <summary>
        /// 測定ポイントテーブル作成文を作る
        /// </summary>
        /// <returns>測定ポイントテーブル作成文を取得</returns>
        public string getCreatePointTableSQL() {
            // Point rows are keyed by rowid alone. user_seq is NOT NULL here, unlike in the
            // measurer table.
            string[] PRIMARY_KEY = { COL_POINT_ROW_ID };
            // display_name is not part of COLUMN_DEFINE_POINT_MASTER. A freshly created m_point
            // table gets that column only through getUpdatePointTableSQL.
            return getCreateTableSQL(TABLE_M_POINT, this.COLUMN_DEFINE_POINT_MASTER, PRIMARY_KEY);
        }
        // Version18
        /// <summary>
        /// 測定ポイントテーブル更新文を作る
        /// </summary>
        /// <returns>測定ポイントテーブル更新文を取得</returns>
        public string getUpdatePointTableSQL() {
            // Both the constraint field and the default field are null, so getUpdateTableSQL takes
            // its else branch. The column is added as nullable TEXT with no default, and existing
            // rows read NULL for it.
            string[][] NEW_COLUMN_DEFINE_USER_MASTER = new string[][] {
            // 表示用測定ポイント名
            new string[] { COL_POINT_DISPLAY_NAME, COL_TYPE_TEXT,null,null }
            };
            // The traced output is "ALTER TABLE m_point ADD display_name TEXT ;". The space before
            // the semicolon comes from the separator written after the type.
            return getUpdateTableSQL(TABLE_M_POINT, NEW_COLUMN_DEFINE_USER_MASTER);
        }

        /// <summary>
        /// ユーザー測定データテーブル作成文を作る
        /// </summary>
        /// <returns>ユーザー測定データテーブル作成文を取得</returns>
        public string getCreateMeasureDataTableSQL() {
            // The measure data table is keyed by rowid only. Every other column except user_seq,
            // del_flg and upd_date accepts NULL.
            string[] PRIMARY_KEY = { COL_MEASURE_DATA_ROW_ID };
            // The definition holds 31 columns. zero_calibration_value is typed "UNSIGNED INTEGER",
            // and that type string is copied into the statement as written. The eight later
            // columns, sub_information through state_flg2, come only from the two measure data
            // update methods.
            return getCreateTableSQL(TABLE_MEASURE_DATA, this.COLUMN_DEFINE_MEASURE_DATA_MASTER, PRIMARY_KEY);
        }
        // End of Version11、12

        // 需要:T20-099対応
        /// <summary>
        /// ユーザー測定データテーブル更新文を作る
        /// </summary>
        /// <returns>ユーザー測定データテーブル更新文を取得</returns>
        public string getUpdateMeasureDataTableSQL() {
            // The seven entries follow two patterns. measure_no, course_seq and point_row_id are
            // NOT NULL with default 0, so existing rows receive 0. point_id, step_no, course_name
            // and state_flg2 are nullable with no default, so existing rows keep NULL.
            string[][] NEW_COLUMN_DEFINE_MEASURE_DATA_MASTER = new string[][] {
            // 測定番号
            new string[] { COL_MEASURE_DATA_MEASURE_NO, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL, "0" },
            // 測定ポイントID
            new string[] { COL_MEASURE_DATA_POINT_ID, COL_TYPE_INTEGER, null, null },
            // コースシーケンス
            new string[] { COL_MEASURE_DATA_COURSE_SEQ, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL, "0" },
            // ステップNo
            new string[] { COL_MEASURE_DATA_STEP_NO, COL_TYPE_INTEGER, null, null },
            // 試験コーステーブルのROW ID
            new string[] { COL_MEASURE_DATA_POINT_ROW_ID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL, "0" },
            // 試験コース名
            new string[] { COL_MEASURE_DATA_COURSE_NAME, COL_TYPE_TEXT, null, null },
            // ステータスフラグ２
            new string[] { COL_MEASURE_DATA_STATE_FLG_2, COL_TYPE_INTEGER, null, null }
            };
            // The result holds seven ALTER TABLE statements joined by Environment.NewLine. The
            // first is "ALTER TABLE t_measure_data ADD measure_no INTEGER DEFAULT 0 NOT NULL;",
            // and nothing follows the last one. Statements come out in array order, so a new
            // column must be added to this array to appear.
            return getUpdateTableSQL(TABLE_MEASURE_DATA, NEW_COLUMN_DEFINE_MEASURE_DATA_MASTER);
        }
        // End 需要:T20-099対応

        // 項目追加:Version18
        /// <summary>
        /// ユーザー測定データテーブル更新文を作る
        /// </summary>
        /// <returns>ユーザー測定データテーブル更新文を取得</returns>
        public string getUpdateMeasureDataTableSQLVer4() {
            // There is a single nullable TEXT entry with no default. Existing measurement rows
            // read NULL for sub_information after the change.
            string[][] NEW_COLUMN_DEFINE_MEASURE_DATA_MASTER = new string[][] {
            // サブ情報
            new string[] { COL_MEASURE_DATA_SUB_INFORMATION, COL_TYPE_TEXT, null, null }
            };
            // With one entry, that entry is also the last, so no newline is appended. The result
            // is "ALTER TABLE t_measure_data ADD sub_information TEXT ;".
            return getUpdateTableSQL(TABLE_MEASURE_DATA, NEW_COLUMN_DEFINE_MEASURE_DATA_MASTER);
        }

        // 項目変更:Version19
        /// <summary>
        /// 試験コースマスタ更新文を作る
        /// </summary>
        /// <returns>試験コースマスタ更新文を取得</returns>
        public string getUpdateTestCourseTableSQLVer4() {
            // measurer_row_id is NOT NULL with default 0. Every course row that exists before the
            // change gets 0 there until something writes a real row id.
            string[][] NEW_COLUMN_DEFINE_TEST_COURSE_MASTER = new string[][] {
            // 項目変更：測定者IDから測定者rowID
            new string[] { COL_TEST_COURSE_MEASURER_ROW_ID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL, "0" }
            };
            // The target is the course master table. Its create definition has measurer_id but not
            // measurer_row_id, so a newly created table also needs this statement before that
            // column can be used.
            return getUpdateTableSQL(TABLE_M_TEST_COURSE, NEW_COLUMN_DEFINE_TEST_COURSE_MASTER);
        }

        // 項目変更:Version19
        /// <summary>
        /// 試験コーストランザクション更新文を作る
        /// </summary>
        /// <returns>試験コーストランザクション更新文を取得</returns>
        public string getUpdateTestCourseTransactionTableSQLVer4() {
            // point_row_id is added to the course transaction table as NOT NULL with default 0, so
            // rows that already exist get 0.
            string[][] NEW_COLUMN_DEFINE_TEST_COURSES_MASTER = new string[][] {
            // 項目追加：測定ポイントマスタのROW ID
            new string[] { COL_TEST_COURSE_POINT_ROW_ID, COL_TYPE_INTEGER, CONSTRAINT_NOT_NULL, "0" }
            };
            // The result is "ALTER TABLE t_test_course ADD point_row_id INTEGER DEFAULT 0 NOT
            // NULL;". Its column name matches the one added to t_measure_data, but the two are
            // separate columns in separate tables.
            return getUpdateTableSQL(TABLE_T_TEST_COURSE, NEW_COLUMN_DEFINE_TEST_COURSES_MASTER);
        }
        // End of Version18

        // Version11、12
        /// <summary>
        /// 情報テーブル作成文を作る
        /// </summary>
        /// <returns>情報テーブル作成文を取得</returns>
        public string getCreateInfoTableSQL() {
            // The composite key allows one row per (info_seq, lang_kbn) pair. The same notice
            // sequence can therefore appear once for each language, but not twice for the same
            // language.
            string[] PRIMARY_KEY = { COL_INFO_INFO_SEQ, COL_INFO_LANG_KBN };
            // The url and link_character columns are not in COLUMN_DEFINE_INFO_MASTER. They are
            // added only by getUpdateInfoTableSQL.
            return getCreateTableSQL(TABLE_T_INFO, this.COLUMN_DEFINE_INFO_MASTER, PRIMARY_KEY);
        }

        // Version12
        /// <summary>
        /// 情報テーブル更新文を作る
        /// </summary>
        /// <returns>情報テーブル更新文を取得</returns>
        public string getUpdateInfoTableSQL() {
            // These are ten nullable TEXT columns with no default. They are listed as URL and link
            // text pairs, url1 with link_character1 through url5 with link_character5, and the
            // statements follow that pair order.
            string[][] NEW_COLUMN_DEFINE_INFO_MASTER = new string[][] {
            // URL 1：Version12
            new string[] { COL_INFO_INFO_URL1, COL_TYPE_TEXT, null, null },
            // リンク文字１：Version12
            new string[] { COL_INFO_INFO_LINK1, COL_TYPE_TEXT, null, null },
            // URL 2：Version12
            new string[] { COL_INFO_INFO_URL2, COL_TYPE_TEXT, null, null },
            // リンク文字 2：Version12
            new string[] { COL_INFO_INFO_LINK2, COL_TYPE_TEXT, null, null },
            // URL 3：Version12
            new string[] { COL_INFO_INFO_URL3, COL_TYPE_TEXT, null, null },
            // リンク文字 3：Version12
            new string[] { COL_INFO_INFO_LINK3, COL_TYPE_TEXT, null, null },
            // URL 4：Version12
            new string[] { COL_INFO_INFO_URL4, COL_TYPE_TEXT,  null, null },
            // リンク文字 4：Version12
            new string[] { COL_INFO_INFO_LINK4, COL_TYPE_TEXT, null, null },
            // URL 5：Version12
            new string[] { COL_INFO_INFO_URL5, COL_TYPE_TEXT, null, null },
            // リンク文字 5：Version12
            new string[] { COL_INFO_INFO_LINK5, COL_TYPE_TEXT, null, null }
            };
            // The result holds ten ALTER TABLE statements separated by Environment.NewLine. Each
            // has the form "ALTER TABLE t_info ADD url1 TEXT ;".
            return getUpdateTableSQL(TABLE_T_INFO, NEW_COLUMN_DEFINE_INFO_MASTER);
        }

        /// <summary>
        /// グループ所属ユーザーマスタテーブル作成文を作る
        /// </summary>
        /// <returns>グループ所属ユーザーマスタテーブル作成文を取得</returns>
        public string getCreateGroupTableSQL() {
            // The key pairs the logged-in user's sequence with the member's sequence. A member
            // appears at most once per login user, but the same user_seq may appear under
            // different login users.
            string[] PRIMARY_KEY = { COL_GROUP_LOGIN_USER_SEQ, COL_GROUP_USER_SEQ };
            return getCreateTableSQL(TABLE_M_GROUP_USER, this.COLUMN_DEFINE_GROUP_MASTER, PRIMARY_KEY);
        }

        /// <summary>
        /// 測定者名保存テーブル作成文を作る
        /// </summary>
        /// <returns>測定者名保存テーブル作成文を取得</returns>
        public string getCreateSavedMeasurerTableSQL() {
            // Keying on user_seq alone limits the table to one saved measurer name per user.
            // Inserting a second row for the same user_seq conflicts with the key.
            string[] PRIMARY_KEY = { COL_SAVED_MEASURER_USER_SEQ };
            return getCreateTableSQL(TABLE_T_SAVED_MEASURER, this.COLUMN_DEFINE_SAVED_MEASURER, PRIMARY_KEY);
        }

        /// <summary>
        /// アカウント情報テーブル作成文を作る
        /// </summary>
        /// <returns>アカウント情報テーブル作成文を取得</returns>
        public string getCreateAccountTableSQL() {
            // Only one account row can exist per user_seq. The mail address is NOT NULL but is not
            // part of the key.
            string[] PRIMARY_KEY = { COL_ACCOUNT_USER_SEQ};
            return getCreateTableSQL(TABLE_T_ACCOUNT, this.COLUMN_DEFINE_ACCOUNT, PRIMARY_KEY);
        }

        /// <summary>
        /// 最終更新日テーブル作成文を作る
        /// </summary>
        /// <returns>最終更新日テーブル作成文を取得</returns>
        public string getCreateLastUpdateTableSQL() {
            // The three-part key holds one last-update record per user, group user and target
            // table name. server_synchronize_date and upd_date may be NULL.
            string[] PRIMARY_KEY = { COL_LAST_UPDATE_USER_SEQ, COL_LAST_UPDATE_GROUP_USER_SEQ, COL_LAST_UPDATE_TARGET_TABLE };
            return getCreateTableSQL(TABLE_T_LAST_UPDATE, this.COLUMN_DEFINE_LAST_UPDATE, PRIMARY_KEY);
        }
        // End Of Version11、12

        // 需要 T20-099対応
        /// <summary>
        /// マスタ：試験コーステーブル作成分を作る
        /// </summary>
        /// <returns>試験コーステーブル作成文</returns>
        public string getCreateMasterTestCourseTableSQL() {
            // The course master is keyed by rowid. course_seq is nullable, so a row can exist
            // before it has a course sequence value.
            string[] primaryKey = { COL_TEST_COURSE_ROWID };
            // The result begins "CREATE TABLE IF NOT EXISTS m_test_course(rowid INTEGER NOT
            // NULL,course_seq INTEGER,". It ends with admin_flg and "PRIMARY KEY(rowid));".
            // measurer_row_id comes later from getUpdateTestCourseTableSQLVer4.
            return getCreateTableSQL(TABLE_M_TEST_COURSE, this.COLUMN_DEFINE_MASTER_TEST_COURSE, primaryKey);
        }
        /// <summary>
        /// トランザクション：試験コーステーブル文を作る
        /// </summary>
        /// <returns>試験コーステーブル作成文</returns>
        public string getCreateTransactionTestCourseTableSQL() {
            // One row per course rowid, course master sequence and course index. course_index is
            // declared TEXT, and the measurement point id is stored in a column named server_id
            // through COL_TEST_COURSE_MEASUREMENT_POINT_ID.
            string[] PRIMARY_KEY = { COL_TEST_COURSE_COURSE_ROWID, COL_TEST_COURSE_MASTER_SEQ, COL_TEST_COURSE_INDEX };
            // course_master_seq has no NOT NULL constraint in the definition, yet it is listed
            // among the primary key columns passed here.
            return getCreateTableSQL(TABLE_T_TEST_COURSE, this.COLUMN_DEFINE_TRANSACTION_TEST_COURSE, PRIMARY_KEY);
        }
        // End 需要 T20-099対応

        // Version13
        /// <summary>
        /// ユーザータグマスタ作成文を作る
        /// </summary>
        /// <returns>ユーザータグマスタ作成文を取得</returns>
        public string getCreateTagTableSQL() {
            // Tags are keyed by rowid. Their user_seq, del_flg and upd_date are NOT NULL, while
            // server_id and tag_name may be NULL.
            string[] PRIMARY_KEY = { COL_TAG_ROW_ID};
            return getCreateTableSQL(TABLE_M_TAG, this.COLUMN_DEFINE_TAG_MASTER, PRIMARY_KEY);
        }
        // End of Version13

        /// <summary>
        /// INSERT文を生成する
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public string getInsertSQL(string tableName, string[] columns) {
            // The statement is built by string concatenation. Table and column names are inserted
            // exactly as given, and only the values become parameters.
            string query = "";
            query += "INSERT INTO " + tableName;
            query += "(";
            // The first loop writes the column list. A comma goes before every column except the
            // first, so no trailing comma remains.
            for (int i = 0; i < columns.Length; i++) {
                if (i > 0) {
                    query += ",";
                }
                query += columns[i];
            }
            query += ")";
            query += " VALUES(";
            // The second loop repeats the same column order as placeholders, so each value lines
            // up with its column. For example, {"user_seq","mail_addr"} on t_account gives "INSERT
            // INTO t_account(user_seq,mail_addr) VALUES(@user_seq,@mail_addr);".
            for (int i = 0; i < columns.Length; i++) {
                if (i > 0) {
                    query += ",";
                }
                // Placeholder names are the column names prefixed with @. The caller must add
                // parameters under exactly those names.
                query += "@" + columns[i];
            }
            query += ")";
            // Unlike the SELECT, UPDATE and DELETE builders, this one ends its statement with a
            // semicolon.
            query += ";";

            return query;
        }

        /// <summary>
        /// SELECT文を生成する
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="searchCondition"></param>
        /// <param name="orderByCondition"></param>
        /// <returns></returns>
        public string getSelectSQL(string tableName, string searchCondition, string orderByCondition) {
            // The statement always selects every column. searchCondition and orderByCondition are
            // pasted in as raw SQL text, without the WHERE or ORDER BY keywords, because those are
            // added here.
            string query = "";
            query += "SELECT * FROM " + tableName + " ";
            // A null or empty condition leaves out WHERE entirely, so every row of the table is
            // returned.
            if (!string.IsNullOrEmpty(searchCondition)) {
                query += " WHERE " + searchCondition + " ";
            }
            // Ordering is added only when given. With both parts present, the result looks like
            // "SELECT * FROM m_tag  WHERE del_flg=0 ORDER BY upd_date", with a double space from
            // the two separators.
            if (!string.IsNullOrEmpty(orderByCondition)) {
                query += "ORDER BY " + orderByCondition;
            }

            return query;
        }

        /// <summary>
        /// UPDATE文を生成する
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public string getUpdateSQL(string tableName, string[] columns, string condition) {
            // Each listed column is set from a parameter of the same name, for example "UPDATE
            // m_user SET user_name=@user_name,upd_date=@upd_date WHERE user_seq=1".
            string query = "";
            query += "UPDATE " + tableName + " SET ";
            // The comma goes before every column except the first. An empty columns array would
            // leave "SET " with nothing after it.
            for (int i = 0; i < columns.Length; i++) {
                if (i > 0) {
                    query += ",";
                }
                query += columns[i];
                query += "=";
                query += "@";
                query += columns[i];
            }
            // Without a condition, no WHERE is written, and the statement updates every row of the
            // table.
            if (!string.IsNullOrEmpty(condition)) {
                query += " WHERE " + condition;
            }

            return query;
        }

        //Version11、Version12
        /// <summary>
        /// テーブル作成文を作る
        /// </summary>
        /// <param name="tableName">テーブル名</param>
        /// <param name="columnDefine">コラム定義</param>
        /// <returns>テーブル作成文</returns>
        private string getCreateTableSQL(string tableName, string[][] columnDefine, string[]primaryKeyColumns) {
            // IF NOT EXISTS makes repeated runs leave an existing table untouched, including its
            // columns. Definition changes therefore reach old tables only through the ALTER TABLE
            // update methods.
            string query = "CREATE TABLE IF NOT EXISTS " + tableName;
            query += "(";
            // Each row of columnDefine becomes one column clause, and commas separate the clauses.
            for (int i = 0; i < columnDefine.Length; i++) {
                if (i > 0) {
                    query += ",";
                }
                // Join puts single spaces between the row's fields. For example, {rowid, INTEGER,
                // NOT NULL} becomes "rowid INTEGER NOT NULL", and a two-field row becomes just
                // "name TYPE".
                query += String.Join(" ", columnDefine[i]);
            }
            // A null key list leaves out the PRIMARY KEY clause. Otherwise the key columns are
            // joined with commas, for example "PRIMARY KEY(info_seq,lang_kbn)".
            if(primaryKeyColumns != null) {
                query += ",";
                string pk = String.Join(",", primaryKeyColumns);
                query += "PRIMARY KEY("+pk+")";
            }
            // The closing parenthesis and semicolon end the single CREATE statement.
            query += ");";
            return query;
        }

        /// <summary>
        /// 削除文を生成する
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="searchCondition"></param>
        /// <returns></returns>
        public string getDeleteSQL(string tableName, string searchCondition) {
            // The condition is raw SQL text after WHERE and goes in unchanged. No semicolon is
            // appended.
            string query = "";
            query += "DELETE FROM " + tableName + " ";
            // A null or empty condition produces "DELETE FROM name " with no WHERE clause, which
            // removes every row of the table.
            if (!string.IsNullOrEmpty(searchCondition)) {
                query += " WHERE " + searchCondition + " ";
            }

            return query;
        }
        // End 需要 T20-099対応

         /// <summary>
        /// テーブル変更文を作る
        /// </summary>
        /// <param name="tableName">テーブル名</param>
        /// <param name="columns">コラム配列</param>
        /// <returns>テーブル変更文</returns>
        private string getUpdateTableSQL(string tableName, string[][] columns) {
            // Each entry of columns must hold at least three fields: name, type and constraint.
            // The default, if any, is the fourth. One ALTER TABLE ADD statement is built per
            // entry.
            string query = "";
            // Last() from LINQ throws InvalidOperationException when the array is empty, so
            // callers must pass at least one column entry.
            string[] last = columns.Last();

            // Statements are appended in array order, each ending with its own semicolon, so the
            // returned string can hold several statements.
            foreach (string[] column in columns) {
                query += "ALTER TABLE " + tableName + " ADD ";
                
                // カラム名
                query += column[0] + " ";

                // 型
                query += column[1] + " ";

                // Only a non-empty constraint triggers the DEFAULT branch, and the default value
                // in the fourth field is then required. When the constraint is null, the fourth
                // field is never read.
                if (!string.IsNullOrEmpty(column[2])) {
                    // 制約（あれば）
                    query += "DEFAULT ";
                    // The default is written before the constraint, so {industry_kbn, INTEGER, NOT
                    // NULL, "0"} becomes "industry_kbn INTEGER DEFAULT 0 NOT NULL;". The default
                    // text is copied as is, so a text default would need its own quotes inside the
                    // string.
                    query += column[3] + " ";
                    query += column[2] + ";";
                }
                else {
                    query += ";";
                }
                // Equals on string arrays compares references. The newline is therefore skipped
                // only for the exact last array instance, and every other statement is followed by
                // Environment.NewLine.
                if (!column.Equals(last)) {
                    query += System.Environment.NewLine;
                }
            }
            return query;
        }

        /// <summary>
        /// Renames the live table to name plus "_tmp", for example m_point becomes m_point_tmp.
        /// Afterwards, the original name is free for a new CREATE TABLE.
        /// </summary>
        public string getCopyTableSQL(string tableName) {
            string query = "";
            query += "ALTER TABLE " + tableName + " RENAME TO " + tableName + "_tmp";
            return query;
        }
        /// <summary>
        /// Drops the "_tmp" copy, not the table named by tableName. It is meant to run after the
        /// copied rows have been moved back.
        /// </summary>
        public string getDeleteTableSQL(string tableName) {
            string query = "";
            query += "DROP TABLE " + tableName + "_tmp";
            return query;
        }
        /// <summary>
        /// Copies the listed columns from tableName_tmp into tableName with INSERT ... SELECT. Both
        /// tables must exist and contain every listed column, so this runs after the rename and the
        /// new CREATE TABLE, and before the drop.
        /// </summary>
        public string getInsertTableSQL(string tableName, string[] columns) {
            string query = "";
            query += "INSERT INTO " + tableName;
            query += "(";
            for (int i = 0; i < columns.Length; i++) {
                if (i > 0) {
                    query += ",";
                }
                query += columns[i];
            }
            query += ")";
            // The SELECT list repeats the INSERT column list in the same order, so each value goes
            // into the column of the same name.
            query += " SELECT ";
            for (int i = 0; i < columns.Length; i++) {
                if (i > 0) {
                    query += ",";
                }
                query += columns[i];
            }
            // The source is always the "_tmp" table produced by getCopyTableSQL for the same name.
            // No WHERE clause is used, so every row is copied.
            query += " FROM " + tableName + "_tmp";

            return query;
        }
    }
}

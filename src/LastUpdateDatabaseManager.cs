/*
 * Keeps the local last-update records for each user, group user and server table, building on
 * LastUpdateDatabase. It gives fixed lists of server table names to resend and looks up the one
 * record for a given user, group user and table. It saves dates by updating that record, or by
 * inserting one when none exists. Saves and deletes each run as Begin, write, Commit on the shared
 * database and report whether the commit succeeded.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace LumitesterSC {
  class LastUpdateDatabaseManager {

    /// <summary>
    /// 最終更新日情報DB操作オブジェクト
    /// </summary>
    private LastUpdateDatabase mLastUpdateDB;
    /// <summary>
    /// ユーザー情報のサーバー側テーブル名
    /// </summary>
    public string SERVER_TABLE_USER = "m_user";
    /// <summary>
    /// 測定者情報のサーバー側テーブル名
    /// </summary>
    public string SERVER_TABLE_MEASURER = "m_measurer";
    /// <summary>
    /// 測定結果データのサーバー側テーブル名
    /// </summary>
    public string SERVER_TABLE_MEASUREMENT_DATA = "t_measure_data";
    /// <summary>
    /// 測定ポイントのサーバー側テーブル名
    /// </summary>
    public string SERVER_TABLE_MEASUREMENT_POINT = "m_point";
    /// <summary>
    /// お知らせ情報のサーバー側テーブル名
    /// </summary>
    public string SERVER_TABLE_NOTICE = "t_info";
    /// <summary>
    /// 測定コース情報のサーバー側テーブル名
    /// </summary>
    public string SERVER_TABLE_TEST_COURSE = "m_test_course";
    /// <summary>
    /// タグ情報のサーバー側テーブル名
    /// </summary>
    public string SERVER_TABLE_TAG = "m_tag";

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public LastUpdateDatabaseManager() {
      this.mLastUpdateDB = new LastUpdateDatabase();
    }

    /// <summary>
    /// DBへの再送情報テーブル名リストの取得
    /// </summary>
    /// <returns>DBの再送情報テーブル名リスト</returns>
    public string[] getResendTableNameList() {
      // A new array is built on each call from the current field values: seven names in this fixed
      // order. Because the fields are public and writable, changing one of them changes what is
      // returned here.
      return new string[] {
        this.SERVER_TABLE_USER,
        this.SERVER_TABLE_MEASURER,
        this.SERVER_TABLE_MEASUREMENT_DATA,
        this.SERVER_TABLE_MEASUREMENT_POINT,
        this.SERVER_TABLE_NOTICE,
        this.SERVER_TABLE_TEST_COURSE,
        this.SERVER_TABLE_TAG
      };
    }

    /// <summary>
    /// DBへのグループユーザの再送情報テーブル名リストの取得
    /// </summary>
    /// <returns>DBの再送情報テーブル名リスト</returns>
    public string[] getGroupUserResendTableNameList() {
      // Only the measurement data and measurement point tables are listed for a group user.
      return new string[] {
        this.SERVER_TABLE_MEASUREMENT_DATA,
        this.SERVER_TABLE_MEASUREMENT_POINT
      };
    }

    /// <summary>
    /// 最終更新日情報を取得する
    /// </summary>
    /// <param name="userSeq">ユーザーSeq</param>
    /// <param name="groupUserSeq">グループユーザーSequence</param>
    /// <param name="tableName">最終更新日の取得対象となるテーブル名</param>
    /// <returns>取得した更新情報</returns>
    public LastUpdate GetLastUpdate(
        int userSeq,
        int groupUserSeq,
        string tableName
      ) {
      // These three equality conditions match the key columns that UpdateDBLastUpdate uses, so the
      // record found here is the one a later update changes.
      List<string> searchCondition = new List<string> {
        SearchCondition.Equal("user_seq", userSeq),
        SearchCondition.Equal("group_user_seq", groupUserSeq),
        SearchCondition.Equal("target_table", tableName),
      };
      String joinedSearchCondition = SearchCondition.JoinWithAndCondition(searchCondition);
      List<LastUpdate> dataList = this.mLastUpdateDB.GetDBLastUpdate(joinedSearchCondition);
      // With no sort order, only the first matching row is kept if several match. Null means no
      // record exists yet, and SaveLastUpdate uses that to choose an insert.
      if (dataList.Count > 0) {
        return dataList[0];
      }

      return null;
    }

    /// <summary>
    /// 最終更新日情報をDBに保存する
    /// </summary>
    /// <param name="userSeq">ユーザーSeq</param>
    /// <param name="groupUserSeq">グループユーザーSequence</param>
    /// <param name="tableName">再送情報の対象となるテーブル名</param>
    /// <param name="lastUpdateDate">対象テーブルの最終更新日</param>
    /// <param name="serverSynchronizeDate">対象テーブルのサーバ同期日時</param>
    /// <returns>true: 更新成功,false:失敗</returns>
    public bool SaveLastUpdate(
        int userSeq,
        int groupUserSeq,
        string tableName,
        string lastUpdateDate,
        string serverSynchronizeDate
      ) {

      // The lookup below runs after Begin and before Commit, so the existence check and the write
      // come between the same pair of calls.
      this.mLastUpdateDB.Begin();

      LastUpdate rs = new LastUpdate();
      LastUpdate lastUpdateData = this.GetLastUpdate(userSeq, groupUserSeq, tableName);
      // When there is no record yet, a new one is built from the arguments and inserted.
      if (lastUpdateData == null) {
        rs.UserSeq = userSeq;
        rs.GroupUserSeq = groupUserSeq;
        rs.TargetTable = tableName;
        // An empty or null last-update date is stored as an empty string, while an empty server
        // synchronize date leaves that property null.
        if (!String.IsNullOrEmpty(lastUpdateDate)) { //Null or 空文字列(Empty)確認
          rs.LastUpdateDate = lastUpdateDate;
        }
        else {
          //最終更新日が空の場合は空文字をセット 
          rs.LastUpdateDate = String.Empty;
        }

        if (!String.IsNullOrEmpty(serverSynchronizeDate)) { //Null or 空文字列(Empty)確認
          rs.ServerSynchronizeDate = serverSynchronizeDate;
        }
        this.mLastUpdateDB.AddLastUpdate(rs);
      }
      else {
        // For an existing record an empty argument keeps the stored value. For example, passing
        // null for lastUpdateDate together with a new serverSynchronizeDate changes only the
        // synchronize date.
        if (!String.IsNullOrEmpty(lastUpdateDate)) { //Null or 空文字列(Empty)確認
          lastUpdateData.LastUpdateDate = lastUpdateDate;
        }
        if (!String.IsNullOrEmpty(serverSynchronizeDate)) { //Null or 空文字列(Empty)確認
          lastUpdateData.ServerSynchronizeDate = serverSynchronizeDate;
        }
        this.mLastUpdateDB.UpdateDBLastUpdate(lastUpdateData);
      }


      // The return value reflects only the commit, since the insert and update calls report no
      // status.
      if (this.mLastUpdateDB.Commit()) {
        return true;
      }

      return false;

    }

    /// <summary>
    /// 最終更新情報を削除する
    /// </summary>
    /// <param name="searchCondition">最終更新情報の削除対象となるテーブル名</param>
    /// <returns>true: 削除成功,false:失敗</returns>
    public bool DeleteLastUpdate(
        string searchCondition
      ) {

      this.mLastUpdateDB.Begin();

      // searchCondition goes straight to DeleteDBLastUpdate as SQL condition text. A true result
      // needs both the delete and the commit to succeed, and a failed delete returns false without
      // calling Commit.
      if (this.mLastUpdateDB.DeleteDBLastUpdate(searchCondition)) {
        if (this.mLastUpdateDB.Commit()) {
          return true;
        }
        return false;
      }
      else {
        return false;
      }


    }

  }
}

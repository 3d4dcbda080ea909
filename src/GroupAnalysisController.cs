/*
 * Creates three database managers and uses them for three jobs: reading the logged-in user's
 * collaborator list, reading measurement records sorted on measure_date under a caller-built
 * search condition, and turning a list of measurement records into three rates. GetResultRate
 * works only on the list it is given and touches no database, so a caller normally feeds it the
 * output of GetGroupUserData. The rates come from counting the string codes "0", "1" and "2" in
 * each record's Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LumitesterSC
{
    class GroupAnalysisController
    {
        // 協力者リスト
        private GroupUserDatabaseManager mGroupUserDBManager;
        // ユーザー情報データベースの管理
        private UserInformationDatabaseManager mUserDBManager;
        // 計測データ
        private MeasurementDataDatabaseManager mMeasureDataDBManager;

        public GroupAnalysisController()
        {
            // 協力者リスト
            mGroupUserDBManager = new GroupUserDatabaseManager();
            // ユーザー情報データベースの管理
            mUserDBManager = new UserInformationDatabaseManager();
            // 計測データ
            mMeasureDataDBManager = new MeasurementDataDatabaseManager();
        }

        /// <summary>
        /// データベース同期
        /// </summary>
        private void SynchronizeDB()
        {
        }

        /// <summary>
        /// 協力者リスト取得
        /// </summary>
        /// <returns></returns>
        public List<GroupUser> GetGroupUsers()
        {
            // The login user's sequence number is read from AppPreferences and passed on as the
            // filter value.
            int loginUserSeq = AppPreferences.GetLoginUserSeq();
            return mGroupUserDBManager.GetGroupUsers(loginUserSeq);
        }

        /// <summary>
        /// グループユーザー全データの取得処理
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <returns></returns>
        public List<MeasurementData> GetGroupUserData(string searchCondition)
        {
            // sortDescriptor作成
            string sortDescriptor = SortDescriptor.JoinWithOrderCondition("measure_date", true);

            // MeasurementDataの取得結果
            List<MeasurementData> measureDataList = mMeasureDataDBManager.GetMeasurementData(sortDescriptor, searchCondition);

            return measureDataList;
        }

        /// <summary>
        /// Returns either an empty list or exactly three values in the order normal, anomaly,
        /// off-knock. Callers index the values by that position.
        /// </summary>
        public List<double> GetResultRate(List<MeasurementData> measureDataList)
        {
            List<double> rateList = new List<double>();
            // An empty input gives an empty list, not three zeros, so callers must check Count
            // before indexing.
            if (measureDataList.Count > 0)
            {
                // These lists hold the Result strings only so that their Count can be taken. A
                // Result other than "0", "1" or "2" lands in none of them and is left out of the
                // total as well.
                List<string> okCount = new List<string>();
                List<string> ngCount = new List<string>();
                List<string> knockCount = new List<string>();
                for (int i = 0; i < measureDataList.Count; i++)
                {
                    // OK
                    if (measureDataList[i].Result == "0")
                    {
                        okCount.Add(measureDataList[i].Result);
                        // The continue after each match makes every record count at most once.
                        continue;
                    }
                    // ノック不良
                    else if (measureDataList[i].Result == "1")
                    {
                        knockCount.Add(measureDataList[i].Result);
                        continue;
                    }
                    // NG
                    else if (measureDataList[i].Result == "2")
                    {
                        ngCount.Add(measureDataList[i].Result);
                        continue;
                    }
                }

                // 作業件数
                ulong totalCount = (ulong)(okCount.Count + ngCount.Count + knockCount.Count);
                // 正常割合
                double normalRate = 0;
                // 不良割合
                double anomalyRate = 0;
                // オフノック割合
                double offKnockRate = 0;
                // 作業件数が0じゃなければ
                if (totalCount > 0)
                {
                    // 正常
                    if (okCount.Count > 0)
                    {
                        // 小数点第3位を強制的に四捨五入する
                        normalRate = (double)okCount.Count / totalCount + 0.005;
                    }
                    // オフノック
                    if (knockCount.Count > 0)
                    {
                        // 小数点第3位を強制的に四捨五入する
                        offKnockRate = (double)knockCount.Count / totalCount + 0.005;
                    }
                    // 不良
                    if (ngCount.Count > 0)
                    {
                        // Anomaly is the remainder after the other two rates, each of which
                        // already has 0.005 added. Example with 2 OK, 1 knock and 1 NG out of 4:
                        // normal is 0.505, off-knock is 0.255, and anomaly is 1 − 0.76 = 0.24.
                        // With no NG records, anomaly stays 0.
                        anomalyRate = 1 - (normalRate + offKnockRate);
                    }
                }

                // OK割合
                rateList.Add(normalRate);
                // NG割合
                rateList.Add(anomalyRate);
                // ノック不良割合
                rateList.Add(offKnockRate);

                // NaNに設定されている場合は数字に置き換える
                for (int i = 0; i < rateList.Count; i++)
                {
                    // This pass runs over all three entries after they have been added, so the
                    // returned list keeps its length of three.
                    if (Double.IsNaN(rateList[i]))
                    {
                        rateList[i] = 0;
                    }
                }
            }

            return rateList;
        }
    }
}

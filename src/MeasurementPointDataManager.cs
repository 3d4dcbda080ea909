/*
 * Builds lists of measurement points paired with one user's measurement data, using the two
 * database managers created in the constructor. Point queries return points in the order given by
 * GetSortOrderMeasurePointAsc. For each point, a second query fetches that user's data for the
 * same set and point, sorted by measure_date ascending. When rows exist, the full list and its
 * last row are attached to the point. GetMeasurementSetName reduces points to distinct set names,
 * and one private overload keeps only points that received data.
 */
using System.Collections.Generic;

namespace LumitesterSC
{
    class MeasurementPointDataManager
    {
        private MeasurementPointDatabaseManager mPointDBManager;
        private MeasurementDataDatabaseManager mDataDBManager;
        public MeasurementPointDataManager()
        {
            this.mPointDBManager = new MeasurementPointDatabaseManager();
            this.mDataDBManager = new MeasurementDataDatabaseManager();
        }

        /// <summary>
        /// Names keep the order of first appearance in the sorted point list; points in sets A, A,
        /// B yield [A, B].
        /// </summary>
        public List<string> GetMeasurementSetName(int userSeq)
        {
            List<string> setNameList = new List<string>();
            foreach (var measurementPoint in GetMeasurementPoint(userSeq))
            {
                if (!setNameList.Contains(measurementPoint.Set))
                {
                    setNameList.Add(measurementPoint.Set);
                }
            }

            return setNameList;
        }

        /// <summary>
        /// 検索条件に合う計測箇所一覧を取得し、指定したユーザの測定データの最新、データリストをそれぞれに設定して返却する
        /// </summary>
        private List<MeasurementPoint> GetMeasurementPoint(int userSeq, string searchCondition)
        {
            // Runs the caller's raw condition string against the point table, then one data query
            // per returned point, so cost grows with the number of points.
            string sortDescriptor = this.mPointDBManager.GetSortOrderMeasurePointAsc();
            List<MeasurementPoint> measurementPointList = this.mPointDBManager.GetMeasurementPoint(sortDescriptor, searchCondition);

            foreach (var measurementPoint in measurementPointList)
            {
                List<MeasurementData> measurementDataList = GetMeasurementData(userSeq, measurementPoint.Set, measurementPoint.Point, true);

                // Points without data for this user are still returned, with LatestMeasurementData
                // and MeasurementDataList left as the point manager gave them.
                if (measurementDataList.Count > 0)
                {
                    // Data are sorted by measure_date ascending, so the last index is the newest;
                    // for rows dated 10:00, 11:00 and 12:00, index 2 holds the 12:00 row.
                    measurementPoint.LatestMeasurementData = measurementDataList[measurementDataList.Count - 1];
                    measurementPoint.MeasurementDataList = measurementDataList;
                }
            }

            return measurementPointList;
        }

        /// <summary>
        /// 指定したセットの計測箇所一覧を取得し、指定したユーザの測定データの最新、データリストをそれぞれに設定して返却する
        /// ただし、指定された判定結果の測定データが存在しない計測箇所については検索結果としてスキップする
        /// </summary>
        private List<MeasurementPoint> GetMeasurementPoint(int userSeq, string measureSet, string measureResult)
        {
            // Only points in measureSet are read here, and each point's data is further limited to
            // rows whose result equals measureResult.
            string searchCondition = SearchCondition.Equal("measure_set", measureSet);
            string sortDescriptor = this.mPointDBManager.GetSortOrderMeasurePointAsc();
            List<MeasurementPoint> measurementPointList = this.mPointDBManager.GetMeasurementPoint(sortDescriptor, searchCondition);

            foreach (var measurementPoint in measurementPointList)
            {
                List<MeasurementData> measurementDataList = GetMeasurementData(userSeq, measurementPoint.Set, measurementPoint.Point, measureResult, true);

                if (measurementDataList.Count > 0) //直近の検索対象となる計測結果判定結果のデータが計測項目に存在しない場合はnullになるのでスキップさせる
                {
                    measurementPoint.LatestMeasurementData = measurementDataList[measurementDataList.Count - 1];
                    measurementPoint.MeasurementDataList = measurementDataList;
                }
            }

            // A second pass keeps only points whose LatestMeasurementData is set, so a point with
            // no row matching measureResult is left out.
            List<MeasurementPoint> filteredMeasurementPoint = new List<MeasurementPoint>();
            foreach (var measurementPoint in measurementPointList)
            {
                if (measurementPoint.LatestMeasurementData != null)
                {
                    filteredMeasurementPoint.Add(measurementPoint);
                }
            }

            return filteredMeasurementPoint;
        }

        public List<MeasurementData> GetMeasurementData(int userSeq, string measureSet, string measurePoint, bool measureDateAscending)
        {

            // The conditions are joined with AND, so a row must match the user, set and point at
            // once.
            string searchCondition = SearchCondition.JoinWithAndCondition(new List<string> {
                SearchCondition.Equal("user_seq", userSeq),
                SearchCondition.Equal("measure_set", measureSet),
                SearchCondition.Equal("measure_point", measurePoint),
            });
            //SCでは測定日時昇順で固定される。
            string sortDescriptor = SortDescriptor.JoinWithOrderCondition("measure_date", true);
            return this.mDataDBManager.GetMeasurementData(sortDescriptor, searchCondition);
        }

        public List<MeasurementData> GetMeasurementData(int userSeq, string measureSet, string measurePoint, string measureResult, bool measureDateAscending)
        {

            // Adds a result equality test to the same AND-joined filter, so only rows with exactly
            // that result value come back.
            string searchCondition = SearchCondition.JoinWithAndCondition(new List<string> {
                SearchCondition.Equal("user_seq", userSeq),
                SearchCondition.Equal("measure_set", measureSet),
                SearchCondition.Equal("measure_point", measurePoint),
                SearchCondition.Equal("result", measureResult),
            });
            //SCでは測定日時昇順で固定される。
            string sortDescriptor = SortDescriptor.JoinWithOrderCondition("measure_date", true);
            return this.mDataDBManager.GetMeasurementData(sortDescriptor, searchCondition);
        }

        public List<MeasurementPoint> GetMeasurementPoint(int userSeq)
        {
            // Unlike the overloads that start from a set or a raw condition, this one filters the
            // points themselves by user_seq as well as their data.
            string searchCondition = SearchCondition.Equal("user_seq", userSeq);
            string sortDescriptor = this.mPointDBManager.GetSortOrderMeasurePointAsc();
            List<MeasurementPoint> measurementPointList = this.mPointDBManager.GetMeasurementPoint(sortDescriptor, searchCondition);

            foreach (var measurementPoint in measurementPointList)
            {
                List<MeasurementData> measurementDataList = GetMeasurementData(userSeq, measurementPoint.Set, measurementPoint.Point, true);

                if (measurementDataList.Count > 0)
                {
                    measurementPoint.LatestMeasurementData = measurementDataList[measurementDataList.Count - 1];
                    measurementPoint.MeasurementDataList = measurementDataList;
                }
            }
            return measurementPointList;
        }
    }
}

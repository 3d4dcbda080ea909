/*
 * Reads a user's measurement points from the local database, filters, groups, sorts and annotates
 * them for display, and starts a server sync whose outcome is passed on to a caller-supplied
 * delegate. Each query method builds a search string (user_seq, usually del_flg 0, and optional
 * set or point names) and passes it with a sort string to
 * MeasurementPointDatabaseManager.GetMeasurementPoint. The GetMeasurementPointDataList overloads
 * then look up MeasurementData rows through MeasurementDataDatabaseManager and attach them to each
 * point. Sync runs through ServerDataSynchronize, which calls this class back through its explicit
 * ServerDataSyncDelegate implementation, and that callback forwards the result to Delegate. Set
 * Delegate before calling SynchronizeDBRequest, because the offline and guest path invokes it with
 * no null check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace LumitesterSC
{
    /// <summary>
    /// 測定点データ管理クラス
    /// </summary>
    class MeasurementPointController : ServerDataSynchronize.ServerDataSyncDelegate
    {
        /// <summary>
        /// Reads and writes the local measurement point table.
        /// </summary>
        private MeasurementPointDatabaseManager mPointDBManager;
        /// <summary>
        /// Source of the MeasurementData rows that the GetMeasurementPointDataList overloads attach
        /// to points.
        /// </summary>
        private MeasurementDataDatabaseManager mDataDBManager;
        /// <summary>
        /// Runs the server sync. This controller registers itself as its delegate only when a sync
        /// is actually sent.
        /// </summary>
        private ServerDataSynchronize mServerDataSync;

        /// <summary>
        /// Receives the sync outcome. The server callback checks it for null, but the offline and
        /// guest path in SynchronizeDBRequest calls it directly.
        /// </summary>
        public MeasurementPointControllerDelegate Delegate = null;

        /// <summary>
        /// Implemented by the caller that waits for SynchronizeDBRequest to finish. errorMessage is
        /// empty on success.
        /// </summary>
        public interface MeasurementPointControllerDelegate
        {
            void OnDatabaseSynchronizeFinished(bool result, string errorMessage);
        }

        /// <summary>
        /// Values stored in del_flg. The queries here filter on DELETE_FLAG_OFF to leave out rows
        /// marked deleted.
        /// </summary>
        private const int DELETE_FLAG_ON = 1;
        private const int DELETE_FLAG_OFF = 0;

        /// <summary>
        /// Resource texts WD_NM_18 to WD_NM_20 followed by string.Empty, built once for each
        /// instance.
        /// </summary>
        private List<string> mResult = new List<string>
        {
            Common.GetResource("WD_NM_18"),
            Common.GetResource("WD_NM_19"),
            Common.GetResource("WD_NM_20"),
            string.Empty
        };

        /// <summary>
        /// Each controller creates its own manager and sync instances, so nothing is shared between
        /// controllers.
        /// </summary>
        public MeasurementPointController()
        {
            mPointDBManager = new MeasurementPointDatabaseManager();
            mDataDBManager = new MeasurementDataDatabaseManager();
            mServerDataSync = new ServerDataSynchronize();
        }

        /// <summary>
        /// ローカルDBとサーバーの同期をとるためにが実行メソッド。
        /// 【注意】
        /// このメソッドを呼んだ後はデリゲートメソッドでの応答を待ってから次の処理を進めてください。
        /// この処理の終了を待つ必要があります。
        /// 終了を待たずに進んだ場合、呼んだ直後の処理が正しく行われません。
        /// </summary>
        public void SynchronizeDBRequest()
        {
            // With no network, or for a guest user, success is reported right away with an empty
            // message and the server is not contacted.
            if (UtilNetwork.IsNetworkConnected() == false || AppPreferences.IsGuestUser() == true)
            {
                //ネットワークに繋がっていない場合
                Delegate.OnDatabaseSynchronizeFinished(true, "");
                return;
            }
            // Registered only on this path, so the explicit interface callback below fires only
            // for real sync requests.
            mServerDataSync.Delegate = this;
            // The two group flags are ORed into one byte, so a single request covers both the user
            // group and the measurement point tables.
            mServerDataSync.SyncRequest((byte)(mServerDataSync.DB_GROUP_USER | mServerDataSync.DB_MEASUREMENT_POINT));
        }

        /// <summary>
        /// 測定点データのインサートを行うメソッド。
        /// 登録用の測定ポイントリストから、測定ポイントを取得し、ローカルに登録する。
        /// 測定ポイントリスト数分だけ行われる。
        /// 1つでもfalseになった場合はfalseを返す。
        /// </summary>
        /// <returns>bool</returns>
        public bool SaveMeasurementPoint(List<MeasurementPoint> pointSetList)
        {
            // Returns exactly the manager's result. That method stamps each point with a new
            // update time and records a last-update entry only when at least one row changed.
            return mPointDBManager.SaveInputPointSetList(pointSetList);
        }

        /// <summary>
        /// 指定検索条件の測定点データを取得するメソッド
        /// </summary>
        /// <param name="sortDescriptor">ソート条件</param>
        /// <param name="searchCondition">検索条件</param>
        /// <returns>データリスト</returns>
        public List<MeasurementPoint> GetMeasurementPointList(string sortDescriptor, string searchCondition)
        {
            // Both strings are passed through unchanged, so callers build them with
            // SearchCondition and SortDescriptor themselves.
            return mPointDBManager.GetMeasurementPoint(sortDescriptor, searchCondition);
        }

        /// <summary>
        /// 指定ユーザーの全ての測定点データを取得する（削除フラグ0を取得）
        /// </summary>
        /// <param name="userSeq">ユーザーSEQ</param>
        public List<MeasurementPoint> GetMeasurementPointList(int userSeq)
        {
            //検索条件
            string searchCondition = SearchCondition.JoinWithAndCondition(new List<string> {
                SearchCondition.Equal("del_flg", DELETE_FLAG_OFF),
                SearchCondition.Equal("user_seq", userSeq)
            });
            //ソート条件
            string sortCondition = SortDescriptor.JoinWithOrderCondition("measure_point", true);
            // Uses the same measure_point sort that GetSortOrderMeasurePointAsc produces in the
            // manager.
            return mPointDBManager.GetMeasurementPoint(sortCondition, searchCondition);
        }

        /// <summary>
        /// 指定したユーザーの全ての測定点データを取得するメソッド（削除済みを含む）
        /// </summary>
        /// <param name="userSeq">ユーザーSEQ</param>
        /// <returns>データリスト</returns>
        public List<MeasurementPoint> GetMeasurementPointListAll(int userSeq)
        {
            //検索条件
            string searchCondition = SearchCondition.JoinWithAndCondition(new List<string>
            {
                SearchCondition.Equal("user_seq", userSeq)
            });

            // The search has no del_flg term, so rows marked deleted are returned along with live
            // ones.
            string sortData = SortDescriptor.JoinWithOrderCondition("measure_point", true);
            return mPointDBManager.GetMeasurementPoint(sortData, searchCondition);
        }

        /// <summary>
        /// ユーザー、測定セットID、測定点名を指定して該当の測定点リストを取得
        /// </summary>
        public List<MeasurementPoint> GetMeasurePointList(int userSeq, string measureSet, string measurePoint)
        {
            //検索条件
            List<string> searchList = new List<string>();
            // The user filter is always applied.
            searchList.Add(SearchCondition.Equal("user_seq", userSeq));
            // A null measureSet means points from every set are returned.
            if (measureSet != null)
            {
                searchList.Add(SearchCondition.Equal("measure_set", measureSet));
            }
            // A null measurePoint means every point name in the selected sets is returned.
            if (measurePoint != null)
            {
                searchList.Add(SearchCondition.Equal("measure_point", measurePoint));
            }
            // Deleted rows are always excluded, whichever optional filters were added.
            searchList.Add(SearchCondition.Equal("del_flg", DELETE_FLAG_OFF));
            string searchCondition = SearchCondition.JoinWithAndCondition(searchList);
            //ソート条件
            string sortCondition = mPointDBManager.GetSortOrderMeasurePointAsc();

            List<MeasurementPoint> measurementPointList = mPointDBManager.GetMeasurementPoint(sortCondition, searchCondition);

            return measurementPointList;
        }

        /// <summary>
        /// 指定ユーザーの測定セット名リストを取得するメソッド
        /// </summary>
        public List<string> GetSetNameList(int userSeq)
        {
            // Names are collected in the order of the measure_set sort, so the result stays
            // ordered without a further sort.
            List<string> setNameList = new List<string>();
            //検索条件
            string searchCondition = SearchCondition.JoinWithAndCondition(new List<string>
            {
                SearchCondition.Equal("user_seq", userSeq),
                SearchCondition.Equal("del_flg", DELETE_FLAG_OFF)
            });
            //ソート条件
            string sortCondition = mPointDBManager.GetSortOrderMeasureSetAsc();
            List<MeasurementPoint> measurementPointList = mPointDBManager.GetMeasurementPoint(sortCondition, searchCondition);

            foreach (MeasurementPoint measurementPoint in measurementPointList)
            {
                // Keeps only the first occurrence of each name. For example, points in sets A, A,
                // B give [A, B].
                if (setNameList.Contains(measurementPoint.Set) == false)
                {
                    setNameList.Add(measurementPoint.Set);
                }
            }
            return setNameList;
        }

        /// <summary>
        /// 測定セット名ごとに測定点リストをグループ化する
        /// </summary>
        public Dictionary<string, List<MeasurementPoint>> GetMeasurementPointListGroupBySetName(int userSeq)
        {
            //検索条件
            string searchCondition = SearchCondition.JoinWithAndCondition(new List<string>
            {
                SearchCondition.Equal("del_flg", DELETE_FLAG_OFF),
                SearchCondition.Equal("user_seq", userSeq)
            });
            //ソート条件
            string sortCondition = mPointDBManager.GetSortOrderMeasurePointAsc();

            // Sorting by point name first means each set's list in the dictionary stays in
            // point-name order.
            List<MeasurementPoint> measurementPointList = mPointDBManager.GetMeasurementPoint(sortCondition, searchCondition);

            //セット名をキー、測定点リストを値とする辞書。
            //setName: (MeasurementPoint)[]
            Dictionary<string, List<MeasurementPoint>> pointGroupedBySetDic = new Dictionary<string, List<MeasurementPoint>>();
            //ポイント数を取得し、ポイントSetの数だけループする
            for (int i = 0; i < measurementPointList.Count; i++)
            {
                //取得した測定点の測定セット名の測定点リストを辞書から取得
                List<MeasurementPoint> list;

                //辞書に、測定点の測定セット名がなかった時はリスト作成
                if (pointGroupedBySetDic.Keys.Contains(measurementPointList[i].Set) == false)
                {
                    // Created only the first time a set name appears. Later points with the same
                    // set reuse this list.
                    list = new List<MeasurementPoint>();
                }
                else
                {
                    //あったときはlistに格納
                    list = pointGroupedBySetDic[measurementPointList[i].Set];
                }
                //測定点リストにループしている測定点を加える
                list.Add(measurementPointList[i]);
                //辞書に測定点の測定セット名がない場合は、辞書にセット名とリストを追加
                if (pointGroupedBySetDic.ContainsKey(measurementPointList[i].Set))
                {
                    // Stores the same list reference that was just appended to. The dictionary's
                    // list for each key grows in place, so this write and the Add below act only
                    // as an upsert. For example, points (A,p1), (B,p2), (A,p3) give A: [p1, p3]
                    // and B: [p2].
                    pointGroupedBySetDic[measurementPointList[i].Set] = list;
                }
                else
                {
                    pointGroupedBySetDic.Add(measurementPointList[i].Set, list);
                }
            }
            return pointGroupedBySetDic;
        }

        /// <summary>
        /// 測定点名リストを取得する
        /// </summary>
        public List<string> GetPointNameList(int userSeq, string measureSet)
        {
            // Unique point names within one set, kept in measure_point sort order.
            List<string> setPointList = new List<string>();
            //検索条件
            string searchCondition = SearchCondition.JoinWithAndCondition(new List<string>
            {
                SearchCondition.Equal("user_seq", userSeq),
                SearchCondition.Equal("measure_set", measureSet),
                SearchCondition.Equal("del_flg", DELETE_FLAG_OFF)
            });

            //ソート条件
            string sortCondition = mPointDBManager.GetSortOrderMeasurePointAsc();
            List<MeasurementPoint> measurementPointList = mPointDBManager.GetMeasurementPoint(sortCondition, searchCondition);

            foreach (MeasurementPoint measurementPoint in measurementPointList)
            {
                // Duplicates occur when several live rows in the set share a point name; only the
                // first one is kept.
                if (setPointList.Contains(measurementPoint.Point) == false)
                {
                    setPointList.Add(measurementPoint.Point);
                }
            }
            return setPointList;
        }

        /// <summary>
        /// Groups the live points of one set by point name, for cases where several rows share a
        /// name. Each list keeps the measure_point order of the query.
        /// </summary>
        public Dictionary<string, List<MeasurementPoint>> GetMeasurementPointListGroupByPointName(int userSeq, string measureSet)
        {
            //検索条件
            string searchCondition = SearchCondition.JoinWithAndCondition(new List<string>
            {
                SearchCondition.Equal("user_seq", userSeq),
                SearchCondition.Equal("measure_set", measureSet),
                SearchCondition.Equal("del_flg", DELETE_FLAG_OFF)
            });

            //ソート条件
            string sortCondition = mPointDBManager.GetSortOrderMeasurePointAsc();
            List<MeasurementPoint> measurementPointList = mPointDBManager.GetMeasurementPoint(sortCondition, searchCondition);

            //測定点名をキー、指定セット内の指定測定点名を持つ測定点リストを値とする辞書
            Dictionary<string, List<MeasurementPoint>> pointGroupedByPointNameDic = new Dictionary<string, List<MeasurementPoint>>();
            //ポイント数を取得し、ポイントSetの数だけループする
            for (int i = 0; i < measurementPointList.Count; i++)
            {
                //取得した測定点の測定点名の測定点リストを辞書から取得
                List<MeasurementPoint> list;
                // A missing key gets a fresh list. An existing key returns the list already
                // stored, which is then appended to in place.
                if (pointGroupedByPointNameDic.Keys.Contains(measurementPointList[i].Point) == false)
                {
                    list = new List<MeasurementPoint>();
                }
                else
                {
                    list = pointGroupedByPointNameDic[measurementPointList[i].Point];
                }
                //測定点リストにループしている測定点を加える
                list.Add(measurementPointList[i]);
                // The indexer adds or overwrites the key, so one statement covers both the new and
                // the existing case.
                pointGroupedByPointNameDic[measurementPointList[i].Point] = list;
            }
            return pointGroupedByPointNameDic;
        }

        /// <summary>
        /// 測定点リストから直近の測定結果データを格納した測定点リストを取得
        /// </summary>
        public List<MeasurementPoint> GetMeasurementPointDataList(int userSeq, List<MeasurementPoint> measurementPointList, string measureResultCondition)
        {
            // Changes the passed-in point objects in place and returns the same list instance, so
            // the caller's list gains the data as well.
            for (int i = 0; i < measurementPointList.Count; i++)
            {
                // The sort flag is false here, while the Asc helpers pass true. Element 0 of the
                // result is then taken as the latest record.
                string sortCondition = SortDescriptor.JoinWithOrderCondition("measure_date", false);
                //検索情報
                List<string> searchList = new List<string>();

                searchList.Add(SearchCondition.Equal("user_seq", userSeq));
                // Data rows may reference a point by its local row id, its server id, or both. The
                // two alternatives are ORed below.
                List<string> idSearchList = new List<string>();
                // The > 0 term stops an unset RowID of 0 from matching anything. For RowID 5 and
                // ServerID 0, only this branch can match.
                string rowIdSearchCondition = SearchCondition.JoinWithAndCondition(new List<string>
                {
                    SearchCondition.GreaterThanInt("point_row_id", 0),
                    SearchCondition.Equal("point_row_id", measurementPointList[i].RowID)
                });
                // The same guard for the server id, so a point not yet uploaded (ServerID 0) is
                // matched only through its row id.
                string serverIdSearchCondition = SearchCondition.JoinWithAndCondition(new List<string>
                {
                    SearchCondition.GreaterThanInt("point_id", 0),
                    SearchCondition.Equal("point_id", measurementPointList[i].ServerID)
                });
                idSearchList.Add(rowIdSearchCondition);
                idSearchList.Add(serverIdSearchCondition);
                string idCondition = SearchCondition.JoinWitOrCondition(idSearchList);
                searchList.Add(idCondition);
                // An optional raw condition from the caller, such as a result filter, is ANDed in
                // when it is not null.
                if (measureResultCondition != null)
                {
                    searchList.Add(measureResultCondition);
                }
                searchList.Add(SearchCondition.Equal("del_flg", DELETE_FLAG_OFF));

                string searchCondition = SearchCondition.JoinWithAndCondition(searchList);

                List<MeasurementData> measurementDataList = mDataDBManager.GetMeasurementData(sortCondition, searchCondition);

                // Every matching row is kept in MeasurementDataList. The first row, by the sort
                // above, becomes LatestMeasurementData.
                if (measurementDataList.Count > 0)
                {
                    measurementPointList[i].LatestMeasurementData = measurementDataList[0];
                    measurementPointList[i].MeasurementDataList = measurementDataList;
                }
                else
                {
                    // With no data, an empty placeholder is assigned instead of null.
                    // GetPointListForMeasurementTop tells such points apart by
                    // LatestMeasurementData.RowID != 0.
                    measurementPointList[i].LatestMeasurementData = new MeasurementData();
                    measurementPointList[i].MeasurementDataList = new List<MeasurementData>();
                }
            }
            return measurementPointList;
        }

        /// <summary>
        /// Returns the points of a set, or of every set, that have data with the given result. The
        /// match here is by set and point names, not by ids.
        /// </summary>
        public List<MeasurementPoint> GetMeasurementPointDataList(int userSeq, string measureSet, string measureResult)
        {
            // The resource text WD_NM_14 passed as the set name turns the set filter off.
            if (measureSet == Common.GetResource("WD_NM_14"))
            {
                measureSet = null;
            }

            // Passing null for the point name fetches every live point in the selected sets.
            List<MeasurementPoint> measurementPointList = GetMeasurePointList(userSeq, measureSet, null);

            foreach (MeasurementPoint pointData in measurementPointList)
            {
                string sortCondition = SortDescriptor.JoinWithOrderCondition("measure_date", false);
                // Matches data by user, set name, point name and exact result text, excluding
                // deleted rows.
                string searchCondition = SearchCondition.JoinWithAndCondition(new List<string>
                {
                    SearchCondition.Equal("user_seq", userSeq),
                    SearchCondition.Equal("measure_set", pointData.Set),
                    SearchCondition.Equal("measure_point", pointData.Point),
                    SearchCondition.Equal("result", measureResult),
                    SearchCondition.Equal("del_flg", DELETE_FLAG_OFF)
                });

                List<MeasurementData> latestList = mDataDBManager.GetMeasurementData(sortCondition, searchCondition);
                // Points with no matching data are left untouched and get no placeholder, unlike
                // the other overload.
                if (latestList.Count > 0)
                {
                    pointData.LatestMeasurementData = latestList[0];
                    pointData.MeasurementDataList = latestList;
                }
            }
            List<MeasurementPoint> returnList = new List<MeasurementPoint>();

            foreach (MeasurementPoint measuredPoint in measurementPointList)
            {
                // Only points whose LatestMeasurementData is non-null are copied into the result.
                if (measuredPoint.LatestMeasurementData != null)
                {
                    returnList.Add(measuredPoint);
                }
            }

            return returnList;
        }

        /// <summary>
        /// 文字列リストを昇順にソートして返す
        /// </summary>
        public List<string> SortListAsc(List<string> stringValueList)
        {
            //昇順ソート
            return stringValueList.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// 点検最新履歴情報リストを最新履歴測定日データで降順にソート
        /// </summary>
        public List<MeasurementPoint> SortByMeasureDateDesc(List<MeasurementPoint> measurementPointDataList)
        {
            //測定日で現在日に近い方にソート
            measurementPointDataList.Sort((a, b) => CompareToMeasurementPoint(a, b));
            // List.Sort reorders the argument itself and returns the same instance. Because
            // List.Sort is unstable, only CompareToMeasurementPoint's tie-break on point name
            // fixes the order.
            return measurementPointDataList;
        }

        /// <summary>
        /// 測定点の名前で昇順または降順でソートする
        /// </summary>
        public List<MeasurementPoint> SortByMeasurementPoint(List<MeasurementPoint> measurementPointDataList, bool isAscending)
        {
            // OrderBy and OrderByDescending build a new list and leave the input as it was, unlike
            // SortByMeasureDateDesc.
            List<MeasurementPoint> sortedList = null;
            if (isAscending == true)
            {
                sortedList = measurementPointDataList.OrderBy(x => x.Point).ToList();
            }
            else
            {
                sortedList = measurementPointDataList.OrderByDescending(x => x.Point).ToList();

            }

            return sortedList;
        }

        /// <summary>
        /// 点検最新履歴情報リストに表示する値リストから対象点検リストを取得するメソッド(MeasureTopForm全体ののレポート表示用)
        /// </summary>
        public List<MeasurementPoint> GetPointListForMeasurementTop(int userSeq, string displayResultText, string setName)
        {
            List<string> searchList = new List<string>();
            searchList.Add(SearchCondition.Equal("user_seq", userSeq));
            searchList.Add(SearchCondition.Equal("del_flg", DELETE_FLAG_OFF));
            // Any set name other than the WD_NM_14 resource text adds a measure_set filter.
            if (setName != Common.GetResource("WD_NM_14"))
            {
                searchList.Add(SearchCondition.Equal("measure_set", setName));
            }
            string searchCondition = SearchCondition.JoinWithAndCondition(searchList);

            // A null sort descriptor is passed, since the list is sorted by date at the end
            // anyway.
            List<MeasurementPoint> measurementPoints = GetMeasurementPointList((string)null, searchCondition);
            //測定点の全件

            //全件に直近の測定データを格納したもの
            List<MeasurementPoint> pointsMeasured = GetMeasurementPointDataList(userSeq, measurementPoints, null);

            //測定された点のみで、結果での絞り込みを行うために作成
            //全測定点数からラストデータが無いもの（測定データがないもの）を取り除く。
            List<MeasurementPoint> pointsMeasuredFiltered = new List<MeasurementPoint>();
            //測定ポイント数分ループし、RowIDに0以外が入っている測定データを持つものだけを取り出す。
            for (int i = 0; i < pointsMeasured.Count; i++)
            {
                // A RowID of 0 marks the empty placeholder, so only points that have at least one
                // data row are kept.
                if (pointsMeasured[i].LatestMeasurementData.RowID != 0)
                {
                    pointsMeasuredFiltered.Add(pointsMeasured[i]);
                }
            }

            //結果の指定がない場合は全測定点を返す
            if (displayResultText.Equals(string.Empty))
            {
                // An empty result text returns every point, including unmeasured ones, instead of
                // the filtered list. Unmeasured points are ordered by CompareToMeasurementPoint
                // together with the rest.
                return SortByMeasureDateDesc(pointsMeasured);
            }

            //表示切り替え用の文字列を取得し（バッド、ノーマル、グッド）、それぞれに対するポイントを取得。
            List<MeasurementPoint> filteredPoints = new List<MeasurementPoint>();
            for (int i = 0; i < pointsMeasuredFiltered.Count; i++)
            {
                // Exact, case-sensitive equality against the latest record's Result. Older records
                // with that result do not count.
                if (displayResultText.Equals(pointsMeasuredFiltered[i].LatestMeasurementData.Result))
                {
                    filteredPoints.Add(pointsMeasuredFiltered[i]);
                }
            }
            // Only measured points whose latest result matches are returned, newest first.
            return SortByMeasureDateDesc(filteredPoints);
        }

        /// <summary>
        /// 測定最新履歴情報リストの比較メソッド（測定日、測定点名）
        /// </summary>
        private int CompareToMeasurementPoint(MeasurementPoint point1, MeasurementPoint point2)
        {
            // When both points lack a measurement date, they are ordered by point name alone.
            if (UtilDate.IsInitialDateTime(point1.LatestMeasurementData.MeasureDate) && UtilDate.IsInitialDateTime(point2.LatestMeasurementData.MeasureDate))
            {
                return string.Compare(point1.Point, point2.Point);
            }

            // The arguments are reversed so that larger date strings come first. If point1's date
            // sorts after point2's, the result is negative and point1 is placed earlier.
            int dateComparisonResult = string.Compare(point2.LatestMeasurementData.MeasureDate, point1.LatestMeasurementData.MeasureDate);
            if (dateComparisonResult == 0)
            {
                // Equal dates fall back to ascending point name, so the order does not depend on
                // the unstable List.Sort.
                dateComparisonResult = string.Compare(point1.Point, point2.Point);
            }
            return dateComparisonResult;
        }

        

        /// <summary>
        /// Called by ServerDataSynchronize when the sync requested in SynchronizeDBRequest ends. It
        /// turns the API error code into a user-facing message for Delegate.
        /// </summary>
        void ServerDataSynchronize.ServerDataSyncDelegate.OnDatabaseSynchronizeFinished(bool result, string apiErrorCode)
        {
            // On success the message is always empty, whatever apiErrorCode holds.
            if (result)
            {
                if (CheckDelegateMethodIsImplemented() == true)
                {
                    Delegate.OnDatabaseSynchronizeFinished(result, "");
                }
                return;
            }

            // Looks up a message for the error code. An empty lookup result falls through to the
            // generic resource message below.
            string errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
            if (errorMessage.Length > 0)
            {
                if (CheckDelegateMethodIsImplemented() == true)
                {
                    Delegate.OnDatabaseSynchronizeFinished(result, errorMessage);
                }
                return;
            }

            // The WD_ERR_18 resource text is the fallback, so a failure never reaches Delegate
            // with an empty message.
            if (CheckDelegateMethodIsImplemented() == true)
            {
                Delegate.OnDatabaseSynchronizeFinished(result, Common.GetResource("WD_ERR_18"));
            }
        }

        /// <summary>
        /// Guards every Delegate call in the sync callback so that no delegate is needed when the
        /// result goes unobserved.
        /// </summary>
        private bool CheckDelegateMethodIsImplemented()
        {
            if (Delegate == null)
            {
                return false;
            }
            return true;
        }
    }
}

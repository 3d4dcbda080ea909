/*
 * Serves the measurement analysis screen: it turns an AnalysisSearchCondition into filter strings
 * over database columns through SearchCondition, loads records through
 * MeasurementDataDatabaseManager, then sorts, tag-filters, summarises, labels and exports them.
 * CreateAnalysisSearchCondition and CreateGroupAnalysisSearchCondition call private
 * Get...Condition helpers, each of which returns null when its field imposes no filter, and join
 * the remaining parts with AND. Group membership of the login user, read through GetGroupUsers,
 * drives most lookups, and an empty group falls back to the login user alone. The resource value
 * WD_NM_14 is treated throughout as the choice that applies no filter. Database sync goes through
 * ServerDataSynchronize and comes back via OnDatabaseSynchronizeFinished, so Delegate must be set
 * before SynchronizeDB is called.
 */
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;

namespace LumitesterSC
{
    /// <summary>
    /// Implements the sync callback interface so that it can register itself with mServerDataSync
    /// and pass the outcome on to its own Delegate.
    /// </summary>
    class AnalysisController : ServerDataSynchronize.ServerDataSyncDelegate
    {
        /// <summary>
        /// Callback for the owner of this controller; it receives the sync outcome, with an empty
        /// message on the offline path and a user-facing error text on failure.
        /// </summary>
        public interface AnalysisControllerDelegate
        {
            void OnDatabaseSynchronizeFinished(bool result, String errorMessage);
        }

        GroupUserDatabaseManager mGroupUserDBManager;
        UserInformationDatabaseManager mUserDBManager;
        /// <summary>
        /// Source of all measurement record queries; filters and sort order are handed to it as
        /// condition strings.
        /// </summary>
        MeasurementDataDatabaseManager mMeasureDataDBManager;
        /// <summary>
        /// Sync engine; this controller registers itself as its delegate on each SynchronizeDB
        /// call.
        /// </summary>
        ServerDataSynchronize mServerDataSync;
        /// <summary>
        /// Supplies the per-user maps of set names and point names that the search-item methods
        /// merge.
        /// </summary>
        MeasurementPointController mPointController;
        /// <summary>
        /// Folder prefix joined onto each icon file name in mStatus.
        /// </summary>
        const String mAseets = "/Assets/";
        /// <summary>
        /// Must be assigned before SynchronizeDB, because both the offline shortcut and
        /// OnDatabaseSynchronizeFinished call it without a null check.
        /// </summary>
        public AnalysisControllerDelegate Delegate;
        /// <summary>
        /// Stored point_row_id for records not linked to a registered measurement point;
        /// GetPointSetCondition pairs it with an empty measure_set or measure_point column.
        /// </summary>
        const int POINT_ROW_ID_EMPTY_VALUE = 0;
        TestCourseController mTestCourseControllr;
        /// <summary>
        /// Returned by GetGroupMemberUserID when no group member matches; GetMeasureDataUserID
        /// treats this empty value as not found.
        /// </summary>
        public const String NOT_TAG_SET = "";

        /// <summary>
        /// Icon paths picked by casting AnalysisCompensation PLUS, MINUS, ERROR and OVER to an
        /// index in the SetStateFlag methods, so the order here has to agree with those enum
        /// values.
        /// </summary>
        String[] mStatus = { mAseets + "ic-revise-hightemp@2x.png", mAseets + "ic-revise-lowtemp@2x.png", mAseets + "ic-error-over@2x.png", mAseets + "ic-range-over@2x.png" };
        /// <summary>
        /// Result labels indexed by the RESULT enums of MeasurementData and MeasurementPoint, so
        /// those enum values must stay within these four entries; the fourth is empty. The resource
        /// lookups run once, when the instance is created.
        /// </summary>
        List<String> mResult = new List<string> { Common.GetResource("WD_NM_18"), Common.GetResource("WD_NM_19"), Common.GetResource("WD_NM_20"), String.Empty };

        /// <summary>
        /// Creates its own instance of each manager and controller; nothing is shared between
        /// AnalysisController instances.
        /// </summary>
        public AnalysisController()
        {
            mGroupUserDBManager = new GroupUserDatabaseManager();
            mUserDBManager      = new UserInformationDatabaseManager();
            mMeasureDataDBManager      = new MeasurementDataDatabaseManager();
            mTestCourseControllr = new TestCourseController();
            mServerDataSync            = new ServerDataSynchronize();
            mPointController = new MeasurementPointController();
        }

        public void SynchronizeDB()
        {
            // Offline: report success at once and synchronously, so the caller goes on with local
            // data instead of waiting for a callback that would never come.
            if (!UtilNetwork.IsNetworkConnected())
            {
                Delegate.OnDatabaseSynchronizeFinished(true, "");
                return;
            }

            // Registered before the request so that the completion reaches
            // OnDatabaseSynchronizeFinished below.
            mServerDataSync.Delegate = this;
            // The three table flags are OR-ed into one byte mask, so a single request covers
            // users, group users and measurement data.
            mServerDataSync.SyncRequest((Byte)(mServerDataSync.DB_USER | mServerDataSync.DB_GROUP_USER | mServerDataSync.DB_MEASUREMENT_DATA));    
        }

        /// <summary>
        /// Fetches the records that match searchCondition, then re-sorts them in memory with
        /// CompareToMeasurementPoint, newest measure_date first and ties broken by point name.
        /// </summary>
        public List<MeasurementData> GetMeasurementData(string searchCondition, bool sortMeasureDateAsc)
        {
            List<MeasurementData> measurementDataList = new List<MeasurementData>();
            // The database order uses measure_date with the flag false; the in-memory sort below
            // decides the final order.
            String sortCnd = SortDescriptor.JoinWithOrderCondition("measure_date", false);
            List<MeasurementData> measurementCollection = mMeasureDataDBManager.GetMeasurementData(sortCnd, searchCondition);
            return SortByMeasureDateDesc(measurementCollection);
        }

        /// <summary>
        /// Sorts the given list in place and returns the same instance, so the caller's list is
        /// reordered as well.
        /// </summary>
        public List<MeasurementData> SortByMeasureDateDesc(List<MeasurementData> measurementDataList)
        {
            measurementDataList.Sort((a, b) => CompareToMeasurementPoint(a, b));
            return measurementDataList;
        }
        /// <summary>
        /// Dates are compared as strings, so the stored format must sort lexically in time order;
        /// passing data2 before data1 puts later dates first. Example: two records with equal
        /// MeasureDate and points "A" and "B" give 0 from the date step, then "A" sorts before "B".
        /// </summary>
        int CompareToMeasurementPoint(MeasurementData data1, MeasurementData data2)
        {
          

            // Only when both dates are unset does the point name alone decide; if only one is
            // unset, the plain string comparison of dates below decides.
            if (UtilDate.IsInitialDateTime(data1.MeasureDate) && UtilDate.IsInitialDateTime(data2.MeasureDate))
            {
                //計測日時が未登録の場合、計測点名揃えて比較
                return String.Compare(data1.Point, data2.Point);
            }

            int ret = String.Compare(data2.MeasureDate, data1.MeasureDate);
            if (ret == 0)
            {
                ret = String.Compare(data1.Point, data2.Point);
            }

            return ret;
        }

        /// <summary>
        /// Reads the group of the logged-in user, whose sequence comes from AppPreferences; an
        /// empty list means the user has no group, which several methods below treat as the login
        /// user alone.
        /// </summary>
        public List<GroupUser> GetGroupUsers()
        {
            int loginUserSeq = AppPreferences.GetLoginUserSeq();
            return mGroupUserDBManager.GetGroupUsers(loginUserSeq);
        }

        /// <summary>
        /// Linear search over a freshly loaded group list; returns the name of the first member
        /// with that sequence, or NOT_TAG_SET.
        /// </summary>
        public String GetGroupMemberUserID(int groupMemberUserSeq)
        {
            List<GroupUser> groupUserList = GetGroupUsers();
            foreach(GroupUser groupUser in groupUserList)
            {
                if (groupUser.UserSeq == groupMemberUserSeq)
                {
                    return groupUser.UserName;
                }
            }
            return NOT_TAG_SET;
        }

        /// <summary>
        /// Resolves a record's user sequence to a display ID: the group member name first, then the
        /// login user's own ID if the sequence is the login user's, otherwise an empty string.
        /// </summary>
        public String GetMeasureDataUserID(int userSeq)
        {
            String userID = "";
            userID = GetGroupMemberUserID(userSeq);
            // An empty name from the group lookup also triggers this fallback.
            if (String.IsNullOrEmpty(userID))
            {
                UserInformationDatabaseManager userinfodbm = new UserInformationDatabaseManager();
                UserInformation userInfo = userinfodbm.GetLoginUserInformation();
                if (userInfo.UserSeq.Equals(userSeq))
                {
                    userID = userInfo.UserID;
                }

            }
            return userID;
        }

        /// <summary>
        /// Loads every test course and takes the one whose TestCourseSeqNo equals planSeq; returns
        /// an empty string when none matches.
        /// </summary>
        public String GetMeasureDataPlanName(int planSeq)
        {
            String planName = "";

            TestCourseController testCourseController = new TestCourseController();
            TestCourse testCourse = testCourseController.GetTestCourseListAll().Find(x => x.TestCourseSeqNo == planSeq);


            if (testCourse != null)
            {
                planName = testCourse.DisplayName;
            }

            return planName;
        }


            /// <summary>
            /// Collects every group member sequence whose UserName equals userID, since one name
            /// can appear with several sequences; returns an empty list when the group is empty or
            /// no name matches.
            /// </summary>
            public List<int> GetGroupUserSeqList(String userID)
        {
            List<int> queryResult = new List<int>();
            List<GroupUser> groupUsers = GetGroupUsers();
            if (groupUsers.Count > 0)
            {
                foreach (GroupUser groupUser in groupUsers)
                {
                    if (groupUser.UserName.Equals(userID))
                    {
                        queryResult.Add(groupUser.UserSeq);
                    }
                }
            }
            return queryResult;
        }

        /// <summary>
        /// Maps a member name to a sequence. With a group, the last matching member wins because
        /// the loop does not stop at a match, and 0 means no match; without a group, the login
        /// user's sequence is returned whatever the name.
        /// </summary>
        public int GetGroupMemberUserSeq(String groupMemberUserID)
        {
            int groupMemberUserSeq = 0;
            List<GroupUser> groupUserList = GetGroupUsers();
            if (groupUserList.Count > 0)
            {
                foreach (GroupUser groupUser in groupUserList)
                {
                    if (groupUser.UserName == groupMemberUserID)
                    {
                        groupMemberUserSeq = groupUser.UserSeq;
                    }
                }
            }
            else
            {
                // ログインユーザーをデフォルトで有効にする
                UserInformationController userInformationController = new UserInformationController();
                groupMemberUserSeq = userInformationController.GetLoginUserInformation().UserSeq;
            }
            return groupMemberUserSeq;
        }

        //グループ分析
        public List<MeasurementData> GetGroupUserData(GroupUser groupUser)
        {
            // Loads one member's records for group analysis: only that user_seq and only results
            // "0", "1" or "2", the three outcomes GetResultRate counts. The order flag is true
            // here where GetMeasurementData passes false, and no in-memory re-sort follows.
            string sortCnd = SortDescriptor.JoinWithOrderCondition("measure_date", true);

            string valueNgCondition = SearchCondition.JoinWitOrCondition(new List<string>() { 
                SearchCondition.Equal("result", "0"),
                SearchCondition.Equal("result", "1"),
                SearchCondition.Equal("result", "2") });

            // Combined as user_seq AND (result 0 OR 1 OR 2).
            string searchCnd = SearchCondition.JoinWithAndCondition(new List<string>() {
                SearchCondition.Equal("user_seq", groupUser.UserSeq),
                valueNgCondition });

            return mMeasureDataDBManager.GetMeasurementData(sortCnd, searchCnd);
        }

        /// <summary>
        /// Returns the shares {p1, p2, p3} of results "0", "2" and "1" in that order; note that "2"
        /// goes to pass2 and "1" to pass3. Other result values are ignored and do not count towards
        /// sum. When pass2 is non-empty p2 is taken as the remainder, so the three add up to 1.
        /// Example: six "0", three "1" and one "2" give sum 10, p1 0.6, p3 0.3 and p2 1 − 0.9 =
        /// 0.1, up to floating rounding. An empty list yields {0, 0, 0}.
        /// </summary>
        public List<double> GetResultRate(List<MeasurementData> measureDataList)
        {
            List<string> pass1 = new List<string>();
            List<string> pass2 = new List<string>();
            List<string> pass3 = new List<string>();

            for (int i = 0; i < measureDataList.Count; i++)
            {
                if (measureDataList[i].Result == "0")
                    pass1.Add(measureDataList[i].Result);
                else if (measureDataList[i].Result == "1")
                    pass3.Add(measureDataList[i].Result);
                else if (measureDataList[i].Result == "2")
                    pass2.Add(measureDataList[i].Result);
            }

            UInt64 sum = (UInt64)(pass1.Count + pass2.Count + pass3.Count);

            double p1 = 0;
            double p2 = 0;
            double p3 = 0;

            if (sum > 0)
            {
                if (pass1.Count > 0)
                    p1 = (double)pass1.Count / (double)sum;
                if (pass3.Count > 0)
                    p3 = (double)pass3.Count / (double)sum;

                if (pass2.Count > 0)
                    p2 = 1 - (p1 + p3);
            }
            return new List<double> { p1, p2, p3 };
        }

        /// <summary>
        /// Condition for group analysis made of the date range, the single group member's user_seq
        /// and the deleted flag. It returns null when no part applies, the lone part when one does,
        /// and otherwise all parts joined with AND. Example: no dates, the WD_NM_14 group choice
        /// and trash unticked leave only del_flg = 0.
        /// </summary>
        public String CreateGroupAnalysisSearchCondition(AnalysisSearchCondition condition)
        {
            List<String> elements = new List<String>();

            String dateCondition = GetMeasureDateCondition(condition);
            if (dateCondition != null)
            {
                elements.Add(dateCondition);
            }

            String groupCondition = GetGroupAnalysisCondition(condition);
            if (groupCondition != null)
            {
                elements.Add(groupCondition);
            }

            String trashCondition = GetTrashData(condition);
            if (trashCondition != null)
            {
                elements.Add(trashCondition);
            }
            String searchCnd = null;
            if (elements.Count <= 0)
            {
                searchCnd = null;
            } else if (elements.Count == 1)
            {
                searchCnd = elements[0];
            }
            else
            {
                searchCnd = SearchCondition.JoinWithAndCondition(elements);
            }
            return searchCnd;
        }

        /// <summary>
        /// Full analysis condition built from up to ten parts in this fixed order, with the same
        /// null, single or AND-join rule as CreateGroupAnalysisSearchCondition. Tags are not part
        /// of it; GetMeasurementDataByTagCondition filters on them in memory after the records are
        /// loaded.
        /// </summary>
        public String CreateAnalysisSearchCondition(AnalysisSearchCondition condition)
        {
            List<String> elements = new List<String>();

            String dateCondition = GetMeasureDateCondition(condition);
            if (dateCondition != null)
            {
                elements.Add(dateCondition);
            }

            String measurePointCondition = GetPointSetCondition(condition);
            if (measurePointCondition != null)
            {
                elements.Add(measurePointCondition);
            }

            String rluCondition = GetRLUCondition(condition);
            if (rluCondition != null)
            {
                elements.Add(rluCondition);
            }

            String testCourseCondition = GetTestCourseCondition(condition);
            if (testCourseCondition != null)
            {
                elements.Add(testCourseCondition);
            }

            String groupCondition = GetGroupCondition(condition);
            if (groupCondition != null)
            {
                elements.Add(groupCondition);
            }

            String resultCondition = GetResultCondition(condition);
            if (resultCondition != null)
            {
                elements.Add(resultCondition);
            }

            String trashCondition = GetTrashData(condition);
            if (trashCondition != null)
            {
                elements.Add(trashCondition);
            }

            String measurerCondition = GetMeasurerCondition(condition);
            if (measurerCondition != null)
            {
                elements.Add(measurerCondition);
            }

            String serialNoCondition = GetSerialNoCondition(condition);
            if (serialNoCondition != null)
            {
                elements.Add(serialNoCondition);
            }

            String reMeasureCondition = GetReMeasureCondition(condition);
            if (reMeasureCondition != null)
            {
                elements.Add(reMeasureCondition);
            }
            String searchCnd = null;
            if (elements.Count <= 0)
            {
                searchCnd = null;
            }
            else if (elements.Count == 1)
            {
                searchCnd = elements[0];
            }
            else
            {
                searchCnd = SearchCondition.JoinWithAndCondition(elements);
            }
            return searchCnd;
        }

        /// <summary>
        /// Builds a measure_date range from the optional start and end strings: both present give a
        /// Between, one gives a one-sided bound, neither gives null. The end goes through the
        /// AddDays conversion with offset 1, so an end equal to the start, as
        /// SetInitialiDisplayCondition sets it, still yields a window one day long instead of a
        /// single instant.
        /// </summary>
        String GetMeasureDateCondition(AnalysisSearchCondition condition)
        {
            String measureDateCondition = null;

            String startDateValue = "";
            String endDateValue = "";
            if (!String.IsNullOrEmpty(condition.StartMeasureDate))
            {
                startDateValue = UtilDate.ConvertToFormatFromMMddHHmmssfff(condition.StartMeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);
            }
            if (!String.IsNullOrEmpty(condition.EndMeasureDate))
            {
                endDateValue = UtilDate.ConvertToFormatAddDaysFromMMddHHmmssfff(condition.EndMeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS, 1);
            }
            if (!String.IsNullOrEmpty(startDateValue) && !String.IsNullOrEmpty(endDateValue))
            {
                measureDateCondition = SearchCondition.Between("measure_date", startDateValue, endDateValue);
            }
            if (!String.IsNullOrEmpty(startDateValue) && String.IsNullOrEmpty(endDateValue))
            {
                measureDateCondition = SearchCondition.GreaterThanOrEqual("measure_date", startDateValue);
            }
            if (String.IsNullOrEmpty(startDateValue) && !String.IsNullOrEmpty(endDateValue))
            {
                measureDateCondition = SearchCondition.LessThanOrEqual("measure_date", endDateValue);
            }

            return measureDateCondition;
        }

        /// <summary>
        /// Filters on the course_seq taken from condition.TestCourse, not on the name. The name
        /// only decides whether a filter applies, so TestCourse must be set whenever TestCourseName
        /// is non-empty and not WD_NM_14.
        /// </summary>
        String GetTestCourseCondition(AnalysisSearchCondition condition)
        {
            String courseNameCondition = null;
            if (!String.IsNullOrEmpty(condition.TestCourseName) && !condition.TestCourseName.Equals(Common.GetResource("WD_NM_14")))
            {
                courseNameCondition = SearchCondition.Equal("course_seq", condition.TestCourse.TestCourseSeqNo);
            }
            return courseNameCondition;
        }

        /// <summary>
        /// When the name list holds the WD_NM_14 choice, the set choice decides: WD_NM_14 gives no
        /// filter, an empty set selects unlinked records, and any other set ORs the row IDs in
        /// SetNameMeasurementPointList. Otherwise each listed point name adds its row IDs, an empty
        /// name selects unlinked records, and all the collected parts are OR-ed.
        /// MeasurePointNameList and MeasureSet must be non-null.
        /// </summary>
        String GetPointSetCondition(AnalysisSearchCondition condition)
        {
            String searchCondition = null;
            List<string> msList = condition.MeasurePointNameList;
            string measureSet = condition.MeasureSet;

            if (msList.Contains(Common.GetResource("WD_NM_14")))
            {
                if (!measureSet.Equals(Common.GetResource("WD_NM_14")))
                {
                    if (measureSet.Equals(String.Empty))
                    {
                        // Unlinked means point_row_id equal to POINT_ROW_ID_EMPTY_VALUE and no set
                        // name stored.
                        searchCondition = SearchCondition.JoinWithAndCondition(new List<string>()
                            {
                               SearchCondition.Equal("point_row_id", POINT_ROW_ID_EMPTY_VALUE),
                               SearchCondition.NullOrEmpty("measure_set")
                            });
                    }
                    else
                    {
                        List<string> searchConditionList = new List<string>();
                        // One equality per point of the chosen set; an empty list leaves
                        // searchCondition null, so no point filter is applied.
                        for (int i = 0; i < condition.SetNameMeasurementPointList.Count; i++)
                        {
                            int rowID = condition.SetNameMeasurementPointList[i].RowID;
                            int serverID = condition.SetNameMeasurementPointList[i].ServerID;

                            String linkedSearchCondition = SearchCondition.JoinWitOrCondition(new List<string>() {
                                    SearchCondition.Equal("point_row_id", rowID)
                                });

                            searchConditionList.Add(linkedSearchCondition);
                        }

                        if (searchConditionList.Count != 0)
                        {
                            if (searchConditionList.Count == 1)
                            {
                                searchCondition = searchConditionList[0];
                            }
                            else
                            {
                                searchCondition = SearchCondition.JoinWitOrCondition(searchConditionList);
                            }
                        }

                    }
                    
                    
                }
                
            }
            else
            {
                List<string> searchConditionList = new List<string>();
                foreach (string name in msList)
                {
                    // An empty name stands for records with no linked point and no stored point
                    // name.
                    if (name.Equals(String.Empty))
                    {
                        searchCondition = SearchCondition.JoinWithAndCondition(new List<string>()
                            {
                               SearchCondition.Equal("point_row_id", POINT_ROW_ID_EMPTY_VALUE),
                               SearchCondition.NullOrEmpty("measure_point")
                            });
                        searchConditionList.Add(searchCondition);

                    }
                    else
                    {
                        // Every non-empty name must be a key of
                        // DictionaryKeyPointNameValueMeasurementPointList, or the indexer throws
                        // KeyNotFoundException; a name shared by several points adds each point's
                        // row ID.
                        foreach (MeasurementPoint point in condition.DictionaryKeyPointNameValueMeasurementPointList[name])
                        {
                            String linkedSearchCondition = SearchCondition.JoinWitOrCondition(new List<string>() {
                                    SearchCondition.Equal("point_row_id", point.RowID),
                                });
                            searchConditionList.Add(linkedSearchCondition);
                        }
                    }
                }

                // The entries are OR-ed, so a record matches if it has any one of the selected
                // points.
                if (searchConditionList.Count != 0)
                {
                    if (searchConditionList.Count == 1)
                    {
                        searchCondition = searchConditionList[0];
                    }
                    else
                    {
                        searchCondition = SearchCondition.JoinWitOrCondition(searchConditionList);
                    }
                }

            }
            return searchCondition;
        }

        /// <summary>
        /// Range on the value column from the optional min and max strings, which are passed on
        /// unchanged without numeric parsing here. Both bounds give an AND of the two, one gives
        /// that bound alone, and neither gives null.
        /// </summary>
        String GetRLUCondition(AnalysisSearchCondition condition)
        {
            String minRLU = condition.ResultValueMin;
            String maxRLU = condition.ResultValueMax;
            List<String> rluConditionList = new List<String>();

            if (!String.IsNullOrEmpty(minRLU))
            {
                String minCondition = SearchCondition.GreaterThanOrEqual("value", minRLU);
                rluConditionList.Add(minCondition);
            }

            if (!String.IsNullOrEmpty(maxRLU))
            {
                String maxCondition = SearchCondition.LessThanOrEqual("value", maxRLU);
                rluConditionList.Add(maxCondition);
            }

            if (rluConditionList.Count == 0)
            {
                return null;
            }
            if (rluConditionList.Count == 1)
            {
                return rluConditionList[0];
            }
            return SearchCondition.JoinWithAndCondition(rluConditionList);
        }

        /// <summary>
        /// Used by the full analysis: ORs a user_seq equality for each sequence in
        /// GroupUserUserSeqList, since one member name can map to several sequences. A null ID, the
        /// WD_NM_14 choice or an empty sequence list gives no filter.
        /// </summary>
        String GetGroupCondition(AnalysisSearchCondition condition)
        {
            String groupCondition = null;
            if (condition.GroupUserUserID != null && !condition.GroupUserUserID.Equals(Common.GetResource("WD_NM_14")))
            {
                List<String> groupSeqConditionList = new List<String>();
                foreach (int seq in condition.GroupUserUserSeqList)
                {
                    String seqCondition = SearchCondition.Equal("user_seq", seq);
                    groupSeqConditionList.Add(seqCondition);
                }

                if (groupSeqConditionList.Count == 0)
                {
                    return null;
                }
                if (groupSeqConditionList.Count == 1)
                {
                    return groupSeqConditionList[0];
                }
                return SearchCondition.JoinWitOrCondition(groupSeqConditionList);
            }
            return groupCondition;
        }
        /// <summary>
        /// Group analysis counterpart; it filters on the single GroupUserUserSeq instead of the
        /// list.
        /// </summary>
        String GetGroupAnalysisCondition(AnalysisSearchCondition condition)
        {
            String groupCondition = null;
            if (condition.GroupUserUserID != null && !condition.GroupUserUserID.Equals(Common.GetResource("WD_NM_14")))
            {
                groupCondition = SearchCondition.Equal("user_seq", condition.GroupUserUserSeq);
            }

            return groupCondition;
        }

        /// <summary>
        /// Maps the ticked boxes to result codes: pass "0", fail "1", caution "2". Ticked boxes are
        /// OR-ed, and with none ticked there is no result filter, not an empty result.
        /// </summary>
        String GetResultCondition(AnalysisSearchCondition condition)
        {
            bool pass = condition.PassChecked;
            bool caution = condition.CautionChecked;
            bool fail = condition.FailChecked;

            List<String> resultList = new List<String>();
            if (pass)
            {
                String passCondition = SearchCondition.Equal("result", "0");
                resultList.Add(passCondition);
            }
            if (fail)
            {
                String failCondition = SearchCondition.Equal("result", "1");
                resultList.Add(failCondition);
            }
            if (caution)
            {
                String cautionCondition = SearchCondition.Equal("result", "2");
                resultList.Add(cautionCondition);
            }

            if (resultList.Count == 0)
            {
                return null;
            }
            if (resultList.Count == 1)
            {
                return resultList[0];
            }
            return SearchCondition.JoinWitOrCondition(resultList);
        }

        /// <summary>
        /// Unticked trash keeps only rows whose del_flg is 0; ticked removes the filter, so deleted
        /// and undeleted records both come back.
        /// </summary>
        String GetTrashData(AnalysisSearchCondition condition)
        {
            String trashCondition = null;
            if (!condition.TrashChecked)
            {
                trashCondition = SearchCondition.Equal("del_flg", 0);
            }
            return trashCondition;
        }
        /// <summary>
        /// Measurer must be non-null here, since Equals is called on it; WD_NM_14 gives no filter.
        /// </summary>
        String GetMeasurerCondition(AnalysisSearchCondition condition)
        {
            String measurerCondition = null;
            if (!condition.Measurer.Equals(Common.GetResource("WD_NM_14"))) 
            {
                // Measurer項目にはnullと""の2つが入っている可能性あり
                if (condition.Measurer.Equals(""))
                {
                    measurerCondition = SearchCondition.NullOrEmpty("measurer");
                }
                else
                {
                    measurerCondition = SearchCondition.Equal("measurer", condition.Measurer);
                }
            }
            return measurerCondition;
        }

        /// <summary>
        /// Unlike the measurer, a null serial number is accepted here and means no filter.
        /// </summary>
        String GetSerialNoCondition(AnalysisSearchCondition condition)
        {
            String serialNoCondition = null;
            if (condition.SerialNo != null && condition.SerialNo != Common.GetResource("WD_NM_14"))
            {
                serialNoCondition = SearchCondition.Equal("serial_no", condition.SerialNo);
            }
            return serialNoCondition;
        }

        /// <summary>
        /// Maps the choice onto the state_flg2 remeasure flag: WD_h3_2_08 selects records without
        /// it and WD_NM_56 records with it, while WD_NM_14 or any other value gives no filter.
        /// ReMeasure must be non-null.
        /// </summary>
        String GetReMeasureCondition(AnalysisSearchCondition condition)
        {
            String reMeasureCondition = null;
            if (!condition.ReMeasure.Equals(Common.GetResource("WD_NM_14"))) 
            {
                if (condition.ReMeasure.Equals(Common.GetResource("WD_h3_2_08"))) {
                    reMeasureCondition = SearchCondition.HasNotRemeasureFlag("state_flg2");

                } else if (condition.ReMeasure.Equals(Common.GetResource("WD_NM_56")))
                {
                    reMeasureCondition = SearchCondition.HasRemeasureFlag("state_flg2");
                }
            }
            return reMeasureCondition;
        }
        

        /// <summary>
        /// Splits SubInformation into prefixed tags. The string must start with Common.PREFIX_TAG
        /// and be longer than one character; its first character is dropped, the rest is split on
        /// the prefix, and the prefix is put back on each piece. With a one-character prefix P,
        /// "PaPb" gives "Pa" and "Pb"; since StringSplitOptions.None keeps empty pieces, "PaPPb"
        /// also yields a bare "P". Null, empty or unprefixed input gives an empty list.
        /// </summary>
        public List<String> GetTagList(String subInfo)
        {
            List<String> tagList = new List<String>();
            if (!String.IsNullOrEmpty(subInfo) && subInfo.StartsWith(Common.PREFIX_TAG) && subInfo.Length > 1)
            {
                tagList = subInfo.Substring(1).Split(new String[] { Common.PREFIX_TAG }, StringSplitOptions.None).Select(tag => Common.PREFIX_TAG + tag).ToList();
            }
            return tagList;
        }

        /// <summary>
        /// Applies the tag rules to records already loaded. The Where clauses are chained lazily
        /// and run only at the final ToList, each one parsing the record's tags again with
        /// GetTagList. Exclusion runs first, then inclusion; a null input list gives an empty list,
        /// and a null or empty tag list skips its step.
        /// </summary>
        public List<MeasurementData> GetMeasurementDataByTagCondition(List<MeasurementData> measurementDataList, AnalysisSearchCondition condition)
        {
            if (measurementDataList == null)
            {
                return new List<MeasurementData>();
            }

            IEnumerable<MeasurementData> filteredList;
            filteredList = (IEnumerable<MeasurementData>)measurementDataList;

            // ① 除外(いずれかを含まない)検索
            if (condition.ExcludedTagNameList?.Any() == true)
            {
                filteredList = filteredList.Where(data =>
                {
                    List<String> dataTags = GetTagList(data.SubInformation);
                    return !condition.ExcludedTagNameList.Any(excludedTag => dataTags.Contains(excludedTag));
                });
            }

            // ② タグ名（含む）検索
            if (condition.TagNameList?.Any() == true)
            {
                // All-tags mode wins when both modes are ticked, and when neither is ticked the
                // inclusion list is ignored.
                if (condition.ContainsSelectedAllTagsChecked)
                {
                    filteredList = filteredList.Where(data =>
                    {
                        List<String> dataTags = GetTagList(data.SubInformation);
                        return condition.TagNameList.All(tag => dataTags.Contains(tag));
                    });
                }
                else if (condition.ContainsAnyOfTheSelectedTagsChecked)
                {
                    filteredList = filteredList.Where(data =>
                    {
                        List<String> dataTags = GetTagList(data.SubInformation);
                        return condition.TagNameList.Any(tag => dataTags.Contains(tag));
                    });
                }
            }

            return filteredList.ToList();
        }

        /// <summary>
        /// Decodes stateFlag into alternating icon path and label pairs. Bits 1 and 2 (mask 0b110)
        /// must read 0b100 for plus or 0b110 for minus; any other value returns null, even if the
        /// error or over bit is set. The error bit 0x40 and the over bit 0x80 then each add one
        /// more pair, so the result holds 2, 4 or 6 strings. Example: 196 (0b11000100) gives 196
        /// &amp; 6 = 4, plus, and then both extra pairs, six strings in all.
        /// </summary>
        public List<string> SetStateFlagGetCompensation(int stateFlag)
        {
            List<string> strCompensation = new List<string>();

            byte STATUS_M_MASK = 0b00000110;
            byte STATUS_M_PLUS = 0b00000100;
            byte STATUS_M_MINUS = 0b00000110;
            byte STATUS_ERROR = 0b01000000;
            byte STATUS_OVER = 0b10000000;

            if ((stateFlag & STATUS_M_MASK) == STATUS_M_PLUS)
            {
                string str = Common.GetResource("WD_NM_30");
                string imgPath = mStatus[(int)AnalysisCompensation.PLUS];
                strCompensation.Add(imgPath);
                strCompensation.Add(str);
            }
            else if ((stateFlag & STATUS_M_MASK) == STATUS_M_MINUS)
            {
                string str = Common.GetResource("WD_NM_31");
                string imgPath = mStatus[(int)AnalysisCompensation.MINUS];
                strCompensation.Add(imgPath);
                strCompensation.Add(str);
            }
            else
            {
                return null;
            }
            if ((stateFlag & STATUS_ERROR) == STATUS_ERROR)
            {
                string str = Common.GetResource("WD_NM_32");
                string imgPath = mStatus[(int)AnalysisCompensation.ERROR];
                strCompensation.Add(imgPath);
                strCompensation.Add(str);
            }
            if ((stateFlag & STATUS_OVER) == STATUS_OVER)
            {
                string str = Common.GetResource("WD_NM_33");
                string imgPath = mStatus[(int)AnalysisCompensation.OVER];
                strCompensation.Add(imgPath);
                strCompensation.Add(str);
            }
            return strCompensation;
        }

        /// <summary>
        /// Checks the error bit 0x40 alone, apart from the compensation bits; returns one pair, or
        /// null when the bit is clear.
        /// </summary>
        public List<string> SetStateFlagGetCompensationError(int stateFlag)
        {
            List<string> strCompensation = new List<string>();

            byte maskErrorFlag = 0b01000000;
            if ((stateFlag & 0b01000000) == maskErrorFlag)
            {
                string str = Common.GetResource("WD_NM_32");
                string imgPath = mStatus[(int)AnalysisCompensation.ERROR];
                strCompensation.Add(imgPath);
                strCompensation.Add(str);
            }
            else
            {
                return null;
            }
            return strCompensation;
        }

        /// <summary>
        /// Checks the range-over bit 0x80 alone; returns one pair, or null when the bit is clear.
        /// </summary>
        public List<string> SetStateFlagGetRangeOver(int stateFlag)
        {
            List<string> strCompensation = new List<string>();

        
            byte maskOverFlag  = 0b10000000;

            if ((stateFlag & maskOverFlag) == maskOverFlag)
            {
                string str = Common.GetResource("WD_NM_33");
                string imgPath = mStatus[(int)AnalysisCompensation.OVER];
                strCompensation.Add(imgPath);
                strCompensation.Add(str);
            }
            else
            {
                return null;
            }
            return strCompensation;
        }

        /// <summary>
        /// Builds the default condition for first display. It queries the login user's non-deleted
        /// records, takes the newest measure date as both start and end, and sets every other field
        /// to the WD_NM_14 choice, null, false or an empty list. Run through
        /// CreateAnalysisSearchCondition, this yields the one-day date window, the collected user
        /// sequences and del_flg = 0, with no point, course, result, measurer, serial or remeasure
        /// filter.
        /// </summary>
        public AnalysisSearchCondition SetInitialiDisplayCondition()
        {
            UserInformation Info = mUserDBManager.GetLoginUserInformation();
            AnalysisSearchCondition condition = new AnalysisSearchCondition();

            string searchCondition = "";
            List<int> userSeqList = new List<int>();

            List<GroupUser> groupUsers = mGroupUserDBManager.GetGroupUsers(Info.UserSeq);

            if (groupUsers.Count == 0)
            {
                // Without a group, only the login user's own non-deleted records are considered.
                searchCondition = SearchCondition.JoinWithAndCondition(new List<string>()
                {
                    SearchCondition.Equal("user_seq", Info.UserSeq),   //計測者のみ
                    SearchCondition.Equal("del_flg", 0)
                });
                userSeqList.Add(Info.UserSeq);
            }
            else
            {
                List<string> userConditionList = new List<string>();
                for (var i = 0; i < groupUsers.Count; i++)
                {
                    // Group entries are matched by UserName against the login user's UserID, and
                    // every match is kept, since one name can have several sequences.
                    if(groupUsers[i].UserName.Equals(Info.UserID))
                    {
                        userConditionList.Add(SearchCondition.Equal("user_seq", groupUsers[i].UserSeq));
                        userSeqList.Add(groupUsers[i].UserSeq);

                    }
                }
                List<string> conditionList = new List<string>();

                if (userConditionList.Count != 0)
                {
                    if (userConditionList.Count == 1)
                    {
                        conditionList.Add(userConditionList[0]);
                    }
                    else
                    {
                        String userWhereCondition = SearchCondition.JoinWitOrCondition(userConditionList);
                        conditionList.Add(userWhereCondition);
                    }
                }

                // If no group entry matched, this is the only part, and the query covers all
                // non-deleted records whatever their user.
                conditionList.Add(SearchCondition.Equal("del_flg", 0));

                if (conditionList.Count == 1)
                {
                    searchCondition = conditionList[0].ToString();
                }
                else
                {
                    searchCondition = SearchCondition.JoinWithAndCondition(conditionList);
                }
            }

            List<MeasurementData> measurementCollection = GetMeasurementData(searchCondition, false);

            List<string> dateList = new List<string>();
            if (measurementCollection.Count > 0)
            {
                // After the descending sort in GetMeasurementData, element 0 holds the latest
                // measure date; with no records the dates are left as constructed.
                dateList = GetInitialDisplayMeasureDate(measurementCollection[0].MeasureDate);

            }
            // GetInitialDisplayMeasureDate always returns two entries, so this holds whenever a
            // record was found.
            if (dateList.Count > 1)
            {

                condition.StartMeasureDate = dateList[(int)Date.FORMAT_START];
                condition.EndMeasureDate = dateList[(int)Date.FORMAT_END];
            }

            condition.MeasureSet = Common.GetResource("WD_NM_14");
            // Works whether the constructor creates the list or leaves it null.
            if (condition.MeasurePointNameList == null)
            {
                condition.MeasurePointNameList = new List<string>();
            }
            else
            {
                condition.MeasurePointNameList.Clear();
            }
            // A name list holding only the WD_NM_14 choice, together with the WD_NM_14 set, makes
            // GetPointSetCondition return null.
            condition.MeasurePointNameList.Add(Common.GetResource("WD_NM_14"));
            condition.TestCourseName = Common.GetResource("WD_NM_14");

            condition.GroupUserUserID = Info.UserID;
            // Carries the sequences found above, so that GetGroupCondition filters on them.
            condition.GroupUserUserSeqList = userSeqList;

            condition.ResultValueMin = null;
            condition.ResultValueMax = null;

            condition.PassChecked = false;
            condition.CautionChecked = false;
            condition.FailChecked = false;
            condition.TrashChecked = false;

            condition.Measurer = Common.GetResource("WD_NM_14");
            condition.SerialNo = Common.GetResource("WD_NM_14");

            if (condition.TagNameList == null)
            {
                condition.TagNameList = new List<string>();
            } else
            {
                condition.TagNameList.Clear();
            }

            if (condition.ExcludedTagNameList == null)
            {
                condition.ExcludedTagNameList = new List<string>();
            }
            else
            {
                condition.ExcludedTagNameList.Clear();
            }

            // The all-tags mode is preselected, but with an empty TagNameList
            // GetMeasurementDataByTagCondition applies no inclusion filter.
            condition.ContainsSelectedAllTagsChecked = true;
            condition.ContainsAnyOfTheSelectedTagsChecked = false; 

            condition.ReMeasure = Common.GetResource("WD_NM_14");

            return condition;
        }


        /// <summary>
        /// The newest record's stored UTC time is converted to local time formatted as
        /// year-month-day only, which drops the time of day, and is then converted back to UTC in
        /// the full date-time format. The same string is returned twice, read by the caller through
        /// Date.FORMAT_START and Date.FORMAT_END.
        /// </summary>
        public List<string> GetInitialDisplayMeasureDate(String latestMeasureDate)
        {
            List<string> dateList = new List<string>();

            // view 「条件設定」日付UTC->LocalTime 取得
            string measureDateSource = UtilDate.ConvertToUtcTimeFromLocalTime
                (UtilDate.ConvertToLocalTimeFromUtcTime(latestMeasureDate, UtilDate.FORMAT_YYYYMMDD), UtilDate.FORMAT_YYYYMMDDHHMMSS);
            
            dateList.Add(measureDateSource);

            string measureDateSource2 = measureDateSource;
            dateList.Add(measureDateSource2);

            return dateList;
        }

        /// <summary>
        /// Builds readable lines that summarise a condition, in a fixed order: date range, set,
        /// points, course, group member, value range, ticked result and trash labels, measurer,
        /// serial number, remeasure choice and tag mode. Dates are shown converted from UTC to
        /// local year-month-day. With isInit the start date is also shown as the end, matching
        /// SetInitialiDisplayCondition, where both are equal.
        /// </summary>
        public ObservableCollection<String> DisplayCondition(AnalysisSearchCondition condition, bool isInit)
        {
            ObservableCollection<String> conditionList = new ObservableCollection<String>();

            String strPass, strCaution, strFail, strTrash;
            strPass = mResult[(int)MeasurementData.RESULT.PASS];
            SearchCondition.Equal("result", "0");
            strFail = mResult[(int)MeasurementData.RESULT.FAIL];
            SearchCondition.Equal("result", "1");
            strCaution = mResult[(int)MeasurementData.RESULT.CAUTION];
            SearchCondition.Equal("result", "2");
            strTrash = Common.GetResource("WD_h3_2_02");

            if (conditionList.Count > 1)
            {
                conditionList.Clear();
            }

            // The date line is the label, ":" and the start, then the WD_NM_26 separator, then the
            // end. ":" is added before the end only when the start was absent, and the line is
            // kept only if a ":" was added, that is, if at least one date is set.
            String strDate = Common.GetResource("WD_NM_17");
            if (condition.StartMeasureDate != null)
            {
                strDate += ":";
                strDate += UtilDate.ConvertFromUtcToLocal(condition.StartMeasureDate, UtilDate.FORMAT_YYYYMMDD);
            }
            strDate += Common.GetResource("WD_NM_26");
            
            if (condition.EndMeasureDate != null)
            {
                if (!strDate.Contains(":"))
                {
                    strDate += ":";
                }
                if (isInit)
                {
                    strDate += UtilDate.ConvertFromUtcToLocal(condition.StartMeasureDate, UtilDate.FORMAT_YYYYMMDD);

                }
                else
                {
                    strDate += UtilDate.ConvertFromUtcToLocal(condition.EndMeasureDate, UtilDate.FORMAT_YYYYMMDD);
                }
            }
            if (strDate.Contains(":")) 
            {
                conditionList.Add(strDate);
            }
         

            if (!string.IsNullOrEmpty(condition.MeasureSet))
            {
                String strMeasureSet = string.Empty;
                strMeasureSet = Common.GetResource("WD_NM_10");
                strMeasureSet += ":";
                strMeasureSet += condition.MeasureSet;
                conditionList.Add(strMeasureSet);
            }

            // The point line is always added, even with no names; the names are joined with commas
            // and none follows the last one.
            string strMeasurePoint = Common.GetResource("WD_NM_11");
            if (condition.MeasurePointNameList.Count > 0)
            {
                String name = condition.MeasurePointNameList.Last();
                strMeasurePoint += ":";
                foreach (String point in condition.MeasurePointNameList)
                {
                    strMeasurePoint += point;
                    if (!point.Equals(name))
                    {
                        strMeasurePoint += ",";
                    }
                }
            }
            conditionList.Add(strMeasurePoint);

            if (!string.IsNullOrEmpty(condition.TestCourseName))
            {
                String strTestCourse = Common.GetResource("WD_NM_57");
                strTestCourse += ":";
                strTestCourse += condition.TestCourseName;
                conditionList.Add(strTestCourse);
            }

            if (!string.IsNullOrEmpty(condition.GroupUserUserID))
            {
                String strGroupUser = Common.GetResource("WD_AM_05");
                strGroupUser += ":";
                strGroupUser += condition.GroupUserUserID;
                conditionList.Add(strGroupUser);
            }

            // The value range follows the same label, colon and separator pattern as the date line
            // and is likewise dropped when neither bound is set.
            string strValue = Common.GetResource("WD_NM_16");
            if (!string.IsNullOrEmpty(condition.ResultValueMin))
            {
                strValue += ":";
                strValue += condition.ResultValueMin;
            }
            strValue += Common.GetResource("WD_NM_26");
            if (!string.IsNullOrEmpty(condition.ResultValueMax))
            {
                if (!strValue.Contains(":"))
                {
                    strValue += ":";
                }
                strValue += condition.ResultValueMax;
            }
            if(strValue.Contains(":"))
            {
                conditionList.Add(strValue);
            }
         
            if (condition.PassChecked)
            {
                conditionList.Add(strPass);
            }
            if (condition.CautionChecked)
            {
                conditionList.Add(strCaution);
            }
            if (condition.FailChecked)
            {
                conditionList.Add(strFail);
            }
            if (condition.TrashChecked)
            {
                conditionList.Add(strTrash);
            }

            // The measurer is shown whenever non-null, an empty string included, while serial
            // number and remeasure need a non-empty value.
            if (condition.Measurer != null)
            {
                String strMeasurer = Common.GetResource("WD_NM_43");
                strMeasurer += ":";
                strMeasurer += condition.Measurer;
                conditionList.Add(strMeasurer);
            }
            
            if (!string.IsNullOrEmpty(condition.SerialNo))
            {
                String strSerial = Common.GetResource("WD_NM_63");
                strSerial += ":";
                strSerial += condition.SerialNo;
                conditionList.Add(strSerial);
            }

            if (!string.IsNullOrEmpty(condition.ReMeasure))
            {
                String strReMeasure = Common.GetResource("WD_NM_56");
                strReMeasure += ":";
                strReMeasure += condition.ReMeasure;
                conditionList.Add(strReMeasure);
            }

            // Only the tag mode is listed here; the selected tag names themselves are not.
            if (condition.ContainsSelectedAllTagsChecked)
            {
                String strContainsAllTags = Common.GetResource("WD_h3_2_05");
                conditionList.Add(strContainsAllTags); 
            }

            if (condition.ContainsAnyOfTheSelectedTagsChecked)
            {
                String strContainsAnyTags = Common.GetResource("WD_h3_2_06");
                conditionList.Add(strContainsAnyTags); 
            }



            return conditionList;
        }

        /// <summary>
        /// Maps result codes "0", "1" and "2" to the first three entries of Common.StatusIconList.
        /// Any other code leaves the name empty, and a name without "png" yields null instead of an
        /// image. result must be non-null.
        /// </summary>
        public BitmapImage GetResultPhoto(String result)
        {
            BitmapImage bitmapImage = new BitmapImage();

            String imageName = string.Empty;
            if (result.Equals("0"))
            {
                imageName = Common.StatusIconList[0];
            }
            else if (result.Equals("1"))
            {
                imageName = Common.StatusIconList[1];
            }
            else if (result.Equals("2"))
            {
                imageName = Common.StatusIconList[2];
            }

            if (!imageName.Contains("png"))
            {
                bitmapImage = null;
            }
            else
            {
                bitmapImage = Common.GetBitmapImage(imageName);
            }
            return bitmapImage;
        }
        /// <summary>
        /// Same code mapping, to labels from mResult; unknown codes return null.
        /// </summary>
        public String GetResultString(String result)
        {
            String strResult = null;
            if (result.Equals("0"))
            {
                strResult = mResult[(int)MeasurementPoint.RESULT.PASS];
            }
            else if (result.Equals("1"))
            {
                strResult = mResult[(int)MeasurementPoint.RESULT.FAIL];
            }
            else if (result.Equals("2"))
            {
                strResult = mResult[(int)MeasurementPoint.RESULT.CAUTION];
            }
         
            return strResult;
        }

        /// <summary>
        /// Callback from ServerDataSynchronize after SynchronizeDB. Success is passed through with
        /// the received code. On failure the API code is turned into a message, and if that message
        /// is empty the generic WD_ERR_18 text is sent instead, so the delegate always gets some
        /// text on failure.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, String apiErrorCode)
        {
            if (result)
            {
                Delegate.OnDatabaseSynchronizeFinished(result, apiErrorCode);
                return;
            }

            String errorMessage = ApiManager.GetApiErrorMessage(apiErrorCode);
            if (errorMessage.Length > 0)
            {
                Delegate.OnDatabaseSynchronizeFinished(result, errorMessage);
                return;
            }

            Delegate.OnDatabaseSynchronizeFinished(result, Common.GetResource("WD_ERR_18"));
        }


        /// <summary>
        /// Exports records as a CSV file named mes_data_csv_ plus the local timestamp into the
        /// Personal special folder, and returns the result of FileReaderWriter.WriteFile. The list
        /// must be non-empty, as Last() throws on an empty list. The header has 17 labels and each
        /// row 17 fields, every one followed by a comma, so both header and rows end with a
        /// trailing delimiter.
        /// </summary>
        public Boolean WriteCsvFile(List<MeasurementData> measurementDataList)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            String now = UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDDHHMMSS_WITHOUT_HYPHEN);
            string file_name = string.Format("mes_data_csv_{0}", now);
            file_name += ".csv";

            UserInformationController controller = new UserInformationController();
            UserInformation loginUser = controller.GetLoginUserInformation();



            String delimiter = ",";

            StringBuilder dataBuilder = new StringBuilder();

            // Rows after this one get no line break; the last record is found by Equals against
            // this element.
            MeasurementData lastMeasurementData = measurementDataList.Last();

            dataBuilder.Append(Common.GetResource("WD_NM_11")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_10")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_12")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_13")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_16")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_15")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_36")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_34")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_35")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_17")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_55")).Append(delimiter);

            dataBuilder.Append(Common.GetResource("WD_NM_56")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_h7_07")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_h7_08")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_43")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_07")).Append(delimiter);
            dataBuilder.Append(Common.GetResource("WD_NM_29")).Append(delimiter);
            dataBuilder.Append(Environment.NewLine);


            foreach (MeasurementData measurementData in measurementDataList)
            {
                // Free-text fields go through Common.EncodeCsvString, while numeric values and the
                // flag texts are appended as they are.
                dataBuilder.Append(Common.EncodeCsvString(measurementData.Point)).Append(delimiter);
                dataBuilder.Append(Common.EncodeCsvString(measurementData.Set)).Append(delimiter);
                dataBuilder.Append(measurementData.RefValue1).Append(delimiter);
                dataBuilder.Append(measurementData.RefValue2).Append(delimiter);
                dataBuilder.Append(measurementData.Value).Append(delimiter);
                dataBuilder.Append(UtilMeasurement.GetResultText(measurementData.Result)).Append(delimiter);
                dataBuilder.Append(UtilMeasurement.GetRangeOverTextFromStateFlag(measurementData.StateFlg)).Append(delimiter);
                dataBuilder.Append(UtilMeasurement.GetCompensationTextFromStateFlag(measurementData.StateFlg)).Append(delimiter);
                dataBuilder.Append(UtilMeasurement.GetCompensationErrorTextFromStateFlag(measurementData.StateFlg)).Append(delimiter);

                String csvUtcTimemeasureDate = measurementData.MeasureDate;
                // The stored UTC date is written as local time.
                String csvMeasureDate = UtilDate.ConvertToLocalTimeFromUtcTime(csvUtcTimemeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS);
                dataBuilder.Append(csvMeasureDate).Append(delimiter);

                // State column from StateFlag2: bit 4 set gives WD_h7_05; otherwise bits 1 and 2
                // both clear give an empty field, and either one set gives WD_h7_04. Example: 5
                // gives WD_h7_05, 2 gives WD_h7_04 and 8 gives an empty field.
                if ((measurementData.StateFlag2 & 4) != 0)
                {
                    dataBuilder.Append(Common.GetResource("WD_h7_05")).Append(delimiter);
                } else if ((measurementData.StateFlag2 & 3) == 0)
                {
                    dataBuilder.Append(string.Empty).Append(delimiter);
                }
                else
                {
                    dataBuilder.Append(Common.GetResource("WD_h7_04")).Append(delimiter);
                }

                // Bit 8 fills the WD_NM_56 column; otherwise that column is left empty.
                if ((measurementData.StateFlag2 & 8) != 0)
                {

                    dataBuilder.Append(Common.GetResource("WD_NM_56")).Append(delimiter);

                } else
                {
                    dataBuilder.Append(string.Empty).Append(delimiter);
                }

                // The step number and course name are written only when bit 4 is set, as with
                // WD_h7_05 above; otherwise their columns stay empty.
                if ((measurementData.StateFlag2 & 4) != 0)
                {

                    dataBuilder.Append(measurementData.StepNo.ToString()).Append(delimiter);

                } else
                {
                    dataBuilder.Append(string.Empty).Append(delimiter);
                }
                
                if ((measurementData.StateFlag2 & 4) != 0)
                {
                    dataBuilder.Append(Common.EncodeCsvString(measurementData.CourseName)).Append(delimiter);
                }
                else
                {
                    dataBuilder.Append(string.Empty).Append(delimiter);
                }
                
                dataBuilder.Append(Common.EncodeCsvString(measurementData.Measurer)).Append(delimiter);

                // The user column shows the ID resolved through GetMeasureDataUserID, which loads
                // the group list again for each row.
                String userID = GetMeasureDataUserID(measurementData.UserSeq);
                dataBuilder.Append(Common.EncodeCsvString(userID)).Append(delimiter);

                dataBuilder.Append(Common.EncodeCsvString(measurementData.Biko)).Append(delimiter);

                if (!(measurementData.Equals(lastMeasurementData)))
                {
                    dataBuilder.Append(Environment.NewLine);
                }
            }

            string data = dataBuilder.ToString();
            return FileReaderWriter.WriteFile(folder, file_name, data);

        }


        /// <summary>
        /// Returns set names mapped to their measurement points for the search lists. With no group
        /// it returns the login user's map from MeasurementPointController directly. With a group,
        /// the WD_NM_14 choice merges every member's map and a specific name merges only members
        /// whose UserName equals it. Points under a set name already present are appended to the
        /// list stored first, so that list object collects points from several members.
        /// </summary>
        public Dictionary<string, List<MeasurementPoint>> GetSetNameListForSearchItems(int loginUserSeq, string groupUserName)
        {
            Dictionary<string, List<MeasurementPoint>> setNameDictionaryList = new Dictionary<string, List<MeasurementPoint>>();
            List<string> setNameList = new List<string>();
        
            List<GroupUser> groupUserList = GetGroupUsers();
            if(groupUserList.Count == 0)
            {
                setNameDictionaryList = mPointController.GetMeasurementPointListGroupBySetName(loginUserSeq);
                return setNameDictionaryList;
            }

            foreach (var groupUser in groupUserList)
            {
                if(groupUserName.Equals(Common.GetResource("WD_NM_14")))
                {
                    Dictionary<string, List<MeasurementPoint>> eachDictionaryList = new Dictionary<string, List<MeasurementPoint>>();
                    eachDictionaryList = mPointController.GetMeasurementPointListGroupBySetName(groupUser.UserSeq);
                 
                    foreach(var setName in eachDictionaryList)
                    {
                        if(setNameDictionaryList.ContainsKey(setName.Key))
                        {
                            List<MeasurementPoint> list = setNameDictionaryList[setName.Key];
                            for (var i = 0;i < setName.Value.Count;i++)
                            {
                                list.Add(setName.Value[i]);
                            }
                            setNameDictionaryList[setName.Key] = list;
                        }else
                        {
                            setNameDictionaryList.Add(setName.Key, setName.Value);
                        }
                    }
                    continue;
                }

                // Reached only when a specific member name was chosen, because the WD_NM_14 branch
                // ends with continue.
                if (groupUser.UserName.Equals(groupUserName))
                {
                    Dictionary<string, List<MeasurementPoint>> selectedUserNameDictionaryList = new Dictionary<string, List<MeasurementPoint>>();
                    selectedUserNameDictionaryList = mPointController.GetMeasurementPointListGroupBySetName(groupUser.UserSeq);

                    foreach (var setName in selectedUserNameDictionaryList)
                    {
                        if (setNameDictionaryList.ContainsKey(setName.Key))
                        {
                            List<MeasurementPoint> list = setNameDictionaryList[setName.Key];
                            for (var i = 0; i < setName.Value.Count; i++)
                            {
                                list.Add(setName.Value[i]);
                            }
                            setNameDictionaryList[setName.Key] = list;
                        }
                        else
                        {
                            setNameDictionaryList.Add(setName.Key, setName.Value);
                        }
                    }
                }
            }
                return setNameDictionaryList;
        }

        /// <summary>
        /// Same merge as GetSetNameListForSearchItems, but keyed by point name and limited to
        /// setName for each member; loginUserSeq is used only when there is no group.
        /// </summary>
        public Dictionary<string, List<MeasurementPoint>> GetPointNameListForSearchItems(int loginUserSeq, string setName, string groupUserName)
        {
            Dictionary<string, List<MeasurementPoint>> pointNameDictionaryList = new Dictionary<string, List<MeasurementPoint>>();

            List<GroupUser> groupUserList = GetGroupUsers();
            if (groupUserList.Count == 0)
            {
                pointNameDictionaryList = mPointController.GetMeasurementPointListGroupByPointName(loginUserSeq, setName);
                return pointNameDictionaryList;
            }

            List<string> pointNameList = new List<string>();
            if (groupUserList.Count > 0)
            {
                foreach (var groupUser in groupUserList)
                {
                    // This branch does not continue, so the member-name check below still runs for
                    // each member.
                    if (groupUserName.Equals(Common.GetResource("WD_NM_14")))
                    {

                        Dictionary<string, List<MeasurementPoint>> eachDictionaryList = new Dictionary<string, List<MeasurementPoint>>();
                        eachDictionaryList = mPointController.GetMeasurementPointListGroupByPointName(groupUser.UserSeq, setName);

                        foreach (var pointName in eachDictionaryList)
                        {
                            if (pointNameDictionaryList.ContainsKey(pointName.Key))
                            {
                                List<MeasurementPoint> list = pointNameDictionaryList[pointName.Key];
                                for (var i = 0; i < pointName.Value.Count; i++)
                                {
                                    list.Add(pointName.Value[i]);
                                }
                                pointNameDictionaryList[pointName.Key] = list;
                            }
                            else
                            {
                                pointNameDictionaryList.Add(pointName.Key, pointName.Value);
                            }
                        }
                    }

                    if (groupUser.UserName.Equals(groupUserName))
                    {
                        Dictionary<string, List<MeasurementPoint>> eachDictionaryList = new Dictionary<string, List<MeasurementPoint>>();
                        eachDictionaryList = mPointController.GetMeasurementPointListGroupByPointName(groupUser.UserSeq, setName);

                        foreach (var pointName in eachDictionaryList)
                        {
                            if (pointNameDictionaryList.ContainsKey(pointName.Key))
                            {
                                List<MeasurementPoint> list = pointNameDictionaryList[pointName.Key];
                                for (var i = 0; i < pointName.Value.Count; i++)
                                {
                                    list.Add(pointName.Value[i]);
                                }
                                pointNameDictionaryList[pointName.Key] = list;
                            }
                            else
                            {
                                pointNameDictionaryList.Add(pointName.Key, pointName.Value);
                            }
                        }
                    }
                }
            }

                return pointNameDictionaryList;

        }
    }
}

/*
 * Imports inspection plans from CSV rows and exports stored measurement points. PlanImporter is
 * meant to be called in order: ValidateHeader checks the column order, ValidateRows applies
 * per-column rules and a duplicate check against stored plans, and ExecuteStore builds TestCourse
 * objects, enforces registration limits and saves any new measurement points. Completion is
 * asynchronous: the point sync leads to OnDatabaseSynchronizeFinished, which fills in database
 * IDs, saves the plans and starts a second sync, and the second callback reports success through
 * OnImportFinished. mAddPlanList and mIsAddMeasurementPoint carry state from ExecuteStore into
 * those callbacks. PointExporter gathers all points of one user, set by set, on a background task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO.Compression;
using System.Drawing;
using System.Security.Cryptography;
using System.Threading.Tasks;



namespace LumitesterSC
{
    /// <summary>
    /// Implements both controller delegate interfaces so that their synchronization results come
    /// back to the protocol methods here; the import is only finished once OnImportFinished is
    /// raised.
    /// </summary>
    public class PlanImporter : ValidationBase, IDataImporter, TestCourseController.TestCourseControllerDelegate, MeasurementPointController.MeasurementPointControllerDelegate
    {
        /// <summary>
        /// Value in the last CSV column that makes ValidateRows and ExecuteStore skip a row; any
        /// other value, including an empty cell, makes the row importable.
        /// </summary>
        private const string REGISTER_FLAG         = "1";
        private const int    ADMIN_FLAG_ON         = 1;
        private MeasurementPointController         mMeasurementPointController;
        private TestCourseController               mTestCourseController;
        private const string NOT_SELECTED_POINT    = "ic_not_selected_point.png";
        private int                                mUserSeq;
        /// <summary>
        /// Receives the final outcome: false with a message when a sync or the plan update fails,
        /// or true with an empty string after the second synchronization succeeds.
        /// </summary>
        public Action<bool, string> OnImportFinished { get; set; }

        /// <summary>
        /// Phase flag for OnDatabaseSynchronizeFinished: false while the measurement point sync is
        /// pending, true once plans have been submitted and the plan sync is pending. ExecuteStore
        /// resets it to false.
        /// </summary>
        private bool mIsAddMeasurementPoint;

        /// <summary>
        /// Plans built by ExecuteStore, kept so the sync callback can attach row and server IDs to
        /// their points and save them.
        /// </summary>
        private List<TestCourse> mAddPlanList;

        /// <summary>
        /// Column names in CSV order, read from resources on every access. Indices 0 to 6 line up
        /// with ValidationRules and with the values array in ValidateRows; index 7 is the register
        /// flag column and has no rule.
        /// </summary>
        public string[] ExpectedHeaders =>
        [
            Common.GetResource("WD_NM_70"),
            Common.GetResource("WD_NM_71"),
            Common.GetResource("WD_NM_10"),
            Common.GetResource("WD_NM_11"),
            Common.GetResource("WD_NM_12"),
            Common.GetResource("WD_NM_13"),
            Common.GetResource("WD_NM_67"),
            Common.GetResource("WD_NM_73"),
        ];

        public int UserSeq
        {
            get => mUserSeq;
            set => mUserSeq = value;
        }


        /// <summary>
        /// Registers itself as delegate of both controllers, so sync results reach the protocol
        /// methods below.
        /// </summary>
        public PlanImporter() : base()
        {
            mMeasurementPointController = new MeasurementPointController();
            mMeasurementPointController.Delegate = this;
            mTestCourseController = new TestCourseController();
            mTestCourseController.Delegate = this;
            ConfigureValidationRules();
        }

        public bool ValidateHeader(string[] headers)
        {
            // Requires the same count and order of names; a null array, a reordered file or one
            // extra column all fail.
            return headers != null && ExpectedHeaders.SequenceEqual(headers);
        }

        public bool ValidateRows(IEnumerable<object> records, out List<ErrorInfo> errorLog)
        {
            errorLog = [];

            // Replaces the controller built in the constructor; this new instance has no Delegate
            // until OnDatabaseSynchronizeFinished assigns one before syncing plans.
            mTestCourseController = new TestCourseController();
            var testCourseList = mTestCourseController.GetTestCourseListAll();
            // Maps each stored plan, keyed by name plus display name, to the set of its point
            // names; plans without points get no entry. The anonymous key matches the one built
            // per row below because anonymous types with the same property names, types and order
            // compare by value.
            var groupedData = testCourseList.SelectMany(parent => parent.MeasurementPointList.Select(child => new
                {
                    PlanName = parent.Name,
                    PlanDisplayName = parent.DisplayName,
                    SetName = child.Point.Set,
                    PointName = child.Point.Point,
                    RefValue1 = child.Point.RefValue1,
                    RefValue2 = child.Point.RefValue2,
                    PointDisplayName = child.Point.DisplayName
                }
            ))
            .ToList()
            .GroupBy(f => new { f.PlanName, f.PlanDisplayName })
            .ToDictionary(
                g => g.Key,
                g => g.Select(x => x.PointName).ToHashSet()
            );

            foreach (var record in records)
            {
                IDictionary<string, object> row = (IDictionary<string, object>)record;
                // Missing cells become empty strings for these three columns, while the others may
                // stay null and are left to ValidateRow.
                string registDiv =  (row[ExpectedHeaders[ExpectedHeaders.Length - 1]])?.ToString() ?? "";
                string refValue1 =  (row[ExpectedHeaders[4]])?.ToString()          ?? "";
                string refValue2 =  (row[ExpectedHeaders[5]])?.ToString()          ?? "";
                string csvPlanName =(row[ExpectedHeaders[0]])?.ToString();
                string csvPlanDisplayName = (row[ExpectedHeaders[1]])?.ToString();
                string csvSetName =      (row[ExpectedHeaders[2]])?.ToString();
                string csvPointName =    (row[ExpectedHeaders[3]])?.ToString();
                string pointDisplayName = (row[ExpectedHeaders[6]])?.ToString();
                // Order must match ValidationRules indices 0 to 6, since ValidateRow checks values
                // by position.
                string[] values = [csvPlanName, csvPlanDisplayName, csvSetName, csvPointName, refValue1, refValue2, pointDisplayName];

                // Rows flagged with REGISTER_FLAG are skipped and get no errorLog entry at all.
                if (!registDiv.Equals(REGISTER_FLAG))
                {
                    string message = "";
                    message += ValidateRow(values);
                    //重複チェックをテーブル取得分で行う
                    var plan = new { PlanName = csvPlanName, PlanDisplayName = csvPlanDisplayName };

                    // The duplicate message is added only when the point name already exists in
                    // the same plan and a stored point also matches both set and point name; the
                    // same point name under another set passes.
                    if (groupedData.ContainsKey(plan) && groupedData[plan].Contains(csvPointName))
                    {   
                        var course = testCourseList.FirstOrDefault(p => p.Name == csvPlanName && p.DisplayName == csvPlanDisplayName);
                        if (course != null)
                        {
                            var currentPoint = course.MeasurementPointList.FirstOrDefault(
                                p => p.Point.Set == csvSetName && p.Point.Point == csvPointName);
                            if (currentPoint != null)
                            {
                                // Stored reference values are formatted with no decimals, so a
                                // stored 12.0 gives "12" and differs from a CSV cell of "12.0".
                                if (currentPoint.Point.RefValue1.ToString("F0") != refValue1 || currentPoint.Point.RefValue2.ToString("F0") != refValue2)
                                {
                                    message += ExpectedHeaders[0] + ":" + Common.GetResource("WD_ERR_52") + "|";
                                }
                                else if(currentPoint.Point.DisplayName != pointDisplayName)
                                {
                                    message += ExpectedHeaders[0] + ":" + Common.GetResource("WD_ERR_52") + "|";
                                }
                                else
                                {
                                    message += ExpectedHeaders[0] + ":" + Common.GetResource("WD_ERR_52") + "|";
                                }
                            }

                        }
                    }

                    // Every checked row gets an entry, with Message left unset when it passed, so
                    // callers can pair results with records.
                    if (!string.IsNullOrEmpty(message))
                    {
                        errorLog.Add(new()
                        {
                            Record = record,
                            Message = message.TrimEnd('|')
                        });
                    }
                    else
                    {
                        errorLog.Add(new()
                        {
                            Record = record
                        });
                    }

                }
            }

            // True when no entry has a message, which includes empty input and input where every
            // row is flagged.
            return errorLog.All(log => string.IsNullOrEmpty(log.Message));
        }

        /// <summary>
        /// Returns true once the new measurement points are saved and their sync requested; the
        /// plans are saved later in OnDatabaseSynchronizeFinished, so the final outcome arrives
        /// through OnImportFinished.
        /// </summary>
        public (bool, string) ExecuteStore(IEnumerable<object> records)
        {
            bool result = false;
            string message = string.Empty;
            mIsAddMeasurementPoint = false;

            List<PlanExportRow> exportRows = [];
            List<TestCourse> planList = [];
            List<MeasurementPoint> addPointList = [];

            foreach (var record in records)
            {
                IDictionary<string, object> row = (IDictionary<string, object>)record;
                string registDiv = (row[ExpectedHeaders[ExpectedHeaders.Length - 1]])?.ToString() ?? "";

                if (!registDiv.Equals(REGISTER_FLAG))
                {
                    // Plan, set and point names pass through ReverseConvert, while display names
                    // are taken as they are; reference values go through UtilParse.TryParseFloat.
                    exportRows.Add(new PlanExportRow
                    {
                        PlanName = CsvSpecialCharacterConverter.ReverseConvert((row[ExpectedHeaders[0]]).ToString()),
                        PlanDisplayName = (row[ExpectedHeaders[1]]).ToString(),
                        SetName = CsvSpecialCharacterConverter.ReverseConvert((row[ExpectedHeaders[2]]).ToString()),
                        PointName = CsvSpecialCharacterConverter.ReverseConvert((row[ExpectedHeaders[3]]).ToString()),
                        RefValue1 = UtilParse.TryParseFloat((row[ExpectedHeaders[4]]).ToString() ?? ""),
                        RefValue2 = UtilParse.TryParseFloat((row[ExpectedHeaders[5]]).ToString() ?? ""),
                        PointDisplayName = (row[ExpectedHeaders[6]]).ToString() ?? "",
                    });
                }
            }

            // Rows are grouped by plan name only, and the display name of the first row in each
            // group is used for the whole plan.
            mAddPlanList = exportRows
            .GroupBy(row => row.PlanName)
            .Select(groupPlan =>
            {
                TestCourse testCourse = null;
                int i = 0;
                // プランマスタを編集する。

                planList = mTestCourseController.GetTestCourseListAll();
                // Reuses a stored, non-deleted plan with the same name and display name; the
                // imported points are appended to its existing point list.
                var existingPlan = planList.FirstOrDefault(p => 
                    p.Name == groupPlan.Key && 
                    p.DisplayName == groupPlan.First().PlanDisplayName &&
                    p.DeleteFlag == 0
                    );

                if (existingPlan != null)
                {
                    testCourse = existingPlan;
                }
                else
                {
                    // New plans belong to the importing user as both owner and measurer, with
                    // AdminFlag set.
                    testCourse = new TestCourse
                    {
                        Name = groupPlan.Key,
                        DisplayName = groupPlan.First().PlanDisplayName,
                        UserSeqNo = UserSeq,
                        AdminFlag = ADMIN_FLAG_ON,
                        MeasurerSeqNo = UserSeq,
                    };
                }

                foreach (var row in groupPlan)
                {
                    var point = new TestCoursePoint();

                    // Looks up a non-deleted point of this user by set and point name; a hit links
                    // the stored point, a miss creates a new one to be saved.
                    var where = SearchCondition.JoinWithAndCondition(new List<string>()
                    {
                        SearchCondition.Equal("user_seq", UserSeq),
                        SearchCondition.Equal("measure_set", row.SetName),
                        SearchCondition.Equal("measure_point", row.PointName),
                        SearchCondition.Equal("del_flg", 0)
                    });
                    var points = mMeasurementPointController.GetMeasurementPointList(null, where);
                    if (points.Count > 0)
                    {
                        point.RowId = points[0].RowID;
                        point.PointSeqNo = points[0].ServerID;
                        point.Point = points[0];
                        point.Index = i;
                    }
                    else
                    {
                        point.Point = new MeasurementPoint
                        {
                            Set = row.SetName,
                            Point = row.PointName,
                            RefValue1 = row.RefValue1,
                            RefValue2 = row.RefValue2,
                            DisplayName = row.PointDisplayName,
                            UserSeq = UserSeq,
                            Photo = NOT_SELECTED_POINT,
                        };
                        point.Index = i;
                        // Only points missing from the database are collected, both for saving and
                        // for the limit checks.
                        addPointList.Add(point.Point);
                    }

                    testCourse.MeasurementPointList.Add(point);
                }

                return testCourse;
            })
            .ToList();

            // 点検ポイントの登録上限チェック
            if (addPointList.Count() > 0)
            {
                // Limits are checked only when new points exist: at most 1000 points and 100 sets
                // per user, counting stored and new together.
                var setNamList = mMeasurementPointController.GetSetNameList(UserSeq);
                var pointList = mMeasurementPointController.GetMeasurementPointListAll(UserSeq);
                int addPoint = addPointList.Count;
                int addSet = 0;

                var existingRecordSet = addPointList.Select(x => x.Set).Distinct().ToList();

                // For example 990 stored points plus 15 new ones gives 1005, so nothing is saved
                // and the limit message is returned.
                if (addPoint + pointList.Count() > 1000)
                {
                    message = Common.GetResource("WD_ERR_46");
                    return (result, message);
                }
                // Counts only set names not yet stored; with 98 stored sets and new points in sets
                // A (new), A and B (stored), addSet is 1 and 99 passes.
                foreach (var setName in existingRecordSet.ToList())
                {
                    if (!setNamList.Contains(setName))
                    {
                        addSet ++;
                    }
                }

                if(addSet + setNamList.Count() > 100)
                {
                    message = Common.GetResource("WD_ERR_46");
                    return (result, message);
                }
            }

            // プランの登録上限チェック
            if (mAddPlanList.Where(r => r.RowId == 0).Select(r => r.Name).Distinct().Count() + 
                planList.Where(x => x.DeleteFlag == 0).GroupBy(x => x.Name).ToList().Count() 
                > 100)
            {
                // At most 100 plans. The count is distinct names of the new imported plans plus
                // distinct stored non-deleted plan names.
                message = Common.GetResource("WD_ERR_46");
                // planList holds the list loaded in the last grouping pass, or stays empty when no
                // row was importable; for example 97 stored names plus 4 new ones gives 101 and
                // rejects the import.
                return (result, message);
            }

            // 点検ポイントマスタ登録
            result = mMeasurementPointController.SaveMeasurementPoint(addPointList);

            // The sync request continues the import in OnDatabaseSynchronizeFinished; after a
            // failed save no sync starts and the error is only returned to the caller.
            if (result)
            {
                // サーバとの同期
                mMeasurementPointController.SynchronizeDBRequest();
            }
            else
            {
                Common.Log("検査ポイントマスタのDB更新に失敗しました");
                message = Common.GetResource("WD_ERR_18");
            }
            return (result, message);
        }

        #region protocol

        /// <summary>
        /// These three callbacks only log and do not raise OnImportFinished.
        /// </summary>
        public void OnCommunicationSuccess()
        {
            Common.Log("PlanImporter.OnCommunicationSuccess()");
        }

        public void OnCommunicationFailed()
        {
            Common.Log("PlanImporter.OnCommunicationFailed()");
        }

        public void OnDisconnected()
        {
            Common.Log("PlanImporter.OnDisconnected()");
        }

        /// <summary>
        /// Runs twice for a successful import: first after the point sync, to attach IDs and save
        /// plans, then after the plan sync, to report success. A failed sync in either phase ends
        /// the import with the WD_ERR_18 message.
        /// </summary>
        public void OnDatabaseSynchronizeFinished(bool result, String errorMessage)
        {
            if (!result)
            {
                Common.Log("同期に失敗しました: " + errorMessage);
                OnImportFinished?.Invoke(false, Common.GetResource("WD_ERR_18"));
                return;
            }

            if (!mIsAddMeasurementPoint)
            {
                // 検査ポイントの新規登録だった場合のみDBを検索し行IDをセット
                try
                {
                    // Both reused and newly saved points are looked up again, so each plan point
                    // gets the RowID and ServerID the database now holds.
                    foreach(TestCourse plan in mAddPlanList)
                    {
                        foreach(TestCoursePoint point in plan.MeasurementPointList)
                        {
                            MeasurementPoint measurementPoint = point.Point;
                            var where = SearchCondition.JoinWithAndCondition(new List<string>()
                            {
                                SearchCondition.Equal("user_seq", UserSeq),
                                SearchCondition.Equal("measure_set", measurementPoint.Set),
                                SearchCondition.Equal("measure_point", measurementPoint.Point),
                                SearchCondition.Equal("del_flg", 0)
                            });
                            var points = mMeasurementPointController.GetMeasurementPointList(null, where);
                            if (points.Count > 0)
                            {
                                measurementPoint.RowID = points[0].RowID;
                                measurementPoint.ServerID = points[0].ServerID;
                                point.PointSeqNo = points[0].ServerID;
                                point.PointRowId = points[0].RowID;
                            }
                        }
                    }
                    // Set before the plans are saved so that the next sync callback takes the
                    // success branch.
                    mIsAddMeasurementPoint = true;

                    var message = mTestCourseController.updateTestCourseList(mAddPlanList);

                    if(string.IsNullOrEmpty(message))
                    {
                        // The controller may have been replaced in ValidateRows without a
                        // Delegate, so it is reassigned before the sync whose callback completes
                        // the import.
                        mTestCourseController.Delegate = this;
                        mTestCourseController.SynchronizeDBRequest();
                    }
                    else
                    {
                        Common.Log("PLANのDB更新に失敗しました: " + message);
                        OnImportFinished?.Invoke(false, message);
                    }
                }
                catch (Exception e)
                {
                    // An exception while building or saving plans still raises OnImportFinished,
                    // with a generic error message.
                    Common.Log("PLANの更新データ生成に失敗しました: " + e.ToString());
                    OnImportFinished?.Invoke(false, Common.GetResource("WD_ERR_18"));
                }
            }
            else
            {
                OnImportFinished?.Invoke(true, "");
            }   
        }
        #endregion

        /// <summary>
        /// Rules are stored by column index: plan, set and point names use BaseValidationRule with
        /// 18, display names use AlphanumericValidationRule with 12, and both reference values use
        /// NumericValidationRule with 0 and 999999.
        /// </summary>
        protected override void ConfigureValidationRules()
        {
            ValidationRules[0] = new BaseValidationRule(0, ExpectedHeaders[0], true, true, 18); 
            ValidationRules[1] = new AlphanumericValidationRule(1, ExpectedHeaders[1], true, true, 12);        
            ValidationRules[2] = new BaseValidationRule(2, ExpectedHeaders[2], true, true, 18); 
            ValidationRules[3] = new BaseValidationRule(3, ExpectedHeaders[3], true, true, 18); 
            ValidationRules[4] = new NumericValidationRule(4, ExpectedHeaders[4], true, 0, 999999);             
            ValidationRules[5] = new NumericValidationRule(5, ExpectedHeaders[5], true, 0, 999999);         
            ValidationRules[6] = new AlphanumericValidationRule(6, ExpectedHeaders[6], true, true, 12);
        }
    }

    /// <summary>
    /// Exports every measurement point of UserSeq, so UserSeq must be set before
    /// FetchDataForCsvAsync is called.
    /// </summary>
    public class PointExporter : IDataExporter
    {
        private MeasurementPointController mController;
        private int mUserSeq;
        public int UserSeq
        {
            get => mUserSeq;
            set => mUserSeq = value;
        }

        /// <summary>
        /// Exposes PointMapping as the mapping type for the exported rows.
        /// </summary>
        public Type MappingType => typeof(PointMapping);


        public PointExporter() {}

        /// <summary>
        /// Runs on the thread pool with a fresh controller, querying each set name in turn, so
        /// points come out grouped in the order GetSetNameList returns; a user with no sets gets an
        /// empty list.
        /// </summary>
        public Task<IEnumerable<object>> FetchDataForCsvAsync()
        {
            return Task.Run<IEnumerable<object>>(() =>
            {
                mController = new MeasurementPointController();
                var setNamList = mController.GetSetNameList(mUserSeq);
                // 点検ポイントマスタ
                List<MeasurementPoint> allPointList = [];
                foreach (string setName in setNamList)
                {
                    var pointList = mController.GetMeasurePointList(mUserSeq, setName, null);
                    allPointList.AddRange(pointList);
                }

                return allPointList;
            });
        }
    }
}

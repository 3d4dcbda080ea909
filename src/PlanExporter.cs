/*
 * Supplies plan data for CSV export. FetchDataForCsvAsync flattens every test course into one
 * PlanExportRow per measurement point, and MappingType names the class map the export routine
 * registers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace LumitesterSC
{
    public class PlanExporter : IDataExporter
    {
        // フィールド
        private TestCourseController mController;

        private int mUserSeq;  // 実際は未使用。　IDataExporter使用時必要

        public int UserSeq { get => mUserSeq; set => mUserSeq = value; }

        public Type MappingType => typeof(PlanMapping);

        // メソッド
        public Task<IEnumerable<object>> FetchDataForCsvAsync()
        {
            // Runs on a thread-pool thread through Task.Run and creates a fresh
            // TestCourseController on each call.
            return Task.Run<IEnumerable<object>>(() =>
            {
                mController = new TestCourseController();

                var records = new List<PlanExportRow>();

                // A course with a null or empty point list adds no rows, so it does not appear in
                // the file at all.
                foreach (TestCourse course in mController.GetTestCourseListAll())
                {
                    // 測定点の反復処理を追加
                    if (course.MeasurementPointList != null)
                    {
                        foreach (TestCoursePoint point in course.MeasurementPointList)
                        {
                            // The course name fields repeat on each of that course's rows; Target
                            // is never set here and stays null.
                            records.Add(new PlanExportRow
                            {
                                PlanName = course.Name,
                                PlanDisplayName = course.DisplayName,
                                SetName = point.Point.Set,
                                PointName = point.Point.Point,
                                RefValue1 = point.Point.RefValue1,
                                RefValue2 = point.Point.RefValue2,
                                PointDisplayName = point.Point.DisplayName,

                            });
                        }
                    }
                }

                return records;
            });
        }
    }

    /// <summary>
    /// One exported CSV line; which columns are written is decided by the registered class map.
    /// </summary>
    public class PlanExportRow
    {
        public string PlanName { get; set; }
        public string PlanDisplayName { get; set; }
        public string SetName { get; set; }
        public string PointName { get; set; }
        public float RefValue1 { get; set; }
        public float RefValue2 { get; set; }

        public string PointDisplayName { get; set; }
        public string Target  { get; set; }
    }
}

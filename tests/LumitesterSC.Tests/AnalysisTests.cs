/*
 * Checks the analysis screens by storing measurement rows for a freshly logged-in local user, then
 * running the same controller calls the screens make and comparing row values, result rates, chart
 * labels and exported CSV cells. Save fills the text fields left unset before storing a row.
 * Search turns a condition into a query and then applies the tag filter to the returned list.
 * ExportAndRead writes records through ProgramSteps.WriteCsvAsync and parses the file back. Each
 * test logs in under its own user number, and the asserted counts assume a search returns only
 * that user's rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using Xunit;

namespace LumitesterSC.Tests
{
    /// <summary>
    /// The analysis screens' counts, rates and row chart under a search condition, and the
    /// measurement-point and measurement-data CSV exports.
    /// </summary>
    [Collection("Program")]
    public class AnalysisTests
    {
        /// <summary>
        /// Resource text passed as the "all" choice to the set, point and point-list lookups below.
        /// </summary>
        private static readonly string ALL = Common.GetResource("WD_NM_14");

        /// <summary>
        /// Sets the owner and replaces null Set, Point, Measurer, SerialNo and Biko with "", so a
        /// test can build a row from only the fields it cares about; the row must store (non-null
        /// result) and is returned so its fields can be reused.
        /// </summary>
        private static MeasurementData Save(int userSeq, MeasurementData data)
        {
            data.UserSeq = userSeq;
            data.Set = data.Set ?? "";
            data.Point = data.Point ?? "";
            data.Measurer = data.Measurer ?? "";
            data.SerialNo = data.SerialNo ?? "";
            data.Biko = data.Biko ?? "";
            Assert.NotNull(new MeasurementDataDatabaseManager().AddMeasurementData(data));
            return data;
        }

        /// <summary>
        /// The rows AnalysisGraphPage and AnalysisAllDataPage show for a condition.
        /// </summary>
        private static List<MeasurementData> Search(AnalysisController controller, AnalysisSearchCondition condition)
        {
            // Two stages: CreateAnalysisSearchCondition turns the condition into the query the
            // database search takes, and the tag fields are applied afterwards in memory by
            // GetMeasurementDataByTagCondition on that list.
            List<MeasurementData> rows = controller.GetMeasurementData(controller.CreateAnalysisSearchCondition(condition), false);
            return controller.GetMeasurementDataByTagCondition(rows, condition);
        }

        /// <summary>
        /// CsvFileProcessor.ExecuteExportAsync from the step after its save dialog; returns the
        /// file's rows.
        /// </summary>
        private static async Task<List<string[]>> ExportAndRead(IEnumerable<object> records, Type mappingType)
        {
            // A new Guid name per call keeps exports from different tests in the shared data
            // folder apart.
            string filePath = Path.Combine(TestEnvironment.DataFolder, Guid.NewGuid().ToString("N") + ".csv");
            await ProgramSteps.WriteCsvAsync(filePath, records, mappingType);

            var rows = new List<string[]>();
            // The parser also returns the header line, so rows[0] is the header and data rows
            // start at index 1.
            using (var parser = new CsvParser(new StreamReader(filePath, new UTF8Encoding(true)), CultureInfo.InvariantCulture))
            {
                while (parser.Read())
                {
                    rows.Add(parser.Record);
                }
            }
            return rows;
        }

        [Fact]
        public void GraphCountsRatesAndRowChartOfTheNewestDay()
        {
            const int seq = 7411;
            ProgramSteps.LogInLocalUser(seq, "analyst");
            // Newest day: 3 pass, 1 caution, 2 fail; A is the newest reading.
            Save(seq, new MeasurementData { Point = "B", Value = 100, Result = "0", MeasureDate = "2025-06-10 10:00:00.000" });
            Save(seq, new MeasurementData { Point = "C", Value = 200, Result = "0", MeasureDate = "2025-06-10 10:05:00.000" });
            Save(seq, new MeasurementData { Point = "B", Value = 300, Result = "0", MeasureDate = "2025-06-10 10:10:00.000" });
            Save(seq, new MeasurementData { Point = "C", Value = 400, Result = "2", MeasureDate = "2025-06-10 10:15:00.000" });
            Save(seq, new MeasurementData { Point = "B", Value = 500, Result = "1", MeasureDate = "2025-06-10 10:20:00.000" });
            Save(seq, new MeasurementData { Point = "A", Value = 600, Result = "1", MeasureDate = "2025-06-10 10:25:00.000" });
            // Deleted, and an older day: both outside the initial condition.
            Save(seq, new MeasurementData { Point = "A", Value = 700, Result = "1", MeasureDate = "2025-06-10 10:30:00.000", DeleteFlg = 1 });
            // A different point on an earlier day, so it is also absent from the chart labels.
            Save(seq, new MeasurementData { Point = "D", Value = 800, Result = "1", MeasureDate = "2025-06-07 10:00:00.000" });

            var controller = new AnalysisController();
            List<MeasurementData> rows = Search(controller, controller.SetInitialiDisplayCondition());

            // Newest first: the deleted 700 and the older day's 800 are left out, and the six live
            // rows come back in descending MeasureDate order.
            Assert.Equal(new float[] { 600, 500, 400, 300, 200, 100 }, rows.Select(d => d.Value));
            // Worked numbers: the six rows hold three "0", one "2" and two "1" results, so index 0
            // is 3/6 = 0.5, index 1 is 1/6 and index 2 is 2/6, matching the pass, caution, fail
            // order of the comment above.
            List<double> rates = controller.GetResultRate(rows);
            Assert.Equal(0.5, rates[0], 10);
            Assert.Equal(1.0 / 6, rates[1], 10);
            Assert.Equal(2.0 / 6, rates[2], 10);
            // One bar per point, bottom to top from the oldest-first point to the newest.
            Assert.Equal(new[] { "C", "B", "A" }, RowChartMaker.GetDisplayLabelCollection(rows));
            // The second bound, 3, matches the three distinct point labels although B and C each
            // have several rows.
            Assert.Equal(new double[] { 0, 3 }, RowChartMaker.GetScrollArea(rows));
        }

        /// <summary>
        /// Points Kitchen/Knife, Kitchen/Board, Toilet/Seat and five readings on one day, one of
        /// them deleted and one without a point.
        /// </summary>
        private static void SaveConditionData(int seq)
        {
            // Points are stored first so each reading can carry its point's RowID; the set and
            // point lists the condition takes are built from these points.
            var pointManager = new MeasurementPointDatabaseManager();
            MeasurementPoint knife = pointManager.AddMeasurementPoint(new MeasurementPoint { UserSeq = seq, Set = "Kitchen", Point = "Knife" });
            MeasurementPoint board = pointManager.AddMeasurementPoint(new MeasurementPoint { UserSeq = seq, Set = "Kitchen", Point = "Board" });
            MeasurementPoint seat = pointManager.AddMeasurementPoint(new MeasurementPoint { UserSeq = seq, Set = "Toilet", Point = "Seat" });
            Save(seq, new MeasurementData { Set = "Kitchen", Point = "Knife", PointRowID = knife.RowID, Value = 100, Result = "0", Measurer = "Alice", SerialNo = "S1", MeasureDate = "2025-07-01 09:00:00.000" });
            Save(seq, new MeasurementData { Set = "Kitchen", Point = "Board", PointRowID = board.RowID, Value = 250, Result = "2", SerialNo = "S2", StateFlag2 = 8, MeasureDate = "2025-07-01 09:10:00.000" });
            Save(seq, new MeasurementData { Set = "Toilet", Point = "Seat", PointRowID = seat.RowID, Value = 400, Result = "1", SerialNo = "S1", MeasureDate = "2025-07-01 09:20:00.000" });
            Save(seq, new MeasurementData { Set = "Kitchen", Point = "Knife", PointRowID = knife.RowID, Value = 300, Result = "1", Measurer = "Alice", SerialNo = "S2", DeleteFlg = 1, MeasureDate = "2025-07-01 09:30:00.000" });
            Save(seq, new MeasurementData { Value = 50, Result = "0", Measurer = "Bob", SerialNo = "S1", MeasureDate = "2025-07-01 09:40:00.000" });
        }

        [Fact]
        public void EachConditionFieldNarrowsTheRows()
        {
            const int seq = 7412;
            ProgramSteps.LogInLocalUser(seq, "narrower");
            SaveConditionData(seq);
            var controller = new AnalysisController();
            // Each call starts from a fresh initial condition, applies one edit and sorts the
            // values, so the asserts don't depend on row order or on an earlier edit.
            Func<Action<AnalysisSearchCondition>, float[]> values = edit =>
            {
                AnalysisSearchCondition condition = controller.SetInitialiDisplayCondition();
                edit(condition);
                return Search(controller, condition).Select(d => d.Value).OrderBy(v => v).ToArray();
            };

            // Unedited: the deleted 300 is dropped, and the row with no set or point (50) still
            // shows.
            Assert.Equal(new float[] { 50, 100, 250, 400 }, values(c => { }));
            // Set and point, with the lists the condition window takes from the controller.
            Dictionary<string, List<MeasurementPoint>> sets = controller.GetSetNameListForSearchItems(seq, ALL);
            // Kitchen keeps Knife 100 and Board 250; Alice's Kitchen 300 stays out because it is
            // deleted.
            Assert.Equal(new float[] { 100, 250 }, values(c => { c.MeasureSet = "Kitchen"; c.SetNameMeasurementPointList = sets["Kitchen"]; }));
            // An empty set name selects the rows stored without a set, here only 50.
            Assert.Equal(new float[] { 50 }, values(c => c.MeasureSet = ""));
            // The point list for one set, keyed by point name, feeds the point-name dictionary in
            // the next condition.
            Dictionary<string, List<MeasurementPoint>> points = controller.GetPointNameListForSearchItems(seq, "Kitchen", ALL);
            Assert.Equal(new float[] { 100 }, values(c =>
            {
                c.MeasureSet = "Kitchen";
                c.MeasurePointNameList = new List<string> { "Knife" };
                c.DictionaryKeyPointNameValueMeasurementPointList = new Dictionary<string, List<MeasurementPoint>> { { "Knife", points["Knife"] } };
            }));
            // Both value bounds are inclusive.
            Assert.Equal(new float[] { 100, 250 }, values(c => { c.ResultValueMin = "100"; c.ResultValueMax = "300"; }));
            // Rows with result "2" (250) and "1" (400) remain; the "0" rows 50 and 100 drop out.
            Assert.Equal(new float[] { 250, 400 }, values(c => { c.CautionChecked = true; c.FailChecked = true; }));
            // Showing deleted rows adds 300 back to the four live ones.
            Assert.Equal(new float[] { 50, 100, 250, 300, 400 }, values(c => c.TrashChecked = true));
            // WD_NM_56 keeps only 250, the one row stored with StateFlag2 8; WD_h3_2_08 keeps the
            // rows whose StateFlag2 is 0.
            Assert.Equal(new float[] { 250 }, values(c => c.ReMeasure = Common.GetResource("WD_NM_56")));
            Assert.Equal(new float[] { 50, 100, 400 }, values(c => c.ReMeasure = Common.GetResource("WD_h3_2_08")));
            // Alice's other reading, 300, is deleted, so only 100 is left.
            Assert.Equal(new float[] { 100 }, values(c => c.Measurer = "Alice"));
            // An empty measurer matches the rows stored without one, 250 and 400; Bob's 50 is
            // excluded.
            Assert.Equal(new float[] { 250, 400 }, values(c => c.Measurer = ""));
            // S1 rows are 50, 100 and 400; the deleted S2 row 300 would not show anyway.
            Assert.Equal(new float[] { 50, 100, 400 }, values(c => c.SerialNo = "S1"));
            // The serial number still applies when the empty measurer is chosen.
            Assert.Equal(new float[] { 400 }, values(c => { c.Measurer = ""; c.SerialNo = "S1"; }));
        }

        [Fact]
        public void TagConditionKeepsAllOrAnyOfTheTagsAndDropsExcludedOnes()
        {
            const int seq = 7413;
            ProgramSteps.LogInLocalUser(seq, "tagger");
            // Tags are kept in SubInformation as "#"-prefixed names run together; the last row has
            // none.
            Save(seq, new MeasurementData { Point = "P", Value = 1, Result = "0", SubInformation = "#red#blue", MeasureDate = "2025-07-02 09:00:00.000" });
            Save(seq, new MeasurementData { Point = "P", Value = 2, Result = "0", SubInformation = "#red", MeasureDate = "2025-07-02 09:10:00.000" });
            Save(seq, new MeasurementData { Point = "P", Value = 3, Result = "0", SubInformation = "#green", MeasureDate = "2025-07-02 09:20:00.000" });
            Save(seq, new MeasurementData { Point = "P", Value = 4, Result = "0", SubInformation = "", MeasureDate = "2025-07-02 09:30:00.000" });
            var controller = new AnalysisController();
            Func<Action<AnalysisSearchCondition>, float[]> values = edit =>
            {
                AnalysisSearchCondition condition = controller.SetInitialiDisplayCondition();
                edit(condition);
                return Search(controller, condition).Select(d => d.Value).OrderBy(v => v).ToArray();
            };

            // By default every listed tag must be present, and only the first row carries both red
            // and blue.
            Assert.Equal(new float[] { 1 }, values(c => c.TagNameList = new List<string> { "#red", "#blue" }));
            // With any-of, a row needs just one listed tag, so the red-only row 2 joins row 1.
            Assert.Equal(new float[] { 1, 2 }, values(c =>
            {
                c.TagNameList = new List<string> { "#red", "#blue" };
                c.ContainsSelectedAllTagsChecked = false;
                c.ContainsAnyOfTheSelectedTagsChecked = true;
            }));
            // Excluding blue drops row 1 only; with no tag list set, the rows with green or no tag
            // stay.
            Assert.Equal(new float[] { 2, 3, 4 }, values(c => c.ExcludedTagNameList = new List<string> { "#blue" }));
        }

        [Fact]
        public void GroupAnalysisRatesEachMembersRowsInThePeriod()
        {
            const int seq = 7447, memberSeq = 7448;
            // The leader's group is stored under the leader's login sequence, and GetGroupUsers
            // lists both entries below.
            ProgramSteps.LogInLocalUser(seq, "leader");
            var groupManager = new GroupUserDatabaseManager();
            groupManager.AddGroupUser(new GroupUser { LoginUserSeq = seq, UserSeq = seq, AuthorityKbn = 1, UserName = "leader" });
            groupManager.AddGroupUser(new GroupUser { LoginUserSeq = seq, UserSeq = memberSeq, AuthorityKbn = 0, UserName = "member" });
            Save(seq, new MeasurementData { Point = "P", Result = "0", MeasureDate = "2025-09-01 09:00:00.000" });
            // Four live member rows on 1 September with results 0, 2, 1, 1.
            foreach (string result in new[] { "0", "2", "1", "1" })
            {
                Save(memberSeq, new MeasurementData { Point = "P", Result = result, MeasureDate = "2025-09-01 10:00:00.000" });
            }
            // A deleted row and a row two days later, both of which must stay out of the member's
            // rates.
            Save(memberSeq, new MeasurementData { Point = "P", Result = "1", DeleteFlg = 1, MeasureDate = "2025-09-01 11:00:00.000" });
            Save(memberSeq, new MeasurementData { Point = "P", Result = "0", MeasureDate = "2025-09-03 10:00:00.000" });

            // What GroupAnalysisPage does for each member over one day.
            var groupController = new GroupAnalysisController();
            // Start and end are both midnight of 1 September, yet the 10:00 rows are counted below
            // while the 3 September row is not, so the period covers that whole day.
            var condition = new AnalysisSearchCondition { StartMeasureDate = "2025-09-01 00:00:00", EndMeasureDate = "2025-09-01 00:00:00" };
            var rates = new Dictionary<string, List<double>>();
            // One condition object is reused; its user fields are overwritten for each member
            // before the where clause is built.
            foreach (GroupUser user in groupController.GetGroupUsers())
            {
                condition.GroupUserUserSeq = user.UserSeq;
                condition.GroupUserUserID = user.UserName;
                string where = new AnalysisController().CreateGroupAnalysisSearchCondition(condition);
                rates.Add(user.UserName, groupController.GetResultRate(groupController.GetGroupUserData(where)));
            }

            // Pass and fail carry the +0.005 rounding offset; caution takes the rest.
            Assert.Equal(new[] { 0.255, 0.24, 0.505 }, rates["member"].Select(r => Math.Round(r, 10)));
            // Worked numbers: the member gives 1/4 + 0.005 = 0.255 pass, 2/4 + 0.005 = 0.505 fail
            // and 1 − 0.255 − 0.505 = 0.24 caution; the leader's single pass row gives 1.005, with
            // fail and caution left at 0.
            Assert.Equal(new[] { 1.005, 0, 0 }, rates["leader"].Select(r => Math.Round(r, 10)));
        }

        [Fact]
        public async Task PointCsvHoldsTheShownPointsUnderTheirHeaders()
        {
            const int seq = 7436;
            ProgramSteps.LogInLocalUser(seq, "pointer");
            var pointManager = new MeasurementPointDatabaseManager();
            // The comma in this point name is what the escaping assert below checks.
            MeasurementPoint knife = pointManager.AddMeasurementPoint(new MeasurementPoint { UserSeq = seq, Set = "Kitchen", Point = "Knife, large", RefValue1 = 200, RefValue2 = 400 });
            pointManager.AddMeasurementPoint(new MeasurementPoint { UserSeq = seq, Set = "Toilet", Point = "Seat", RefValue1 = 150, RefValue2 = 450 });
            // A deleted point, which the measurement page list leaves out.
            pointManager.AddMeasurementPoint(new MeasurementPoint { UserSeq = seq, Set = "Toilet", Point = "Gone", Deleteflag = 1 });
            Save(seq, new MeasurementData { Set = "Kitchen", Point = knife.Point, PointRowID = knife.RowID, Value = 321, Result = "0", MeasureDate = "2025-07-03 09:00:00.000" });

            // What the measurement page shows for all sets and all results.
            List<MeasurementPoint> shown = new MeasurementPointController().GetPointListForMeasurementTop(seq, "", ALL);
            List<string[]> rows = await ExportAndRead(shown, typeof(MeasurementPointMapping));

            Assert.Equal(new[] { "WD_NM_10", "WD_NM_11", "WD_NM_12", "WD_NM_13" }.Select(k => Common.GetResource(k)), rows[0]);
            // Header plus the two live points; the deleted Gone point is absent.
            Assert.Equal(3, rows.Count);
            // A comma in a name is escaped for the import, not quoted.
            Assert.Contains(new[] { "Kitchen", "Knife%2C large", "200", "400" }, rows);
            Assert.Contains(new[] { "Toilet", "Seat", "150", "450" }, rows);
        }

        [Fact]
        public async Task DataCsvHoldsTheConditionRowsWithTheirTexts()
        {
            const int seq = 7445;
            ProgramSteps.LogInLocalUser(seq, "exporter");
            Save(seq, new MeasurementData { Set = "Toilet", Point = "Seat", Value = 50, Result = "0", StateFlag2 = 0x01, MeasureDate = "2025-08-01 09:00:00.000" });
            Save(seq, new MeasurementData
            {
                Set = "Kitchen", Point = "Knife, large", RefValue1 = 200, RefValue2 = 400, Value = 1234, Result = "1",
                StateFlg = 0x84, StateFlag2 = 0x0C, StepNo = 3, CourseName = "Morning", Measurer = "Alice", Biko = "note #1",
                MeasureDate = "2025-08-01 09:30:00.000"
            });
            Save(seq, new MeasurementData { Set = "Toilet", Point = "Seat", Value = 70, Result = "0", DeleteFlg = 1, MeasureDate = "2025-08-01 09:40:00.000" });

            // AnalysisAllDataPage's list under its initial condition, as its CSV button exports it.
            var controller = new AnalysisController();
            // Newest first, so rows[1] is the 09:30 reading and rows[2] the 09:00 one; the deleted
            // 09:40 row is left out.
            List<MeasurementData> shown = Search(controller, controller.SetInitialiDisplayCondition());
            List<string[]> rows = await ExportAndRead(shown, typeof(MeasurementDataMapping));

            // MeasureDate is stored as UTC text, and the export shows it in local time, so
            // expected dates are converted the same way on the machine running the test.
            Func<string, string> local = utc => DateTime.SpecifyKind(DateTime.Parse(utc, CultureInfo.InvariantCulture), DateTimeKind.Utc)
                .ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Func<string, string> text = key => Common.GetResource(key);
            string[] header = { "WD_NM_11", "WD_NM_10", "WD_NM_12", "WD_NM_13", "WD_NM_16", "WD_NM_15", "WD_NM_36", "WD_NM_34", "WD_NM_35",
                "WD_NM_17", "WD_NM_55", "WD_NM_56", "WD_h7_07", "WD_h7_08", "WD_NM_43", "WD_NM_07", "WD_NM_29" };
            // Header plus the two live rows.
            Assert.Equal(3, rows.Count);
            Assert.Equal(header.Select(text), rows[0]);
            // Point comes before set here, the reverse of the point CSV; both the comma and the
            // '#' are escaped ("note #1" becomes "note %231"), and the user-name column holds the
            // logged-in user.
            Assert.Equal(new[] { "Knife%2C large", "Kitchen", "200", "400", "1234", text("WD_NM_19"), text("WD_NM_33"), text("WD_NM_30"), "",
                local("2025-08-01 09:30:00"), text("WD_h7_05"), text("WD_NM_56"), "3", "Morning", "Alice", "exporter", "note %231" }, rows[1]);
            // With zero flags and no course, step, measurer or note, those cells stay empty, while
            // unset reference values export as 0.
            Assert.Equal(new[] { "Seat", "Toilet", "0", "0", "50", text("WD_NM_18"), "", "", "",
                local("2025-08-01 09:00:00"), text("WD_h7_04"), "", "", "", "", "exporter", "" }, rows[2]);
        }
    }
}

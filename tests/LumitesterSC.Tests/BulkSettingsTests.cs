/*
 * Round-trips bulk settings through CSV between local users and checks what the import stores or
 * refuses. A source user's records are fetched by the category's exporter and written with its
 * class map. A second user then logs in, and the file goes to CsvFileProcessor with a freshly
 * built importer; controllers read back what was stored. Hand-written files from WriteCsv cover
 * header, rule, duplicate and limit cases, and ReadErrorLogs reads the per-row error log the
 * import leaves beside a refused file. Every view model must be built after the login it depends
 * on, because it takes its user from the stored login.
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
    /// Bulk settings: points, testers, plans and tags exported to CSV by one user and imported by
    /// another, and the files the import refuses.
    /// </summary>
    /// <remarks>
    /// The users are local ones without a cloud account: the sync that follows each store fails,
    /// so the import ends with WD_ERR_18 after the rows are stored, and a plan import stops after
    /// its points (the plans are stored only once the point sync has succeeded).
    /// </remarks>
    [Collection("Program")]
    public class BulkSettingsTests
    {
        /// <summary>
        /// SOURCE_USER and TARGET_USER are shared by several tests. FULL_USER, REPEAT_USER and
        /// PLAN_LIMIT_USER are each used by one test only, so the counts those tests check start
        /// from that test's own rows.
        /// </summary>
        private const int SOURCE_USER = 811;
        private const int TARGET_USER = 812;
        private const int FULL_USER = 813;
        private const int REPEAT_USER = 814;
        private const int PLAN_LIMIT_USER = 815;

        private static void LogInLocalUser(int userSeq)
        {
            // The second argument, "owner" plus the number, later shows up as a tester name: the
            // tester test expects "owner811" among the imported names.
            ProgramSteps.LogInLocalUser(userSeq, "owner" + userSeq);
        }

        /// <summary>
        /// The view model as BulkSettingsPage sets it up: the login user on load, then a segment.
        /// </summary>
        private static VMBlukSettings SelectCategory(TargetCategory category)
        {
            var viewModel = new VMBlukSettings();
            // Read from the stored login, so LogInLocalUser must run before this helper or the
            // exporter and importer act for the previous user.
            viewModel.UserSeq = AppPreferences.GetLoginUserSeq();
            // CurrentExporter and CurrentImporter are read only after the category is set.
            viewModel.SelectedCategory = category;
            return viewModel;
        }

        /// <summary>
        /// ExecuteExportProcessAsync fetches the records; past its save dialog ExecuteExportAsync
        /// writes them to the chosen path as done here.
        /// </summary>
        private static async Task<string> ExportAsync(TargetCategory category, string folderName)
        {
            VMBlukSettings viewModel = SelectCategory(category);
            IEnumerable<object> records = await viewModel.CurrentExporter.FetchDataForCsvAsync();
            // The current local time string fills the placeholder in the exporter's default name,
            // and ".csv" is appended.
            string filePath = Path.Combine(Folder(folderName), string.Format(viewModel.DefaultExportFileName, UtilDate.GetGregorianLocalNowString(UtilDate.FORMAT_YYYYMMDDHHMMSS_WITHOUT_HYPHEN)) + ".csv");
            // Writes with the exporter's mapping type, so the header text and column order are
            // those the importer will check.
            await ProgramSteps.WriteCsvAsync(filePath, records, viewModel.CurrentExporter.MappingType);
            return filePath;
        }

        private static Task<(bool, string)> ImportAsync(TargetCategory category, string filePath)
        {
            // A new view model per call takes the importer of whoever is logged in at that moment.
            return CsvFileProcessor.ExecuteImportProcess(filePath, SelectCategory(category).CurrentImporter);
        }

        private static string Folder(string name)
        {
            // Each test writes under its own "bulk-" subfolder; CreateDirectory does nothing when
            // the folder already exists.
            string folder = Path.Combine(TestEnvironment.DataFolder, "bulk-" + name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Exported testers and plans carry 1 in the register column (already registered), and the
        /// import skips such rows: the user empties the column to register them elsewhere.
        /// </summary>
        private static void ClearRegisterColumn(string filePath)
        {
            // Relies on CRLF row endings: a row ending in ",1" followed by CRLF becomes one ending
            // in "," with an empty last field. A 1 anywhere else is left alone. The file is
            // rewritten as UTF-8 with a BOM.
            File.WriteAllText(filePath, File.ReadAllText(filePath).Replace(",1\r\n", ",\r\n"), new UTF8Encoding(true));
        }

        private static string WriteCsv(string folderName, params string[][] rows)
        {
            string filePath = Path.Combine(Folder(folderName), "input.csv");
            // false overwrites any earlier input.csv in the folder; the BOM encoding matches the
            // exported files.
            using (var writer = new StreamWriter(filePath, false, new UTF8Encoding(true)))
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                // Each inner array is one record, and the header row is passed like any other.
                // CsvWriter quotes a field when it needs to, for example one holding a comma.
                foreach (string[] row in rows)
                {
                    foreach (string field in row)
                    {
                        csv.WriteField(field);
                    }
                    csv.NextRecord();
                }
            }
            return filePath;
        }

        /// <summary>
        /// The rows of the error logs written beside the imported file ("folder\import_errorLog_…",
        /// which off Windows names an entry beside the folder).
        /// </summary>
        private static List<string[]> ReadErrorLogs(string folder)
        {
            string prefix = folder + @"\import_errorLog_";
            var rows = new List<string[]>();
            // On Windows, GetDirectoryName(prefix) is the folder itself; elsewhere it is the
            // folder's parent. In both cases the StartsWith test on the full path keeps only this
            // folder's logs. Rows from several logs would be concatenated in GetFiles order.
            foreach (string log in Directory.GetFiles(Path.GetDirectoryName(prefix)).Where(f => f.StartsWith(prefix)))
            {
                // The log's header row is read as an ordinary record, so index 0 is the header and
                // index 1 is the first data row.
                using (var parser = new CsvParser(new StreamReader(log, Encoding.UTF8), CultureInfo.InvariantCulture))
                {
                    while (parser.Read())
                    {
                        rows.Add(parser.Record);
                    }
                }
            }
            return rows;
        }

        private static string RuleError(string headerKey, string messageKey)
        {
            // A single rule error reads "column:message", for example the WD_NM_10 text, a colon,
            // then the WD_ERR_50 text.
            return Common.GetResource(headerKey) + ":" + Common.GetResource(messageKey);
        }

        [Fact]
        public async Task PointsOfOneUserAreImportedByAnother()
        {
            LogInLocalUser(SOURCE_USER);
            // The comma in the point name checks that quoting survives export and import.
            new MeasurementPointDatabaseManager().AddMeasurementPoint(new MeasurementPoint { UserSeq = SOURCE_USER, Set = "Kitchen", Point = "Knife, big", RefValue1 = 200, RefValue2 = 400, DisplayName = "Knife" });
            string file = await ExportAsync(TargetCategory.Point, "points");

            LogInLocalUser(TARGET_USER);
            // The result is not checked here; only the stored rows are.
            await ImportAsync(TargetCategory.Point, file);

            // The same set and name now exist under the target user, with the reference values
            // read back as floats.
            MeasurementPoint point = Assert.Single(new MeasurementPointController().GetMeasurePointList(TARGET_USER, "Kitchen", "Knife, big"));
            Assert.Equal((200f, 400f, "Knife"), (point.RefValue1, point.RefValue2, point.DisplayName));

            // Imported again, a point numbered by the server keeps its number and so its plan.
            point.ServerID = 5001;
            new MeasurementPointDatabaseManager().UpdateMeasurementPoint(point);
            var plan = new TestCourse { Name = "Knives", DisplayName = "Knives", UserSeqNo = TARGET_USER, AdminFlag = 1, MeasurerSeqNo = TARGET_USER };
            // PointSeqNo set to the server number is what ties the plan to this point.
            plan.MeasurementPointList.Add(new TestCoursePoint { Point = point, PointSeqNo = point.ServerID, PointRowId = point.RowID });
            // An empty string means the plan list was stored without error.
            Assert.Equal("", new TestCourseController().updateTestCourseList(new List<TestCourse> { plan }));
            await ImportAsync(TargetCategory.Point, file);
            // Single shows the second import did not add a duplicate point, and 5001 shows it kept
            // the server number.
            Assert.Equal(5001, new MeasurementPointController().GetMeasurePointList(TARGET_USER, "Kitchen", "Knife, big").Single().ServerID);
            Assert.Single(new TestCourseController().GetTestCourseListAll().Single(c => c.Name == "Knives").MeasurementPointList);
        }

        [Fact]
        public async Task TestersOfOneUserAreImportedByAnother()
        {
            LogInLocalUser(SOURCE_USER);
            new MeasurerDatabaseManager().AddMeasurer(new Measurer { UserSeq = SOURCE_USER, MeasurerName = "Alice" });
            string file = await ExportAsync(TargetCategory.Tester, "testers");
            // Without this, the exported row is skipped as already registered and no tester is
            // imported.
            ClearRegisterColumn(file);

            LogInLocalUser(TARGET_USER);
            await ImportAsync(TargetCategory.Tester, file);

            List<string> names = new MeasurerController().GetMeasurer().Select(m => m.MeasurerName).ToList();
            Assert.Contains("Alice", names);
            // The source user's own owner tester was exported and is imported along with Alice.
            Assert.Contains("owner" + SOURCE_USER, names);
        }

        [Fact]
        public async Task PlansOfOneUserAreImportedByAnother()
        {
            LogInLocalUser(SOURCE_USER);
            MeasurementPoint tap = new MeasurementPointDatabaseManager().AddMeasurementPoint(new MeasurementPoint { UserSeq = SOURCE_USER, Set = "Sink", Point = "Tap", RefValue1 = 100, RefValue2 = 300, DisplayName = "Tap" });
            var plan = new TestCourse { Name = "Daily", DisplayName = "Daily", UserSeqNo = SOURCE_USER, AdminFlag = 1, MeasurerSeqNo = SOURCE_USER };
            plan.MeasurementPointList.Add(new TestCoursePoint { Point = tap, PointRowId = tap.RowID });
            Assert.Equal("", new TestCourseController().updateTestCourseList(new List<TestCourse> { plan }));
            string file = await ExportAsync(TargetCategory.Plan, "plans");
            // Empties the register column so the plan rows are imported.
            ClearRegisterColumn(file);

            LogInLocalUser(TARGET_USER);
            // A group member's point of the same set and name, as the sync stores it.
            new MeasurementPointDatabaseManager().AddMeasurementPoint(new MeasurementPoint { UserSeq = SOURCE_USER, Set = "Sink", Point = "Tap", RefValue1 = 100, RefValue2 = 300, DisplayName = "Tap" });
            await ImportAsync(TargetCategory.Plan, file);
            // Exactly one Tap belongs to the target user: the import created it, and the point
            // stored under SOURCE_USER is not counted.
            Assert.Single(new MeasurementPointController().GetMeasurePointList(TARGET_USER, "Sink", "Tap"));

            // Back in the exporting user's database, the rows are that plan's own points.
            LogInLocalUser(SOURCE_USER);
            // The whole file is refused with WD_ERR_53. The first data row's last log field holds
            // the WD_NM_70 / WD_ERR_52 rule error.
            Assert.Equal((false, Common.GetResource("WD_ERR_53")), await ImportAsync(TargetCategory.Plan, file));
            Assert.Equal(RuleError("WD_NM_70", "WD_ERR_52"), ReadErrorLogs(Path.GetDirectoryName(file))[1].Last());
        }

        [Fact]
        public async Task TagsOfOneUserAreImportedByAnother()
        {
            LogInLocalUser(SOURCE_USER);
            new TagController().SaveTagList(new List<Tag> { new Tag { UserSeq = SOURCE_USER, TagName = "Morning" }, new Tag { UserSeq = SOURCE_USER, TagName = "Shelf#2" } });
            string file = await ExportAsync(TargetCategory.Tag, "tags");

            LogInLocalUser(TARGET_USER);
            await ImportAsync(TargetCategory.Tag, file);

            // Ordinal order fixes "Morning" before "Shelf#2"; the '#' is carried through
            // unchanged.
            Assert.Equal(new[] { "Morning", "Shelf#2" }, new TagController().GetTagList().Select(t => t.TagName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public async Task FileWithColumnsInAnotherOrderIsRefused()
        {
            LogInLocalUser(TARGET_USER);
            string[] headers = SelectCategory(TargetCategory.Point).CurrentImporter.ExpectedHeaders;
            // Columns 2 and 3 are swapped in both the header and the data, so only the header
            // order is wrong.
            string file = WriteCsv("header",
                new[] { headers[0], headers[1], headers[3], headers[2], headers[4] },
                new[] { "Porch", "Door", "400", "200", "Door" });

            Assert.Equal((false, Common.GetResource("WD_ERR_44")), await ImportAsync(TargetCategory.Point, file));
            // Refused on the header alone: no error log is written and nothing is stored.
            Assert.Empty(ReadErrorLogs(Path.GetDirectoryName(file)));
            Assert.Empty(new MeasurementPointController().GetMeasurePointList(TARGET_USER, "Porch", null));
        }

        [Fact]
        public async Task RowBreakingARuleRefusesTheFileWithAnErrorLog()
        {
            LogInLocalUser(TARGET_USER);
            string[] headers = SelectCategory(TargetCategory.Point).CurrentImporter.ExpectedHeaders;
            string[] good = { "Hall", "Door", "200", "400", "Door" };
            string[] bad = { "Hall#2", "Window", "abc", "400", "Window" };
            // A valid row followed by a row breaking two rules, in the same file.
            string file = WriteCsv("rule", headers, good, bad);

            Assert.Equal((false, Common.GetResource("WD_ERR_53")), await ImportAsync(TargetCategory.Point, file));

            List<string[]> log = ReadErrorLogs(Path.GetDirectoryName(file));
            // The log repeats the header with one extra WD_NM_76 column.
            Assert.Equal(headers.Append(Common.GetResource("WD_NM_76")), log[0]);
            // A passing row gets an empty extra field.
            Assert.Equal(good.Append(""), log[1]);
            // Several errors on one row are joined with "|" in a single field.
            Assert.Equal(bad.Append(RuleError("WD_NM_10", "WD_ERR_50") + "|" + RuleError("WD_NM_12", "WD_ERR_49")), log[2]);
            // The valid Hall row is not stored either, because one bad row refuses the file.
            Assert.Empty(new MeasurementPointController().GetMeasurePointList(TARGET_USER, "Hall", null));
        }

        [Fact]
        public async Task NameRepeatedInTheFileIsOneTagAndRefusedAsATester()
        {
            LogInLocalUser(REPEAT_USER);
            string tags = WriteCsv("repeat-tags", SelectCategory(TargetCategory.Tag).CurrentImporter.ExpectedHeaders, new[] { "Noon" }, new[] { "Noon" });
            // Two identical tag rows are accepted and stored as one tag.
            await ImportAsync(TargetCategory.Tag, tags);
            Assert.Single(new TagController().GetTagList());

            string[] bob = { "Bob", "" };
            string testers = WriteCsv("repeat-testers", SelectCategory(TargetCategory.Tester).CurrentImporter.ExpectedHeaders, bob, bob);
            Assert.Equal((false, Common.GetResource("WD_ERR_53")), await ImportAsync(TargetCategory.Tester, testers));
            // Log row 2 is the second Bob. Its last field is the bare WD_ERR_52 text, without a
            // column prefix.
            Assert.Equal(bob.Append(Common.GetResource("WD_ERR_52")), ReadErrorLogs(Path.GetDirectoryName(testers))[2]);
            // The refusal stores neither Bob.
            Assert.DoesNotContain("Bob", new MeasurerController().GetMeasurer().Select(m => m.MeasurerName));
        }

        [Fact]
        public async Task PlanAddingPointsPastTheLimitIsRefused()
        {
            LogInLocalUser(FULL_USER);
            var points = new MeasurementPointDatabaseManager();
            // 1000 points in ten sets, Set0 to Set9: i / 100 groups i = 0..99 into Set0, and so
            // on.
            for (int i = 0; i < 1000; i++)
            {
                points.AddMeasurementPoint(new MeasurementPoint { UserSeq = FULL_USER, Set = "Set" + i / 100, Point = "P" + i, RefValue1 = 1, RefValue2 = 2, DisplayName = "P" });
            }
            string file = WriteCsv("limit",
                SelectCategory(TargetCategory.Plan).CurrentImporter.ExpectedHeaders,
                new[] { "Weekly", "Weekly", "Yard", "Gate", "100", "300", "Gate", "" });

            // The file's one new point, Yard/Gate, would make 1001 points. The import is refused
            // with WD_ERR_46 before any point is stored.
            Assert.Equal((false, Common.GetResource("WD_ERR_46")), await ImportAsync(TargetCategory.Plan, file));
            Assert.Empty(new MeasurementPointController().GetMeasurePointList(FULL_USER, "Yard", null));
        }

        [Fact]
        public async Task PointsImportedIntoAStoredPlanAtThePlanLimitFollowItsPoints()
        {
            LogInLocalUser(PLAN_LIMIT_USER);
            MeasurementPoint gate = new MeasurementPointDatabaseManager().AddMeasurementPoint(new MeasurementPoint { UserSeq = PLAN_LIMIT_USER, Set = "Yard", Point = "Gate", RefValue1 = 100, RefValue2 = 300, DisplayName = "Gate" });
            var plans = new List<TestCourse>();
            // Stores 100 plans, Plan0 to Plan99, each holding the Gate point.
            for (int i = 0; i < 100; i++)
            {
                plans.Add(new TestCourse { Name = "Plan" + i, DisplayName = "Plan" + i, UserSeqNo = PLAN_LIMIT_USER, AdminFlag = 1, MeasurerSeqNo = PLAN_LIMIT_USER });
                plans[i].MeasurementPointList.Add(new TestCoursePoint { Point = gate, PointRowId = gate.RowID });
            }
            Assert.Equal("", new TestCourseController().updateTestCourseList(plans));

            string file = WriteCsv("plan-order", SelectCategory(TargetCategory.Plan).CurrentImporter.ExpectedHeaders,
                new[] { "Plan0", "Plan0", "Yard", "Shed", "100", "300", "Shed", "" },
                new[] { "Plan0", "Plan0", "Yard", "Barn", "100", "300", "Barn", "" });
            // Kept as a PlanImporter so the sync callback can be called on the same instance that
            // read the file.
            var importer = (PlanImporter)SelectCategory(TargetCategory.Plan).CurrentImporter;
            // WD_ERR_18 comes after Shed and Barn are stored as points and before the plan is
            // stored.
            Assert.Equal((false, Common.GetResource("WD_ERR_18")), await CsvFileProcessor.ExecuteImportProcess(file, importer));
            // A cloud user's point sync succeeds, and that stores the plans.
            importer.OnDatabaseSynchronizeFinished(true, "");

            TestCourse stored = new TestCourseController().GetTestCourseListAll().Single(p => p.Name == "Plan0");
            // Plan0 already existed, so the 100 stored plans do not block it. Its stored Gate
            // stays first, and the new points follow in file order.
            Assert.Equal(new[] { "Gate", "Shed", "Barn" }, stored.MeasurementPointList.Select(p => p.Point.Point));
            // Indexes are renumbered 0, 1 and 2 to match the order of the points.
            Assert.Equal(new[] { 0, 1, 2 }, stored.MeasurementPointList.Select(p => p.Index));
        }
    }
}

/*
 * Tests that a logged-in local user's database stores and reads back measurement points, measurers
 * and measurement data, that the saved login user survives a settings reload, and that a sort
 * order from the data manager orders the rows it returns. Each database test first logs in the
 * same user through ProgramSteps, which registers it on first use and later switches to its
 * existing database.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace LumitesterSC.Tests
{
    /// <summary>
    /// The local database layer: each user's database, the settings and the sort conditions.
    /// </summary>
    [Collection("Program")]
    public class LocalDatabaseTests
    {
        /// <summary>
        /// Every test uses this one user, so rows one test adds stay in the database the others
        /// open.
        /// </summary>
        private const int USER_SEQ = 701;

        private static void LogInLocalUser()
        {
            ProgramSteps.LogInLocalUser(USER_SEQ, "owner");
        }

        [Fact]
        public void PointMeasurerAndResultAreReadBackFromTheUsersDatabase()
        {
            LogInLocalUser();
            Assert.True(Database.ExistDBFolder(USER_SEQ));

            var pointManager = new MeasurementPointDatabaseManager();
            pointManager.AddMeasurementPoint(new MeasurementPoint { UserSeq = USER_SEQ, Set = "Kitchen", Point = "Knife", RefValue1 = 200, RefValue2 = 400 });
            // Assert.Single relies on each run's fresh data folder and on no other test adding a
            // Knife point.
            var points = pointManager.GetMeasurementPoint(null, SearchCondition.Equal("measure_point", "Knife"));
            Assert.Equal(200, Assert.Single(points).RefValue1);

            var measurerManager = new MeasurerDatabaseManager();
            measurerManager.AddMeasurer(new Measurer { UserSeq = USER_SEQ, MeasurerName = "Alice" });
            Assert.Contains(measurerManager.GetMeasurer(USER_SEQ), m => m.MeasurerName == "Alice");

            var dataManager = new MeasurementDataDatabaseManager();
            var saved = dataManager.AddMeasurementData(new MeasurementData { UserSeq = USER_SEQ, Set = "Kitchen", Point = "Knife", Value = 321, Result = "1", MeasureDate = "2026-01-02 03:04:05.000" });
            Assert.NotNull(saved);
            var data = dataManager.GetMeasurementData(null, SearchCondition.Equal("measure_point", "Knife"));
            Assert.Equal(321, Assert.Single(data).Value);
        }

        [Fact]
        public void LoginUserSurvivesAReloadOfTheSettings()
        {
            Assert.True(AppPreferences.SaveLoginUserSeq(4242));
            // Reloading rereads the stored settings, so the assert checks what was saved and not
            // just the in-memory value.
            Properties.Settings.Default.Reload();
            Assert.Equal(4242, AppPreferences.GetLoginUserSeq());
            // Puts the saved login user back to the shared user so later logins agree with it.
            AppPreferences.SaveLoginUserSeq(USER_SEQ);
        }

        [Fact]
        public void SortConditionOrdersTheRows()
        {
            LogInLocalUser();
            var dataManager = new MeasurementDataDatabaseManager();
            // The dates go in out of order, so a descending result cannot come from insertion
            // order alone.
            foreach (var date in new[] { "2025-05-02 00:00:00.000", "2025-05-03 00:00:00.000", "2025-05-01 00:00:00.000" })
            {
                dataManager.AddMeasurementData(new MeasurementData { UserSeq = USER_SEQ, Set = "Sorted", Point = "P", MeasureDate = date, Result = "0" });
            }
            string where = SearchCondition.Equal("measure_set", "Sorted");

            List<string> descending = dataManager.GetMeasurementData(dataManager.GetSortOrderMeasureDateDesc(), where).Select(d => d.MeasureDate).ToList();

            Assert.Equal(new[] { "2025-05-03 00:00:00.000", "2025-05-02 00:00:00.000", "2025-05-01 00:00:00.000" }, descending);
        }
    }
}

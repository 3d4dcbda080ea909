using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using Xunit;

namespace LumitesterSC.Tests
{
    /// <summary>
    /// Steps of the program that several tests take, started where the test host can run them.
    /// </summary>
    internal static class ProgramSteps
    {
        /// <summary>
        /// Registers a local user on first use (LocalRegisterUser also logs it in), and afterwards
        /// logs it in as the program does: the saved login user and its database.
        /// </summary>
        public static void LogInLocalUser(int userSeq, string userId)
        {
            if (Database.ExistDBFolder(userSeq))
            {
                AppPreferences.SaveLoginUserSeq(userSeq);
                Assert.True(Database.ChangeUser(userSeq));
            }
            else
            {
                var user = new UserInformation { UserSeq = userSeq, UserID = userId, MailAddress = userId + "@example.com" };
                Assert.Equal(0, new UserInformationDatabaseManager().LocalRegisterUser(user));
            }
        }

        /// <summary>
        /// CsvFileProcessor.ExecuteExportAsync from the step after its save dialog (a WPF dialog):
        /// writes the records to filePath with the mapping.
        /// </summary>
        public static async Task WriteCsvAsync(string filePath, IEnumerable<object> records, Type mappingType)
        {
            Encoding enc = new UTF8Encoding(true);
            var config = new CsvConfiguration(CultureInfo.InvariantCulture) { Encoding = enc };
            using (var writer = new StreamWriter(filePath, false, enc))
            using (var csv = new CsvWriter(writer, config, false))
            {
                csv.Context.RegisterClassMap(mappingType);
                await csv.WriteRecordsAsync(records);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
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

        /// <summary>
        /// Sets (or, with null, removes) an app setting in the test host's own config file, which
        /// is where the program's ConfigurationManager.AppSettings reads in the test host.
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            if (value != null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// stubs/&lt;folder&gt;/bin/&lt;configuration&gt;/net10.0/&lt;assembly&gt;.dll of the
        /// repository this test assembly was built in (the test project builds the stand-ins).
        /// </summary>
        public static string StandInDll(string folder, string assembly)
        {
            var outputFolder = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = outputFolder.Parent.Name;
            for (var parent = outputFolder; parent != null; parent = parent.Parent)
            {
                string dll = Path.Combine(parent.FullName, "stubs", folder, "bin", configuration, "net10.0", assembly + ".dll");
                if (File.Exists(dll))
                {
                    return dll;
                }
            }
            throw new FileNotFoundException(assembly + ".dll not found above " + outputFolder.FullName);
        }
    }
}

using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace LumitesterSC.Tests
{
    /// <summary>
    /// Points the program's local application data (databases, settings, log) at a fresh folder
    /// before any of its classes load.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "lsc-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Initialize()
        {
            // The program joins its folders with backslashes, which name single entries beside the
            // data folder on Linux: one level down keeps them inside DataFolder.
            string localData = Path.Combine(DataFolder, "local");
            Directory.CreateDirectory(localData);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
        }
    }
}

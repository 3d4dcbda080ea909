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
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
        }
    }
}

using System;
using System.Collections.Generic;

namespace LumitesterSC
{
    /// <summary>
    /// Reads one kind of bulk-setting CSV into the user's database.
    /// </summary>
    public interface IDataImporter
    {
        string[] ExpectedHeaders { get; }
        int UserSeq { get; set; }
        Action<bool, string> OnImportFinished { get; set; }
        bool ValidateHeader(string[] headers);
        bool ValidateRows(IEnumerable<object> records, out List<ErrorInfo> errorLog);
        (bool, string) ExecuteStore(IEnumerable<object> records);
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LumitesterSC
{
    /// <summary>
    /// Fetches one kind of the user's settings for a bulk-setting CSV.
    /// </summary>
    public interface IDataExporter
    {
        int UserSeq { get; set; }

        /// <summary>The CsvHelper ClassMap type that writes the records.</summary>
        Type MappingType { get; }

        Task<IEnumerable<object>> FetchDataForCsvAsync();
    }
}

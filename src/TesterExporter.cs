/*
 * Supplies measurer records for CSV export, names TesterMapping as the CsvHelper map type, and
 * loads the data away from the calling thread.
 */
using System;
using System.Collections.Generic;
using CsvHelper.Configuration;
namespace LumitesterSC
{
    public class TesterExporter : IDataExporter
    {
        private MeasurerController mController;
        private int mUserSeq = 0;

        public int UserSeq
        {
            get => mUserSeq;
            set => mUserSeq = value;
        }
        public Type MappingType => typeof (TesterMapping);
        public System.Threading.Tasks.Task<IEnumerable<object>> FetchDataForCsvAsync()
        {
            // Each call creates a fresh MeasurerController inside Task.Run, so GetMeasurer runs on
            // a thread-pool thread.
            return System.Threading.Tasks.Task.Run<IEnumerable<object>>(() =>
            {
                mController = new MeasurerController();
                return mController.GetMeasurer(); // 同期処理をバックグラウンドで実行
            });
        }
    }
}

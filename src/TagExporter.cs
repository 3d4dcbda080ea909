/*
 * Supplies the tag list for CSV export, shaped by TagMapping and fetched on a background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LumitesterSC
{
    public class TagExporter : IDataExporter
    {
        private TagController mController;
        private int mUserSeq;
        public int UserSeq
        {
            get => mUserSeq;
            set => mUserSeq = value;
        }

        public Type MappingType => typeof(TagMapping);

        public TagExporter() {}

        public Task<IEnumerable<object>> FetchDataForCsvAsync()
        {
            // Each call creates a new controller; UserSeq is not passed to the fetch.
            return Task.Run<IEnumerable<object>>(() =>
            {
                mController = new TagController();
                return mController.GetTagList();
            });
        }
    }
}

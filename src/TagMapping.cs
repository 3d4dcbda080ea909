/*
 * Defines a one-column CSV layout for tags, writing each name composed to Unicode form C and
 * passed through CsvSpecialCharacterConverter.
 */
using System.Text;

using CsvHelper.Configuration;

namespace LumitesterSC
{
    public class TagMapping : ClassMap<Tag>
    {
        public TagMapping()
        {
            this.Map(x => x.TagName, true).Index(0).Name(Common.GetResource("WD_NM_69")).Convert(args => {
                return CsvSpecialCharacterConverter.Convert(args.Value.TagName.Normalize(NormalizationForm.FormC));
            });
        }
    }
}

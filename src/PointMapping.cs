/*
 * Defines the CSV column layout for measurement points with CsvHelper: five columns in fixed
 * order, each headed by a localized resource name.
 */
using System.Text;

using CsvHelper.Configuration;

namespace LumitesterSC
{
    public class PointMapping : ClassMap<MeasurementPoint>
    {
        // 初期化
        public PointMapping()
        {
            // For the three text columns, the written value is the record's field composed to
            // Unicode form C and then passed through CsvSpecialCharacterConverter; the two
            // reference values are written as they are.
            this.Map(x => x.Set       , true).Index(0).Name(Common.GetResource("WD_NM_10")).Convert(args => {
                return CsvSpecialCharacterConverter.Convert(args.Value.Set.Normalize(NormalizationForm.FormC));
            });
            this.Map(x => x.Point     , true).Index(1).Name(Common.GetResource("WD_NM_11")).Convert(args => {
                return CsvSpecialCharacterConverter.Convert(args.Value.Point.Normalize(NormalizationForm.FormC));
            });
            this.Map(x => x.RefValue1 , true).Index(2).Name(Common.GetResource("WD_NM_12"));
            this.Map(x => x.RefValue2 , true).Index(3).Name(Common.GetResource("WD_NM_13"));
            this.Map(x => x.DisplayName , true).Index(4).Name(Common.GetResource("WD_NM_67")).Convert(args => {
                return CsvSpecialCharacterConverter.Convert(args.Value.DisplayName.Normalize(NormalizationForm.FormC));
            });
        }
    }
}

/*
 * Defines a four-column CsvHelper layout for measurement points. The set and point names are
 * normalized to composed form and escaped by the special-character converter, followed by the two
 * reference values written as they are.
 */
using CsvHelper.Configuration;
using System.Text;

namespace LumitesterSC
{
    public class MeasurementPointMapping : ClassMap<MeasurementPoint>
    {
        public MeasurementPointMapping()
        {
            // Set comes before point here, the reverse of the measurement data export.
            Map(x => x.Set, useExistingMap: true).Index(0).Name(Common.GetResource(Common.MsgID.WD_NM_10)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.Set.Normalize(NormalizationForm.FormC)));
            Map(x => x.Point, useExistingMap: true).Index(1).Name(Common.GetResource(Common.MsgID.WD_NM_11)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.Point.Normalize(NormalizationForm.FormC)));
            Map(x => x.RefValue1, useExistingMap: true).Index(2).Name(Common.GetResource(Common.MsgID.WD_NM_12));
            Map(x => x.RefValue2, useExistingMap: true).Index(3).Name(Common.GetResource(Common.MsgID.WD_NM_13));

        }
    }
}

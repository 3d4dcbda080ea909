/*
 * Defines the CsvHelper layout for exporting plan rows, with headers taken from localized
 * resources. Plan, set and point names and their display names are normalized to composed form and
 * passed through the CSV special-character converter. Reference values are written with default
 * conversion, and one extra unmapped column is added.
 */
using CsvHelper.Configuration;

namespace LumitesterSC
{
    public class PlanMapping : ClassMap<PlanExportRow>
    {
        public PlanMapping()
        {
            Map(x => x.PlanName, useExistingMap: true).Index(0).Name(Common.GetResource(Common.MsgID.WD_NM_70)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.PlanName.Normalize(System.Text.NormalizationForm.FormC)));
            Map(x => x.PlanDisplayName, useExistingMap: true).Index(0).Name(Common.GetResource(Common.MsgID.WD_NM_71)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.PlanDisplayName.Normalize(System.Text.NormalizationForm.FormC)));
            Map(x => x.SetName, useExistingMap: true).Index(0).Name(Common.GetResource(Common.MsgID.WD_NM_10)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.SetName.Normalize(System.Text.NormalizationForm.FormC)));
            Map(x => x.PointName, useExistingMap: true).Index(0).Name(Common.GetResource(Common.MsgID.WD_NM_11)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.PointName.Normalize(System.Text.NormalizationForm.FormC)));
            Map(x => x.RefValue1, useExistingMap: true).Index(0).Name(Common.GetResource(Common.MsgID.WD_NM_12));
            Map(x => x.RefValue2, useExistingMap: true).Index(0).Name(Common.GetResource(Common.MsgID.WD_NM_13));
            Map(x => x.PointDisplayName, useExistingMap: true).Index(0).Name(Common.GetResource(Common.MsgID.WD_NM_67)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.PointDisplayName.Normalize(System.Text.NormalizationForm.FormC)));
            // Map() with no member adds a column not backed by any PlanExportRow property.
            // Constant makes CsvHelper write "1" for every record.
            Map().Index(1).Name(Common.GetResource(Common.MsgID.WD_NM_73)).Constant("1");
        }
    }
}

/*
 * Defines the CsvHelper column layout for exporting measurement records. Each column gets a fixed
 * position and a localized header. Most text values are normalized to Unicode composed form and
 * passed through the CSV special-character converter before writing. Several columns are not
 * properties but are derived from the record's state flag fields, and the measurer ID is looked up
 * from the user sequence number through an analysis controller.
 */
using CsvHelper.Configuration;
using System.Text;

namespace LumitesterSC
{
    /// <summary>
    /// 測定データー出力
    /// </summary>
    public class MeasurementDataMapping : ClassMap<MeasurementData>
    {
        public MeasurementDataMapping()
        {
            // useExistingMap reuses a member map already registered for the property. Convert
            // replaces the default written text with the normalized, converted string.
            Map(x => x.Point, useExistingMap: true).Index(0).Name(Common.GetResource(Common.MsgID.WD_NM_11)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.Point.Normalize(NormalizationForm.FormC)));
            Map(x => x.Set, useExistingMap: true).Index(1).Name(Common.GetResource(Common.MsgID.WD_NM_10)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.Set.Normalize(NormalizationForm.FormC)));
            // Columns without Convert, such as these reference values and the measurer at index
            // 14, are written with CsvHelper's default type conversion.
            Map(x => x.RefValue1, useExistingMap: true).Index(2).Name(Common.GetResource(Common.MsgID.WD_NM_12));
            Map(x => x.RefValue2, useExistingMap: true).Index(3).Name(Common.GetResource(Common.MsgID.WD_NM_13));
            Map(x => x.Value, useExistingMap: true).Index(4).Name(Common.GetResource(Common.MsgID.WD_NM_16));
            Map(x => x.Result, useExistingMap: true).Index(5).Name(Common.GetResource(Common.MsgID.WD_NM_15)).Convert(args => CsvSpecialCharacterConverter.Convert(UtilMeasurement.GetResultText(args.Value.Result).Normalize(NormalizationForm.FormC)));

            // 測定結果:正常の内訳:判定オーバー
            Map().Index(6).Name(Common.GetResource(Common.MsgID.WD_NM_36)).Convert(args => CsvSpecialCharacterConverter.Convert(UtilMeasurement.GetRangeOverTextFromStateFlag((args.Value as MeasurementData).StateFlg).Normalize(NormalizationForm.FormC)));

            // 測定結果:正常の内訳:補正値使用
            Map().Index(7).Name(Common.GetResource(Common.MsgID.WD_NM_34)).Convert(args => CsvSpecialCharacterConverter.Convert(UtilMeasurement.GetCompensationTextFromStateFlag((args.Value as MeasurementData).StateFlg).Normalize(NormalizationForm.FormC)));

            // 測定結果:正常の内訳:補正データインポート異常
            Map().Index(8).Name(Common.GetResource(Common.MsgID.WD_NM_35)).Convert(args => CsvSpecialCharacterConverter.Convert(UtilMeasurement.GetCompensationErrorTextFromStateFlag((args.Value as MeasurementData).StateFlg).Normalize(NormalizationForm.FormC)));

            // The stored UTC time is written as local time in the fixed year-to-second format.
            Map(x => x.MeasureDate, useExistingMap: true).Index(9).Name(Common.GetResource(Common.MsgID.WD_NM_17)).Convert(args => CsvSpecialCharacterConverter.Convert(UtilDate.ConvertToLocalTimeFromUtcTime(args.Value.MeasureDate, UtilDate.FORMAT_YYYYMMDDHHMMSS).Normalize(NormalizationForm.FormC)));

            // The auto-distinction flag takes precedence over the short-circuit flags, so a record
            // with both gets the auto-distinction text. With none of these flags set, the cell is
            // empty.
            Map().Index(10).Name(Common.GetResource(Common.MsgID.WD_NM_55)).Convert(args =>
            {
                var data = args.Value as MeasurementData;
                var result = string.Empty;
                if ((data.StateFlag2 & (int)Constant.StateFlag2.IsAutoDistinction) != 0)
                {
                    result = Common.GetResource(Common.MsgID.WD_h7_05);
                }
                else if ((data.StateFlag2 & (int)(Constant.StateFlag2.IsShortCircuitDistinction | Constant.StateFlag2.IsShortCircuitLatch)) != 0)
                {
                    result = Common.GetResource(Common.MsgID.WD_h7_04);
                }
                return CsvSpecialCharacterConverter.Convert(result.Normalize(NormalizationForm.FormC));
            });
            // This column holds text only when the auto-distinction error bit is set, and that
            // text is the same resource used for the header.
            Map().Index(11).Name(Common.GetResource(Common.MsgID.WD_NM_56)).Convert(args =>
            {
                var data = args.Value as MeasurementData;
                var result = string.Empty;
                if ((data.StateFlag2 & (int)Constant.StateFlag2.IsAutoDistinctionError) != 0)
                {
                    result = Common.GetResource(Common.MsgID.WD_NM_56);
                }
                return CsvSpecialCharacterConverter.Convert(result.Normalize(NormalizationForm.FormC));
            });
            // Columns 12 and 13 show the step number and course name only for auto-distinction
            // records and stay empty otherwise.
            Map().Index(12).Name(Common.GetResource(Common.MsgID.WD_h7_07)).Convert(args =>
            {
                var data = args.Value as MeasurementData;
                var result = string.Empty;
                if ((data.StateFlag2 & (int)Constant.StateFlag2.IsAutoDistinction) != 0)
                {
                    result = data.StepNo.ToString();
                }
                return CsvSpecialCharacterConverter.Convert(result.Normalize(NormalizationForm.FormC));
            });
            Map().Index(13).Name(Common.GetResource(Common.MsgID.WD_h7_08)).Convert(args =>
            {
                var data = args.Value as MeasurementData;
                var result = string.Empty;
                if ((data.StateFlag2 & (int)Constant.StateFlag2.IsAutoDistinction) != 0)
                {
                    result = data.CourseName;
                }
                return CsvSpecialCharacterConverter.Convert(result.Normalize(NormalizationForm.FormC));
            });
            Map(x => x.Measurer, useExistingMap: true).Index(14).Name(Common.GetResource(Common.MsgID.WD_NM_43));
            // 測定者IDは、測定者SEQから取得
            var controller = new AnalysisController();
            // One controller is created with the map and captured by this lambda, so every row's
            // UserSeq lookup goes through the same instance.
            Map().Index(15).Name(Common.GetResource(Common.MsgID.WD_NM_07)).Convert(args => CsvSpecialCharacterConverter.Convert(controller.GetMeasureDataUserID((args.Value as MeasurementData).UserSeq).Normalize(NormalizationForm.FormC)));

            // The remark column is last at index 16, giving seventeen columns in all.
            Map(x => x.Biko, useExistingMap: true).Index(16).Name(Common.GetResource(Common.MsgID.WD_NM_29)).Convert(args => CsvSpecialCharacterConverter.Convert(args.Value.Biko.Normalize(NormalizationForm.FormC)));
        }
    }
}

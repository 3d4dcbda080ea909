/*
 * Defines the CSV layout for measurers: the name, normalized and converted, in the first column,
 * and a second column that holds the constant text 1 for every row.
 */
using CsvHelper.Configuration;
using System.Text;

namespace LumitesterSC
{
    public class TesterMapping : ClassMap<Measurer>
    {
        public TesterMapping()
        {
            this.Map(x => x.MeasurerName, true).Index(0).Name(Common.GetResource("WD_NM_68")).Convert(args => {
                return CsvSpecialCharacterConverter.Convert(args.Value.MeasurerName.Normalize(NormalizationForm.FormC));
            });
            this.Map().Index(1).Name(Common.GetResource("WD_NM_73")).Constant("1");
        }
    }
}

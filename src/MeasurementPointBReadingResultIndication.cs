/*
 * Command whose constructor only sets mCommand to the measurement point B reading result
 * indication ID.
 */
namespace LumitesterSC
{
    class MeasurementPointBReadingResultIndication : Command
    {
        public MeasurementPointBReadingResultIndication()
        {
            mCommand = (int)Consts.COMMAND_ID_TYPE.MEASUREMENT_POINT_B_READING_RESULT_INDICATION;
        }
    }
}

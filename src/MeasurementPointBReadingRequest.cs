/*
 * Command whose constructor only sets mCommand to the measurement point B reading request ID.
 */
namespace LumitesterSC
{
    class MeasurementPointBReadingRequest : Command
    {
        public MeasurementPointBReadingRequest()
        {
            mCommand = (int)Consts.COMMAND_ID_TYPE.MEASUREMENT_POINT_B_READING_REQUEST;
        }
    }
}

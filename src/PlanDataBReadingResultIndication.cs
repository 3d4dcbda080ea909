/*
 * Command whose constructor only sets mCommand to the plan data B reading result indication ID.
 */
namespace LumitesterSC
{
    class PlanDataBReadingResultIndication : Command
    {
        public PlanDataBReadingResultIndication()
        {
            mCommand = (int)Consts.COMMAND_ID_TYPE.PLAN_DATA_B_READING_RESULT_INDICATION;
        }
    }
}

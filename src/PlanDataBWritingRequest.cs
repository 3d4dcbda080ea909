/*
 * Command whose constructor only sets mCommand to the plan data B writing request ID.
 */
namespace LumitesterSC
{
    class PlanDataBWritingRequest : Command
    {
        public PlanDataBWritingRequest()
        {
            mCommand = (int)Consts.COMMAND_ID_TYPE.PLAN_DATA_B_WRITING_REQUEST;
        }
    }
}

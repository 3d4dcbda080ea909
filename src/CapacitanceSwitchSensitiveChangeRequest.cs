/*
 * Command subclass whose constructor only sets the command code to 821.
 */
namespace LumitesterSC
{
    class CapacitanceSwitchSensitiveChangeRequest : Command
    {
        public CapacitanceSwitchSensitiveChangeRequest() : base()
        {
            this.mCommand = 821;

        }
    }
}

/*
 * Command subclass whose constructor only sets the command code to 1136.
 */
namespace LumitesterSC
{
    class UsbModeChangeRequest : Command
    {
        public UsbModeChangeRequest() : base()
        {
            this.mCommand = 1136;
        }
    }
}

/*
 * Command subclass whose constructor only sets the command code to 1040.
 */
namespace LumitesterSC
{
    class DateTimeUpdateRequest : Command
    {
        public DateTimeUpdateRequest() : base()
        {
            this.mCommand = 1040;
        }
    }
}

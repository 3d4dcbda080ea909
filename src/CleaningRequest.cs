/*
 * Command that sets its command code to 326 when constructed.
 */
namespace LumitesterSC
{
    class CleaningRequest : Command
    {
        public CleaningRequest()
        {
            this.mCommand = 326;
        }
    }
}

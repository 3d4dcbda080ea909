/*
 * Two request commands that differ only in the code each constructor stores in the inherited
 * mCommand.
 */
using Newtonsoft.Json;

namespace LumitesterSC
{
    class TemperatureCompensationChangeRequest : Command
    {
        public TemperatureCompensationChangeRequest() : base()
        { 
            // Set after base() runs, so it overrides any value the base constructor assigned.
            mCommand = 1072;
        }
    }
    class TemperatureCompensationCheckRequest : Command
    {
        public TemperatureCompensationCheckRequest() : base()
        {
            mCommand = 1073;
        }
    }
}

/*
 * Checks internet connectivity through the WinINet InternetGetConnectedState function and logs the
 * outcome before returning it.
 */
using System.Runtime.InteropServices;

namespace LumitesterSC
{
    class UtilNetwork
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        public static bool IsNetworkConnected()
        {
            int flags = 0;
            // Only the return value is used; the connection flags filled into flags are ignored,
            // and both branches return the same result.
            bool connected = InternetGetConnectedState(out flags, 0);

            if (connected)
            {
                Common.Log("connected Internet");
                return connected;
            }
            else
            {
                Common.Log("not connected Internet");
                return connected;
            }
        }
    }
}

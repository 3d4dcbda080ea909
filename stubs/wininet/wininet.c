/*
 * Plain stand-in for the one Windows Internet API call that the program makes
 * (InternetGetConnectedState in wininet.dll), so that the code behind its network check runs
 * off Windows. It reports a connection when a network interface of this machine is up and
 * running; the program's cloud replacement is reached over loopback, so loopback counts.
 * Built as wininet.dll.so, a name that .NET tries for "wininet.dll".
 */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list, *item;
    int connected = 0;

    (void)reserved;
    *flags = 0;
    if (getifaddrs(&list) != 0)
    {
        return 0;
    }
    for (item = list; item != NULL; item = item->ifa_next)
    {
        if ((item->ifa_flags & IFF_UP) && (item->ifa_flags & IFF_RUNNING))
        {
            connected = 1;
            *flags = INTERNET_CONNECTION_LAN;
            break;
        }
    }
    freeifaddrs(list);
    return connected;
}

/* Stand-in for the iphlpapi.dll functions of the PPP part's IPRoutingTable (013): GetIpAddrTable
 * (this machine's, or network namespace's, IPv4 addresses with their interface index) and
 * CreateIpForwardEntry / DeleteIpForwardEntry (a route to a network through a gateway, added to or
 * removed from the kernel's main table with SIOCADDRT / SIOCDELRT; this needs CAP_NET_ADMIN, so run
 * it inside a network namespace of your own). Addresses are IPv4 in network byte order, as in
 * MIB_IPADDRROW (24 bytes) and MIB_IPFORWARDROW (14 DWORDs). Results are Win32 error codes. */
#include <errno.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <net/route.h>
#include <netinet/in.h>
#include <stdint.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

#define ROUTE_ERROR_ACCESS_DENIED 5
#define ROUTE_ERROR_INVALID_PARAMETER 87
#define ROUTE_ERROR_INSUFFICIENT_BUFFER 122
#define ROUTE_ERROR_NOT_FOUND 1168
#define ROUTE_ERROR_OBJECT_ALREADY_EXISTS 5010

typedef struct {
    uint32_t dwAddr, dwIndex, dwMask, dwBCastAddr, dwReasmSize;
    uint16_t unused1, wType;
} ROUTE_MIB_IPADDRROW;

typedef struct {
    uint32_t dwForwardDest, dwForwardMask, dwForwardPolicy, dwForwardNextHop, dwForwardIfIndex;
    uint32_t dwForwardType, dwForwardProto, dwForwardAge, dwForwardNextHopAS;
    int32_t dwForwardMetric1, dwForwardMetric2, dwForwardMetric3, dwForwardMetric4, dwForwardMetric5;
} ROUTE_MIB_IPFORWARDROW;

int GetIpAddrTable(void *table, int32_t *size, int32_t order)
{
    struct ifaddrs *list, *a;
    if (size == NULL) return ROUTE_ERROR_INVALID_PARAMETER;
    if (getifaddrs(&list) != 0) return ROUTE_ERROR_ACCESS_DENIED;
    uint32_t count = 0;
    for (a = list; a; a = a->ifa_next)
        if (a->ifa_addr && a->ifa_addr->sa_family == AF_INET) count++;
    int32_t needed = (int32_t)(sizeof(uint32_t) + count * sizeof(ROUTE_MIB_IPADDRROW));
    if (table == NULL || *size < needed) {
        *size = needed;
        freeifaddrs(list);
        return ROUTE_ERROR_INSUFFICIENT_BUFFER;
    }
    ROUTE_MIB_IPADDRROW *rows = (ROUTE_MIB_IPADDRROW *)((char *)table + sizeof(uint32_t));
    uint32_t n = 0;
    for (a = list; a; a = a->ifa_next) {
        if (!a->ifa_addr || a->ifa_addr->sa_family != AF_INET) continue;
        ROUTE_MIB_IPADDRROW *r = &rows[n++];
        memset(r, 0, sizeof(*r));
        r->dwAddr = ((struct sockaddr_in *)a->ifa_addr)->sin_addr.s_addr;
        r->dwIndex = if_nametoindex(a->ifa_name);
        r->dwMask = a->ifa_netmask ? ((struct sockaddr_in *)a->ifa_netmask)->sin_addr.s_addr : 0;
        r->dwBCastAddr = 1;
        r->dwReasmSize = 65535;
    }
    *(uint32_t *)table = n;
    /* bOrder (sorted by address) is not needed by the callers: rows come in interface order. */
    freeifaddrs(list);
    return 0;
}

static void route_set_addr(struct sockaddr *sa, uint32_t address)
{
    struct sockaddr_in *in = (struct sockaddr_in *)sa;
    memset(in, 0, sizeof(*in));
    in->sin_family = AF_INET;
    in->sin_addr.s_addr = address;
}

static int route_change(ROUTE_MIB_IPFORWARDROW *row, unsigned long request)
{
    char name[IF_NAMESIZE];
    struct rtentry rt;
    if (row == NULL) return ROUTE_ERROR_INVALID_PARAMETER;
    memset(&rt, 0, sizeof(rt));
    route_set_addr(&rt.rt_dst, row->dwForwardDest & row->dwForwardMask);
    route_set_addr(&rt.rt_genmask, row->dwForwardMask);
    route_set_addr(&rt.rt_gateway, row->dwForwardNextHop);
    rt.rt_flags = RTF_UP | (row->dwForwardNextHop != 0 ? RTF_GATEWAY : 0);
    if (row->dwForwardMask == 0xFFFFFFFFu) rt.rt_flags |= RTF_HOST;
    /* The kernel stores rt_metric - 1; -1 (unused, as on delete) matches any metric. */
    if (row->dwForwardMetric1 >= 0) rt.rt_metric = (short)(row->dwForwardMetric1 + 1);
    if (row->dwForwardIfIndex != 0) {
        if (if_indextoname(row->dwForwardIfIndex, name) == NULL) return ROUTE_ERROR_NOT_FOUND;
        rt.rt_dev = name;
    }
    int s = socket(AF_INET, SOCK_DGRAM, 0);
    if (s < 0) return ROUTE_ERROR_ACCESS_DENIED;
    int result = ioctl(s, request, &rt);
    int error = errno;
    close(s);
    if (result == 0) return 0;
    switch (error) {
    case EEXIST: return ROUTE_ERROR_OBJECT_ALREADY_EXISTS;
    case ESRCH: case ENOENT: case ENODEV: return ROUTE_ERROR_NOT_FOUND;
    case EPERM: case EACCES: return ROUTE_ERROR_ACCESS_DENIED;
    default: return ROUTE_ERROR_INVALID_PARAMETER;
    }
}

int CreateIpForwardEntry(ROUTE_MIB_IPFORWARDROW *row)
{
    return route_change(row, SIOCADDRT);
}

int DeleteIpForwardEntry(ROUTE_MIB_IPFORWARDROW *row)
{
    return route_change(row, SIOCDELRT);
}

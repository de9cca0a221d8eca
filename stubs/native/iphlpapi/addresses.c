/* Stand-in for the iphlpapi.dll functions that the SystemLibrary's Ethernet browser calls to find
 * the interface and source address toward a destination: GetBestInterfaceEx, GetBestRoute2 and
 * GetBestRoute. They answer from this machine's (or network namespace's) own routing: the source
 * address is the one the kernel picks for a UDP socket connected to the destination, and the route
 * is the longest matching prefix in /proc/net/route. Addresses are IPv4 in network byte order.
 * Structures are filled at the offsets Mono marshals the managed declarations to
 * (MIB_IPFORWARD_ROW2: 120 bytes, NextHop at 44; SOCKADDR_IN: 16 bytes; MIB_IPFORWARDROW: 14 DWORDs). */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <net/route.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define ADDR_ERROR_NETWORK_UNREACHABLE 1231
#define ADDR_MIB_IPROUTE_TYPE_DIRECT 3
#define ADDR_MIB_IPROUTE_TYPE_INDIRECT 4

static int addr_source_for(uint32_t dst, uint32_t *src)
{
    struct sockaddr_in a;
    socklen_t len = sizeof a;
    int s = socket(AF_INET, SOCK_DGRAM, 0);
    if (s < 0) return -1;
    memset(&a, 0, sizeof a);
    a.sin_family = AF_INET;
    a.sin_port = htons(9);
    a.sin_addr.s_addr = dst;
    if (connect(s, (struct sockaddr *)&a, sizeof a) != 0 || getsockname(s, (struct sockaddr *)&a, &len) != 0) {
        close(s);
        return -1;
    }
    close(s);
    *src = a.sin_addr.s_addr;
    return 0;
}

static unsigned addr_ifindex_of(uint32_t src)
{
    struct ifaddrs *list, *i;
    unsigned index = 0;
    if (getifaddrs(&list) != 0) return 0;
    for (i = list; i != NULL && index == 0; i = i->ifa_next) {
        if (i->ifa_addr != NULL && i->ifa_addr->sa_family == AF_INET
            && ((struct sockaddr_in *)i->ifa_addr)->sin_addr.s_addr == src)
            index = if_nametoindex(i->ifa_name);
    }
    freeifaddrs(list);
    return index;
}

/* The longest-prefix route toward dst; *gateway is 0 when dst is on-link. */
static int addr_route_for(uint32_t dst, uint32_t *dest, uint32_t *mask, uint32_t *gateway)
{
    char line[256], name[64];
    unsigned d, g, flags, refcnt, use, metric, m, best_metric = 0;
    int found = 0;
    FILE *f = fopen("/proc/net/route", "r");
    if (f == NULL) return -1;
    if (fgets(line, sizeof line, f) == NULL) { fclose(f); return -1; }
    while (fgets(line, sizeof line, f) != NULL) {
        if (sscanf(line, "%63s %x %x %x %u %u %u %x", name, &d, &g, &flags, &refcnt, &use, &metric, &m) != 8) continue;
        if (!(flags & RTF_UP) || (dst & m) != d) continue;
        if (!found || ntohl(m) > ntohl(*mask) || (m == *mask && metric < best_metric)) {
            *dest = d; *mask = m; *gateway = (flags & RTF_GATEWAY) ? g : 0; best_metric = metric;
            found = 1;
        }
    }
    fclose(f);
    return found ? 0 : -1;
}

int GetBestInterfaceEx(unsigned char *destination, uint32_t *index)
{
    uint32_t dst, src;
    memcpy(&dst, destination + 4, 4);
    if (addr_source_for(dst, &src) != 0 || (*index = addr_ifindex_of(src)) == 0)
        return ADDR_ERROR_NETWORK_UNREACHABLE;
    return 0;
}

int GetBestRoute2(uint32_t *luid, uint32_t index, uint32_t source, unsigned char *destination,
                  uint32_t options, unsigned char *row, unsigned char *best_source)
{
    uint32_t dst, src, dest, mask = 0, gateway;
    uint16_t family = AF_INET;
    uint8_t prefix = 0;
    memcpy(&dst, destination + 4, 4);
    if (addr_source_for(dst, &src) != 0 || addr_route_for(dst, &dest, &mask, &gateway) != 0)
        return ADDR_ERROR_NETWORK_UNREACHABLE;
    for (uint32_t bits = ntohl(mask); bits & 0x80000000u; bits <<= 1) prefix++;
    memset(row, 0, 120);
    memcpy(row + 8, &index, 4);
    memcpy(row + 12, &family, 2);
    memcpy(row + 16, &dest, 4);
    row[40] = prefix;
    memcpy(row + 44, &family, 2);
    memcpy(row + 48, &gateway, 4);
    memset(best_source, 0, 16);
    memcpy(best_source, &family, 2);
    memcpy(best_source + 4, &src, 4);
    return 0;
}

int GetBestRoute(uint32_t dst, uint32_t source, uint32_t *row)
{
    uint32_t src, dest, mask = 0, gateway;
    if (addr_source_for(dst, &src) != 0 || addr_route_for(dst, &dest, &mask, &gateway) != 0)
        return ADDR_ERROR_NETWORK_UNREACHABLE;
    memset(row, 0, 14 * 4);
    row[0] = dest;
    row[1] = mask;
    row[3] = gateway == 0 ? src : gateway;
    row[4] = addr_ifindex_of(src);
    row[5] = gateway == 0 ? ADDR_MIB_IPROUTE_TYPE_DIRECT : ADDR_MIB_IPROUTE_TYPE_INDIRECT;
    return 0;
}

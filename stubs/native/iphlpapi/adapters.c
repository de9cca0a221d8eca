/* Stand-in for the iphlpapi.dll functions of the AutoIP service (010): GetAdaptersInfo and
 * GetInterfaceInfo (this machine's, or network namespace's, network adapters other than loopback:
 * name, index, MAC and IPv4 addresses, from getifaddrs) and AddIPAddress / DeleteIPAddress (an IPv4
 * address added to or removed from an adapter through rtnetlink; this needs CAP_NET_ADMIN, so run
 * it inside a network namespace of your own). The adapter name is the interface name, as Mono's
 * NetworkInterface.Id gives it. Records are laid out as Mono marshals the managed declarations on
 * x64 (IP_ADAPTER_INFO 696 bytes, IP_ADDR_STRING 48, IP_ADAPTER_INDEX_MAP 132 with an ANSI name).
 * GetAdaptersInfo copies the list into the caller's buffer, but its Next pointers point into a copy
 * kept here until the next call, since the caller follows them after its buffer is unpinned.
 * Addresses are IPv4 in network byte order; results are Win32 error codes. */
#include <errno.h>
#include <ifaddrs.h>
#include <net/if_arp.h>
#include <netpacket/packet.h>
#include <linux/netlink.h>
#include <linux/rtnetlink.h>
#include <net/if.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define ADAPTERS_ERROR_ACCESS_DENIED 5
#define ADAPTERS_ERROR_INVALID_PARAMETER 87
#define ADAPTERS_ERROR_BUFFER_OVERFLOW 111
#define ADAPTERS_ERROR_INSUFFICIENT_BUFFER 122
#define ADAPTERS_ERROR_NO_DATA 233 /* the value the managed caller takes for "no adapters" */
#define ADAPTERS_ERROR_GEN_FAILURE 31
#define ADAPTERS_ERROR_OBJECT_ALREADY_EXISTS 5010
#define ADAPTERS_MAX 64
#define ADAPTERS_MAX_CONTEXTS 64

typedef struct adapters_addr_string {
    struct adapters_addr_string *next;
    char ip[16];
    char mask[16];
    int32_t context;
} ADAPTERS_ADDR_STRING;

typedef struct adapters_info {
    struct adapters_info *next;
    int32_t combo_index;
    char adapter_name[260];
    char description[132];
    uint32_t address_length;
    uint8_t address[8];
    int32_t index;
    int32_t type;
    int32_t dhcp_enabled;
    void *current_ip;
    ADAPTERS_ADDR_STRING ip_list;
    ADAPTERS_ADDR_STRING gateway;
    ADAPTERS_ADDR_STRING dhcp_server;
    int32_t have_wins;
    ADAPTERS_ADDR_STRING primary_wins;
    ADAPTERS_ADDR_STRING secondary_wins;
    int32_t lease_obtained;
    int32_t lease_expires;
} ADAPTERS_INFO;

_Static_assert(sizeof(ADAPTERS_ADDR_STRING) == 48, "IP_ADDR_STRING layout");
_Static_assert(sizeof(ADAPTERS_INFO) == 696, "IP_ADAPTER_INFO layout");
_Static_assert(offsetof(ADAPTERS_INFO, ip_list) == 440, "IP_ADAPTER_INFO layout");
_Static_assert(offsetof(ADAPTERS_INFO, primary_wins) == 592, "IP_ADAPTER_INFO layout");

typedef struct {
    int32_t index;
    char name[128];
} ADAPTERS_INDEX_MAP;

_Static_assert(sizeof(ADAPTERS_INDEX_MAP) == 132, "IP_ADAPTER_INDEX_MAP layout");

/* The list handed out by the last GetAdaptersInfo call, and its extra address nodes. */
static ADAPTERS_INFO *adapters_list;
static ADAPTERS_ADDR_STRING *adapters_extra[ADAPTERS_MAX * 8];
static int adapters_extra_count;

/* The addresses added by AddIPAddress; a context is its slot number + 1. */
static struct { int used; int ifindex; uint32_t address; int prefix; } adapters_contexts[ADAPTERS_MAX_CONTEXTS];

static void adapters_free_list(void)
{
    int i;
    for (i = 0; i < adapters_extra_count; i++)
        free(adapters_extra[i]);
    adapters_extra_count = 0;
    free(adapters_list);
    adapters_list = NULL;
}

static void adapters_set_addr(ADAPTERS_ADDR_STRING *s, const struct sockaddr *addr, const struct sockaddr *mask)
{
    inet_ntop(AF_INET, &((const struct sockaddr_in *)addr)->sin_addr, s->ip, sizeof(s->ip));
    if (mask != NULL)
        inet_ntop(AF_INET, &((const struct sockaddr_in *)mask)->sin_addr, s->mask, sizeof(s->mask));
    else
        strcpy(s->mask, "0.0.0.0");
}

/* Builds the adapter list afresh; returns the number of adapters. */
static int adapters_build(void)
{
    struct ifaddrs *ifa, *p;
    int count = 0, i;

    adapters_free_list();
    if (getifaddrs(&ifa) != 0)
        return 0;
    adapters_list = calloc(ADAPTERS_MAX, sizeof(ADAPTERS_INFO));
    for (p = ifa; p != NULL; p = p->ifa_next) {
        ADAPTERS_INFO *info;
        if (p->ifa_addr == NULL || p->ifa_addr->sa_family != AF_PACKET || (p->ifa_flags & IFF_LOOPBACK) || count == ADAPTERS_MAX)
            continue;
        const struct sockaddr_ll *ll = (const struct sockaddr_ll *)p->ifa_addr;
        info = &adapters_list[count++];
        strncpy(info->adapter_name, p->ifa_name, sizeof(info->adapter_name) - 1);
        strncpy(info->description, p->ifa_name, sizeof(info->description) - 1);
        info->address_length = ll->sll_halen > 8 ? 8 : ll->sll_halen;
        memcpy(info->address, ll->sll_addr, info->address_length);
        info->index = (int32_t)if_nametoindex(p->ifa_name);
        info->combo_index = info->index;
        info->type = ll->sll_hatype == ARPHRD_ETHER ? 6 : 1;
        strcpy(info->ip_list.ip, "0.0.0.0");
        strcpy(info->ip_list.mask, "0.0.0.0");
        strcpy(info->gateway.ip, "0.0.0.0");
        strcpy(info->dhcp_server.ip, "0.0.0.0");
    }
    for (p = ifa; p != NULL; p = p->ifa_next) {
        if (p->ifa_addr == NULL || p->ifa_addr->sa_family != AF_INET)
            continue;
        for (i = 0; i < count; i++) {
            ADAPTERS_INFO *info = &adapters_list[i];
            ADAPTERS_ADDR_STRING *last;
            if (strcmp(info->adapter_name, p->ifa_name) != 0)
                continue;
            if (strcmp(info->ip_list.ip, "0.0.0.0") == 0) {
                adapters_set_addr(&info->ip_list, p->ifa_addr, p->ifa_netmask);
                break;
            }
            if (adapters_extra_count == (int)(sizeof(adapters_extra) / sizeof(adapters_extra[0])))
                break;
            for (last = &info->ip_list; last->next != NULL; last = last->next)
                ;
            last->next = calloc(1, sizeof(ADAPTERS_ADDR_STRING));
            adapters_extra[adapters_extra_count++] = last->next;
            adapters_set_addr(last->next, p->ifa_addr, p->ifa_netmask);
            break;
        }
    }
    freeifaddrs(ifa);
    for (i = 0; i + 1 < count; i++)
        adapters_list[i].next = &adapters_list[i + 1];
    return count;
}

int GetAdaptersInfo(void *buffer, int32_t *size)
{
    int count;
    int32_t needed;

    if (size == NULL)
        return ADAPTERS_ERROR_INVALID_PARAMETER;
    count = adapters_build();
    if (count == 0)
        return ADAPTERS_ERROR_NO_DATA;
    needed = count * (int32_t)sizeof(ADAPTERS_INFO);
    if (buffer == NULL || *size < needed) {
        *size = needed;
        return ADAPTERS_ERROR_BUFFER_OVERFLOW;
    }
    memcpy(buffer, adapters_list, needed);
    return 0;
}

int GetInterfaceInfo(void *buffer, int32_t *size)
{
    struct if_nameindex *names, *p;
    int32_t count = 0, needed;
    ADAPTERS_INDEX_MAP *map;

    if (size == NULL)
        return ADAPTERS_ERROR_INVALID_PARAMETER;
    names = if_nameindex();
    if (names == NULL)
        return ADAPTERS_ERROR_GEN_FAILURE;
    for (p = names; p->if_index != 0; p++)
        if (strcmp(p->if_name, "lo") != 0)
            count++;
    needed = 4 + count * (int32_t)sizeof(ADAPTERS_INDEX_MAP);
    if (buffer == NULL || *size < needed) {
        *size = needed;
        if_freenameindex(names);
        return ADAPTERS_ERROR_INSUFFICIENT_BUFFER;
    }
    memset(buffer, 0, needed);
    memcpy(buffer, &count, 4);
    map = (ADAPTERS_INDEX_MAP *)((char *)buffer + 4);
    for (p = names; p->if_index != 0; p++) {
        if (strcmp(p->if_name, "lo") == 0)
            continue;
        map->index = (int32_t)p->if_index;
        strncpy(map->name, p->if_name, sizeof(map->name) - 1);
        map++;
    }
    if_freenameindex(names);
    return 0;
}

/* Sends an RTM_NEWADDR or RTM_DELADDR request and returns 0 or the negative errno of its answer. */
static int adapters_netlink_addr(int type, int flags, int ifindex, uint32_t address, int prefix)
{
    struct {
        struct nlmsghdr header;
        struct ifaddrmsg ifa;
        char attributes[64];
    } request;
    struct { struct nlmsghdr header; struct nlmsgerr error; } answer;
    struct sockaddr_nl kernel = { .nl_family = AF_NETLINK };
    struct rtattr *attribute;
    uint32_t broadcast = address | htonl(prefix == 0 ? 0xffffffffu : (prefix == 32 ? 0 : 0xffffffffu >> prefix));
    uint32_t values[3] = { address, address, broadcast };
    unsigned short kinds[3] = { IFA_LOCAL, IFA_ADDRESS, IFA_BROADCAST };
    int fd, i, result;
    ssize_t length;

    memset(&request, 0, sizeof(request));
    request.header.nlmsg_len = NLMSG_LENGTH(sizeof(struct ifaddrmsg));
    request.header.nlmsg_type = type;
    request.header.nlmsg_flags = NLM_F_REQUEST | NLM_F_ACK | flags;
    request.header.nlmsg_seq = 1;
    request.ifa.ifa_family = AF_INET;
    request.ifa.ifa_prefixlen = prefix;
    request.ifa.ifa_index = ifindex;
    for (i = 0; i < (type == RTM_NEWADDR ? 3 : 2); i++) {
        attribute = (struct rtattr *)((char *)&request + NLMSG_ALIGN(request.header.nlmsg_len));
        attribute->rta_type = kinds[i];
        attribute->rta_len = RTA_LENGTH(4);
        memcpy(RTA_DATA(attribute), &values[i], 4);
        request.header.nlmsg_len = NLMSG_ALIGN(request.header.nlmsg_len) + RTA_ALIGN(attribute->rta_len);
    }
    fd = socket(AF_NETLINK, SOCK_RAW | SOCK_CLOEXEC, NETLINK_ROUTE);
    if (fd < 0)
        return -errno;
    if (sendto(fd, &request, request.header.nlmsg_len, 0, (struct sockaddr *)&kernel, sizeof(kernel)) < 0) {
        result = -errno;
        close(fd);
        return result;
    }
    length = recv(fd, &answer, sizeof(answer), 0);
    result = length < 0 ? -errno : (answer.header.nlmsg_type == NLMSG_ERROR ? answer.error.error : 0);
    close(fd);
    return result;
}

static int adapters_prefix_of(uint32_t mask)
{
    uint32_t host = ntohl(mask);
    int prefix = 0;
    while (prefix < 32 && (host & (0x80000000u >> prefix)))
        prefix++;
    return prefix;
}

unsigned int AddIPAddress(uint32_t address, uint32_t mask, int32_t ifindex, void **context, void **instance)
{
    int slot, result, prefix = adapters_prefix_of(mask);

    if (context == NULL || instance == NULL)
        return ADAPTERS_ERROR_INVALID_PARAMETER;
    for (slot = 0; slot < ADAPTERS_MAX_CONTEXTS && adapters_contexts[slot].used; slot++)
        ;
    if (slot == ADAPTERS_MAX_CONTEXTS)
        return ADAPTERS_ERROR_GEN_FAILURE;
    result = adapters_netlink_addr(RTM_NEWADDR, NLM_F_CREATE | NLM_F_EXCL, ifindex, address, prefix);
    if (result == -EEXIST)
        return ADAPTERS_ERROR_OBJECT_ALREADY_EXISTS;
    if (result == -EPERM || result == -EACCES)
        return ADAPTERS_ERROR_ACCESS_DENIED;
    if (result == -ENODEV || result == -EINVAL)
        return ADAPTERS_ERROR_INVALID_PARAMETER;
    if (result != 0)
        return ADAPTERS_ERROR_GEN_FAILURE;
    adapters_contexts[slot].used = 1;
    adapters_contexts[slot].ifindex = ifindex;
    adapters_contexts[slot].address = address;
    adapters_contexts[slot].prefix = prefix;
    *context = (void *)(intptr_t)(slot + 1);
    *instance = (void *)(intptr_t)(slot + 1);
    return 0;
}

unsigned int DeleteIPAddress(void *context)
{
    intptr_t slot = (intptr_t)context - 1;
    int result;

    if (slot < 0 || slot >= ADAPTERS_MAX_CONTEXTS || !adapters_contexts[slot].used)
        return ADAPTERS_ERROR_INVALID_PARAMETER;
    adapters_contexts[slot].used = 0;
    result = adapters_netlink_addr(RTM_DELADDR, 0, adapters_contexts[slot].ifindex,
                                   adapters_contexts[slot].address, adapters_contexts[slot].prefix);
    if (result == -EPERM || result == -EACCES)
        return ADAPTERS_ERROR_ACCESS_DENIED;
    return result == 0 ? 0 : ADAPTERS_ERROR_GEN_FAILURE;
}

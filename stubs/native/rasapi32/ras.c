/*
 * Stand-in for rasapi32.dll (Windows Remote Access), for the PPP service's RasAPI (017) under
 * Mono. Only the functions the code calls are exported; strings are ANSI (CharSet.Auto is ANSI
 * under Mono), and the structures below mirror the marshalled layouts.
 *
 * Modems: every Unix stream socket in the folder $DIRECTLINE_DIR (default /tmp/directline) is a
 * dial-up device named like the socket; the DirectLine device stand-in (stubs/DirectLineDevice)
 * makes one while it is plugged in. Dialling connects to the device's socket and speaks:
 *   -> "ATD<number>\r"          <- "CONNECT\r\n"
 *   <- "IP <pc address> <device address>\r\n"   (the addresses IPCP would give each side)
 * after which the line stays open until either side closes it (hang-up or line drop).
 * Errors: device socket missing or refused 633, no CONNECT 678, no addresses 720.
 * The phonebook is kept in memory, per process. The event given to RasConnectionNotification is
 * a Mono wait handle, so it is set through the Mono runtime that hosts this library.
 */
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <unistd.h>
#include "../monohost.h"

#define ERROR_BUFFER_TOO_SMALL 603
#define ERROR_INVALID_HANDLE 6
#define ERROR_CANNOT_FIND_PHONEBOOK_ENTRY 623
#define ERROR_PORT_NOT_AVAILABLE 633
#define ERROR_NO_ANSWER 678
#define ERROR_PPP_NO_PROTOCOLS_CONFIGURED 720
#define ERROR_PROJECTION_NOT_COMPLETE 730
#define RASCS_OpenPort 0
#define RASCS_ConnectDevice 2
#define RASCS_DeviceConnected 3
#define RASCS_Projected 18
#define RASCS_Connected 0x2000
#define WM_RASDIALEVENT 0xCCCD

typedef struct { int32_t dwSize; char szDeviceType[17]; char szDeviceName[129]; } RASDEVINFO;
typedef struct { int32_t dwSize; char szEntryName[257]; int32_t dwFlags; char szPhonebookPath[261]; } RASENTRYNAME;
typedef struct { uint32_t dwSize, dwError; char szIpAddress[16]; char szServerIpAddress[16]; uint32_t dwOptions, dwServerOptions; } RASPPPIP;
typedef struct {
    int32_t dwSize; char szEntryName[257]; char szPhoneNumber[129]; char szCallbackNumber[129];
    char szUserName[257]; char szPassword[257]; char szDomain[16]; uint32_t dwSubEntry; int32_t dwCallbackId;
} RASDIALPARAMS;
#pragma pack(push, 4)
typedef struct {
    uint32_t dwSize; void *hrasconn; char szEntryName[257]; char szDeviceType[17]; char szDeviceName[129];
    char szPhonebook[260]; uint32_t dwSubEntry; unsigned char guidEntry[16]; uint32_t dwFlags; uint32_t luid[2];
} RASCONN;
#pragma pack(pop)
/* RASENTRY is only read: the phone number and the device name, at their marshalled offsets. */
#define RASENTRY_PHONE 27
#define RASENTRY_DEVICE 989

typedef void (*RasDialFunc1)(void *hrasconn, uint32_t unMsg, int32_t rascs, uint32_t dwError, uint32_t dwExtendedError);

struct entry { char name[257], device[129], phone[129]; struct entry *next; };
struct conn {
    intptr_t id; char entry[257], device[129], phone[129], pc[16], peer[16];
    int fd, connected, dropped, hungup; void *event; RasDialFunc1 notify;
    struct conn *next;
};

static pthread_mutex_t ras_lock = PTHREAD_MUTEX_INITIALIZER;
static struct entry *ras_entries;
static struct conn *ras_conns;
static intptr_t ras_next_id = 1;

static const char *ras_device_dir(void)
{
    const char *dir = getenv("DIRECTLINE_DIR");
    return dir && *dir ? dir : "/tmp/directline";
}

static void ras_copy(char *dst, const char *src, size_t size)
{
    size_t n = src ? strnlen(src, size - 1) : 0;
    memcpy(dst, src, n);
    dst[n] = 0;
}

static struct entry *ras_find_entry(const char *name)
{
    for (struct entry *e = ras_entries; e; e = e->next)
        if (strcmp(e->name, name) == 0) return e;
    return NULL;
}

static struct conn *ras_find_conn(void *h)
{
    for (struct conn *c = ras_conns; c; c = c->next)
        if (c->id == (intptr_t)h) return c;
    return NULL;
}

/* Sets a Mono wait handle (the IntPtr of WaitHandle.Handle), on a thread of its own: the dial
 * thread has been into managed code through the dial callback and may not attach again. */
static void *ras_set_mono_event_thread(void *handle)
{
    mono_host m;
    if (!mono_host_load(&m)) return NULL;
    void *thread = m.attach(m.root_domain());
    void *klass = m.class_from_name(m.corlib(), "System.Threading", "NativeEventCalls");
    void *method = klass ? m.method_from_name(klass, "SetEvent_internal", 1) : NULL;
    void *args[1] = { &handle };
    if (method) m.invoke(method, NULL, args, NULL);
    if (thread) m.detach(thread);
    return NULL;
}

static void ras_set_mono_event(void *handle)
{
    mono_host_run(ras_set_mono_event_thread, handle);
}

/* Reads one line (up to \n) from the device; 0 at end of line or on error. */
static int ras_read_line(int fd, char *buf, size_t size)
{
    size_t n = 0;
    char ch;
    while (n + 1 < size) {
        ssize_t r = read(fd, &ch, 1);
        if (r <= 0) return 0;
        if (ch == '\n') break;
        if (ch != '\r') buf[n++] = ch;
    }
    buf[n] = 0;
    return 1;
}

static void *ras_dial_thread(void *arg)
{
    struct conn *c = arg;
    uint32_t error = 0;
    char line[256];
    c->notify((void *)c->id, WM_RASDIALEVENT, RASCS_OpenPort, 0, 0);

    struct sockaddr_un addr = { .sun_family = AF_UNIX };
    int fd = -1;
    if (strlen(ras_device_dir()) + strlen(c->device) + 2 <= sizeof(addr.sun_path)) {
        sprintf(addr.sun_path, "%s/%s", ras_device_dir(), c->device);
        fd = socket(AF_UNIX, SOCK_STREAM, 0);
        if (fd >= 0 && connect(fd, (struct sockaddr *)&addr, sizeof(addr)) != 0) {
            close(fd);
            fd = -1;
        }
    }
    if (fd < 0) {
        error = ERROR_PORT_NOT_AVAILABLE;
    } else {
        pthread_mutex_lock(&ras_lock);
        c->fd = fd;
        int hungup = c->hungup;
        pthread_mutex_unlock(&ras_lock);
        c->notify((void *)c->id, WM_RASDIALEVENT, RASCS_ConnectDevice, 0, 0);
        snprintf(line, sizeof(line), "ATD%s\r", c->phone);
        if (hungup || write(fd, line, strlen(line)) < 0 || !ras_read_line(fd, line, sizeof(line)) || strcmp(line, "CONNECT") != 0) {
            error = ERROR_NO_ANSWER;
        } else {
            c->notify((void *)c->id, WM_RASDIALEVENT, RASCS_DeviceConnected, 0, 0);
            char pc[64], peer[64];
            if (!ras_read_line(fd, line, sizeof(line)) || sscanf(line, "IP %63s %63s", pc, peer) != 2) {
                error = ERROR_PPP_NO_PROTOCOLS_CONFIGURED;
            } else {
                pthread_mutex_lock(&ras_lock);
                ras_copy(c->pc, pc, sizeof(c->pc));
                ras_copy(c->peer, peer, sizeof(c->peer));
                c->connected = 1;
                pthread_mutex_unlock(&ras_lock);
                c->notify((void *)c->id, WM_RASDIALEVENT, RASCS_Projected, 0, 0);
            }
        }
    }
    if (error != 0) {
        pthread_mutex_lock(&ras_lock);
        c->dropped = 1;
        c->fd = -1;
        pthread_mutex_unlock(&ras_lock);
        if (fd >= 0) close(fd);
        c->notify((void *)c->id, WM_RASDIALEVENT, RASCS_OpenPort, error, 0);
        return NULL;
    }
    c->notify((void *)c->id, WM_RASDIALEVENT, RASCS_Connected, 0, 0);

    /* The line is up: wait for it to end, from either side. */
    while (read(fd, line, sizeof(line)) > 0)
        ;
    pthread_mutex_lock(&ras_lock);
    void *event = NULL;
    if (!c->hungup) {
        c->dropped = 1;
        event = c->event;
    }
    c->fd = -1;
    pthread_mutex_unlock(&ras_lock);
    close(fd);
    if (event) ras_set_mono_event(event);
    return NULL;
}

uint32_t RasDial(void *extensions, const char *phonebook, RASDIALPARAMS *params, uint32_t notifierType,
                 RasDialFunc1 notifier, void **handle)
{
    pthread_mutex_lock(&ras_lock);
    struct entry *e = ras_find_entry(params->szEntryName);
    if (!e) {
        pthread_mutex_unlock(&ras_lock);
        return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
    }
    struct conn *c = calloc(1, sizeof(*c));
    c->id = ras_next_id++;
    c->fd = -1;
    c->notify = notifier;
    ras_copy(c->entry, e->name, sizeof(c->entry));
    ras_copy(c->device, e->device, sizeof(c->device));
    ras_copy(c->phone, params->szPhoneNumber[0] ? params->szPhoneNumber : e->phone, sizeof(c->phone));
    c->next = ras_conns;
    ras_conns = c;
    *handle = (void *)c->id;
    pthread_mutex_unlock(&ras_lock);

    pthread_t thread;
    pthread_attr_t attr;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    pthread_create(&thread, &attr, ras_dial_thread, c);
    pthread_attr_destroy(&attr);
    return 0;
}

uint32_t RasHangUp(void *h)
{
    pthread_mutex_lock(&ras_lock);
    struct conn *c = ras_find_conn(h);
    if (!c) {
        pthread_mutex_unlock(&ras_lock);
        return ERROR_INVALID_HANDLE;
    }
    c->hungup = 1;
    c->connected = 0;
    if (c->fd >= 0) shutdown(c->fd, SHUT_RDWR);
    /* Unlinked, not freed: its dial thread may still be finishing. */
    for (struct conn **p = &ras_conns; *p; p = &(*p)->next)
        if (*p == c) { *p = c->next; break; }
    pthread_mutex_unlock(&ras_lock);
    return 0;
}

uint32_t RasConnectionNotification(void *h, void *event, uint32_t flags)
{
    pthread_mutex_lock(&ras_lock);
    struct conn *c = ras_find_conn(h);
    int now = c == NULL || c->dropped;
    if (c) c->event = event;
    pthread_mutex_unlock(&ras_lock);
    if (now && event) ras_set_mono_event(event);
    return c ? 0 : ERROR_INVALID_HANDLE;
}

uint32_t RasGetProjectionInfo(void *h, int32_t projection, RASPPPIP *info, uint32_t *size)
{
    pthread_mutex_lock(&ras_lock);
    struct conn *c = ras_find_conn(h);
    uint32_t result = c == NULL ? ERROR_INVALID_HANDLE : !c->connected ? ERROR_PROJECTION_NOT_COMPLETE : 0;
    if (result == 0) {
        info->dwError = 0;
        ras_copy(info->szIpAddress, c->pc, sizeof(info->szIpAddress));
        ras_copy(info->szServerIpAddress, c->peer, sizeof(info->szServerIpAddress));
    }
    pthread_mutex_unlock(&ras_lock);
    return result;
}

uint32_t RasEnumConnections(RASCONN *conns, int32_t *size, int32_t *count)
{
    pthread_mutex_lock(&ras_lock);
    int n = 0, room = *size / (int32_t)sizeof(RASCONN);
    for (struct conn *c = ras_conns; c; c = c->next) {
        if (c->dropped) continue;
        if (n < room) {
            RASCONN *r = &conns[n];
            memset((char *)r + sizeof(r->dwSize), 0, sizeof(*r) - sizeof(r->dwSize));
            r->dwSize = sizeof(RASCONN);
            r->hrasconn = (void *)c->id;
            ras_copy(r->szEntryName, c->entry, sizeof(r->szEntryName));
            ras_copy(r->szDeviceType, "modem", sizeof(r->szDeviceType));
            ras_copy(r->szDeviceName, c->device, sizeof(r->szDeviceName));
        }
        n++;
    }
    pthread_mutex_unlock(&ras_lock);
    *count = n;
    if (n > room) {
        *size = n * sizeof(RASCONN);
        return ERROR_BUFFER_TOO_SMALL;
    }
    return 0;
}

uint32_t RasEnumDevices(RASDEVINFO *devices, int32_t *size, int32_t *count)
{
    int n = 0, room = *size / (int32_t)sizeof(RASDEVINFO);
    DIR *dir = opendir(ras_device_dir());
    struct dirent *d;
    while (dir && (d = readdir(dir)) != NULL) {
        char path[4096];
        struct stat st;
        snprintf(path, sizeof(path), "%s/%s", ras_device_dir(), d->d_name);
        if (stat(path, &st) != 0 || !S_ISSOCK(st.st_mode)) continue;
        if (n < room) {
            devices[n].dwSize = sizeof(RASDEVINFO);
            ras_copy(devices[n].szDeviceType, "modem", sizeof(devices[n].szDeviceType));
            ras_copy(devices[n].szDeviceName, d->d_name, sizeof(devices[n].szDeviceName));
        }
        n++;
    }
    if (dir) closedir(dir);
    *count = n;
    if (n > room) {
        *size = n * sizeof(RASDEVINFO);
        return ERROR_BUFFER_TOO_SMALL;
    }
    return 0;
}

uint32_t RasEnumEntries(void *reserved, const char *phonebook, RASENTRYNAME *names, int32_t *size, int32_t *count)
{
    pthread_mutex_lock(&ras_lock);
    int n = 0, room = *size / (int32_t)sizeof(RASENTRYNAME);
    for (struct entry *e = ras_entries; e; e = e->next, n++) {
        if (n < room) {
            names[n].dwSize = sizeof(RASENTRYNAME);
            ras_copy(names[n].szEntryName, e->name, sizeof(names[n].szEntryName));
            names[n].dwFlags = 0;
            names[n].szPhonebookPath[0] = 0;
        }
    }
    pthread_mutex_unlock(&ras_lock);
    *count = n;
    if (n > room) {
        *size = n * sizeof(RASENTRYNAME);
        return ERROR_BUFFER_TOO_SMALL;
    }
    return 0;
}

uint32_t RasSetEntryProperties(const char *phonebook, const char *name, const char *rasEntry, int32_t entrySize,
                               void *deviceInfo, int32_t deviceInfoSize)
{
    if (!name || !*name || !rasEntry) return 87; /* ERROR_INVALID_PARAMETER */
    pthread_mutex_lock(&ras_lock);
    struct entry *e = ras_find_entry(name);
    if (!e) {
        e = calloc(1, sizeof(*e));
        ras_copy(e->name, name, sizeof(e->name));
        e->next = ras_entries;
        ras_entries = e;
    }
    ras_copy(e->phone, rasEntry + RASENTRY_PHONE, sizeof(e->phone));
    ras_copy(e->device, rasEntry + RASENTRY_DEVICE, sizeof(e->device));
    pthread_mutex_unlock(&ras_lock);
    return 0;
}

uint32_t RasSetEntryDialParams(const char *phonebook, RASDIALPARAMS *params, int32_t removePassword)
{
    pthread_mutex_lock(&ras_lock);
    struct entry *e = ras_find_entry(params->szEntryName);
    if (e && params->szPhoneNumber[0]) ras_copy(e->phone, params->szPhoneNumber, sizeof(e->phone));
    pthread_mutex_unlock(&ras_lock);
    return e ? 0 : ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
}

uint32_t RasDeleteEntry(const char *phonebook, const char *name)
{
    pthread_mutex_lock(&ras_lock);
    for (struct entry **p = &ras_entries; *p; p = &(*p)->next) {
        if (strcmp((*p)->name, name) == 0) {
            struct entry *e = *p;
            *p = e->next;
            free(e);
            pthread_mutex_unlock(&ras_lock);
            return 0;
        }
    }
    pthread_mutex_unlock(&ras_lock);
    return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
}

uint32_t RasGetErrorString(uint32_t error, char *buffer, int32_t size)
{
    const char *text;
    switch (error) {
    case ERROR_CANNOT_FIND_PHONEBOOK_ENTRY: text = "The phonebook entry was not found."; break;
    case ERROR_PORT_NOT_AVAILABLE: text = "The modem is not available (not plugged in or in use)."; break;
    case ERROR_NO_ANSWER: text = "There was no answer."; break;
    case ERROR_PPP_NO_PROTOCOLS_CONFIGURED: text = "No PPP control protocols could be negotiated."; break;
    case ERROR_PROJECTION_NOT_COMPLETE: text = "The projection information is not available yet."; break;
    case ERROR_INVALID_HANDLE: text = "The connection handle is invalid."; break;
    default: text = NULL; break;
    }
    if (size <= 0) return ERROR_BUFFER_TOO_SMALL;
    if (text) ras_copy(buffer, text, size);
    else snprintf(buffer, size, "Remote Access error %u.", error);
    return 0;
}

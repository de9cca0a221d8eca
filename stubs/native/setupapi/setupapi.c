/* Stand-in for the setupapi.dll functions that Omron.Alranor.Modules.Device (002) calls (and for
 * kernel32's FormatMessage on its error path), acting on a device list instead of Windows' device
 * tree. Device.dll maps setupapi.dll and kernel32.dll here with <dllmap> (its .dll.config).
 *
 * The device list is a text file named by $OMRON_DEVICE_LIST (default /tmp/omron-devices.list),
 * read afresh at every enumeration. One device a line, '#' starts a comment line, fields joined
 * by '|':
 *
 *   class|instance id|description|friendly name|driver|mfg|service|present
 *
 *   class          setup class name, e.g. Ports or MODEM (compared without case)
 *   instance id    device instance id, e.g. USB\VID_0590&PID_00AA\0001; the device's registry key
 *                  is HKLM\SYSTEM\CurrentControlSet\Enum\<instance id> (CM_Get_Device_ID)
 *   description    SPDRP_DEVICEDESC (the managers find their devices by it, e.g.
 *                  "OMRON USB AbstractControl", "OMRON USB DirectLine")
 *   friendly name  SPDRP_FRIENDLYNAME (may be empty: the description is shown instead)
 *   driver         SPDRP_DRIVER, the key below HKLM\SYSTEM\CurrentControlSet\Control\Class
 *   mfg, service   SPDRP_MFG, SPDRP_SERVICE (may be empty)
 *   present        "present" (plugged in) or "absent" (installed, unplugged)
 *
 * Plugging a device in is adding its line (or changing absent to present), unplugging is changing
 * present to absent or removing the line; the values the managers read from the registry
 * (Enum\<instance id>\Device Parameters: PortName, DeviceStatus, Product, ...) are written with
 * Mono's registry, e.g. by `mono bin/SerialDevice.exe plug` (stubs/SerialDevice).
 *
 * SetupDiGetClassDevs: the devices of the class (all classes with DIGCF_ALLCLASSES), only the
 * present ones with DIGCF_PRESENT. A class GUID is derived from the class name. DevInst is a hash
 * of the instance id, which the cfgmgr32 stand-in maps back. Strings come back in UTF-16LE.
 *
 * Enable/Disable also stand for the device's driver as the services see it: the driver writes
 * DeviceStatus (1 enabled, 2 disabled) under the device's Device Parameters and sets its named
 * event Global\OCUsbSerial_DeviceEnable or ...Disable. Mono keeps registry writes and named events
 * per process (and the registry's cache per application domain), so both are done through the
 * Mono runtime that hosts this library, in the caller's domain.
 *
 * Plugging and unplugging are the drivers' events too (Global\OCUsbSerial_Device... of the
 * DirectLine driver, Global\OCUsbAc_Device... of the AbstractControl one): Windows shares them
 * between processes, Mono does not, so once a service run by mono-service has enumerated devices
 * a thread of this library reads the list every half second and, when a device has come (or
 * gone), sets both drivers' Enable (or Disable) event in that process. */
#include "devicelist.h"
#include "../monohost.h"
#include <unistd.h>

#define DIGCF_PRESENT 0x2
#define DIGCF_ALLCLASSES 0x4
#define REG_SZ 1
#define DIF_PROPERTYCHANGE 0x12

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

typedef struct {
    uint32_t cbSize;
    GUID ClassGuid;
    uint32_t DevInst;
    void *Reserved;
} SP_DEVINFO_DATA;

typedef struct {
    int count;
    stub_device *devices;
    int state;   /* StateChange of the last SetupDiSetClassInstallParams: DICS_ENABLE 1, DICS_DISABLE 2 */
} devinfo_set;

static GUID class_guid(const char *name)
{
    GUID g;
    uint32_t h = devlist_hash(name);
    int i;
    g.d1 = h;
    h = h * 1103515245u + 12345u;
    g.d2 = (uint16_t)h;
    g.d3 = (uint16_t)(h >> 16);
    for (i = 0; i < 8; i++) {
        h = h * 1103515245u + 12345u;
        g.d4[i] = (uint8_t)(h >> 24);
    }
    return g;
}

static stub_device *find(devinfo_set *set, SP_DEVINFO_DATA *data)
{
    int i;
    for (i = 0; set && data && i < set->count; i++)
        if (set->devices[i].devinst == data->DevInst) return &set->devices[i];
    return NULL;
}

int SetupDiClassGuidsFromName(const char *name, GUID *guids, uint32_t size, uint32_t *required)
{
    if (!name) return 0;
    if (required) *required = 1;
    if (size < 1 || !guids) return 0;
    guids[0] = class_guid(name);
    return 1;
}

/* Sets the named event (EventWaitHandle.OpenExisting) that code of the domain waits on; nothing
 * when no one has made it. The calling thread must be attached to the runtime. */
static void set_named_event(mono_host *m, void *domain, const char *name)
{
    void *event_class = m->class_from_name(m->corlib(), "System.Threading", "EventWaitHandle");
    void *open = event_class ? m->method_from_name(event_class, "OpenExisting", 1) : NULL;
    void *set = event_class ? m->method_from_name(event_class, "Set", 0) : NULL;
    void *wait_handle = m->class_from_name(m->corlib(), "System.Threading", "WaitHandle");
    void *close = wait_handle ? m->method_from_name(wait_handle, "Close", 0) : NULL;
    void *args[1] = { m->new_string(domain, name) }, *exc = NULL;
    if (!open || !set || !close) return;
    void *event = m->invoke(open, NULL, args, &exc);
    if (!event || exc) return;
    m->invoke(set, event, NULL, &exc);
    m->invoke(close, event, NULL, &exc);
}

/* True when a device present in a is not present in b. */
static int presence_lost(stub_device *a, int na, stub_device *b, int nb)
{
    int i, j;
    for (i = 0; i < na; i++) {
        if (strcasecmp(a[i].field[F_PRESENT], "present") != 0) continue;
        for (j = 0; j < nb; j++)
            if (b[j].devinst == a[i].devinst && strcasecmp(b[j].field[F_PRESENT], "present") == 0) break;
        if (j == nb) return 1;
    }
    return 0;
}

/* On a thread of its own that ends after it: a thread left attached to the runtime, or detached
 * and still running, keeps the runtime from stopping. */
static void *report_presence(void *change)
{
    mono_host m;
    char name[64];
    if (!mono_host_load(&m)) return NULL;
    void *domain = m.root_domain(), *thread = m.attach(domain);
    snprintf(name, sizeof name, "Global\\OCUsbSerial_Device%s", (char *)change);
    set_named_event(&m, domain, name);
    snprintf(name, sizeof name, "Global\\OCUsbAc_Device%s", (char *)change);
    set_named_event(&m, domain, name);
    if (thread) m.detach(thread);
    return NULL;
}

static void *watch_thread(void *unused)
{
    stub_device *before, *now;
    int n_before = devlist_read(&before), n_now;
    for (;;) {
        usleep(500000);
        n_now = devlist_read(&now);
        int plugged = presence_lost(now, n_now, before, n_before), unplugged = presence_lost(before, n_before, now, n_now);
        free(before);
        before = now;
        n_before = n_now;
        if (plugged) mono_host_run(report_presence, "Enable");
        if (unplugged) mono_host_run(report_presence, "Disable");
    }
    return NULL;
}

/* Only in a service run by mono-service: the services wait on these events (a client does not,
 * and a test that runs a service in its own process sets them itself). */
static void start_watch(void)
{
    mono_host m;
    pthread_t thread;
    char command[4096] = "";
    FILE *f = fopen("/proc/self/cmdline", "r");
    size_t n = f ? fread(command, 1, sizeof command - 1, f) : 0;
    if (f) fclose(f);
    for (size_t i = 0; i < n; i++) if (!command[i]) command[i] = ' ';
    if (strstr(command, "mono-service") && mono_host_load(&m) && pthread_create(&thread, NULL, watch_thread, NULL) == 0)
        pthread_detach(thread);
}

void *SetupDiGetClassDevs(GUID *guid, int enumerator, void *hwnd, int flags)
{
    static pthread_once_t watching = PTHREAD_ONCE_INIT;
    pthread_once(&watching, start_watch);
    stub_device *all;
    int n = devlist_read(&all), i;
    devinfo_set *set = calloc(1, sizeof *set);
    set->devices = calloc(n ? n : 1, sizeof(stub_device));
    for (i = 0; i < n; i++) {
        GUID g = class_guid(all[i].field[F_CLASS]);
        if (!(flags & DIGCF_ALLCLASSES) && (!guid || memcmp(&g, guid, sizeof g) != 0)) continue;
        if ((flags & DIGCF_PRESENT) && strcasecmp(all[i].field[F_PRESENT], "present") != 0) continue;
        set->devices[set->count++] = all[i];
    }
    free(all);
    return set;
}

int SetupDiDestroyDeviceInfoList(void *handle)
{
    devinfo_set *set = handle;
    if (!set) return 0;
    free(set->devices);
    free(set);
    return 1;
}

int SetupDiEnumDeviceInfo(void *handle, uint32_t index, SP_DEVINFO_DATA *data)
{
    devinfo_set *set = handle;
    if (!set || !data || index >= (uint32_t)set->count) return 0;
    data->ClassGuid = class_guid(set->devices[index].field[F_CLASS]);
    data->DevInst = set->devices[index].devinst;
    return 1;
}

int SetupDiGetDeviceRegistryProperty(void *handle, SP_DEVINFO_DATA *data, uint32_t property,
                                     uint32_t *type, uint8_t *buffer, uint32_t size, uint32_t *required)
{
    stub_device *dev = find(handle, data);
    const char *value;
    uint32_t len, i;
    if (!dev) return 0;
    switch (property) {
    case 0x0: value = dev->field[F_DESC]; break;
    case 0x4: value = dev->field[F_SERVICE]; break;
    case 0x9: value = dev->field[F_DRIVER]; break;
    case 0xB: value = dev->field[F_MFG]; break;
    case 0xC: value = dev->field[F_FRIENDLY]; break;
    default: return 0;
    }
    if (!*value) return 0;
    len = (uint32_t)strlen(value);
    if (type) *type = REG_SZ;
    if (required) *required = (len + 1) * 2;
    if (!buffer || size < (len + 1) * 2) return 0;
    for (i = 0; i <= len; i++) {   /* the list is ASCII: one UTF-16LE unit a byte */
        buffer[2 * i] = (uint8_t)value[i];
        buffer[2 * i + 1] = 0;
    }
    return 1;
}

/* The driver's report of a state change (see the top), on a thread of its own attached to Mono. */
typedef struct { char key[340]; int state; void *domain; } driver_report;

static void *driver_report_thread(void *arg)
{
    driver_report *r = arg;
    mono_host m;
    if (!r->domain || !mono_host_load(&m)) return NULL;
    void *domain = r->domain, *thread = m.attach(domain), *exc = NULL;
    /* Through a key that is closed again: the static Registry.SetValue leaves its key cached, and
     * the process then no longer reads what other processes write there. */
    void *key_class = m.class_from_name(m.corlib(), "Microsoft.Win32", "RegistryKey");
    void *open_base = key_class ? m.method_from_name(key_class, "OpenBaseKey", 2) : NULL;
    void *create = key_class ? m.method_from_name(key_class, "CreateSubKey", 1) : NULL;
    void *set_value = key_class ? m.method_from_name(key_class, "SetValue", 2) : NULL;
    void *flush = key_class ? m.method_from_name(key_class, "Flush", 0) : NULL;
    void *close = key_class ? m.method_from_name(key_class, "Close", 0) : NULL;
    int32_t hive = (int32_t)0x80000002, view = 0;   /* RegistryHive.LocalMachine, RegistryView.Default */
    void *base_args[2] = { &hive, &view };
    void *base = open_base && create && set_value && flush && close ? m.invoke(open_base, NULL, base_args, &exc) : NULL;
    void *name[1] = { base && !exc ? m.new_string(domain, r->key) : NULL };
    void *key = name[0] ? m.invoke(create, base, name, &exc) : NULL;
    if (key && !exc) {
        void *args[2] = { m.new_string(domain, "DeviceStatus"), m.box(domain, m.int32_class(), &r->state) };
        m.invoke(set_value, key, args, &exc);
        m.invoke(flush, key, NULL, &exc);
        m.invoke(close, key, NULL, &exc);
    }
    if (base) m.invoke(close, base, NULL, &exc);
    set_named_event(&m, domain, r->state == 2 ? "Global\\OCUsbSerial_DeviceDisable" : "Global\\OCUsbSerial_DeviceEnable");
    if (thread) m.detach(thread);
    return NULL;
}

/* Enable/Disable (DIF_PROPERTYCHANGE with SP_PROPCHANGE_PARAMS {8, 0x12, state, scope, profile}):
 * the parameters are checked and the state kept for the class installer, which reports it as the
 * driver does. */
int SetupDiSetClassInstallParams(void *handle, SP_DEVINFO_DATA *data, int32_t *params, int size)
{
    if (!find(handle, data) || !params || size < 20 || params[0] != 8 || params[1] != DIF_PROPERTYCHANGE) return 0;
    ((devinfo_set *)handle)->state = params[2];
    return 1;
}

int SetupDiCallClassInstaller(uint32_t function, void *handle, SP_DEVINFO_DATA *data)
{
    stub_device *dev = find(handle, data);
    int state = handle ? ((devinfo_set *)handle)->state : 0;
    if (function != DIF_PROPERTYCHANGE || !dev || (state != 1 && state != 2)) return 0;
    void *(*domain_get)(void) = dlsym(RTLD_DEFAULT, "mono_domain_get");
    driver_report r = { .state = state, .domain = domain_get ? domain_get() : NULL };
    snprintf(r.key, sizeof r.key, "SYSTEM\\CurrentControlSet\\Enum\\%s\\Device Parameters", dev->field[F_ID]);
    mono_host_run(driver_report_thread, &r);
    return 1;
}

/* Removing a device drops its line from the list. */
int SetupDiRemoveDevice(void *handle, SP_DEVINFO_DATA *data)
{
    stub_device *dev = find(handle, data), *all;
    int n, i, j;
    FILE *f;
    if (!dev) return 0;
    n = devlist_read(&all);
    f = fopen(devlist_path(), "w");
    if (!f) { free(all); return 0; }
    for (i = 0; i < n; i++) {
        if (all[i].devinst == dev->devinst) continue;
        for (j = 0; j < DEV_FIELDS; j++) fprintf(f, j ? "|%s" : "%s", all[i].field[j]);
        fputc('\n', f);
    }
    fclose(f);
    free(all);
    return 1;
}

/* kernel32 FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, ...): the text of a system error code. */
uint32_t FormatMessage(uint32_t flags, void *source, uint32_t id, uint32_t language, char *buffer, int size, void *args)
{
    int n;
    if (!buffer || size <= 0) return 0;
    n = snprintf(buffer, size, "System error %u.", id);
    return n < size ? (uint32_t)n : (uint32_t)size - 1;
}

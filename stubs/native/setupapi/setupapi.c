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
 * Mono runtime that hosts this library, in the caller's domain. */
#include "devicelist.h"
#include "../monohost.h"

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

void *SetupDiGetClassDevs(GUID *guid, int enumerator, void *hwnd, int flags)
{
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
    void *registry = m.class_from_name(m.corlib(), "Microsoft.Win32", "Registry");
    void *set_value = registry ? m.method_from_name(registry, "SetValue", 3) : NULL;
    void *event_class = m.class_from_name(m.corlib(), "System.Threading", "EventWaitHandle");
    void *open = event_class ? m.method_from_name(event_class, "OpenExisting", 1) : NULL;
    void *set = event_class ? m.method_from_name(event_class, "Set", 0) : NULL;
    void *wait_handle = m.class_from_name(m.corlib(), "System.Threading", "WaitHandle");
    void *close = wait_handle ? m.method_from_name(wait_handle, "Close", 0) : NULL;
    if (set_value) {
        void *args[3] = { m.new_string(domain, r->key), m.new_string(domain, "DeviceStatus"), m.box(domain, m.int32_class(), &r->state) };
        m.invoke(set_value, NULL, args, &exc);
    }
    if (open && set && close) {
        void *name[1] = { m.new_string(domain, r->state == 2 ? "Global\\OCUsbSerial_DeviceDisable" : "Global\\OCUsbSerial_DeviceEnable") };
        exc = NULL;
        void *event = m.invoke(open, NULL, name, &exc);   /* no one waiting: not opened, nothing to set */
        if (event && !exc) {
            m.invoke(set, event, NULL, &exc);
            m.invoke(close, event, NULL, &exc);
        }
    }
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
    snprintf(r.key, sizeof r.key, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\%s\\Device Parameters", dev->field[F_ID]);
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

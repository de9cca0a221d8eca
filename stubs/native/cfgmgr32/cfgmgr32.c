/* Stand-in for the Cfgmgr32.dll functions that Omron.Alranor.Modules.Device (002) calls, on the
 * device list of the setupapi stand-in (stubs/native/setupapi/setupapi.c has its format).
 * CM_Get_Device_ID turns a DevInst handed out by SetupDiEnumDeviceInfo back into the device's
 * instance id (UTF-16); the root node is located and re-enumerated by re-reading the list. */
#include <stdint.h>
#include "../setupapi/devicelist.h"

#define CR_SUCCESS 0
#define CR_NO_SUCH_DEVINST 0xD
#define CR_BUFFER_SMALL 0x1A

int CM_Get_Device_ID(uint32_t devinst, uint16_t *buffer, int length, int flags)
{
    stub_device *all;
    int n = devlist_read(&all), i, result = CR_NO_SUCH_DEVINST;
    for (i = 0; i < n; i++) {
        if (all[i].devinst != devinst) continue;
        const char *id = all[i].field[F_ID];
        int len = (int)strlen(id), j;
        if (len + 1 > length) { result = CR_BUFFER_SMALL; break; }
        for (j = 0; j <= len; j++) buffer[j] = (unsigned char)id[j];
        result = CR_SUCCESS;
        break;
    }
    free(all);
    return result;
}

/* The root device node (a null device id): handle 0. */
uint32_t CM_Locate_DevNode_Ex(uint32_t *devinst, void *device_id, uint32_t flags, void *machine)
{
    if (!devinst || device_id) return CR_NO_SUCH_DEVINST;
    *devinst = 0;
    return CR_SUCCESS;
}

/* Re-enumeration: the list is read afresh at each enumeration already. */
uint32_t CM_Reenumerate_DevNode_Ex(uint32_t devinst, uint32_t flags, void *machine)
{
    return CR_SUCCESS;
}

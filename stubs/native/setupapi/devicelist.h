/* The device list shared by the setupapi and cfgmgr32 stand-ins (included by both; see setupapi.c
 * for the file format). The list is read afresh at each call, so a line added or changed while a
 * program runs is seen by its next enumeration. */
#ifndef STUB_DEVICELIST_H
#define STUB_DEVICELIST_H
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DEVLIST_DEFAULT "/tmp/omron-devices.list"
#define DEV_FIELDS 8
enum { F_CLASS, F_ID, F_DESC, F_FRIENDLY, F_DRIVER, F_MFG, F_SERVICE, F_PRESENT };

typedef struct {
    char field[DEV_FIELDS][256];
    uint32_t devinst;
} stub_device;

static const char *devlist_path(void)
{
    const char *path = getenv("OMRON_DEVICE_LIST");
    return path && *path ? path : DEVLIST_DEFAULT;
}

/* FNV-1a of the upper-cased text: the device instance handle of an instance id (never 0). */
static uint32_t devlist_hash(const char *text)
{
    uint32_t h = 2166136261u;
    for (; *text; text++) {
        h ^= (unsigned char)toupper((unsigned char)*text);
        h *= 16777619u;
    }
    return h ? h : 1;
}

/* Reads the list into *out (malloc'd); returns the number of devices. */
static int devlist_read(stub_device **out)
{
    FILE *f = fopen(devlist_path(), "r");
    int count = 0, size = 0;
    char line[2048];
    *out = NULL;
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        char *p = line, *end;
        int i;
        stub_device dev;
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '#' || line[0] == 0) continue;
        memset(&dev, 0, sizeof dev);
        for (i = 0; i < DEV_FIELDS && p; i++) {
            end = strchr(p, '|');
            if (end) *end = 0;
            size_t len = strlen(p) < sizeof dev.field[i] ? strlen(p) : sizeof dev.field[i] - 1;
            memcpy(dev.field[i], p, len);
            p = end ? end + 1 : NULL;
        }
        if (!dev.field[F_CLASS][0] || !dev.field[F_ID][0]) continue;
        dev.devinst = devlist_hash(dev.field[F_ID]);
        if (count == size) {
            size = size ? size * 2 : 8;
            *out = realloc(*out, size * sizeof(stub_device));
        }
        (*out)[count++] = dev;
    }
    fclose(f);
    return count;
}
#endif

/* Stand-in for the COM ports of the serial device stand-in (stubs/SerialDevice), loaded into the
 * serial service with LD_PRELOAD=bin/libcomport.so. It does two things, and only for them:
 *  - a COM port name opened as a path ("COM7", as Windows and the registry's PortName name it) is
 *    opened as $OMRON_COMPORT_DIR/COM7 (default /tmp/omron-comports), the link that the device
 *    stand-in makes to its pseudo-terminal;
 *  - on a pseudo-terminal the modem-line ioctls (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC), which a pty
 *    answers with ENOTTY on this kernel and which Mono's SerialPort.Open does not tolerate, succeed
 *    as on a port with every line up.
 * Everything else goes to the C library unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

static const char *map_port(const char *path, char *buffer, size_t size)
{
    const char *dir = getenv("OMRON_COMPORT_DIR");
    const char *p;
    if (!path || strncmp(path, "COM", 3) != 0 || !path[3]) return path;
    for (p = path + 3; *p; p++)
        if (*p < '0' || *p > '9') return path;
    snprintf(buffer, size, "%s/%s", dir && *dir ? dir : "/tmp/omron-comports", path);
    return buffer;
}

#define OPEN_WRAPPER(name)                                                  \
    int name(const char *path, int flags, ...)                              \
    {                                                                       \
        static int (*real)(const char *, int, ...);                         \
        char buffer[4096];                                                  \
        mode_t mode = 0;                                                    \
        if (!real) real = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, #name); \
        if (flags & (O_CREAT | O_TMPFILE)) {                                \
            va_list ap;                                                     \
            va_start(ap, flags);                                            \
            mode = va_arg(ap, mode_t);                                      \
            va_end(ap);                                                     \
        }                                                                   \
        return real(map_port(path, buffer, sizeof buffer), flags, mode);   \
    }

OPEN_WRAPPER(open)
OPEN_WRAPPER(open64)

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;
    if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    result = real(fd, request, arg);
    if (result == -1 && errno == ENOTTY && isatty(fd) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        errno = 0;
        return 0;
    }
    return result;
}

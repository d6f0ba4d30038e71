/*
 * Stand-in for a serial device's modem lines (RTS, DTR, CTS, ...), for tests
 * and the example only: it is not part of the ConnectorTool library.
 *
 * There is no serial device on the test machine; a pseudo-terminal pair made by
 * socat plays the port and the device. Mono's SerialPort sets RTS on Open() and
 * sets RTS/DTR through the TIOCMGET/TIOCMSET ioctls, which the kernel answers
 * with ENOTTY on a pseudo-terminal. Put in LD_PRELOAD, this ioctl hands every
 * call on to the real one and, only where that answers ENOTTY to TIOCMGET or
 * TIOCMSET, answers from a word of modem-line bits that it keeps per file
 * descriptor.
 *
 * Build: gcc -shared -fPIC -o libmodemlines.so modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

#define MAX_FD 4096

static int lines[MAX_FD];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && fd >= 0 && fd < MAX_FD && arg != NULL)
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = lines[fd];
            return 0;
        }
        if (request == TIOCMSET)
        {
            lines[fd] = *(const int *)arg;
            return 0;
        }
    }
    return result;
}

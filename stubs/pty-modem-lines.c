/* Stand-in support for the board on a serial port: loaded with LD_PRELOAD, it lets Mono's
 * SerialPort set the modem lines (DTR, RTS) on a pseudo-terminal, which has none. Where the real
 * ioctl fails with ENOTTY, TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC succeed, TIOCMGET giving 0;
 * nothing else changes. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        result = 0;
    }
    return result;
}

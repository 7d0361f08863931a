/* Stand-in help for the ModuLock controller stand-in: an LD_PRELOAD library that lets Mono's
 * SerialPort open a pseudo-terminal. Every ioctl goes to the real one; only the modem-line calls
 * (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC), which a pty refuses with ENOTTY, are turned into
 * success, TIOCMGET reporting no lines set. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}

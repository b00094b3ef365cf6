/* ptyfix.c - LD_PRELOAD library for the Linux/Mono port: lets Mono's
 * System.IO.Ports.SerialPort open a pseudo-terminal (such as the one the
 * modem stand-in modemstub offers) by making the modem-control ioctls
 * TIOCMBIS/TIOCMBIC/TIOCMGET (and TIOCMSET, which Mono uses when DtrEnable or
 * RtsEnable is set), which a pty refuses, succeed. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real) {
        *(void **)&real = dlsym(RTLD_NEXT, "ioctl");
        if (!real) {
            errno = ENOSYS;
            return -1;
        }
    }
    r = real(fd, request, arg);
    if (r == -1 && (errno == ENOTTY || errno == EINVAL)
        && (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET
            || request == TIOCMSET)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return r;
}

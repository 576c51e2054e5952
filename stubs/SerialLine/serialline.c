/*
 * Stand-in for the modem-control lines of a serial cable. Preloaded (LD_PRELOAD) into a program
 * that opens a pty as its serial port: where TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC fail on the pty
 * ("Inappropriate ioctl for device"), it answers as a cable would, keeping the bits set per fd.
 * Without it SerialPort.Open() with DtrEnable = true fails on a pty.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

#define MAX_FDS 4096

static int lines[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    int ret = real_ioctl(fd, request, arg);
    if (ret == -1 && (errno == ENOTTY || errno == EINVAL) && fd >= 0 && fd < MAX_FDS && arg != 0)
    {
        int *bits = (int *)arg;
        switch (request)
        {
        case TIOCMGET:
            *bits = lines[fd];
            return 0;
        case TIOCMSET:
            lines[fd] = *bits;
            return 0;
        case TIOCMBIS:
            lines[fd] |= *bits;
            return 0;
        case TIOCMBIC:
            lines[fd] &= ~*bits;
            return 0;
        }
    }
    return ret;
}

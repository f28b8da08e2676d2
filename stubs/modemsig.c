/* modemsig.c - a stand-in for a serial port's modem-control lines (DTR, RTS, CTS, DSR, CD) where the
 * serial device is a pseudo-terminal, which has none: loaded with LD_PRELOAD, it makes the
 * modem-signal ioctls (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) succeed on a terminal whose driver
 * refuses them, so Mono's SerialPort opens a pty (e.g. one end of a socat pair). The lines are kept
 * as one set of bits. Every other ioctl, and these on a real serial port, go on to libc. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r;
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!next)
        next = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    r = next(fd, request, arg);
    if (r != -1 || !isatty(fd))
        return r;
    switch (request)
    {
    case TIOCMGET:
        *(int *)arg = lines;
        return 0;
    case TIOCMSET:
        lines = *(int *)arg;
        return 0;
    case TIOCMBIS:
        lines |= *(int *)arg;
        return 0;
    case TIOCMBIC:
        lines &= ~*(int *)arg;
        return 0;
    }
    return r;
}

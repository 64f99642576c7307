/* Stand-in for the modem-control lines (DTR, RTS, ...) of the sensor's USB-to-UART bridge, which a
   pseudo-terminal does not have: preloaded (LD_PRELOAD=libPtyModemLines.so) into the process that
   opens the serial port, it answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on a pseudo-terminal with
   a line state kept per descriptor, where the terminal itself refuses them. Every other ioctl, and
   these on any other device, go to the C library unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FDS 4096
static int line_state[MAX_FDS];

static int is_pty(int fd)
{
    struct stat st;
    /* Unix98 pseudo-terminal slaves use character majors 136 to 143. */
    return fd >= 0 && fd < MAX_FDS && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) &&
           major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    int *bits, result, saved;

    va_start(args, request);
    bits = va_arg(args, int *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, bits);
    if (result != -1 || (errno != ENOTTY && errno != EINVAL) || bits == NULL ||
        (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC))
        return result;

    saved = errno;
    if (!is_pty(fd)) {
        errno = saved;
        return result;
    }
    switch (request) {
    case TIOCMGET: *bits = line_state[fd]; break;
    case TIOCMSET: line_state[fd] = *bits; break;
    case TIOCMBIS: line_state[fd] |= *bits; break;
    default: line_state[fd] &= ~*bits; break;
    }
    return 0;
}

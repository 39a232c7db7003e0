/* LD_PRELOAD stand-in for the modem lines of a real serial port. Mono's SerialPort reads and sets
 * the modem-control lines (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) when it opens a port; on a
 * pseudo-terminal, such as one end of a socat pty pair, those ioctls fail with ENOTTY and the
 * port does not open. For a pty this answers them instead: every line clear, and setting a line
 * succeeds. Every other ioctl, and these on any other device, go to the C library as they are. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int is_pty(int fd)
{
    struct stat st;
    /* Unix98 pty slaves have majors 136-143, their masters (/dev/ptmx clones) major 5, minor 2
     * and majors 128-135. */
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    unsigned int m = major(st.st_rdev);
    return (m >= 128 && m <= 143) || (m == 5 && minor(st.st_rdev) == 2);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY && is_pty(fd) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return rc;
}

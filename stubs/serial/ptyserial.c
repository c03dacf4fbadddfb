/*
 * Stand-in for what a pseudo-terminal lacks of a serial line: modem lines and the character frame.
 * Preloaded (LD_PRELOAD) into the process that opens the port, it changes only two things:
 * (a) the modem-line ioctls (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) succeed on a descriptor that
 *     has no modem lines (ENOTTY), TIOCMGET reporting none set;
 * (b) tcsetattr succeeds when all that the pty dropped lies in CSIZE/PARENB/PARODD/CSTOPB, and
 *     tcgetattr then gives those requested bits back on that descriptor.
 * Everything else goes to the C library unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

#define FRAME_BITS (CSIZE | PARENB | PARODD | CSTOPB)
#define MAX_FD 4096

/* The frame bits last requested on each descriptor whose pty dropped them; 0 where none. */
static tcflag_t requested[MAX_FD];
static char faked[MAX_FD];

static int real_tcgetattr(int fd, struct termios *t)
{
    static int (*real)(int, struct termios *);
    if (!real)
        real = (int (*)(int, struct termios *))dlsym(RTLD_NEXT, "tcgetattr");
    return real(fd, t);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return result;
}

int tcsetattr(int fd, int action, const struct termios *t)
{
    static int (*real)(int, int, const struct termios *);
    if (!real)
        real = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

    int result = real(fd, action, t);
    if (fd < 0 || fd >= MAX_FD)
        return result;
    faked[fd] = 0;
    if (result == -1 && errno == EINVAL)
    {
        struct termios now;
        int saved = errno;
        if (real_tcgetattr(fd, &now) == 0 &&
            now.c_iflag == t->c_iflag && now.c_oflag == t->c_oflag && now.c_lflag == t->c_lflag &&
            ((now.c_cflag ^ t->c_cflag) & ~(tcflag_t)FRAME_BITS) == 0)
        {
            requested[fd] = t->c_cflag & FRAME_BITS;
            faked[fd] = 1;
            errno = 0;
            return 0;
        }
        errno = saved;
    }
    return result;
}

int tcgetattr(int fd, struct termios *t)
{
    int result = real_tcgetattr(fd, t);
    if (result == 0 && fd >= 0 && fd < MAX_FD && faked[fd])
        t->c_cflag = (t->c_cflag & ~(tcflag_t)FRAME_BITS) | requested[fd];
    return result;
}

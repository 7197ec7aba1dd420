/* Stands in for the modem-control lines of a serial port on a pseudo-terminal, which has none: Mono's
   SerialPort.Open sets DTR/RTS (TIOCMGET, then TIOCMSET/TIOCMBIS/TIOCMBIC), which a Linux pty refuses with
   ENOTTY. Loaded with LD_PRELOAD into the process that opens the pty: on a terminal that refuses them, these
   calls keep the line states here as a serial line would; every other call goes to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    int (*real)(int, unsigned long, void *) = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real(fd, request, arg);
    if (result == -1 && errno == ENOTTY && isatty(fd))
    {
        int *value = (int *)arg;
        switch (request)
        {
            case TIOCMGET: *value = lines; return 0;
            case TIOCMSET: lines = *value; return 0;
            case TIOCMBIS: lines |= *value; return 0;
            case TIOCMBIC: lines &= ~*value; return 0;
        }
        errno = ENOTTY;
    }
    return result;
}

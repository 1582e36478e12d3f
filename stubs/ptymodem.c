/*
 * Part of the stand-in for the serial device (see README): an LD_PRELOAD library for Mono's
 * SerialPort on a pty. SerialPort.Open sets RTS/DTR through the TIOCMGET/TIOCMSET ioctls, which
 * a pty lacks ("Inappropriate ioctl for device"). When the kernel answers ENOTTY to one of those
 * two calls on a terminal, this library answers it from a modem-line state of its own; every
 * other call is passed on unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int modem_lines = TIOCM_DTR | TIOCM_RTS;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    int *lines;
    int result;

    va_start(args, request);
    lines = va_arg(args, int *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, lines);
    if (result == -1 && errno == ENOTTY && isatty(fd)) {
        if (request == TIOCMGET) {
            *lines = modem_lines;
            return 0;
        }
        if (request == TIOCMSET) {
            modem_lines = *lines;
            return 0;
        }
    }
    return result;
}

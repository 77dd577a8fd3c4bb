/*
 * ptymodem: a library preloaded into mono (LD_PRELOAD) so that SerialPort.Open works on the
 * pseudo-terminal of the NXT stand-in (stubs/nxt.py). Mono sets DTR and RTS with ioctl
 * TIOCMGET/TIOCMSET, which a pseudo-terminal refuses with ENOTTY: where the real ioctl fails
 * so, these two requests succeed, TIOCMGET reporting no modem lines set. Every other call
 * passes through unchanged.
 * Build: gcc -shared -fPIC -o stubs/ptymodem.so stubs/ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list args;
	void *argument;
	int result;

	va_start(args, request);
	argument = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, argument);
	if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
		if (request == TIOCMGET)
			*(int *)argument = 0;
		return 0;
	}
	return result;
}

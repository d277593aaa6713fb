/* Stand-in for a USB serial adapter's modem lines, preloaded (LD_PRELOAD) into the program: a pty has
   no DTR/RTS, so the modem-line ioctls that Mono's SerialPort makes succeed there as on an adapter. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...) {
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	va_start(args, request);
	void *arg = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	int result = real_ioctl(fd, request, arg);
	if (result < 0 && (errno == EINVAL || errno == ENOTTY) &&
		(request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET) *(int *)arg = 0;
		return 0;
	}
	return result;
}

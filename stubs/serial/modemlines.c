/* modemlines.c - LD_PRELOAD stand-in for a real serial line's modem-control lines
 * (DTR/RTS/CTS...), so Mono's SerialPort can open a pseudo-terminal made by socat.
 * Build: gcc -shared -fPIC -o libmodemlines.so modemlines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_bits = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int rc, saved;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);

	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	saved = errno;
	rc = real_ioctl(fd, request, arg);
	if (rc != -1 || (errno != ENOTTY && errno != EINVAL))
		return rc;

	switch (request) {
	case TIOCMGET: *(int *)arg = modem_bits; break;
	case TIOCMSET: modem_bits = *(int *)arg; break;
	default: return rc;
	}
	errno = saved;
	return 0;
}

/* modemstub.c - stand-in for the cellular modem's serial port, used by the
 * SIM-slot tools of the Linux/Mono port. "modemstub com9" answers like a
 * Sierra modem (AT!UIMS), "modemstub com16" like a Quectel one (AT+QDSIM).
 * It serves a pseudo-terminal and makes a symlink PORTNAME -> /dev/pts/N in
 * the working directory; clients open PORTNAME (Mono needs LD_PRELOAD of
 * libptyfix.so for that). Like a real port, a client that opens it does not
 * get answers left unread by an earlier client. */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/inotify.h>
#include <termios.h>
#include <unistd.h>

static const char *port;
static int quectel;
static int slot;

static void on_signal(int sig)
{
    (void)sig;
    unlink(port);
    _exit(0);
}

static int prefix(const char *s, const char *p)
{
    return strncasecmp(s, p, strlen(p)) == 0;
}

/* Slot number after prefix p, or -1 if s is not p followed by digits. */
static int number(const char *s, const char *p)
{
    char *end;
    long n;

    if (!prefix(s, p))
        return -1;
    s += strlen(p);
    if (*s < '0' || *s > '9')
        return -1;
    n = strtol(s, &end, 10);
    return *end || n > 99 ? -1 : (int)n;
}

static void answer(const char *cmd, char *out, size_t size)
{
    const char *ok = "\r\nOK\r\n";
    int n;

    if (strcasecmp(cmd, "ATE0") == 0) {
        snprintf(out, size, "%s", ok);
    } else if (!quectel && prefix(cmd, "AT!ENTERCND=")) {
        snprintf(out, size, "%s", ok);
    } else if (!quectel && strcasecmp(cmd, "AT!UIMS?") == 0) {
        snprintf(out, size, "\r\n!UIMS: %d\r\n%s", slot, ok);
    } else if (!quectel && (n = number(cmd, "AT!UIMS=")) >= 0) {
        slot = n;
        snprintf(out, size, "%s", ok);
    } else if (quectel && strcasecmp(cmd, "AT+QDSIM?") == 0) {
        snprintf(out, size, "\r\n+QDSIM: %d\r\n%s", slot, ok);
    } else if (quectel && (n = number(cmd, "AT+QDSIM=")) >= 0) {
        slot = n;
        snprintf(out, size, "%s", ok);
    } else if (quectel && strcasecmp(cmd, "AT+CFUN=1,1") == 0) {
        snprintf(out, size, "%s", ok);
    } else {
        snprintf(out, size, "\r\nERROR\r\n");
    }
}

static void reply(int master, const char *cmd)
{
    char out[128], line[128];
    size_t off = 0, len;
    ssize_t w;
    const char *p, *q;

    printf("< %s\n", cmd);
    answer(cmd, out, sizeof out);
    for (p = out; *p; p = q) {
        p += strspn(p, "\r\n");
        q = p + strcspn(p, "\r\n");
        if (q > p) {
            snprintf(line, sizeof line, "%.*s", (int)(q - p), p);
            printf("> %s\n", line);
        }
    }
    fflush(stdout);
    len = strlen(out);
    while (off < len) {
        w = write(master, out + off, len - off);
        if (w < 0 && errno == EINTR)
            continue;
        if (w < 0)
            break;
        off += (size_t)w;
    }
}

int main(int argc, char **argv)
{
    struct termios t;
    struct sigaction sa;
    char buf[256], cmd[512], *slave;
    struct pollfd pf[2];
    size_t clen = 0;
    ssize_t n, i;
    int master, sfd, ino;

    if (argc != 2 || (strcasecmp(argv[1], "com9") && strcasecmp(argv[1], "com16"))) {
        fprintf(stderr, "usage: modemstub com9|com16\n");
        return 2;
    }
    port = argv[1];
    quectel = strcasecmp(port, "com16") == 0;

    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) < 0 || unlockpt(master) < 0
        || !(slave = ptsname(master))) {
        perror("modemstub: pty");
        return 1;
    }
    /* Keep the slave open ourselves so the master never sees EIO. */
    sfd = open(slave, O_RDWR | O_NOCTTY);
    if (sfd < 0 || tcgetattr(sfd, &t) < 0) {
        perror("modemstub: slave");
        return 1;
    }
    cfmakeraw(&t);
    tcsetattr(sfd, TCSANOW, &t);
    /* Told when a client opens the slave, to drop stale answers then. */
    ino = inotify_init1(IN_NONBLOCK);
    if (ino >= 0 && inotify_add_watch(ino, slave, IN_OPEN) < 0) {
        close(ino);
        ino = -1;
    }
    pf[0].fd = ino;
    pf[0].events = POLLIN;
    pf[1].fd = master;
    pf[1].events = POLLIN;

    unlink(port);
    if (symlink(slave, port) < 0) {
        perror("modemstub: symlink");
        return 1;
    }
    memset(&sa, 0, sizeof sa);
    sa.sa_handler = on_signal;
    sigaction(SIGTERM, &sa, NULL);
    sigaction(SIGINT, &sa, NULL);
    printf("listening %s -> %s\n", port, slave);
    fflush(stdout);

    for (;;) {
        if (poll(pf, 2, -1) < 0) {
            if (errno == EINTR)
                continue;
            perror("modemstub: poll");
            break;
        }
        if (pf[0].revents & POLLIN) {
            while (read(ino, buf, sizeof buf) > 0)
                ;
            tcflush(sfd, TCIFLUSH);
            clen = 0;
        }
        if (!(pf[1].revents & (POLLIN | POLLHUP | POLLERR)))
            continue;
        n = read(master, buf, sizeof buf);
        if (n < 0 && errno == EINTR)
            continue;
        if (n < 0) {
            perror("modemstub: read");
            break;
        }
        for (i = 0; i < n; i++) {
            if (buf[i] == '\r' || buf[i] == '\n') {
                cmd[clen] = '\0';
                if (clen)
                    reply(master, cmd);
                clen = 0;
            } else if (clen < sizeof cmd - 1) {
                cmd[clen++] = buf[i];
            }
        }
    }
    unlink(port);
    return 1;
}

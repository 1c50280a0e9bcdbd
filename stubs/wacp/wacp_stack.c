/*
 * STAND-IN for the native WACP stack (see wacp.h): the stack, its transports and connections,
 * messages, errors and keep-alive.
 *
 * ETHERNET runs on real sockets: "TCP:<address>:<port>" (streams) and "UDP:<address>:<port>[:<n>]"
 * (datagrams). SERIAL, USB, BLUETOOTH, VIRTUAL_CHANNEL and LOCAL_DEVICE are Unix-domain stream
 * sockets in the folder named by WACP_DEVICE_DIR, one socket file per port, named by the
 * connection string up to its first ':' (or by the stack type's name when the string is empty).
 *
 * Frames between two stacks: u8 kind, u32 length, payload (big-endian; on UDP one per datagram).
 *   HELLO: the 16-byte rendezvous GUID, sent by both ends when they connect.
 *   MSG: u32 message class id, then the serialized object or nothing.
 *   ERR: u8 error type, u32 message class id, u32 object class id, u16 code, u8 what follows
 *        (0 nothing, 1 a serialized object, 2 raw bytes), then it.
 *   DISC: u16 reason (a CConDDescriptor descriptor).  KA / KA_REPLY: keep-alive, empty.
 */
#define _GNU_SOURCE
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <signal.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <arpa/inet.h>
#include "wacp.h"

enum { F_HELLO = 1, F_MSG, F_ERR, F_DISC, F_KA, F_KA_REPLY };
enum { ST_SERIAL = 1, ST_ETHERNET, ST_USB, ST_BLUETOOTH, ST_ZIGBEE, ST_VIRTUAL, ST_LOCAL };
enum { REASON_NORMAL = 0, REASON_KEEPALIVE = 1, REASON_REMOVAL = 2 };
enum { KA_ON = 0, KA_OFF = 1 };

#define RECV_MSG_CONN 0x1E00001u
#define RECV_MSG_DISCONN 0x1E00100u
#define DESCRIPTOR_CLASS 0x1E0003u

typedef uint32_t (*recv_msg_cb)(void *device, uint32_t msg, void *buffer);
typedef uint32_t (*recv_err_cb)(void *device, uint8_t type, uint32_t classid, void *buffer);

typedef struct stack stack;

typedef struct transport {
    stack *s;
    int fd;                     /* -1: a port with no device folder */
    int udp;
    char path[sizeof(((struct sockaddr_un *)0)->sun_path)];
    struct transport *next;
} transport;

typedef struct device {
    stack *s;
    int fd;                     /* UDP devices of a listening transport share its socket */
    int own_fd;
    int udp;
    struct sockaddr_in peer;
    int dead;                   /* disconnected: no more frames either way */
    int announced;
    uint8_t guid[16];
    uint8_t *in;                /* stream bytes not yet a whole frame */
    size_t inlen;
    int ka_on, ka_interval, ka_timeout;
    double last_rx, last_tx;
    pthread_mutex_t send_lock;
    struct device *next;
} device;

struct stack {
    recv_msg_cb on_msg;
    recv_err_cb on_err;
    pthread_t thread;
    int wake[2];
    int stop;
    pthread_mutex_t lock;
    transport *transports;
    device *devices;
};

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static void wake(stack *s)
{
    char c = 0;
    if (write(s->wake[1], &c, 1) < 0) { /* the loop wakes on its own timeout */ }
}

/* ---------------------------------------------------------------- frames */

static int send_frame(device *d, uint8_t kind, const uint8_t *payload, uint32_t len)
{
    uint8_t *f;
    ssize_t n;
    size_t off = 0;
    int ok = 1;
    if (d->dead || d->fd < 0)
        return 0;
    f = malloc(len + 5);
    f[0] = kind;
    wr32(f + 1, len);
    if (len)
        memcpy(f + 5, payload, len);
    pthread_mutex_lock(&d->send_lock);
    if (d->udp)
        ok = (d->own_fd ? send(d->fd, f, len + 5, 0)
              : sendto(d->fd, f, len + 5, 0, (struct sockaddr *)&d->peer, sizeof d->peer)) == (ssize_t)(len + 5);
    else
        while (off < len + 5) {
            n = send(d->fd, f + off, len + 5 - off, MSG_NOSIGNAL);
            if (n <= 0) { ok = 0; break; }
            off += (size_t)n;
        }
    d->last_tx = now();
    pthread_mutex_unlock(&d->send_lock);
    free(f);
    return ok;
}

static device *new_device(stack *s, int fd, int own_fd, int udp)
{
    device *d = calloc(1, sizeof *d);
    d->s = s;
    d->fd = fd;
    d->own_fd = own_fd;
    d->udp = udp;
    d->ka_interval = 5;
    d->ka_timeout = 15;
    d->last_rx = d->last_tx = now();
    pthread_mutex_init(&d->send_lock, NULL);
    pthread_mutex_lock(&s->lock);
    d->next = s->devices;
    s->devices = d;
    pthread_mutex_unlock(&s->lock);
    return d;
}

/* Ends a connection on this side; the peer is told the reason unless it is gone. */
static void end_device(device *d, int tell, uint16_t reason)
{
    uint8_t r[2] = { reason >> 8, reason & 0xFF };
    if (d->dead)
        return;
    if (tell)
        send_frame(d, F_DISC, r, 2);
    d->dead = 1;
    if (d->own_fd && d->fd >= 0)
        shutdown(d->fd, SHUT_RDWR);
    wake(d->s);
}

static void report_disconnect(device *d, uint16_t reason)
{
    handle *h = create_handle(DESCRIPTOR_CLASS, 0xFFFF);
    uint32_t size;
    uint8_t *b;
    set_u16(h, 0, reason);
    b = serialize_handle(h, &size);
    close_handle(h);
    d->s->on_msg(d, RECV_MSG_DISCONN, b);
    free(b);
}

/* Acts on one whole frame from a device; called on the receive thread with no lock held. */
static void handle_frame(device *d, uint8_t kind, const uint8_t *p, uint32_t len)
{
    d->last_rx = now();
    switch (kind) {
    case F_HELLO:
        if (len >= 16)
            memcpy(d->guid, p, 16);
        if (!d->announced) {
            d->announced = 1;
            d->s->on_msg(d, RECV_MSG_CONN, NULL);
        }
        break;
    case F_MSG:
        if (len >= 4 && d->announced)
            d->s->on_msg(d, rd32(p), len > 4 ? (void *)(p + 4) : NULL);
        break;
    case F_ERR:
        if (len >= 12 && d->announced)
            d->s->on_err(d, p[0], rd32(p + 5), p[11] == 1 && len > 12 ? (void *)(p + 12) : NULL);
        break;
    case F_DISC:
        if (!d->dead) {
            d->dead = 1;
            if (d->own_fd)
                shutdown(d->fd, SHUT_RDWR);
            if (d->announced)
                report_disconnect(d, len >= 2 ? (uint16_t)(p[0] << 8 | p[1]) : REASON_NORMAL);
        }
        break;
    case F_KA:
        send_frame(d, F_KA_REPLY, NULL, 0);
        break;
    }
}

/* ---------------------------------------------------------------- receive thread */

static void lost(device *d)
{
    if (d->dead)
        return;
    d->dead = 1;
    if (d->announced)
        report_disconnect(d, REASON_REMOVAL);
}

static void read_stream(device *d)
{
    uint8_t tmp[65536];
    ssize_t n = recv(d->fd, tmp, sizeof tmp, 0);
    if (n <= 0) {
        lost(d);
        close(d->fd);
        d->fd = -1;
        return;
    }
    d->in = realloc(d->in, d->inlen + (size_t)n);
    memcpy(d->in + d->inlen, tmp, (size_t)n);
    d->inlen += (size_t)n;
    while (d->inlen >= 5 && d->inlen >= 5 + (size_t)rd32(d->in + 1) && !d->dead) {
        uint32_t len = rd32(d->in + 1);
        uint8_t *frame = malloc(len + 5);
        memcpy(frame, d->in, len + 5);
        memmove(d->in, d->in + len + 5, d->inlen - len - 5);
        d->inlen -= len + 5;
        handle_frame(d, frame[0], frame + 5, len);
        free(frame);
    }
}

static void read_datagram(stack *s, int fd, device *connected)
{
    uint8_t tmp[65536];
    struct sockaddr_in from;
    socklen_t fl = sizeof from;
    ssize_t n = recvfrom(fd, tmp, sizeof tmp, 0, (struct sockaddr *)&from, &fl);
    device *d = connected;
    if (n < 5 || (size_t)n < 5 + rd32(tmp + 1))
        return;
    if (!d) {
        pthread_mutex_lock(&s->lock);
        for (d = s->devices; d; d = d->next)
            if (d->udp && !d->own_fd && d->fd == fd && !d->dead
                && d->peer.sin_port == from.sin_port && d->peer.sin_addr.s_addr == from.sin_addr.s_addr)
                break;
        pthread_mutex_unlock(&s->lock);
        if (!d) {
            if (tmp[0] != F_HELLO)
                return;
            d = new_device(s, fd, 0, 1);
            d->peer = from;
            send_frame(d, F_HELLO, rndz_guid, 16);
        }
    }
    if (!d->dead)
        handle_frame(d, tmp[0], tmp + 5, rd32(tmp + 1));
}

static void accept_on(transport *t)
{
    int fd = accept(t->fd, NULL, NULL);
    device *d;
    if (fd < 0)
        return;
    d = new_device(t->s, fd, 1, 0);
    send_frame(d, F_HELLO, rndz_guid, 16);
}

static void check_keepalive(stack *s)
{
    device *d, *expired = NULL;
    double t = now();
    pthread_mutex_lock(&s->lock);
    for (d = s->devices; d; d = d->next) {
        if (d->dead || !d->announced || !d->ka_on)
            continue;
        if (t - d->last_rx > d->ka_timeout) {
            expired = d;
            break;
        }
        if (t - d->last_tx >= d->ka_interval)
            send_frame(d, F_KA, NULL, 0);
    }
    pthread_mutex_unlock(&s->lock);
    if (expired) {
        end_device(expired, 0, REASON_KEEPALIVE);
        report_disconnect(expired, REASON_KEEPALIVE);
    }
}

typedef struct { int fd; transport *t; device *d; } watch;

static void *receive_loop(void *arg)
{
    stack *s = arg;
    while (!s->stop) {
        struct pollfd fds[256];
        watch w[256];
        int n = 0, i;
        transport *t;
        device *d;
        fds[n].fd = s->wake[0]; fds[n].events = POLLIN; w[n].t = NULL; w[n].d = NULL; n++;
        pthread_mutex_lock(&s->lock);
        for (t = s->transports; t && n < 256; t = t->next)
            if (t->fd >= 0) {
                fds[n].fd = t->fd; fds[n].events = POLLIN; w[n].t = t; w[n].d = NULL; n++;
            }
        for (d = s->devices; d && n < 256; d = d->next) {
            if (d->dead && d->own_fd && d->fd >= 0) {
                close(d->fd);
                d->fd = -1;
            }
            if (!d->dead && d->own_fd && d->fd >= 0) {
                fds[n].fd = d->fd; fds[n].events = POLLIN; w[n].t = NULL; w[n].d = d; n++;
            }
        }
        pthread_mutex_unlock(&s->lock);
        if (poll(fds, n, 100) < 0 && errno != EINTR)
            break;
        for (i = 0; i < n && !s->stop; i++) {
            if (!fds[i].revents)
                continue;
            if (i == 0) {
                char buf[64];
                if (read(s->wake[0], buf, sizeof buf) < 0) { /* nothing to drain */ }
            } else if (w[i].t) {
                if (w[i].t->fd != fds[i].fd)
                    continue;       /* stopped meanwhile */
                if (w[i].t->udp)
                    read_datagram(s, fds[i].fd, NULL);
                else
                    accept_on(w[i].t);
            } else if (!w[i].d->dead && w[i].d->fd == fds[i].fd) {
                if (w[i].d->udp)
                    read_datagram(s, fds[i].fd, w[i].d);
                else
                    read_stream(w[i].d);
            }
        }
        check_keepalive(s);
    }
    return NULL;
}

/* ---------------------------------------------------------------- stack */

EXPORT stack *Initialize(recv_msg_cb on_msg, recv_err_cb on_err)
{
    stack *s = calloc(1, sizeof *s);
    signal(SIGPIPE, SIG_IGN);
    s->on_msg = on_msg;
    s->on_err = on_err;
    pthread_mutex_init(&s->lock, NULL);
    if (pipe(s->wake) < 0) {
        free(s);
        return NULL;
    }
    fcntl(s->wake[0], F_SETFL, O_NONBLOCK);
    pthread_create(&s->thread, NULL, receive_loop, s);
    return s;
}

EXPORT void Terminate(stack *s)
{
    transport *t;
    device *d;
    if (!s)
        return;
    s->stop = 1;
    wake(s);
    if (pthread_equal(pthread_self(), s->thread))
        pthread_detach(s->thread);
    else
        pthread_join(s->thread, NULL);
    for (d = s->devices; d; d = d->next) {
        end_device(d, 1, REASON_NORMAL);
        if (d->own_fd && d->fd >= 0)
            close(d->fd);
    }
    for (t = s->transports; t; t = t->next)
        if (t->fd >= 0) {
            close(t->fd);
            if (t->path[0])
                unlink(t->path);
        }
}

EXPORT char *GetStackVersion(void)
{
    return strdup("WACP stand-in 1.0");
}

/* ---------------------------------------------------------------- transports */

static const char *type_name(int type)
{
    static const char *names[] = { "UNKNOWN", "SERIAL", "ETHERNET", "USB", "BLUETOOTH", "ZIGBEE", "VIRTUAL_CHANNEL", "LOCAL_DEVICE" };
    return type >= 0 && type <= 7 ? names[type] : "UNKNOWN";
}

/* The socket file of a device-folder port; 0 when WACP_DEVICE_DIR is not set. */
static int port_path(int type, const char *conn, struct sockaddr_un *a)
{
    const char *dir = getenv("WACP_DEVICE_DIR");
    size_t n = conn ? strcspn(conn, ":") : 0;
    if (!dir || !*dir)
        return 0;
    memset(a, 0, sizeof *a);
    a->sun_family = AF_UNIX;
    if (n)
        snprintf(a->sun_path, sizeof a->sun_path, "%s/%.*s", dir, (int)n, conn);
    else
        snprintf(a->sun_path, sizeof a->sun_path, "%s/%s", dir, type_name(type));
    return 1;
}

/* "TCP:<address>:<port>..." or "UDP:..."; gives 1 for UDP, 0 for TCP, -1 when malformed. */
static int inet_address(const char *conn, struct sockaddr_in *a)
{
    char host[64];
    int port, udp;
    if (!conn || (strncmp(conn, "TCP:", 4) && strncmp(conn, "UDP:", 4)))
        return -1;
    udp = conn[0] == 'U';
    if (sscanf(conn + 4, "%63[^:]:%d", host, &port) != 2)
        return -1;
    memset(a, 0, sizeof *a);
    a->sin_family = AF_INET;
    a->sin_port = htons((uint16_t)port);
    if (inet_pton(AF_INET, host, &a->sin_addr) != 1)
        return -1;
    return udp;
}

EXPORT transport *Listen(stack *s, uint32_t timeout, int type, const char *conn)
{
    transport *t;
    int fd = -1, udp = 0, one = 1;
    struct sockaddr_un un;
    (void)timeout;
    if (!s)
        return NULL;
    t = calloc(1, sizeof *t);
    if (type == ST_ETHERNET) {
        struct sockaddr_in a;
        udp = inet_address(conn, &a);
        if (udp < 0 || (fd = socket(AF_INET, udp ? SOCK_DGRAM : SOCK_STREAM, 0)) < 0)
            goto fail;
        setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
        if (bind(fd, (struct sockaddr *)&a, sizeof a) < 0 || (!udp && listen(fd, 8) < 0))
            goto fail;
    } else if (port_path(type, conn, &un)) {
        unlink(un.sun_path);
        if ((fd = socket(AF_UNIX, SOCK_STREAM, 0)) < 0
            || bind(fd, (struct sockaddr *)&un, sizeof un) < 0 || listen(fd, 8) < 0)
            goto fail;
        memcpy(t->path, un.sun_path, sizeof t->path);
    }
    t->s = s;
    t->fd = fd;
    t->udp = udp;
    pthread_mutex_lock(&s->lock);
    t->next = s->transports;
    s->transports = t;
    pthread_mutex_unlock(&s->lock);
    wake(s);
    return t;
fail:
    if (fd >= 0)
        close(fd);
    free(t);
    return NULL;
}

EXPORT device *Connect(stack *s, uint32_t timeout, int type, const char *conn)
{
    int fd = -1, udp = 0;
    device *d;
    (void)timeout;
    if (!s)
        return NULL;
    if (type == ST_ETHERNET) {
        struct sockaddr_in a;
        udp = inet_address(conn, &a);
        if (udp < 0 || (fd = socket(AF_INET, udp ? SOCK_DGRAM : SOCK_STREAM, 0)) < 0)
            return NULL;
        if (connect(fd, (struct sockaddr *)&a, sizeof a) < 0) {
            close(fd);
            return NULL;
        }
        if (!udp) {
            int one = 1;
            setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
        }
    } else {
        struct sockaddr_un un;
        if (!port_path(type, conn, &un) || (fd = socket(AF_UNIX, SOCK_STREAM, 0)) < 0)
            return NULL;
        if (connect(fd, (struct sockaddr *)&un, sizeof un) < 0) {
            close(fd);
            return NULL;
        }
    }
    d = new_device(s, fd, 1, udp);
    send_frame(d, F_HELLO, rndz_guid, 16);
    wake(s);
    return d;
}

static int is_transport(stack *s, void *h)
{
    transport *t;
    int found = 0;
    pthread_mutex_lock(&s->lock);
    for (t = s->transports; t; t = t->next)
        if ((void *)t == h)
            found = 1;
    pthread_mutex_unlock(&s->lock);
    return found;
}

EXPORT int Disconnect(stack *s, void *h)
{
    if (!s || !h)
        return 0;
    if (is_transport(s, h)) {
        transport *t = h;
        pthread_mutex_lock(&s->lock);
        if (t->fd >= 0) {
            shutdown(t->fd, SHUT_RDWR);
            close(t->fd);
            if (t->path[0])
                unlink(t->path);
        }
        t->fd = -1;
        pthread_mutex_unlock(&s->lock);
        wake(s);
        return 1;
    }
    end_device(h, 1, REASON_NORMAL);
    return 1;
}

/* ---------------------------------------------------------------- messages and errors */

static int send_message(device *d, uint32_t msg, handle *h, short *crc)
{
    uint32_t size = 0;
    uint8_t *obj = h ? serialize_handle(h, &size) : NULL;
    uint8_t *p = malloc(size + 4);
    int ok;
    wr32(p, msg);
    if (obj)
        memcpy(p + 4, obj, size);
    if (crc)
        *crc = obj ? (short)(obj[6] << 8 | obj[7]) : 0;
    ok = send_frame(d, F_MSG, p, size + 4);
    free(obj);
    free(p);
    return ok;
}

EXPORT int Execute(stack *s, device *d, uint32_t msg, handle *h)
{
    return s && d && send_message(d, msg, h, NULL);
}

EXPORT int ExecuteExt(stack *s, device *d, uint32_t msg, handle *h, short *crc)
{
    *crc = 0;
    return s && d && send_message(d, msg, h, crc);
}

static void send_error(device *d, uint32_t msg, uint32_t cls, uint8_t type, uint16_t code,
                       uint8_t what, const uint8_t *data, uint32_t size)
{
    uint8_t *p = malloc(size + 12);
    p[0] = type;
    wr32(p + 1, msg);
    wr32(p + 5, cls);
    p[9] = code >> 8; p[10] = code;
    p[11] = what;
    if (size)
        memcpy(p + 12, data, size);
    send_frame(d, F_ERR, p, size + 12);
    free(p);
}

EXPORT void SendError(stack *s, device *d, uint32_t msg, uint32_t cls, uint8_t type, uint16_t code, handle *h)
{
    uint32_t size = 0;
    uint8_t *obj = h ? serialize_handle(h, &size) : NULL;
    if (s && d)
        send_error(d, msg, cls, type, code, obj ? 1 : 0, obj, size);
    free(obj);
}

EXPORT void SendErrorExt(stack *s, device *d, uint32_t msg, uint32_t cls, uint8_t type, uint16_t code,
                         const uint8_t *data, int16_t size)
{
    if (s && d)
        send_error(d, msg, cls, type, code, 2, data, size > 0 ? (uint32_t)size : 0);
}

/* A new CRNDZDStd handle holding the peer's rendezvous GUID. */
EXPORT handle *GetGUIDHandle(stack *s, device *d)
{
    handle *h;
    if (!s || !d)
        return NULL;
    h = create_handle(0x1D0000, 0xFFFF);
    set_bytes(h, 0, d->guid, 16);
    return h;
}

/* ---------------------------------------------------------------- keep-alive */

EXPORT int GetKeepAlive(stack *s, device *d, int *flag)
{
    if (!s || !d)
        return 0;
    *flag = d->ka_on;
    return 1;
}

EXPORT int SetKeepAlive(stack *s, device *d, int flag)
{
    if (!s || !d || d->dead)
        return 0;
    d->last_rx = now();
    d->ka_on = flag != 0;
    return 1;
}

EXPORT int GetKeepAliveExt(stack *s, device *d, uint8_t *state, int32_t *interval, int32_t *timeout)
{
    if (!s || !d)
        return 0;
    *state = d->ka_on ? KA_ON : KA_OFF;
    *interval = d->ka_interval;
    *timeout = d->ka_timeout;
    return 1;
}

EXPORT int SetKeepAliveExt(stack *s, device *d, uint8_t state, int sync, int32_t interval, int32_t timeout)
{
    (void)sync;
    if (!s || !d || d->dead || (state == KA_ON && (interval <= 0 || timeout < interval)))
        return 0;
    if (state == KA_ON) {
        d->ka_interval = interval;
        d->ka_timeout = timeout;
        d->last_rx = now();
        d->ka_on = 1;
    } else if (state == KA_OFF)
        d->ka_on = 0;
    return 1;
}

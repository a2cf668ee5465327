/*
 * Stand-in for the phone's coredll.dll, continued: its kernel objects. Events (named ones
 * shared between processes as a file "event.NAME" in the phone's folder), point-to-point
 * message queues (POSIX message queues of the same name and phone, so two processes meet), and serial
 * ports: "COMn:" opens the device named in the phone's input file "COMn" (a tty or pty), and
 * the port's DCB is applied as termios. Errors are given back in errno, which Mono reads as
 * the last Win32 error.
 */
#include "device.h"
#include <errno.h>
#include <fcntl.h>
#include <mqueue.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_TIMEOUT 1460
#define EVENT_PULSE 1
#define EVENT_RESET 2
#define EVENT_SET 3

enum kind { FREE, EVENT, QUEUE, PORT };

struct object {
    enum kind kind;
    int manual, signaled;     /* an event */
    char *name;               /* a named event's file; NULL for an unnamed one */
    int creator;              /* an event or queue this process made: it goes with its handle */
    char *queue_name;
    mqd_t queue;              /* a message queue */
    int fd;                   /* a serial port */
    uint8_t dcb[28];
};

#define HANDLE_BASE 0x2000
#define MAX_OBJECTS 256
static struct object objects[MAX_OBJECTS];
static pthread_mutex_t mutex = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;

static void *new_handle(enum kind kind, struct object **out)
{
    int i;
    pthread_mutex_lock(&mutex);
    for (i = 0; i < MAX_OBJECTS && objects[i].kind != FREE; i++)
        ;
    if (i < MAX_OBJECTS) {
        memset(&objects[i], 0, sizeof objects[i]);
        objects[i].kind = kind;
        *out = &objects[i];
    }
    pthread_mutex_unlock(&mutex);
    return i < MAX_OBJECTS ? (void *)(uintptr_t)(HANDLE_BASE + i) : NULL;
}

static struct object *object_of(void *handle, enum kind kind)
{
    uintptr_t i = (uintptr_t)handle - HANDLE_BASE;
    if ((uintptr_t)handle < HANDLE_BASE || i >= MAX_OBJECTS || objects[i].kind != kind)
        return NULL;
    return &objects[i];
}

static struct timespec deadline(uint32_t ms)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    t.tv_sec += ms / 1000;
    t.tv_nsec += (long)(ms % 1000) * 1000000;
    if (t.tv_nsec >= 1000000000) { t.tv_sec++; t.tv_nsec -= 1000000000; }
    return t;
}

/* ---- events ---- */

static int named_state(struct object *e)
{
    char state[16];
    return device_input(e->name, state, sizeof state) && strcmp(state, "1") == 0;
}

void *CreateEventW(void *attributes, int manual, int initial, const char *name)
{
    struct object *e;
    char file[300];
    void *h = new_handle(EVENT, &e);
    if (h == NULL)
        return NULL;
    e->manual = manual;
    e->signaled = initial;
    errno = 0;
    if (name != NULL) {
        snprintf(file, sizeof file, "event.%s", name);
        e->name = strdup(file);
        if (device_input(e->name, file, sizeof file))
            errno = ERROR_ALREADY_EXISTS;
        else {
            e->creator = 1;
            device_state(e->name, initial ? "1" : "0");
        }
    }
    return h;
}

void *CreateEvent(void *attributes, int manual, int initial, const char *name)
{
    return CreateEventW(attributes, manual, initial, name);
}

/* A named event another process made; NULL when there is none. */
void *OpenEvent(int access, int inherit, const char *name)
{
    struct object *e;
    char file[300], state[16];
    void *h;
    snprintf(file, sizeof file, "event.%s", name ? name : "");
    if (!device_input(file, state, sizeof state)) {
        errno = ERROR_FILE_NOT_FOUND;
        return NULL;
    }
    h = new_handle(EVENT, &e);
    if (h != NULL)
        e->name = strdup(file);
    return h;
}

int EventModify(void *handle, int func)
{
    struct object *e = object_of(handle, EVENT);
    if (e == NULL)
        return 0;
    pthread_mutex_lock(&mutex);
    e->signaled = func == EVENT_SET || func == EVENT_PULSE;
    if (e->name != NULL)
        device_state(e->name, e->signaled ? "1" : "0");
    pthread_cond_broadcast(&changed);
    if (func == EVENT_PULSE) {
        e->signaled = 0;
        if (e->name != NULL)
            device_state(e->name, "0");
    }
    pthread_mutex_unlock(&mutex);
    return 1;
}

/* An event: until it is set (an auto-reset one is reset again). A queue: until a message waits. */
uint32_t WaitForSingleObject(void *handle, uint32_t ms)
{
    struct object *o;
    struct timespec end = deadline(ms == INFINITE ? 0 : ms), now;
    int result = WAIT_TIMEOUT;
    if ((o = object_of(handle, EVENT)) != NULL && o->name == NULL) {
        pthread_mutex_lock(&mutex);
        while (!o->signaled && result == WAIT_TIMEOUT) {
            if (ms == INFINITE)
                pthread_cond_wait(&changed, &mutex);
            else if (pthread_cond_timedwait(&changed, &mutex, &end) == ETIMEDOUT)
                break;
        }
        if (o->signaled) {
            result = WAIT_OBJECT_0;
            if (!o->manual)
                o->signaled = 0;
        }
        pthread_mutex_unlock(&mutex);
        return result;
    }
    for (;;) {
        struct mq_attr attr;
        if ((o = object_of(handle, EVENT)) != NULL) {
            if (named_state(o))
                return WAIT_OBJECT_0;
        } else if ((o = object_of(handle, QUEUE)) != NULL) {
            if (mq_getattr(o->queue, &attr) != 0)
                return WAIT_FAILED;
            if (attr.mq_curmsgs > 0)
                return WAIT_OBJECT_0;
        } else
            return WAIT_FAILED;
        clock_gettime(CLOCK_REALTIME, &now);
        if (ms != INFINITE && (now.tv_sec > end.tv_sec || (now.tv_sec == end.tv_sec && now.tv_nsec >= end.tv_nsec)))
            return WAIT_TIMEOUT;
        usleep(10000);
    }
}

/* ---- message queues ---- */

struct msgqueue_options { uint32_t size, flags, max_messages, max_message, read_access; };

static long system_limit(const char *file, long wanted)
{
    long limit = wanted;
    FILE *f = fopen(file, "r");
    if (f != NULL) {
        if (fscanf(f, "%ld", &limit) != 1)
            limit = wanted;
        fclose(f);
    }
    return wanted < limit ? wanted : limit;
}

void *CreateMsgQueue(const char *name, struct msgqueue_options *options)
{
    struct object *q;
    struct mq_attr attr;
    char path[300], owner[1024], pid[32], *c;
    uint32_t hash = 2166136261u;
    mqd_t mq;
    int existed = 0;
    void *h;
    if (name == NULL || options == NULL)
        return NULL;
    /* Each phone (its folder) has queues of its own. */
    device_path("", owner, sizeof owner);
    for (c = owner; *c; c++)
        hash = (hash ^ (unsigned char)*c) * 16777619u;
    snprintf(path, sizeof path, "/%s.%08x", name, hash);
    memset(&attr, 0, sizeof attr);
    attr.mq_maxmsg = system_limit("/proc/sys/fs/mqueue/msg_max", options->max_messages ? options->max_messages : 10);
    attr.mq_msgsize = system_limit("/proc/sys/fs/mqueue/msgsize_max", options->max_message);
    /* A queue whose maker has ended is gone on the phone: its messages are not met again. */
    snprintf(owner, sizeof owner, "queue.%s", name);
    if (device_input(owner, pid, sizeof pid) && kill(atoi(pid), 0) != 0 && errno == ESRCH)
        mq_unlink(path);
    mq = mq_open(path, O_RDWR | O_CREAT | O_EXCL, 0666, &attr);
    if (mq != (mqd_t)-1) {
        snprintf(pid, sizeof pid, "%d", (int)getpid());
        device_state(owner, pid);
    } else if (errno == EEXIST) {
        existed = 1;
        mq = mq_open(path, O_RDWR);
    }
    if (mq == (mqd_t)-1)
        return NULL;
    h = new_handle(QUEUE, &q);
    if (h == NULL) {
        mq_close(mq);
        return NULL;
    }
    q->queue = mq;
    q->creator = !existed;
    q->queue_name = strdup(path);
    errno = existed ? ERROR_ALREADY_EXISTS : 0;
    return h;
}

int ReadMsgQueue(void *handle, uint8_t *buffer, uint32_t size, uint32_t *read, uint32_t ms, uint32_t *flags)
{
    struct object *q = object_of(handle, QUEUE);
    struct timespec end = deadline(ms);
    ssize_t n;
    if (q == NULL) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    n = ms == INFINITE ? mq_receive(q->queue, (char *)buffer, size, NULL)
                       : mq_timedreceive(q->queue, (char *)buffer, size, NULL, &end);
    if (n < 0) {
        errno = errno == ETIMEDOUT ? ERROR_TIMEOUT : errno == EMSGSIZE ? ERROR_INSUFFICIENT_BUFFER : ERROR_INVALID_HANDLE;
        return 0;
    }
    *read = (uint32_t)n;
    if (flags != NULL)
        *flags = 0;
    errno = 0;
    return 1;
}

int WriteMsgQueue(void *handle, const uint8_t *data, uint32_t size, uint32_t ms, uint32_t flags)
{
    struct object *q = object_of(handle, QUEUE);
    struct timespec end = deadline(ms);
    int r;
    if (q == NULL) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    r = ms == INFINITE ? mq_send(q->queue, (const char *)data, size, 0)
                       : mq_timedsend(q->queue, (const char *)data, size, 0, &end);
    if (r != 0) {
        errno = errno == ETIMEDOUT ? ERROR_TIMEOUT : errno == EMSGSIZE ? ERROR_INSUFFICIENT_BUFFER : ERROR_INVALID_HANDLE;
        return 0;
    }
    errno = 0;
    return 1;
}

int CloseHandle(void *handle);

int CloseMsgQueue(void *handle)
{
    return object_of(handle, QUEUE) != NULL && CloseHandle(handle);
}

/* ---- serial ports ---- */

struct dcb {
    uint32_t length, baud, flags;
    uint16_t reserved, xon_limit, xoff_limit;
    uint8_t byte_size, parity, stop_bits;
    uint8_t xon, xoff, error_char, eof_char, evt_char;
    uint16_t reserved1;
};

void *CreateFileW(const char *name, uint32_t access, uint32_t share, void *security, uint32_t creation, uint32_t flags, void *tmpl)
{
    char port[64], device[256];
    struct object *p;
    struct dcb dcb;
    void *h;
    int fd;
    snprintf(port, sizeof port, "%s", name ? name : "");
    port[strcspn(port, ":")] = 0;
    if (strncmp(port, "COM", 3) != 0 || !device_input(port, device, sizeof device)) {
        errno = ERROR_FILE_NOT_FOUND;
        return (void *)(intptr_t)-1;
    }
    fd = open(device, O_RDWR | O_NOCTTY | O_NONBLOCK);
    if (fd < 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return (void *)(intptr_t)-1;
    }
    h = new_handle(PORT, &p);
    if (h == NULL) {
        close(fd);
        return (void *)(intptr_t)-1;
    }
    p->fd = fd;
    memset(&dcb, 0, sizeof dcb);
    dcb.length = sizeof dcb;
    dcb.baud = 9600;
    dcb.byte_size = 8;
    memcpy(p->dcb, &dcb, sizeof dcb);
    device_log("serial port %s opened on %s", name, device);
    return h;
}

int GetCommState(void *handle, struct dcb *dcb)
{
    struct object *p = object_of(handle, PORT);
    if (p == NULL || dcb == NULL)
        return 0;
    memcpy(dcb, p->dcb, sizeof *dcb);
    return 1;
}

int SetCommState(void *handle, const struct dcb *dcb)
{
    static const uint32_t rates[] = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
    static const speed_t speeds[] = { B1200, B2400, B4800, B9600, B19200, B38400, B57600, B115200 };
    struct object *p = object_of(handle, PORT);
    struct termios t;
    int i;
    if (p == NULL || dcb == NULL || tcgetattr(p->fd, &t) != 0)
        return 0;
    for (i = 0; i < 8 && rates[i] != dcb->baud; i++)
        ;
    if (i == 8 || dcb->byte_size < 5 || dcb->byte_size > 8 || dcb->parity > 4) {
        errno = 87; /* ERROR_INVALID_PARAMETER */
        return 0;
    }
    cfmakeraw(&t);
    cfsetispeed(&t, speeds[i]);
    cfsetospeed(&t, speeds[i]);
    t.c_cflag = (t.c_cflag & ~(CSIZE | PARENB | PARODD | CSTOPB | CRTSCTS)) | CREAD | CLOCAL;
    t.c_cflag |= dcb->byte_size == 5 ? CS5 : dcb->byte_size == 6 ? CS6 : dcb->byte_size == 7 ? CS7 : CS8;
    if (dcb->parity == 1 || dcb->parity == 2)
        t.c_cflag |= PARENB | (dcb->parity == 1 ? PARODD : 0);
    if (dcb->stop_bits != 0)
        t.c_cflag |= CSTOPB;
    if (dcb->flags & 0x4)
        t.c_cflag |= CRTSCTS;
    t.c_iflag &= ~(IXON | IXOFF);
    if (dcb->flags & 0x100) t.c_iflag |= IXON;
    if (dcb->flags & 0x200) t.c_iflag |= IXOFF;
    if (tcsetattr(p->fd, TCSANOW, &t) != 0)
        return 0;
    memcpy(p->dcb, dcb, sizeof *dcb);
    return 1;
}

/* Reads return at once with what has arrived, whatever the timeouts say. */
int SetCommTimeouts(void *handle, const void *timeouts)
{
    return object_of(handle, PORT) != NULL;
}

int ReadFile(void *handle, uint8_t *buffer, uint32_t size, uint32_t *done, void *overlapped)
{
    struct object *p = object_of(handle, PORT);
    ssize_t n;
    if (p == NULL)
        return 0;
    n = read(p->fd, buffer, size);
    *done = n > 0 ? (uint32_t)n : 0;
    return n >= 0 || errno == EAGAIN || errno == EIO;
}

int CloseHandle(void *handle)
{
    struct object *o;
    int i = (int)((uintptr_t)handle - HANDLE_BASE);
    if ((uintptr_t)handle < HANDLE_BASE || i >= MAX_OBJECTS || objects[i].kind == FREE)
        return 0;
    o = &objects[i];
    pthread_mutex_lock(&mutex);
    if (o->kind == QUEUE) {
        char path[1024];
        /* As on the phone, the queue ends with the process that made it; stale messages with it. */
        mq_close(o->queue);
        if (o->creator) {
            char owner[1024];
            mq_unlink(o->queue_name);
            snprintf(owner, sizeof owner, "queue.%.*s", (int)(strrchr(o->queue_name, '.') - o->queue_name - 1), o->queue_name + 1);
            unlink(device_path(owner, path, sizeof path));
        }
        free(o->queue_name);
    }
    else if (o->kind == PORT)
        close(o->fd);
    else if (o->name != NULL) {
        char path[1024];
        if (o->creator)
            unlink(device_path(o->name, path, sizeof path));
        free(o->name);
    }
    o->kind = FREE;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&mutex);
    return 1;
}

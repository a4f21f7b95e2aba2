/*
 * Stand-in for the native CAN driver library "ntcan.dll" (a device driver): no board exists
 * here, so this file plays one small virtual board for Ixnedex.IO.Ntcan. It is not the real
 * driver. The board has two nets, 0 and 1, wired to one bus. Frames sent on a handle are put on
 * the bus at once and reach the other open handles whose acceptance filter takes them. Only the
 * entry points the library calls are here; structure layouts, return codes and ioctl commands
 * follow src/SafeNativeMethods.cs, src/CanMessage.cs, src/CanErrorCode.cs and src/IoctlCmd.cs.
 * Built by stubs/ntcan/ntcan.targets as libntcan.dll.so next to the program that loads it.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

/* Return codes (CanErrorCode) */
#define OK                  0
#define E_RX_TIMEOUT        ((int32_t)0xE0000001)
#define E_ID_ALREADY        ((int32_t)0xE000000A)
#define E_ID_NOT_ENABLED    ((int32_t)0xE000000B)
#define E_INVALID_PARAMETER 87
#define E_INVALID_HANDLE    6
#define E_NET_NOT_FOUND     2
#define E_ABORTED           995
#define E_FORCED_CLOSE      38
#define E_NOT_SUPPORTED     50
#define E_NO_RESOURCES      1450

/* Frame bits (CanMessage, CanMessageX) */
#define RTR         0x10
#define INTERACTION 0x20
#define FD          0x80
#define EXTENDED    0x20000000u
#define EVENT       0x40000000u

/* Open modes (CanPortMode) */
#define MODE_NO_INTERACTION   0x00000100u
#define MODE_MARK_INTERACTION 0x00000200u
#define MODE_CANFD            0x00040000u

/* Ioctl commands (IoctlCmd) */
enum {
    FLUSH_RX_FIFO = 1, GET_RX_MSG_COUNT = 2, GET_RX_TIMEOUT = 3, GET_TX_TIMEOUT = 4,
    SET_20B_HND_FILTER = 5, GET_SERIAL = 6, GET_TIMESTAMP_FREQ = 7, GET_TIMESTAMP = 8,
    ABORT_RX = 9, ABORT_TX = 10, SET_RX_TIMEOUT = 11, SET_TX_TIMEOUT = 12,
    TX_OBJ_CREATE = 13, TX_OBJ_AUTOANSWER_ON = 14, TX_OBJ_AUTOANSWER_OFF = 15,
    TX_OBJ_UPDATE = 16, TX_OBJ_DESTROY = 17, TX_OBJ_SCHEDULE_START = 19,
    TX_OBJ_SCHEDULE_STOP = 20, TX_OBJ_SCHEDULE = 21, GET_BUS_STATISTIC = 24,
    GET_CTRL_STATUS = 25, GET_BITRATE_DETAILS = 26, GET_INFO = 29,
    SET_TX_TS_WIN = 48, GET_TX_TS_WIN = 49, SET_TX_TS_TIMEOUT = 50, GET_TX_TS_TIMEOUT = 51
};

/* Scheduling flags (CanTxObjectCollection, SafeNativeMethods.CSCHED_FLAG_OFFS_OFFSET) */
#define SCHED_ABS 0x1u
#define SCHED_DIS 0x2u
#define SCHED_COUNTER(flags) (((flags) >> 8) & 0x7u)
#define SCHED_OFFSET(flags)  (((flags) >> 16) & 0x7u)

/* The board */
#define NETS          2
#define MAX_HANDLES   64
#define TS_FREQ       1000000LL
#define CLOCK_HZ      80000000
#define CTRL_TYPE     13        /* CanControllerType.MCAN, a CAN FD controller */
#define FEATURES      0x8C62u   /* ExtendedFrames, Timestamp, ListenOnly, Scheduling, ExtendedDiagnostic, CanFd */
#define SERIAL        0x00000001
#define VERSION       0x1000
#define BOARD_ID      "Virtual CAN"

#pragma pack(push, 1)
typedef struct { int32_t id; uint8_t len, msg_lost; uint16_t reserved; uint8_t data[8]; } CMSG;
typedef struct { int32_t id; uint8_t len, msg_lost; uint16_t reserved; uint8_t data[8]; uint64_t timestamp; } CMSG_T;
typedef struct { int32_t id; uint8_t len, msg_lost, reserved, esi; uint8_t data[64]; uint64_t timestamp; } CMSG_X;

typedef struct {
    uint16_t hw, fw, drv, dll;
    uint32_t board_status;
    char board_id[14];
    uint16_t features;
} CAN_IF_STATUS;

typedef struct {
    uint16_t hw, fw, drv, dll;
    uint32_t features, serial;
    uint64_t ts_freq;
    uint32_t clock;
    uint8_t ctrl_type, base_net, ports, transceiver;
    uint16_t board_status, fw2;
    char board_id[32], serial_string[16], drv_build[64], lib_build[64];
    uint16_t open_handle, reserved;
    uint64_t sw_ts_freq;
    uint8_t reserved2[32];
} NTCAN_INFO;
#pragma pack(pop)

typedef struct { uint16_t brp, tseg1, tseg2, sjw; } BTR_CANONICAL;
typedef union { uint32_t idx, rate, btr_ctrl; BTR_CANONICAL canonical; } BAUDRATE_CFG;
typedef struct { uint16_t mode, flags; uint8_t tdc[4]; BAUDRATE_CFG arb, data; } BAUDRATE_X;
enum { BX_DISABLED = 0, BX_TABLE = 1, BX_CTRL = 2, BX_CANONICAL = 3, BX_NUMERICAL = 4, BX_AUTO = 5 };
#define BX_FD          0x1u
#define BX_LISTEN_ONLY 0x2u

typedef struct {
    int32_t baud; int32_t validity; int32_t rate_n; int32_t clock;
    uint8_t type, tq_pre_sp_n, tq_post_sp_n, sjw_n;
    int32_t error; int32_t flags; int32_t rate_d;
    uint8_t tq_pre_sp_d, tq_post_sp_d, sjw_d, mode;
    int32_t reserved3;
} BITRATE_DETAILS;

typedef struct {
    uint64_t timestamp;
    uint32_t rx_std_data, rx_std_rtr, rx_ext_data, rx_ext_rtr;
    uint32_t tx_std_data, tx_std_rtr, tx_ext_data, tx_ext_rtr;
    uint32_t ctrl_overrun, fifo_overrun, error_frames, rx_bytes, tx_bytes, aborted_frames;
    uint32_t rx_fd, tx_fd;
    uint64_t bit_count;
} BUS_STATISTIC;

typedef struct { uint8_t rec, tec, status, type; } CTRL_STATE;

typedef struct {
    int32_t id; uint32_t flags;
    int64_t time_start, time_interval;
    uint32_t count_start, count_stop;
} CSCHED;

/* A transmit object of a handle (CanTxObjectCollection) */
typedef struct {
    CMSG msg;
    int auto_answer, scheduled, done;
    CSCHED sched;
    uint32_t counter, counter_first;
    int64_t next_due;
} TXOBJ;

typedef struct {
    int64_t hid;                 /* 0: free slot */
    int net;
    uint32_t mode;
    int32_t rx_timeout, tx_timeout, ts_win, ts_timeout, ext_mask;
    CMSG_X *queue; int qsize, qhead, qcount;
    uint8_t std_filter[2048], evt_filter[256];
    uint32_t *ext_ids; int n_ext;
    int abort_gen, readers;
    TXOBJ *objs; int n_objs;
    int sched_running; int64_t sched_t0;
} HANDLE;

typedef struct {
    int set_by_x;                /* last set by canSetBaudrateX */
    uint32_t baud;               /* as canSetBaudrate was given */
    BAUDRATE_X bx;               /* as canSetBaudrateX was given */
    int tec, rec;
    BUS_STATISTIC stat;
} NET;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t rx_cond, sched_cond;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static int sched_thread_started;
static HANDLE handles[MAX_HANDLES];
static NET nets[NETS];
static int64_t next_hid = 1;

static void init_once(void)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&rx_cond, &attr);
    pthread_cond_init(&sched_cond, &attr);
    for (int n = 0; n < NETS; n++)
        nets[n].baud = 0x7fffffff;
}

/* Board time in timestamp ticks (1 MHz) */
static int64_t ts_now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (int64_t)t.tv_sec * TS_FREQ + t.tv_nsec / 1000;
}

static struct timespec ts_abs(int64_t ticks)
{
    struct timespec t = { (time_t)(ticks / TS_FREQ), (long)(ticks % TS_FREQ) * 1000 };
    return t;
}

/* Looks a handle up and takes the lock; NULL (lock not held) for an unknown or closed one. */
static HANDLE *enter(intptr_t h)
{
    pthread_once(&once, init_once);
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES; i++)
        if (h > 0 && handles[i].hid == h)
            return &handles[i];
    pthread_mutex_unlock(&lock);
    return NULL;
}

static int leave(int rc)
{
    pthread_mutex_unlock(&lock);
    return rc;
}

static int fd_length(uint8_t len)
{
    static const int lengths[16] = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 };
    if (len & FD) return lengths[len & 0x0F];
    if (len & RTR) return 0;
    return (len & 0x0F) > 8 ? 8 : (len & 0x0F);
}

static int listen_only(int net)
{
    NET *n = &nets[net];
    if (n->set_by_x) return (n->bx.flags & BX_LISTEN_ONLY) != 0;
    return n->baud != 0x7fffffff && n->baud != 0x7ffffffe && (n->baud & 0x40000000u) != 0;
}

static int net_has_handle(int net)
{
    for (int i = 0; i < MAX_HANDLES; i++)
        if (handles[i].hid && handles[i].net == net) return 1;
    return 0;
}

static int filter_takes(const HANDLE *hd, uint32_t id)
{
    if (id & EVENT) return hd->evt_filter[id & 0xFF];
    if (!(id & EXTENDED)) return hd->std_filter[id & 0x7FF];
    for (int i = 0; i < hd->n_ext; i++)
        if (((hd->ext_ids[i] ^ id) & 0x1FFFFFFFu & ~(uint32_t)hd->ext_mask) == 0) return 1;
    return 0;
}

static void enqueue(HANDLE *hd, const CMSG_X *frame, uint8_t extra_len)
{
    NET *n = &nets[hd->net];
    if (hd->qsize <= 0) return;
    if (hd->qcount == hd->qsize) {
        CMSG_X *last = &hd->queue[(hd->qhead + hd->qcount - 1) % hd->qsize];
        if (last->msg_lost < 255) last->msg_lost++;
        n->stat.fifo_overrun++;
        return;
    }
    CMSG_X *slot = &hd->queue[(hd->qhead + hd->qcount) % hd->qsize];
    *slot = *frame;
    slot->len |= extra_len;
    slot->msg_lost = 0;
    hd->qcount++;
}

static void count_frame(BUS_STATISTIC *s, const CMSG_X *f, int tx)
{
    int ext = (f->id & EXTENDED) != 0, rtr = !(f->len & FD) && (f->len & RTR);
    uint32_t *kind = tx ? (ext ? (rtr ? &s->tx_ext_rtr : &s->tx_ext_data) : (rtr ? &s->tx_std_rtr : &s->tx_std_data))
                        : (ext ? (rtr ? &s->rx_ext_rtr : &s->rx_ext_data) : (rtr ? &s->rx_std_rtr : &s->rx_std_data));
    (*kind)++;
    if (f->len & FD) (*(tx ? &s->tx_fd : &s->rx_fd))++;
    *(tx ? &s->tx_bytes : &s->rx_bytes) += (uint32_t)fd_length(f->len);
}

static void bus_send(HANDLE *sender, const CMSG_X *frame);

/* An RTR frame on the bus is answered by every transmit object that auto answers its id. */
static void auto_answer(HANDLE *sender, const CMSG_X *rtr)
{
    for (int i = 0; i < MAX_HANDLES; i++) {
        HANDLE *hd = &handles[i];
        if (!hd->hid || hd == sender) continue;
        for (int k = 0; k < hd->n_objs; k++) {
            TXOBJ *o = &hd->objs[k];
            if (o->auto_answer && (uint32_t)o->msg.id == ((uint32_t)rtr->id & ~EVENT)) {
                CMSG_X answer = { 0 };
                answer.id = o->msg.id;
                answer.len = o->msg.len & 0x0F;
                memcpy(answer.data, o->msg.data, 8);
                bus_send(hd, &answer);
            }
        }
    }
}

/* Puts one frame on the bus. The lock is held. */
static void bus_send(HANDLE *sender, const CMSG_X *in)
{
    CMSG_X frame = *in;
    int acked = 0;
    if (listen_only(sender->net)) return;
    frame.timestamp = (uint64_t)ts_now();
    frame.msg_lost = 0;
    for (int n = 0; n < NETS; n++) {
        if (n == sender->net || !net_has_handle(n)) continue;
        count_frame(&nets[n].stat, &frame, 0);
        if (!listen_only(n)) acked = 1;
    }
    count_frame(&nets[sender->net].stat, &frame, 1);
    NET *own = &nets[sender->net];
    own->tec = acked ? (own->tec > 0 ? own->tec - 1 : 0) : (own->tec + 8 > 255 ? 255 : own->tec + 8);

    for (int i = 0; i < MAX_HANDLES; i++) {
        HANDLE *hd = &handles[i];
        if (!hd->hid || hd == sender) continue;
        if ((frame.len & FD) && !(hd->mode & MODE_CANFD)) continue;
        if (hd->net == sender->net) {
            if (hd->mode & MODE_NO_INTERACTION) continue;
            if (hd->mode & MODE_MARK_INTERACTION) { enqueue(hd, &frame, INTERACTION); continue; }
        }
        if (filter_takes(hd, (uint32_t)frame.id)) enqueue(hd, &frame, 0);
    }
    pthread_cond_broadcast(&rx_cond);
    if (!(frame.len & FD) && (frame.len & RTR)) auto_answer(sender, &frame);
}

/* Frame conversions between the three message layouts and the bus frame */
static void from_classic(CMSG_X *f, const void *m)
{
    const CMSG *c = m;          /* CMSG_T starts with the same fields */
    memset(f, 0, sizeof *f);
    f->id = c->id;
    f->len = c->len & 0x1F;
    memcpy(f->data, c->data, 8);
}

static void to_classic(void *m, const CMSG_X *f, int with_ts)
{
    CMSG *c = m;
    c->id = f->id; c->len = f->len; c->msg_lost = f->msg_lost; c->reserved = 0;
    memcpy(c->data, f->data, 8);
    if (with_ts) ((CMSG_T *)m)->timestamp = f->timestamp;
}

static void from_x(CMSG_X *f, const void *m)
{
    *f = *(const CMSG_X *)m;
    f->len &= (f->len & FD) ? 0x9F : 0x1F;
}

static void to_x(void *m, const CMSG_X *f, int with_ts)
{
    (void)with_ts;
    *(CMSG_X *)m = *f;
}

typedef void (*from_fn)(CMSG_X *, const void *);
typedef void (*to_fn)(void *, const CMSG_X *, int);

static int do_send(intptr_t h, const void *msgs, int32_t *count, size_t size, from_fn from)
{
    HANDLE *hd = enter(h);
    if (!hd) return E_INVALID_HANDLE;
    if (!msgs || !count) return leave(E_INVALID_PARAMETER);
    for (int i = 0; i < *count; i++) {
        CMSG_X f;
        from(&f, (const char *)msgs + i * size);
        bus_send(hd, &f);
    }
    return leave(OK);
}

static int do_take(intptr_t h, void *msgs, int32_t *count, size_t size, to_fn to, int ts, int wait)
{
    HANDLE *hd = enter(h);
    int64_t hid = h;
    if (!hd) return E_INVALID_HANDLE;
    if (!msgs || !count) return leave(E_INVALID_PARAMETER);
    if (wait && hd->qcount == 0) {
        int abort_gen = hd->abort_gen;
        int64_t deadline = ts_now() + (int64_t)hd->rx_timeout * (TS_FREQ / 1000);
        struct timespec until = ts_abs(deadline);
        int forever = hd->rx_timeout == 0;
        hd->readers++;
        while (hd->hid == hid && hd->qcount == 0 && hd->abort_gen == abort_gen) {
            if (forever) pthread_cond_wait(&rx_cond, &lock);
            else if (pthread_cond_timedwait(&rx_cond, &lock, &until) != 0 && ts_now() >= deadline) break;
        }
        hd->readers--;
        if (hd->hid != hid) return leave(E_FORCED_CLOSE);
        if (hd->abort_gen != abort_gen) return leave(E_ABORTED);
        if (hd->qcount == 0) { *count = 0; return leave(E_RX_TIMEOUT); }
    }
    int n = 0;
    while (n < *count && hd->qcount > 0) {
        to((char *)msgs + n * size, &hd->queue[hd->qhead], ts);
        hd->qhead = (hd->qhead + 1) % hd->qsize;
        hd->qcount--;
        n++;
    }
    *count = n;
    return leave(OK);
}

EXPORT int32_t canOpen(int32_t net, uint32_t mode, int32_t txqueuesize, int32_t rxqueuesize,
                       int32_t txtimeout, int32_t rxtimeout, intptr_t *handle)
{
    pthread_once(&once, init_once);
    if (!handle) return E_INVALID_PARAMETER;
    if (net < 0 || net >= NETS) return E_NET_NOT_FOUND;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES; i++) {
        HANDLE *hd = &handles[i];
        if (hd->hid || hd->readers) continue;
        memset(hd, 0, sizeof *hd);
        hd->hid = next_hid++;
        hd->net = net;
        hd->mode = mode;
        hd->rx_timeout = rxtimeout;
        hd->tx_timeout = txtimeout;
        hd->qsize = rxqueuesize;
        if (rxqueuesize > 0) hd->queue = calloc((size_t)rxqueuesize, sizeof(CMSG_X));
        (void)txqueuesize;
        *handle = (intptr_t)hd->hid;
        return leave(OK);
    }
    return leave(E_NO_RESOURCES);
}

EXPORT int32_t canClose(intptr_t h)
{
    HANDLE *hd = enter(h);
    if (!hd) return E_INVALID_HANDLE;
    free(hd->queue);
    free(hd->ext_ids);
    free(hd->objs);
    hd->queue = NULL; hd->ext_ids = NULL; hd->objs = NULL;
    hd->qsize = hd->qcount = hd->n_ext = hd->n_objs = 0;
    hd->hid = 0;
    pthread_cond_broadcast(&rx_cond);
    pthread_cond_broadcast(&sched_cond);
    return leave(OK);
}

EXPORT int32_t canSetBaudrate(intptr_t h, uint32_t baud)
{
    HANDLE *hd = enter(h);
    if (!hd) return E_INVALID_HANDLE;
    nets[hd->net].baud = baud;
    nets[hd->net].set_by_x = 0;
    return leave(OK);
}

/* The 32-bit classic value of a setting made with canSetBaudrateX */
static uint32_t classic_of_x(const BAUDRATE_X *bx)
{
    uint32_t lom = (bx->flags & BX_LISTEN_ONLY) ? 0x40000000u : 0;
    if (bx->flags & BX_FD) return 0x00fffffd;
    switch (bx->mode) {
    case BX_TABLE:     return lom | bx->arb.idx;
    case BX_NUMERICAL: return lom | 0x20000000u | (bx->arb.rate & 0x00ffffffu);
    case BX_CTRL:      return lom | 0x80000000u | (bx->arb.btr_ctrl & 0x0fffffffu);
    case BX_AUTO:      return 0x7ffffffe;
    default:           return 0x7fffffff;
    }
}

/* The net's setting as canGetBaudrate gives it */
static uint32_t net_classic(const NET *n)
{
    return n->set_by_x ? classic_of_x(&n->bx) : n->baud;
}

/* The net's setting as canGetBaudrateX gives it */
static void net_x(const NET *n, BAUDRATE_X *bx)
{
    uint32_t b = n->baud;
    if (n->set_by_x) {
        *bx = n->bx;
        return;
    }
    memset(bx, 0, sizeof *bx);
    if (b == 0x7fffffff) bx->mode = BX_DISABLED;
    else if (b == 0x7ffffffe) bx->mode = BX_AUTO;
    else {
        if (b & 0x40000000u) bx->flags = BX_LISTEN_ONLY;
        if (b & 0x80000000u) { bx->mode = BX_CTRL; bx->arb.btr_ctrl = b & 0x0fffffffu; }
        else if (b & 0x20000000u) { bx->mode = BX_NUMERICAL; bx->arb.rate = b & 0x00ffffffu; }
        else { bx->mode = BX_TABLE; bx->arb.idx = b & 0xffu; }
    }
}

EXPORT int32_t canGetBaudrate(intptr_t h, uint32_t *baud)
{
    HANDLE *hd = enter(h);
    if (!hd) return E_INVALID_HANDLE;
    if (!baud) return leave(E_INVALID_PARAMETER);
    *baud = net_classic(&nets[hd->net]);
    return leave(OK);
}

EXPORT int32_t canSetBaudrateX(intptr_t h, const BAUDRATE_X *bx)
{
    HANDLE *hd = enter(h);
    if (!hd) return E_INVALID_HANDLE;
    if (!bx) return leave(E_INVALID_PARAMETER);
    nets[hd->net].bx = *bx;
    nets[hd->net].set_by_x = 1;
    return leave(OK);
}

EXPORT int32_t canGetBaudrateX(intptr_t h, BAUDRATE_X *bx)
{
    HANDLE *hd = enter(h);
    if (!hd) return E_INVALID_HANDLE;
    if (!bx) return leave(E_INVALID_PARAMETER);
    net_x(&nets[hd->net], bx);
    return leave(OK);
}

EXPORT int32_t canIdAdd(intptr_t h, uint32_t id)
{
    HANDLE *hd = enter(h);
    if (!hd) return E_INVALID_HANDLE;
    if (id <= 0x7FF) {
        if (hd->std_filter[id]) return leave(E_ID_ALREADY);
        hd->std_filter[id] = 1;
    } else if (id >= EVENT && id <= (EVENT | 0xFF)) {
        if (hd->evt_filter[id & 0xFF]) return leave(E_ID_ALREADY);
        hd->evt_filter[id & 0xFF] = 1;
    } else if ((id & 0xE0000000u) == EXTENDED) {
        for (int i = 0; i < hd->n_ext; i++)
            if (hd->ext_ids[i] == id) return leave(E_ID_ALREADY);
        uint32_t *ids = realloc(hd->ext_ids, (size_t)(hd->n_ext + 1) * sizeof *ids);
        if (!ids) return leave(E_INVALID_PARAMETER);
        hd->ext_ids = ids;
        hd->ext_ids[hd->n_ext++] = id;
    } else
        return leave(E_INVALID_PARAMETER);
    return leave(OK);
}

EXPORT int32_t canIdDelete(intptr_t h, uint32_t id)
{
    HANDLE *hd = enter(h);
    if (!hd) return E_INVALID_HANDLE;
    if (id <= 0x7FF) {
        if (!hd->std_filter[id]) return leave(E_ID_NOT_ENABLED);
        hd->std_filter[id] = 0;
    } else if (id >= EVENT && id <= (EVENT | 0xFF)) {
        if (!hd->evt_filter[id & 0xFF]) return leave(E_ID_NOT_ENABLED);
        hd->evt_filter[id & 0xFF] = 0;
    } else if ((id & 0xE0000000u) == EXTENDED) {
        for (int i = 0; i < hd->n_ext; i++)
            if (hd->ext_ids[i] == id) {
                hd->ext_ids[i] = hd->ext_ids[--hd->n_ext];
                return leave(OK);
            }
        return leave(E_ID_NOT_ENABLED);
    } else
        return leave(E_INVALID_PARAMETER);
    return leave(OK);
}

EXPORT int32_t canStatus(intptr_t h, CAN_IF_STATUS *s)
{
    HANDLE *hd = enter(h);
    if (!hd) return E_INVALID_HANDLE;
    if (!s) return leave(E_INVALID_PARAMETER);
    memset(s, 0, sizeof *s);
    s->hw = VERSION + 1; s->fw = VERSION + 2; s->drv = VERSION + 3; s->dll = VERSION + 4;
    s->board_status = (uint32_t)CTRL_TYPE << 24;
    strncpy(s->board_id, BOARD_ID, sizeof s->board_id - 1);
    s->features = (uint16_t)FEATURES;
    return leave(OK);
}

EXPORT int32_t canSend(intptr_t h, const CMSG *m, int32_t *count)
{ return do_send(h, m, count, sizeof(CMSG), from_classic); }
EXPORT int32_t canWrite(intptr_t h, const CMSG *m, int32_t *count, void *ovl)
{ (void)ovl; return do_send(h, m, count, sizeof(CMSG), from_classic); }
EXPORT int32_t canTake(intptr_t h, CMSG *m, int32_t *count)
{ return do_take(h, m, count, sizeof(CMSG), to_classic, 0, 0); }
EXPORT int32_t canRead(intptr_t h, CMSG *m, int32_t *count, void *ovl)
{ (void)ovl; return do_take(h, m, count, sizeof(CMSG), to_classic, 0, 1); }
EXPORT int32_t canSendT(intptr_t h, const CMSG_T *m, int32_t *count)
{ return do_send(h, m, count, sizeof(CMSG_T), from_classic); }
EXPORT int32_t canWriteT(intptr_t h, const CMSG_T *m, int32_t *count, void *ovl)
{ (void)ovl; return do_send(h, m, count, sizeof(CMSG_T), from_classic); }
EXPORT int32_t canTakeT(intptr_t h, CMSG_T *m, int32_t *count)
{ return do_take(h, m, count, sizeof(CMSG_T), to_classic, 1, 0); }
EXPORT int32_t canReadT(intptr_t h, CMSG_T *m, int32_t *count, void *ovl)
{ (void)ovl; return do_take(h, m, count, sizeof(CMSG_T), to_classic, 1, 1); }
EXPORT int32_t canSendX(intptr_t h, const CMSG_X *m, int32_t *count)
{ return do_send(h, m, count, sizeof(CMSG_X), from_x); }
EXPORT int32_t canWriteX(intptr_t h, const CMSG_X *m, int32_t *count, void *ovl)
{ (void)ovl; return do_send(h, m, count, sizeof(CMSG_X), from_x); }
EXPORT int32_t canTakeX(intptr_t h, CMSG_X *m, int32_t *count)
{ return do_take(h, m, count, sizeof(CMSG_X), to_x, 1, 0); }
EXPORT int32_t canReadX(intptr_t h, CMSG_X *m, int32_t *count, void *ovl)
{ (void)ovl; return do_take(h, m, count, sizeof(CMSG_X), to_x, 1, 1); }

/* Bit rates (CanBitRateTable) and bit timing */
static int table_rate(uint32_t idx)
{
    static const int rates[22] = { 1000000, 666666, 500000, 333333, 250000, 166666, 125000,
        100000, 66666, 50000, 33333, 20000, 12500, 10000, 800000, 0, 83333, 2000000, 4000000,
        5000000, 8000000, 10000000 };
    return idx < 22 ? rates[idx] : 0;
}

/* Picks a prescaler and time quanta for the asked rate; 0 when none fits. */
static int timing(int asked, int sample_permille, int *actual, uint8_t *pre, uint8_t *post, uint8_t *sjw, int *error)
{
    int best_tq = 0, best_brp = 0;
    long long best_dev = -1;
    if (asked <= 0) return 0;
    for (int tq = 25; tq >= 5; tq--) {
        int brp = (int)(((long long)CLOCK_HZ + (long long)asked * tq / 2) / ((long long)asked * tq));
        if (brp < 1 || brp > 512) continue;
        long long dev = llabs((long long)CLOCK_HZ / ((long long)brp * tq) - asked);
        if (best_dev < 0 || dev < best_dev) { best_dev = dev; best_tq = tq; best_brp = brp; }
    }
    if (!best_tq) return 0;
    int before = (best_tq * sample_permille + 500) / 1000;
    if (best_tq - before < 2) before = best_tq - 2;
    *actual = CLOCK_HZ / (best_brp * best_tq);
    *pre = (uint8_t)(before - 1);
    *post = (uint8_t)(best_tq - before - 2);
    *sjw = (uint8_t)((best_tq - before < 4 ? best_tq - before : 4) - 1);
    *error = (int)(((long long)*actual - asked) * 100 / asked);
    return 1;
}

static int canonical(const BTR_CANONICAL *c, int *actual, uint8_t *pre, uint8_t *post, uint8_t *sjw)
{
    int tq = 1 + c->tseg1 + c->tseg2;
    if (!c->brp || !c->tseg1 || !c->tseg2) return 0;
    *actual = CLOCK_HZ / (c->brp * tq);
    *pre = (uint8_t)c->tseg1;
    *post = (uint8_t)(c->tseg2 - 2);
    *sjw = (uint8_t)(c->sjw ? c->sjw - 1 : 0);
    return 1;
}

/* One phase of a setting made with canSetBaudrateX */
static int phase(uint16_t mode, const BAUDRATE_CFG *cfg, int sample_permille,
                 int *actual, uint8_t *pre, uint8_t *post, uint8_t *sjw, int *error)
{
    *error = 0;
    switch (mode) {
    case BX_TABLE:     return timing(table_rate(cfg->idx), sample_permille, actual, pre, post, sjw, error);
    case BX_NUMERICAL: return timing((int)cfg->rate, sample_permille, actual, pre, post, sjw, error);
    case BX_CANONICAL: return canonical(&cfg->canonical, actual, pre, post, sjw);
    default:           return 0;
    }
}

static void bitrate_details(const NET *n, BITRATE_DETAILS *d)
{
    int ok, error_d = 0;
    BAUDRATE_X bx;
    net_x(n, &bx);
    memset(d, 0, sizeof *d);
    d->clock = CLOCK_HZ;
    d->type = CTRL_TYPE;
    d->baud = (int32_t)net_classic(n);
    ok = phase(bx.mode, &bx.arb, 875, &d->rate_n, &d->tq_pre_sp_n, &d->tq_post_sp_n, &d->sjw_n, &d->error);
    if (ok && (bx.flags & BX_FD))
        ok = phase(bx.mode, &bx.data, 750, &d->rate_d, &d->tq_pre_sp_d, &d->tq_post_sp_d, &d->sjw_d, &error_d);
    d->validity = ok ? 0 : E_NOT_SUPPORTED;
}

/* Transmit objects and their schedule */
static TXOBJ *find_obj(HANDLE *hd, int32_t id)
{
    for (int i = 0; i < hd->n_objs; i++)
        if (hd->objs[i].msg.id == id) return &hd->objs[i];
    return NULL;
}

static int counter_width(uint32_t type)
{
    static const int widths[7] = { 0, 1, 2, 4, 1, 2, 4 };
    return type < 7 ? widths[type] : 0;
}

/* Sets an object to its schedule's start; a negative counter start keeps the value in the data. */
static void sched_reset(HANDLE *hd, TXOBJ *o)
{
    int width = counter_width(SCHED_COUNTER(o->sched.flags)), offset = (int)SCHED_OFFSET(o->sched.flags);
    o->done = 0;
    o->next_due = (o->sched.flags & SCHED_ABS) ? o->sched.time_start : hd->sched_t0 + o->sched.time_start;
    if ((int32_t)o->sched.count_start >= 0) o->counter = o->sched.count_start;
    else {
        o->counter = 0;
        for (int b = 0; b < width && offset + b < 8; b++) o->counter |= (uint32_t)o->msg.data[offset + b] << (8 * b);
    }
    o->counter_first = o->counter;
}

static void sched_send(HANDLE *hd, TXOBJ *o)
{
    uint32_t type = SCHED_COUNTER(o->sched.flags);
    int width = counter_width(type), offset = (int)SCHED_OFFSET(o->sched.flags);
    CMSG_X f = { 0 };
    for (int b = 0; b < width && offset + b < 8; b++) o->msg.data[offset + b] = (uint8_t)(o->counter >> (8 * b));
    f.id = o->msg.id;
    f.len = o->msg.len & 0x1F;
    memcpy(f.data, o->msg.data, 8);
    bus_send(hd, &f);
    if (width) {
        uint32_t mask = width == 4 ? 0xffffffffu : (1u << (8 * width)) - 1;
        if (o->sched.count_stop >= o->counter_first && o->counter == o->sched.count_stop) o->counter = o->counter_first;
        else o->counter = (type <= 3 ? o->counter + 1 : o->counter - 1) & mask;
    }
}

static void *scheduler(void *arg)
{
    (void)arg;
    pthread_mutex_lock(&lock);
    for (;;) {
        int64_t now = ts_now(), next = INT64_MAX;
        for (int i = 0; i < MAX_HANDLES; i++) {
            HANDLE *hd = &handles[i];
            if (!hd->hid || !hd->sched_running) continue;
            for (int k = 0; k < hd->n_objs; k++) {
                TXOBJ *o = &hd->objs[k];
                if (!o->scheduled || o->done || (o->sched.flags & SCHED_DIS)) continue;
                if (o->next_due <= now) {
                    sched_send(hd, o);
                    if (o->sched.time_interval <= 0) { o->done = 1; continue; }
                    o->next_due += o->sched.time_interval;
                    if (o->next_due <= now) o->next_due = now + o->sched.time_interval;
                }
                if (o->next_due < next) next = o->next_due;
            }
        }
        if (next == INT64_MAX) pthread_cond_wait(&sched_cond, &lock);
        else {
            struct timespec until = ts_abs(next);
            pthread_cond_timedwait(&sched_cond, &lock, &until);
        }
    }
    return NULL;
}

static int tx_object(HANDLE *hd, uint32_t cmd, void *arg)
{
    const CMSG *m = arg;
    TXOBJ *o;
    switch (cmd) {
    case TX_OBJ_CREATE:
        if (find_obj(hd, m->id)) return E_ID_ALREADY;
        o = realloc(hd->objs, (size_t)(hd->n_objs + 1) * sizeof *o);
        if (!o) return E_INVALID_PARAMETER;
        hd->objs = o;
        o = &hd->objs[hd->n_objs++];
        memset(o, 0, sizeof *o);
        o->msg = *m;
        return OK;
    case TX_OBJ_SCHEDULE: {
        const CSCHED *c = arg;
        if (!(o = find_obj(hd, c->id))) return E_ID_NOT_ENABLED;
        if (o->scheduled && memcmp(&o->sched, c, sizeof *c) == 0) return OK;
        o->sched = *c;
        o->scheduled = 1;
        if (hd->sched_running) sched_reset(hd, o);
        pthread_cond_broadcast(&sched_cond);
        return OK;
    }
    case TX_OBJ_SCHEDULE_START:
        hd->sched_running = 1;
        hd->sched_t0 = ts_now();
        for (int k = 0; k < hd->n_objs; k++) sched_reset(hd, &hd->objs[k]);
        if (!sched_thread_started) {
            pthread_t t;
            if (pthread_create(&t, NULL, scheduler, NULL) != 0) return E_NOT_SUPPORTED;
            pthread_detach(t);
            sched_thread_started = 1;
        }
        pthread_cond_broadcast(&sched_cond);
        return OK;
    case TX_OBJ_SCHEDULE_STOP:
        hd->sched_running = 0;
        pthread_cond_broadcast(&sched_cond);
        return OK;
    }
    if (!(o = find_obj(hd, m->id))) return E_ID_NOT_ENABLED;
    switch (cmd) {
    case TX_OBJ_UPDATE:
        o->msg.len = m->len;
        memcpy(o->msg.data, m->data, 8);
        return OK;
    case TX_OBJ_AUTOANSWER_ON:  o->auto_answer = 1; return OK;
    case TX_OBJ_AUTOANSWER_OFF: o->auto_answer = 0; return OK;
    default: /* TX_OBJ_DESTROY */
        *o = hd->objs[--hd->n_objs];
        return OK;
    }
}

static void board_info(const HANDLE *hd, NTCAN_INFO *info)
{
    memset(info, 0, sizeof *info);
    info->hw = VERSION + 1; info->fw = VERSION + 2; info->drv = VERSION + 3; info->dll = VERSION + 4;
    info->features = FEATURES;
    info->serial = SERIAL;
    info->ts_freq = TS_FREQ;
    info->clock = CLOCK_HZ;
    info->ctrl_type = CTRL_TYPE;
    info->base_net = 0;
    info->ports = NETS;
    info->transceiver = 3;
    info->fw2 = VERSION + 5;
    strcpy(info->board_id, BOARD_ID);
    strcpy(info->serial_string, "AA000001");
    strcpy(info->drv_build, "ntcan stand-in, virtual board");
    strcpy(info->lib_build, "ntcan stand-in, virtual board");
    info->open_handle = (uint16_t)hd->hid;
    info->sw_ts_freq = TS_FREQ;
}

EXPORT int32_t canIoctl(intptr_t h, uint32_t cmd, void *arg)
{
    HANDLE *hd = enter(h);
    int32_t *i32 = arg;
    if (!hd) return E_INVALID_HANDLE;
    if (!arg && cmd != FLUSH_RX_FIFO && cmd != ABORT_RX && cmd != ABORT_TX
        && cmd != TX_OBJ_SCHEDULE_START && cmd != TX_OBJ_SCHEDULE_STOP)
        return leave(E_INVALID_PARAMETER);
    NET *n = &nets[hd->net];
    switch (cmd) {
    case FLUSH_RX_FIFO:      hd->qcount = 0; break;
    case GET_RX_MSG_COUNT:   *i32 = hd->qcount; break;
    case GET_RX_TIMEOUT:     *i32 = hd->rx_timeout; break;
    case SET_RX_TIMEOUT:     hd->rx_timeout = *i32; break;
    case GET_TX_TIMEOUT:     *i32 = hd->tx_timeout; break;
    case SET_TX_TIMEOUT:     hd->tx_timeout = *i32; break;
    case GET_TX_TS_WIN:      *i32 = hd->ts_win; break;
    case SET_TX_TS_WIN:      hd->ts_win = *i32; break;
    case GET_TX_TS_TIMEOUT:  *i32 = hd->ts_timeout; break;
    case SET_TX_TS_TIMEOUT:  hd->ts_timeout = *i32; break;
    case SET_20B_HND_FILTER: hd->ext_mask = *i32; break;
    case GET_SERIAL:         *i32 = SERIAL; break;
    case GET_TIMESTAMP_FREQ: *(int64_t *)arg = TS_FREQ; break;
    case GET_TIMESTAMP:      *(int64_t *)arg = ts_now(); break;
    case ABORT_RX:           hd->abort_gen++; pthread_cond_broadcast(&rx_cond); break;
    case ABORT_TX:           break;
    case GET_BUS_STATISTIC: {
        struct timespec t;
        clock_gettime(CLOCK_REALTIME, &t);
        n->stat.timestamp = (uint64_t)t.tv_sec * 1000000u + (uint64_t)t.tv_nsec / 1000u;
        *(BUS_STATISTIC *)arg = n->stat;
        break;
    }
    case GET_CTRL_STATUS: {
        CTRL_STATE *s = arg;
        int level = n->tec > n->rec ? n->tec : n->rec;
        s->rec = (uint8_t)n->rec;
        s->tec = (uint8_t)n->tec;
        s->status = level >= 128 ? 0x80 : level >= 96 ? 0x40 : 0;
        s->type = CTRL_TYPE;
        break;
    }
    case GET_BITRATE_DETAILS: bitrate_details(n, arg); break;
    case GET_INFO:            board_info(hd, arg); break;
    case TX_OBJ_CREATE: case TX_OBJ_UPDATE: case TX_OBJ_DESTROY:
    case TX_OBJ_AUTOANSWER_ON: case TX_OBJ_AUTOANSWER_OFF:
    case TX_OBJ_SCHEDULE: case TX_OBJ_SCHEDULE_START: case TX_OBJ_SCHEDULE_STOP:
        return leave(tx_object(hd, cmd, arg));
    default:
        return leave(E_NOT_SUPPORTED);
    }
    return leave(OK);
}

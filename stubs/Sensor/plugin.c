/* Stand-in for the launch monitor's native BLE plugin (libplugin.so), imported by
 * BLEClient/ClientWrapper.cs. It plays one sensor: scan results, connect, discovery, notifications,
 * serial/version reads, replies to the 8-byte commands, ball-ready, shot, battery and IR messages.
 * Strings are UTF-16 (uint16_t); device messages go to the CharacteristicValueChanged handler as hex,
 * from a worker thread, at least 100 ms apart. Message types (GameEventMessageType): EventMsg 0x11,
 * IRMsg 0x12, HeartBeatMsg 0x13, BatInfoMsg 0x14. STANDIN_SENSOR_LOG=1 logs every call to stderr;
 * STANDIN_SENSOR_MMI, _LM, _OS (e.g. "1.2") set the device's versions at _open. A firmware file
 * written to 86602201 named mmi_V.bin or cam_V.bin becomes the MMI or LM version V; then the device reboots.
 *
 * Extra exports (never called by the client; for the Player's `sensor` commands and tests):
 *   int standin_send_shot(double speed_ms, double launch_deg, double direction_deg, double spin_rpm,
 *                         double spin_axis_deg, double back_rpm, double side_rpm)
 *       shot event 0x02 (NaN back/side: computed from spin and axis; NaN speed, spin or axis: sent as 0 with
 *       its valid flag cleared, which a client of LM <= 1.6.18 reads). Returns 0 sent while the client
 *       armed detection (0x81 mode 1), 1 sent but not armed (the client ignores it), -1 no link.
 *   int standin_set_club_data(double path, double face, double attack, double loft)  reply to 0x87
 *   int standin_set_ball(int status, double x, double y, double z)
 *       ball state (0 NoFound, 1 Found, 2 BallReady, 3 StickReady), sent now as event 0x01 and
 *       replayed (Found, then status) each time the client arms detection.
 *   int standin_set_aim(double angle_deg)          angle streamed as event 0x04 in aiming mode (0x81 mode 2)
 *   int standin_send_ir(unsigned code, int action) IR key (action 0 released, 1 pressed, 2 repeat)
 *   int standin_set_battery(int level, int status) battery 0-100, status 0..3 or 99; sent now
 *   int standin_set_device(const char *serial, const char *mmi, const char *lm, const char *os)
 *                                                  NULL keeps a value; os "1.2" is the 0x92 reply
 *   int standin_drop_link(void)                    unsolicited disconnect (3, then 0)
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { EVT = 0x11, IRM = 0x12, HBM = 0x13, BAT = 0x14 };
enum { K_STATE, K_SVC, K_MSG };
#define UUID(x) x "-6b7e-439a-bdd1-489a3213e9bb"
static const char *U_SERIAL = UUID("86602001"), *U_VER = UUID("86602003"), *U_CMD = UUID("86602101"),
                  *U_EVT = UUID("86602102"), *U_FW = UUID("86602201");
static const char *SVC_UUIDS[] = {UUID("86600000"), UUID("86602001"), UUID("86602003"), UUID("86602101"),
                                  UUID("86602102"), UUID("86602201")};
static const struct { const char *addr, *name; int rssi; } DEV[] = {
    {"C0:FF:EE:AA:BB:CC", "LMSIM000000AABBCC", -58}, {"C0:FF:EE:DD:EE:FF", "LMSIM000000DDEEFF", -81}};

typedef void (*scan_cb)(const uint16_t *, int, const uint16_t *, int, int);
typedef void (*int_cb)(int);
typedef void (*svc_cb)(int, const uint16_t *, int);
typedef void (*val_cb)(const uint16_t *, int, const uint16_t *, int);
typedef void (*prog_cb)(int, int, int);

typedef struct { int kind, a, len; int64_t due; uint8_t d[24]; } item_t;
#define QN 256
static item_t q[QN];
static int qh, qt;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
static pthread_t worker;
static int running, logging;
static scan_cb on_scan; static int_cb on_scanstate, on_state; static svc_cb on_svc; static val_cb on_val;
static void *on_notify;
static int scanning, state, notify101, notify102, armed, club_set, club_num, club_sel, handed, done_pending;
static int ball_status = 2, ball_x, ball_y, ball_z, aim = 0, ball_sent, bat_level = 80, bat_status = 1;
static int club_v[4] = {0, 0, -200, 1200};
static unsigned seq;
static int64_t last_out, next_scan, next_aim;
static char serial[64] = "LMSIM-0001", mmi[32] = "1.9.2", lm[32] = "1.8.0";
static int os_major = 1, os_minor = 1;

static int64_t now_ms(void) {
  struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t);
  return (int64_t)t.tv_sec * 1000 + t.tv_nsec / 1000000;
}
static void logf_(const char *what, const char *a, const uint8_t *b, int n) {
  if (!logging) return;
  fprintf(stderr, "[sensor] %s %s", what, a ? a : "");
  for (int i = 0; b && i < n; i++) fprintf(stderr, " %02X", b[i]);
  fprintf(stderr, "\n");
}
static void to_ascii(char *dst, int cap, const uint16_t *s, int n) {
  int i = 0;
  for (; s && i < n && i < cap - 1 && s[i]; i++) dst[i] = (char)(s[i] < 128 ? s[i] : '?');
  dst[i] = 0;
}
static int uuid_is(const uint16_t *s, int n, const char *u) {
  char b[64]; to_ascii(b, sizeof b, s, n);
  char *p = b[0] == '{' ? b + 1 : b;
  return strncasecmp(p, u, 36) == 0 && (p[36] == 0 || p[36] == '}');
}
static int w16(uint16_t *d, const char *s) { int i = 0; for (; s[i]; i++) d[i] = (uint8_t)s[i]; d[i] = 0; return i; }

/* queue (caller holds mu) */
static void push(int kind, int a, const uint8_t *d, int len, int delay) {
  if ((qt + 1) % QN == qh) return;
  item_t *it = &q[qt]; it->kind = kind; it->a = a; it->len = len; it->due = now_ms() + delay;
  if (d) memcpy(it->d, d, len);
  qt = (qt + 1) % QN;
  pthread_cond_signal(&cv);
}
static void msg(const uint8_t *d, int len, int delay) { push(K_MSG, 0, d, len, delay); }
static void put32(uint8_t *p, int v) { for (int i = 0; i < 4; i++) p[i] = (uint8_t)((uint32_t)v >> (8 * i)); }
static void put16(uint8_t *p, int v) { p[0] = (uint8_t)v; p[1] = (uint8_t)((unsigned)v >> 8); }
static int s16(double v) { long r = lround(v); return r > 32767 ? 32767 : r < -32767 ? -32767 : (int)r; }
static int x100(double v) { return s16(v * 100.0); }
static void ball_msg(int status, int delay) {
  uint8_t m[17] = {EVT, 0x01, (uint8_t)++seq, (uint8_t)status, 0};
  put32(m + 5, ball_x); put32(m + 9, ball_y); put32(m + 13, ball_z);
  if (status > ball_sent) ball_sent = status;
  msg(m, 17, delay);
}
static void ball_sequence(void) {
  ball_sent = 0;
  if (ball_status <= 0) { ball_msg(0, 500); return; }
  ball_msg(1, 500);
  if (ball_status > 1) ball_msg(ball_status, 1000);
}
static void battery_msg(void) {
  uint8_t m[4] = {BAT, (uint8_t)bat_level, (uint8_t)bat_status, (uint8_t)++seq};
  msg(m, 4, 0);
}
static void drop(void) {
  if (state == 1 || state == 2) { push(K_STATE, 3, 0, 0, 0); push(K_STATE, 0, 0, 0, 0); }
  state = 0; notify101 = notify102 = armed = club_set = done_pending = 0;
}
static int hg_status(void) {
  if (state != 2) return 0;
  if (done_pending) { done_pending = 0; return 6; }
  if (armed == 1) return ball_sent >= 2 ? 4 : 3;
  return armed == 2 ? 3 : 1;
}

static void set_ver(const char *sn, const char *m, const char *l, const char *os) {
  if (sn) snprintf(serial, sizeof serial, "%.63s", sn);
  if (m) snprintf(mmi, sizeof mmi, "%.31s", m);
  if (l) snprintf(lm, sizeof lm, "%.31s", l);
  if (os) sscanf(os, "%d.%d", &os_major, &os_minor);
}

static void *run(void *arg) {
  (void)arg;
  uint16_t u[64], v[64];
  pthread_mutex_lock(&mu);
  while (running) {
    int64_t t = now_ms(), wake = t + 1000;
    if (scanning && t >= next_scan) {
      scan_cb cb = on_scan; next_scan = t + 1000;
      pthread_mutex_unlock(&mu);
      for (int i = 0; cb && i < 2; i++) {
        int an = w16(u, DEV[i].addr), nn = w16(v, DEV[i].name);
        cb(u, an, v, nn, DEV[i].rssi);
      }
      pthread_mutex_lock(&mu);
      continue;
    }
    if (scanning && next_scan < wake) wake = next_scan;
    if (armed == 2 && state == 2 && t >= next_aim) {
      uint8_t m[21] = {EVT, 0x04, (uint8_t)++seq, (uint8_t)(next_aim ? 1 : 0), 0};
      put32(m + 5, aim); put32(m + 9, ball_x); put32(m + 13, ball_y); put32(m + 17, ball_z);
      msg(m, 21, 0);
      next_aim = t + 300;
    }
    if (armed == 2 && state == 2 && next_aim < wake) wake = next_aim;
    if (qh != qt) {
      item_t it = q[qh];
      int64_t at = it.due > last_out + 100 ? it.due : last_out + 100;
      if (t >= at) {
        qh = (qh + 1) % QN;
        last_out = t;
        int_cb sc = on_state; svc_cb vc = on_svc; val_cb mc = on_val;
        int ok = it.kind == K_STATE || (state == 2 && (it.kind == K_SVC || notify102));
        pthread_mutex_unlock(&mu);
        char st[2] = {(char)('0' + it.a), 0};
        if (!ok) logf_("dropped (no link or not subscribed):", NULL, it.d, it.len);
        else if (it.kind == K_STATE) { logf_("-> state", st, 0, 0); if (sc) sc(it.a); }
        else if (it.kind == K_SVC) { int n = w16(u, SVC_UUIDS[it.a]); if (vc) vc(it.a ? 1 : 0, u, n); }
        else {
          static const char hx[] = "0123456789ABCDEF";
          for (int i = 0; i < it.len; i++) { v[2 * i] = hx[it.d[i] >> 4]; v[2 * i + 1] = hx[it.d[i] & 15]; }
          v[2 * it.len] = 0;
          logf_("-> notify", NULL, it.d, it.len);
          int n = w16(u, U_EVT);
          if (mc) mc(u, n, v, 2 * it.len);
        }
        pthread_mutex_lock(&mu);
        continue;
      }
      if (at < wake) wake = at;
    }
    struct timespec ts; clock_gettime(CLOCK_REALTIME, &ts);
    int64_t ms = wake - now_ms(); if (ms < 1) ms = 1;
    ts.tv_sec += ms / 1000; ts.tv_nsec += (ms % 1000) * 1000000;
    if (ts.tv_nsec >= 1000000000) { ts.tv_sec++; ts.tv_nsec -= 1000000000; }
    pthread_cond_timedwait(&cv, &mu, &ts);
  }
  pthread_mutex_unlock(&mu);
  return NULL;
}

#define SETTER(name, var, type) int name(type cb) { pthread_mutex_lock(&mu); var = cb; pthread_mutex_unlock(&mu); return 0; }
SETTER(_setScanStateChangedHandler, on_scanstate, int_cb)
SETTER(_setScanResultHandler, on_scan, scan_cb)
SETTER(_setConnectionStateChangedHandler, on_state, int_cb)
SETTER(_setServiceDiscoveredHandler, on_svc, svc_cb)
SETTER(_setCharacteristicValueChangedHandler, on_val, val_cb)
SETTER(_setNotificationHandler, on_notify, void *)

int _open(void) {
  pthread_mutex_lock(&mu);
  logging = getenv("STANDIN_SENSOR_LOG") != NULL;
  if (!running) {
    set_ver(NULL, getenv("STANDIN_SENSOR_MMI"), getenv("STANDIN_SENSOR_LM"), getenv("STANDIN_SENSOR_OS"));
    running = 1; qh = qt = 0;
    pthread_create(&worker, NULL, run, NULL);
  }
  pthread_mutex_unlock(&mu);
  logf_("_open", NULL, 0, 0);
  return 0;
}
int _close(void) {
  logf_("_close", NULL, 0, 0);
  pthread_mutex_lock(&mu);
  int was = running; running = 0; scanning = 0; state = 0; armed = notify101 = notify102 = 0; qh = qt = 0;
  pthread_cond_signal(&cv);
  pthread_mutex_unlock(&mu);
  if (was && !pthread_equal(pthread_self(), worker)) pthread_join(worker, NULL);
  return 0;
}
int _startScan(int enableFilter) {
  (void)enableFilter; logf_("_startScan", NULL, 0, 0);
  pthread_mutex_lock(&mu);
  if (state == 0) { scanning = 1; next_scan = now_ms() + 300; pthread_cond_signal(&cv); }
  pthread_mutex_unlock(&mu);
  return 0;
}
int _stopScan(void) { logf_("_stopScan", NULL, 0, 0); pthread_mutex_lock(&mu); scanning = 0; pthread_mutex_unlock(&mu); return 0; }
int _isConnected(void) { pthread_mutex_lock(&mu); int c = state == 2; pthread_mutex_unlock(&mu); return c; }
int _connect(const uint16_t *addr, int len) {
  char a[64]; to_ascii(a, sizeof a, addr, len);
  logf_("_connect", a, 0, 0);
  int found = 0;
  for (int i = 0; i < 2; i++) {
    size_t n = strcspn(DEV[i].name, "-");
    if (!strcasecmp(a, DEV[i].addr) || !strcmp(a, DEV[i].name) || (strlen(a) == n && !strncmp(a, DEV[i].name, n))) found = 1;
  }
  if (!found) return -1;
  pthread_mutex_lock(&mu);
  if (state == 0) {
    scanning = 0; state = 2; armed = club_set = notify101 = notify102 = done_pending = ball_sent = 0;
    push(K_STATE, 1, 0, 0, 100); push(K_STATE, 2, 0, 0, 0);
  }
  pthread_mutex_unlock(&mu);
  return 0;
}
int _disconnect(void) { logf_("_disconnect", NULL, 0, 0); pthread_mutex_lock(&mu); drop(); pthread_mutex_unlock(&mu); return 0; }
int _discoverServices(void) {
  logf_("_discoverServices", NULL, 0, 0);
  pthread_mutex_lock(&mu);
  int ok = state == 2;
  for (int i = 0; ok && i < 6; i++) push(K_SVC, i, 0, 0, 0);
  pthread_mutex_unlock(&mu);
  return ok ? 0 : -1;
}
static int set_notify(const uint16_t *uuid, int len, int on) {
  char a[64]; to_ascii(a, sizeof a, uuid, len);
  logf_(on ? "_enableNotification" : "_disableNotification", a, 0, 0);
  pthread_mutex_lock(&mu);
  int rc = -1;
  if (state == 2 && uuid_is(uuid, len, U_EVT)) {
    if (on && !notify102) battery_msg();
    notify102 = on; rc = 0;
  } else if (state == 2 && uuid_is(uuid, len, U_CMD)) { notify101 = on; rc = 0; }
  pthread_mutex_unlock(&mu);
  return rc;
}
int _enableNotification(const uint16_t *uuid, int len) { return set_notify(uuid, len, 1); }
int _disableNotification(const uint16_t *uuid, int len) { return set_notify(uuid, len, 0); }

int _read(const uint16_t *uuid, int len, uint8_t **value, int *valueLength) {
  char buf[128], u[64]; const char *s = NULL;
  pthread_mutex_lock(&mu);
  if (state == 2 && uuid_is(uuid, len, U_SERIAL)) s = strcpy(buf, serial);
  else if (state == 2 && uuid_is(uuid, len, U_VER)) { snprintf(buf, sizeof buf, "{\"mmi\":\"%s\",\"lm\":\"%s\"}", mmi, lm); s = buf; }
  pthread_mutex_unlock(&mu);
  to_ascii(u, sizeof u, uuid, len);
  logf_(value && *value ? "_read (fill)" : "_read", u, 0, 0);
  if (!s) return 0;
  int n = (int)strlen(s);
  if (value && *value) memcpy(*value, s, n);
  if (valueLength) *valueLength = n;
  return n;
}
void _release(uint8_t *buffer) { (void)buffer; }

int _write(const uint16_t *uuid, int len, const uint8_t *v, int n) {
  char a[64]; to_ascii(a, sizeof a, uuid, len);
  logf_("_write", a, v, n);
  pthread_mutex_lock(&mu);
  if (state != 2 || !uuid_is(uuid, len, U_CMD) || n < 3 || v[0] != EVT) { pthread_mutex_unlock(&mu); return -1; }
  uint8_t op = v[1], tx = v[2], m[12] = {EVT, 0, tx, 0};
  uint8_t a0 = n > 3 ? v[3] : 0;
  switch (op) {
  case 0x81:
    armed = a0; next_aim = 0;
    if (armed == 1) { if (club_set) ball_sequence(); else ball_sent = 0; }
    break;
  case 0x82:
    club_num = a0; club_sel = n > 4 ? v[4] : 0; handed = n > 5 ? v[5] : 0;
    if (!club_set && armed == 1) ball_sequence();
    club_set = 1;
    break;
  case 0x83:
    m[1] = 0x03; m[3] = (uint8_t)hg_status(); m[5] = (uint8_t)club_sel; m[6] = (uint8_t)club_num; m[7] = (uint8_t)handed;
    msg(m, 9, 0);
    break;
  case 0x84: armed = 0; break;
  case 0x85: if (armed == 2) armed = 0; break;
  case 0x86: m[1] = 0x06; m[3] = 1; msg(m, 4, 0); break;
  case 0x87:
    m[1] = 0x07; m[2] = (uint8_t)(0x0F | (++seq & 1) << 7);
    for (int i = 0; i < 4; i++) put16(m + 3 + 2 * i, club_v[i]);
    msg(m, 11, 0);
    break;
  case 0x92: m[1] = 0x10; m[3] = os_major; m[4] = os_minor; msg(m, 5, 0); break;
  }
  pthread_mutex_unlock(&mu);
  return 0;
}

int _writeChunk(const uint16_t *uuid, int len, const uint8_t *data, int n, const uint16_t *fname, int fnlen, prog_cb cb) {
  char a[64], f[128]; to_ascii(a, sizeof a, uuid, len); to_ascii(f, sizeof f, fname, fnlen);
  logf_("_writeChunk", f, 0, 0);
  (void)data;
  int total = n > 100 ? n : 101; /* the client needs total > 100 to show "installing" */
  if (!_isConnected() || !uuid_is(uuid, len, U_FW)) { if (cb) cb(-1, total, 0); return -1; }
  int chunk = n / 16 > 256 ? n / 16 : 256;
  for (int done = 0; done < n;) {
    done = done + chunk < n ? done + chunk : n;
    struct timespec ts = {0, 50000000}; nanosleep(&ts, NULL);
    if (!_isConnected()) { if (cb) cb(-1, total, done); return -1; }
    if (cb) cb(2, total, done);
  }
  if (cb) cb(3, total, -1);
  pthread_mutex_lock(&mu);
  if (state == 2) { push(K_STATE, 3, 0, 0, 500); push(K_STATE, 0, 0, 0, 0); }
  char *dot = strstr(f, ".bin");
  if (dot && (!strncmp(f, "mmi_", 4) || !strncmp(f, "cam_", 4))) { *dot = 0; set_ver(NULL, f[0] == 'm' ? f + 4 : NULL, f[0] == 'c' ? f + 4 : NULL, NULL); }
  state = 0; notify101 = notify102 = armed = club_set = 0;
  pthread_mutex_unlock(&mu);
  return 0;
}

/* stand-in control exports */
int standin_send_shot(double speed, double angle, double dir, double spin, double axis, double back, double side) {
  const double r = 3.14159265358979 / 180.0;
  int valid = 0x3F;
  if (isnan(speed)) { valid &= ~1; speed = 0; }
  if (isnan(spin)) { valid &= ~2; spin = 0; }
  if (isnan(axis)) { valid &= ~4; axis = 0; }
  if (isnan(back)) back = spin * cos(axis * r);
  if (isnan(side)) side = spin * sin(axis * r);
  pthread_mutex_lock(&mu);
  int rc = state == 2 && notify102 ? (armed == 1 ? 0 : 1) : -1;
  if (rc >= 0) {
    uint8_t m[17] = {EVT, 0x02, (uint8_t)(valid | (++seq & 1) << 7)};
    put16(m + 3, x100(speed)); put16(m + 5, x100(angle)); put16(m + 7, x100(dir));
    put16(m + 9, s16(spin)); put16(m + 11, x100(axis)); put16(m + 13, s16(back)); put16(m + 15, s16(side));
    msg(m, 17, 0);
    if (armed == 1) { armed = 0; done_pending = 1; }
  }
  pthread_mutex_unlock(&mu);
  return rc;
}
int standin_set_club_data(double path, double face, double attack, double loft) {
  pthread_mutex_lock(&mu);
  club_v[0] = x100(path); club_v[1] = x100(face); club_v[2] = x100(attack); club_v[3] = x100(loft);
  pthread_mutex_unlock(&mu);
  return 0;
}
int standin_set_ball(int status, double x, double y, double z) {
  pthread_mutex_lock(&mu);
  ball_status = status; ball_x = (int)lround(x * 100); ball_y = (int)lround(y * 100); ball_z = (int)lround(z * 100);
  int rc = state == 2 && notify102 ? 0 : -1;
  if (rc == 0) { ball_sent = 0; ball_msg(status, 0); }
  pthread_mutex_unlock(&mu);
  return rc;
}
int standin_set_aim(double angle) { pthread_mutex_lock(&mu); aim = (int)lround(angle * 100); pthread_mutex_unlock(&mu); return 0; }
int standin_send_ir(unsigned code, int action) {
  pthread_mutex_lock(&mu);
  int rc = state == 2 && notify102 ? 0 : -1;
  uint8_t m[7] = {IRM, 0, 0, 0, 0, (uint8_t)action, (uint8_t)++seq};
  put32(m + 1, (int)code);
  if (rc == 0) msg(m, 7, 0);
  pthread_mutex_unlock(&mu);
  return rc;
}
int standin_set_battery(int level, int status) {
  pthread_mutex_lock(&mu);
  bat_level = level; bat_status = status;
  int rc = state == 2 && notify102 ? 0 : -1;
  if (rc == 0) battery_msg();
  pthread_mutex_unlock(&mu);
  return rc;
}
int standin_set_device(const char *sn, const char *m, const char *l, const char *os) {
  pthread_mutex_lock(&mu);
  set_ver(sn, m, l, os);
  pthread_mutex_unlock(&mu);
  return 0;
}
int standin_drop_link(void) {
  pthread_mutex_lock(&mu);
  int rc = state == 2 ? 0 : -1;
  drop();
  pthread_mutex_unlock(&mu);
  return rc;
}

/*
 * Stand-in for XStreamEngine, the native Windows point-cloud engine and renderer
 * that the plug-in binds in 002_ArenaCommon/src/sdk/XStreamEngine.cs.
 *
 * This is a stand-in, not the real engine. It draws nothing, but the points a job
 * works on are real: clouds are read from PTS text files (the form PTSWriter.cs
 * writes), or for a network address from the body of a plain HTTP GET, and bounds,
 * headers, selection, picking and per-window point counts are all computed from
 * those points.
 *
 * One mutex guards all state: the plug-in calls in from a UI thread and two workers.
 */
#define _GNU_SOURCE
#include <limits.h>
#include <locale.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
/* The engine exports a shutdown() of its own, so hide the socket one. */
#define shutdown socket_shutdown
#include <netdb.h>
#include <sys/socket.h>
#undef shutdown

#define F_SELECTED 1
#define F_HIDDEN   2
#define HEADER_SIZE 124

typedef struct {
    int live, enabled;
    int64_t n;
    double *xyz;          /* 3 per point */
    unsigned char *col;   /* 5 per point: r, g, b, intensity, classification */
    unsigned char *flags; /* F_SELECTED | F_HIDDEN per point */
    double box[6];        /* min x, y, z, max x, y, z */
} cloud_t;

typedef struct {
    int set;
    double view[16], proj[16];
    int viewport[4];
} camera_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static cloud_t *clouds;   /* indexed by id */
static int cloud_cap;
static int next_id;       /* ids are handed out once and never reused */
static camera_t *cams;    /* indexed by window id */
static int cam_cap;

/* ---- helpers: locale, strings, parsing ---- */

static locale_t c_loc;
static pthread_once_t c_loc_once = PTHREAD_ONCE_INIT;
static void make_c_locale(void) { c_loc = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0); }

/* Converts a NUL-terminated UTF-16 string to a newly allocated UTF-8 one. */
static char *utf16_to_utf8(const uint16_t *w)
{
    size_t n = 0, i, o = 0;
    char *s;

    while (w[n])
        n++;
    s = malloc(n * 3 + 1);
    if (!s)
        return NULL;
    for (i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        if (c < 0x80) {
            s[o++] = (char)c;
        } else if (c < 0x800) {
            s[o++] = (char)(0xC0 | c >> 6);
            s[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            s[o++] = (char)(0xE0 | c >> 12);
            s[o++] = (char)(0x80 | (c >> 6 & 0x3F));
            s[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            s[o++] = (char)(0xF0 | c >> 18);
            s[o++] = (char)(0x80 | (c >> 12 & 0x3F));
            s[o++] = (char)(0x80 | (c >> 6 & 0x3F));
            s[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    s[o] = '\0';
    return s;
}

/*
 * Splits a line on blanks and reads up to max numbers. A comma inside a number is
 * taken as the decimal mark (a C# writer under a comma culture writes "1,5").
 * Returns how many were read, or -1 when a token is not a number.
 */
static int parse_numbers(char *line, double *v, int max)
{
    char *save, *tok, *end, *c;
    int n = 0;

    pthread_once(&c_loc_once, make_c_locale);
    for (tok = strtok_r(line, " \t\r\n", &save); tok && n < max; tok = strtok_r(NULL, " \t\r\n", &save)) {
        for (c = tok; *c; c++)
            if (*c == ',')
                *c = '.';
        v[n] = c_loc ? strtod_l(tok, &end, c_loc) : strtod(tok, &end);
        if (end == tok || *end)
            return -1;
        n++;
    }
    return n;
}

/* Clamps to 0..255 and truncates; NaN gives 0. */
static unsigned char to_byte(double v)
{
    if (!(v > 0))
        return 0;
    if (v >= 255)
        return 255;
    return (unsigned char)v;
}

static void free_cloud(cloud_t *c)
{
    free(c->xyz);
    free(c->col);
    free(c->flags);
    memset(c, 0, sizeof *c);
}

/* Appends one point; v holds n numbers from a PTS line. Returns -1 on no memory. */
static int add_point(cloud_t *c, int64_t *cap, const double *v, int n)
{
    double *p;
    unsigned char *k;

    if (c->n == *cap) {
        int64_t nc = *cap ? *cap * 2 : 1024;
        double *xyz = realloc(c->xyz, (size_t)nc * 3 * sizeof *xyz);
        unsigned char *col;
        if (!xyz)
            return -1;
        c->xyz = xyz;
        col = realloc(c->col, (size_t)nc * 5);
        if (!col)
            return -1;
        c->col = col;
        *cap = nc;
    }
    p = c->xyz + 3 * c->n;
    k = c->col + 5 * c->n;
    p[0] = v[0];
    p[1] = v[1];
    p[2] = v[2];
    memset(k, 0, 5);
    if (n >= 7 || n == 4)                       /* x y z intensity [r g b] */
        k[3] = to_byte((v[3] + 2048) / 16);
    if (n >= 7) {
        k[0] = to_byte(v[4]);
        k[1] = to_byte(v[5]);
        k[2] = to_byte(v[6]);
    } else if (n == 6) {                        /* x y z r g b */
        k[0] = to_byte(v[3]);
        k[1] = to_byte(v[4]);
        k[2] = to_byte(v[5]);
    }
    c->n++;
    return 0;
}

/*
 * Reads PTS text from f, then closes it: a count line, then "x y z intensity r g b"
 * (or "x y z") per line, up to the count or EOF. Blank or malformed lines are
 * skipped. Text whose first line is already a point (3 or more numbers) is read to
 * EOF. Returns 0 with at least one point read, else -1 (also when f is NULL).
 */
static int load_pts(FILE *f, cloud_t *c)
{
    char *line = NULL;
    size_t len = 0;
    int64_t cap = 0, want = -1, p;
    double v[7];
    int n, i, first = 1, ok = 0;

    if (!f)
        return -1;
    memset(c, 0, sizeof *c);
    while ((want < 0 || c->n < want) && getline(&line, &len, f) != -1) {
        n = parse_numbers(line, v, 7);
        if (n == 0)
            continue;
        if (first) {
            first = 0;
            if (n == 1) {
                want = !(v[0] > 0) ? 0 : v[0] < 9e18 ? (int64_t)v[0] : INT64_MAX;
                cap = want < (1 << 20) ? want : (1 << 20);
                if (cap > 0 && (!(c->xyz = malloc((size_t)cap * 3 * sizeof(double))) ||
                                !(c->col = malloc((size_t)cap * 5))))
                    goto done;
                continue;
            }
            if (n < 3)
                goto done;                      /* neither a count nor a point */
        }
        if (n < 3 || n == 5 || !isfinite(v[0]) || !isfinite(v[1]) || !isfinite(v[2]))
            continue;
        if (add_point(c, &cap, v, n) < 0)
            goto done;
    }
    if (c->n == 0 || !(c->flags = calloc((size_t)c->n, 1)))
        goto done;
    for (i = 0; i < 3; i++) {
        c->box[i] = HUGE_VAL;
        c->box[i + 3] = -HUGE_VAL;
    }
    for (p = 0; p < c->n; p++)
        for (i = 0; i < 3; i++) {
            double x = c->xyz[3 * p + i];
            if (x < c->box[i])
                c->box[i] = x;
            if (x > c->box[i + 3])
                c->box[i + 3] = x;
        }
    c->live = c->enabled = 1;
    ok = 1;
done:
    free(line);
    fclose(f);
    if (!ok)
        free_cloud(c);
    return ok ? 0 : -1;
}

/* ---- helpers: network ---- */

/*
 * Sends a plain HTTP/1.0 GET for "http://host[:port][/path]" (port 80 and path "/"
 * by default) and returns the connection read up to the body. Returns NULL when the
 * server can't be reached or the status isn't 2xx.
 */
static FILE *http_get(const char *url)
{
    struct addrinfo hints, *res, *a;
    char *host, *port, *req = NULL, *line = NULL;
    const char *path;
    size_t len = 0;
    int fd = -1, n, status = 0;
    FILE *f = NULL;

    if (strncmp(url, "http://", 7))
        return NULL;
    url += 7;
    path = url + strcspn(url, "/");
    if (!(host = strndup(url, (size_t)(path - url))))
        return NULL;
    if ((port = strchr(host, ':')))
        *port++ = '\0';
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port ? port : "80", &hints, &res) == 0) {
        for (a = res; a && fd < 0; a = a->ai_next)
            if ((fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol)) >= 0 &&
                connect(fd, a->ai_addr, a->ai_addrlen) < 0) {
                close(fd);
                fd = -1;
            }
        freeaddrinfo(res);
    }
    if (fd >= 0 && (n = asprintf(&req, "GET %s HTTP/1.0\r\nHost: %.*s\r\n\r\n", *path ? path : "/",
                                 (int)(path - url), url)) >= 0 &&
        send(fd, req, (size_t)n, MSG_NOSIGNAL) == n)
        f = fdopen(fd, "r");                    /* the answer is read through stdio */
    if (!f && fd >= 0)
        close(fd);
    if (f && (getline(&line, &len, f) == -1 || sscanf(line, "HTTP/%*s %d", &status) != 1 ||
              status < 200 || status > 299)) {
        fclose(f);
        f = NULL;
    }
    while (f && getline(&line, &len, f) != -1 && strcmp(line, "\r\n") && strcmp(line, "\n"))
        ;                                       /* skip the header lines */
    free(line);
    free(req);
    free(host);
    return f;
}

/* ---- helpers: state (call with the lock held) ---- */

static cloud_t *get_cloud(int id)
{
    return id >= 0 && id < cloud_cap && clouds[id].live ? &clouds[id] : NULL;
}

static int usable(const cloud_t *c) { return c->live && c->enabled; }

static camera_t *get_camera(int window, int create)
{
    if (window < 0)
        return NULL;
    if (window >= cam_cap) {
        int nc = window + 8;
        camera_t *a;
        if (!create || !(a = realloc(cams, (size_t)nc * sizeof *a)))
            return NULL;
        memset(a + cam_cap, 0, (size_t)(nc - cam_cap) * sizeof *a);
        cams = a;
        cam_cap = nc;
    }
    if (!create && !cams[window].set)
        return NULL;
    return &cams[window];
}

static void drop_all(void)
{
    int i;

    for (i = 0; i < cloud_cap; i++)
        free_cloud(&clouds[i]);
    for (i = 0; i < cam_cap; i++)
        cams[i].set = 0;
}

/* ---- helpers: geometry ---- */

/* out = a * b; all 4x4 column-major (element [c*4+r] is row r, column c). */
static void mat_mul(const double *a, const double *b, double *out)
{
    int r, c, k;

    for (c = 0; c < 4; c++)
        for (r = 0; r < 4; r++) {
            double s = 0;
            for (k = 0; k < 4; k++)
                s += a[k * 4 + r] * b[c * 4 + k];
            out[c * 4 + r] = s;
        }
}

static void to_clip(const double *m, const double *p, double *clip)
{
    int r;

    for (r = 0; r < 4; r++)
        clip[r] = m[r] * p[0] + m[4 + r] * p[1] + m[8 + r] * p[2] + m[12 + r];
}

static int in_view(const double *pv, const double *p)
{
    double c[4];

    to_clip(pv, p, c);
    return c[3] > 0 && fabs(c[0]) <= c[3] && fabs(c[1]) <= c[3] && fabs(c[2]) <= c[3];
}

/* Even-odd test of (x, y) against the polygon of n int vertices x0,y0,x1,y1,... */
static int in_polygon(const int *poly, int n, double x, double y)
{
    int i, j, in = 0;

    for (i = 0, j = n - 1; i < n; j = i++) {
        double xi = poly[2 * i], yi = poly[2 * i + 1];
        double xj = poly[2 * j], yj = poly[2 * j + 1];
        if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
            in = !in;
    }
    return in;
}

/* Whether the polygon has at least 3 distinct vertices. */
static int has_area_vertices(const int *poly, int n)
{
    int i, j, distinct = 0;

    for (i = 0; i < n && distinct < 3; i++) {
        for (j = 0; j < i; j++)
            if (poly[2 * j] == poly[2 * i] && poly[2 * j + 1] == poly[2 * i + 1])
                break;
        if (j == i)
            distinct++;
    }
    return distinct >= 3;
}

static void copy_point(const cloud_t *c, int64_t i, double *pos, unsigned char *col, int64_t j)
{
    if (pos)
        memcpy(pos + 3 * j, c->xyz + 3 * i, 3 * sizeof(double));
    if (col)
        memcpy(col + 5 * j, c->col + 5 * i, 5);
}

/* ---- engine ---- */

int initEngine(const char *licenseKey)
{
    (void)licenseKey;
    return 0;
}

void unregisterWindow(int window)
{
    camera_t *cam;

    pthread_mutex_lock(&lock);
    if ((cam = get_camera(window, 0)))
        cam->set = 0;
    pthread_mutex_unlock(&lock);
}

int shutdown(void)
{
    pthread_mutex_lock(&lock);
    drop_all();
    free(clouds);
    free(cams);
    clouds = NULL;
    cams = NULL;
    cloud_cap = cam_cap = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

/* ---- point clouds ---- */

int loadPointCloud(const uint16_t *path, int network)
{
    cloud_t c;
    char *p;
    int id = -1, rc;

    if (!path || !(p = utf16_to_utf8(path)))
        return -1;
    rc = load_pts(network ? http_get(p) : fopen(p, "r"), &c);   /* read outside the lock */
    free(p);
    if (rc < 0)
        return -1;
    pthread_mutex_lock(&lock);
    if (next_id >= cloud_cap) {
        int nc = next_id + 16;
        cloud_t *a = realloc(clouds, (size_t)nc * sizeof *a);
        if (a) {
            memset(a + cloud_cap, 0, (size_t)(nc - cloud_cap) * sizeof *a);
            clouds = a;
            cloud_cap = nc;
        }
    }
    if (next_id < cloud_cap) {
        id = next_id++;
        clouds[id] = c;
    }
    pthread_mutex_unlock(&lock);
    if (id < 0)
        free_cloud(&c);
    return id;
}

void closePointCloud(int pointCloud)
{
    cloud_t *c;

    pthread_mutex_lock(&lock);
    if ((c = get_cloud(pointCloud)))
        free_cloud(c);
    pthread_mutex_unlock(&lock);
}

void setEnabled(int pointCloud, int enabled)
{
    cloud_t *c;

    pthread_mutex_lock(&lock);
    if ((c = get_cloud(pointCloud)))
        c->enabled = enabled != 0;
    pthread_mutex_unlock(&lock);
}

static void put64(unsigned char *p, uint64_t v)
{
    int i;

    for (i = 0; i < 8; i++)
        p[i] = (unsigned char)(v >> (8 * i));
}

void getHeader(int pointCloud, unsigned char *structure)
{
    cloud_t *c;
    int i;

    pthread_mutex_lock(&lock);
    if (structure && (c = get_cloud(pointCloud))) {
        unsigned char *p = structure;
        memset(p, 0, HEADER_SIZE);
        p[0] = 1;                               /* int32 RESERVED = 1 */
        p[4] = 17;                              /* int32 VERSION = 17 */
        p[8] = 1;                               /* int32 NODE_COUNT = 1 */
        put64(p + 12, (uint64_t)c->n);          /* int64 POINT_COUNT */
        for (i = 0; i < 6; i++) {               /* MIN_X..MAX_Z, then 7 zero int64 */
            uint64_t u;
            memcpy(&u, &c->box[i], 8);
            put64(p + 20 + 8 * i, u);
        }
    }
    pthread_mutex_unlock(&lock);
}

void getBoundingBox(int pointCloud, double *box)
{
    cloud_t *c;

    pthread_mutex_lock(&lock);
    if (box && (c = get_cloud(pointCloud)))
        memcpy(box, c->box, sizeof c->box);
    pthread_mutex_unlock(&lock);
}

/* ---- windows and cameras ---- */

static void store_camera(int window, const double *view, const double *proj, const int *viewport)
{
    camera_t *cam;

    if (!view || !proj)
        return;
    pthread_mutex_lock(&lock);
    if ((cam = get_camera(window, 1))) {
        memcpy(cam->view, view, sizeof cam->view);
        memcpy(cam->proj, proj, sizeof cam->proj);
        if (viewport)
            memcpy(cam->viewport, viewport, sizeof cam->viewport);
        cam->set = 1;
    }
    pthread_mutex_unlock(&lock);
}

void setCamera(int window, const double *viewMatrix, const double *projectionMatrix, double fovX,
               const int *viewport_offscreen, int waitFor)
{
    (void)fovX;
    (void)waitFor;
    store_camera(window, viewMatrix, projectionMatrix, viewport_offscreen);
}

void setRenderCamera(int window, const double *viewMatrix, const double *projectionMatrix,
                     const int *viewport_offscreen, const int *viewport_onscreen, int lightState,
                     const float *lightDirection)
{
    (void)viewport_onscreen;
    (void)lightState;
    (void)lightDirection;
    store_camera(window, viewMatrix, projectionMatrix, viewport_offscreen);
}

/* Counts the visible points of enabled clouds inside the window's view volume. */
static int64_t window_points(int window)
{
    camera_t *cam = get_camera(window, 0);
    double pv[16];
    int64_t k = 0, i;
    int id;

    if (!cam)
        return 0;
    mat_mul(cam->proj, cam->view, pv);
    for (id = 0; id < cloud_cap; id++) {
        cloud_t *c = &clouds[id];
        if (!usable(c))
            continue;
        for (i = 0; i < c->n; i++)
            if (!(c->flags[i] & F_HIDDEN) && in_view(pv, c->xyz + 3 * i))
                k++;
    }
    return k;
}

int getWindowPointCount(int window)
{
    int64_t n;

    pthread_mutex_lock(&lock);
    n = window_points(window);
    pthread_mutex_unlock(&lock);
    return n > INT_MAX ? INT_MAX : (int)n;
}

/* ---- selection ---- */

/*
 * Selection acts on the visible points of enabled clouds. Hidden points are left
 * as they are (they were hidden because they were selected, and stay selected).
 */
void selectPointsByScreen(const double *viewMatrix, const double *projectionMatrix, const int *viewport,
                          const int *screenPoints, int size, int unselect, int invert)
{
    double pv[16], clip[4];
    int64_t i;
    int id;

    if (!viewMatrix || !projectionMatrix || !viewport || !screenPoints || size < 3 ||
        !has_area_vertices(screenPoints, size))
        return;
    mat_mul(projectionMatrix, viewMatrix, pv);
    pthread_mutex_lock(&lock);
    for (id = 0; id < cloud_cap; id++) {
        cloud_t *c = &clouds[id];
        if (!usable(c))
            continue;
        for (i = 0; i < c->n; i++) {
            double sx, sy;
            int hit;
            if (c->flags[i] & F_HIDDEN)
                continue;
            to_clip(pv, c->xyz + 3 * i, clip);
            if (clip[3] <= 0)
                continue;
            sx = viewport[0] + (clip[0] / clip[3] + 1) / 2 * viewport[2];
            sy = viewport[1] + (1 - clip[1] / clip[3]) / 2 * viewport[3];
            hit = in_polygon(screenPoints, size, sx, sy);
            if (invert)
                hit = !hit;
            if (hit && unselect)
                c->flags[i] &= ~F_SELECTED;
            else if (hit)
                c->flags[i] |= F_SELECTED;
        }
    }
    pthread_mutex_unlock(&lock);
}

/* op: 0 clear, 1 select, 2 invert; on visible points of enabled clouds. */
static void select_all(int op)
{
    int64_t i;
    int id;

    pthread_mutex_lock(&lock);
    for (id = 0; id < cloud_cap; id++) {
        cloud_t *c = &clouds[id];
        if (!usable(c))
            continue;
        for (i = 0; i < c->n; i++) {
            if (c->flags[i] & F_HIDDEN)
                continue;
            if (op == 0)
                c->flags[i] &= ~F_SELECTED;
            else if (op == 1)
                c->flags[i] |= F_SELECTED;
            else
                c->flags[i] ^= F_SELECTED;
        }
    }
    pthread_mutex_unlock(&lock);
}

void clearSelectedPoints(void) { select_all(0); }
void selectAllPoints(void) { select_all(1); }
void invertSelectedPoints(void) { select_all(2); }

void setHideSelectedPoints(int pointCloud, int hide)
{
    cloud_t *c;
    int64_t i;

    pthread_mutex_lock(&lock);
    if ((c = get_cloud(pointCloud)))
        for (i = 0; i < c->n; i++) {
            if (!hide)
                c->flags[i] &= ~F_HIDDEN;
            else if (c->flags[i] & F_SELECTED)
                c->flags[i] |= F_HIDDEN;
        }
    pthread_mutex_unlock(&lock);
}

int64_t getSelectedPointsCount(int visible)
{
    int64_t n = 0, i;
    int id;

    pthread_mutex_lock(&lock);
    for (id = 0; id < cloud_cap; id++) {
        cloud_t *c = &clouds[id];
        if (!usable(c))
            continue;
        for (i = 0; i < c->n; i++)
            if ((c->flags[i] & F_SELECTED) && !(visible && (c->flags[i] & F_HIDDEN)))
                n++;
    }
    pthread_mutex_unlock(&lock);
    return n;
}

void getSelectedPoints(double *positions, unsigned char *colours, int64_t from, int64_t count)
{
    int64_t k = 0, i;
    int id;

    if (from < 0 || count <= 0)
        return;
    pthread_mutex_lock(&lock);
    for (id = 0; id < cloud_cap && k - from < count; id++) {
        cloud_t *c = &clouds[id];
        if (!usable(c))
            continue;
        for (i = 0; i < c->n && k - from < count; i++) {
            if (!(c->flags[i] & F_SELECTED))
                continue;
            if (k >= from)
                copy_point(c, i, positions, colours, k - from);
            k++;
        }
    }
    pthread_mutex_unlock(&lock);
}

/* ---- picking ---- */

int findClosestPoint(const double *cursorPosition, double *resultPosition, unsigned char *resultColour)
{
    double best, r;
    int64_t i, bi = -1;
    int id, bid = -1;

    if (!cursorPosition || !resultPosition)
        return -1;
    r = resultPosition[3];
    if (!(r >= 0))
        return -1;
    best = r * r;
    pthread_mutex_lock(&lock);
    for (id = 0; id < cloud_cap; id++) {
        cloud_t *c = &clouds[id];
        if (!usable(c))
            continue;
        for (i = 0; i < c->n; i++) {
            const double *p = c->xyz + 3 * i;
            double dx = p[0] - cursorPosition[0], dy = p[1] - cursorPosition[1], dz = p[2] - cursorPosition[2];
            double d = dx * dx + dy * dy + dz * dz;
            if ((c->flags[i] & F_HIDDEN) || d > best || (bid >= 0 && d == best))
                continue;
            best = d;
            bid = id;
            bi = i;
        }
    }
    if (bid >= 0) {
        memcpy(resultPosition, clouds[bid].xyz + 3 * bi, 3 * sizeof(double));
        resultPosition[3] = sqrt(best);
        if (resultColour)
            memcpy(resultColour, clouds[bid].col + 5 * bi, 5);
    }
    pthread_mutex_unlock(&lock);
    return bid;
}

/* Nothing is drawn, so there is never a pixel under the cursor. */
int getClosestCursorPixel(int x, int y, float *position, int search)
{
    (void)x;
    (void)y;
    (void)position;
    (void)search;
    return 0;
}

/* ---- drawing: nothing is drawn ---- */

void render(void) {}

void activateClipBox(const double *parameters, const float *colour, int type)
{
    (void)parameters;
    (void)colour;
    (void)type;
}

void activateShader(const double *planeNormal, const double *pointOnPlane, float blend, float offset,
                    float distance, int repeat, int hue, const float *colour1, const float *colour2,
                    const float *colour3)
{
    (void)planeNormal;
    (void)pointOnPlane;
    (void)blend;
    (void)offset;
    (void)distance;
    (void)repeat;
    (void)hue;
    (void)colour1;
    (void)colour2;
    (void)colour3;
}

void setPointCloudProperties(int pointCloud, int quality, float size, float ratio, int colour, int smoothing,
                             float red, float green, float blue, float brightness, float contrast, float opacity)
{
    (void)pointCloud;
    (void)quality;
    (void)size;
    (void)ratio;
    (void)colour;
    (void)smoothing;
    (void)red;
    (void)green;
    (void)blue;
    (void)brightness;
    (void)contrast;
    (void)opacity;
}

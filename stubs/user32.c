/* Stand-in for the Windows desktop (user32.dll), not the real one. Its monitors and windows are the
   lines of the text file named by USER32_DESKTOP, read when loaded and at each EnumWindows, and
   written back when each EnumWindows ends:
     monitor L T R B WL WT WR WB
     window HWND PID VISIBLE STYLE MAXIMIZED L T R B */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <string.h>

typedef struct { int L, T, R, B; } RECT;
typedef struct { int X, Y; } POINT;
typedef struct { int cbSize; RECT rcMonitor, rcWork; unsigned dwFlags; } MONITORINFO;
typedef struct { long h; int pid, vis, style, max; RECT r; } WIN;

static RECT mons[16][2];
static WIN wins[256];
static int nm, nw;

__attribute__((constructor)) static void load(void) {
    char *p = getenv("USER32_DESKTOP"), k[16];
    FILE *f = p ? fopen(p, "r") : 0;
    nm = nw = 0;
    if (!f) return;
    while (fscanf(f, "%15s", k) == 1) {
        if (!strcmp(k, "monitor") && nm < 16) {
            RECT *m = mons[nm++];
            fscanf(f, "%i %i %i %i %i %i %i %i", &m[0].L, &m[0].T, &m[0].R, &m[0].B, &m[1].L, &m[1].T, &m[1].R, &m[1].B);
        } else if (!strcmp(k, "window") && nw < 256) {
            WIN *w = &wins[nw++];
            fscanf(f, "%li %i %i %i %i %i %i %i %i", &w->h, &w->pid, &w->vis, &w->style, &w->max, &w->r.L, &w->r.T, &w->r.R, &w->r.B);
        }
    }
    fclose(f);
}

static void save(void) {
    char *p = getenv("USER32_DESKTOP"), t[4096];
    FILE *f;
    if (!p) return;
    snprintf(t, sizeof t, "%s.tmp", p);
    if (!(f = fopen(t, "w"))) return;
    for (int i = 0; i < nm; i++) {
        RECT *m = mons[i];
        fprintf(f, "monitor %i %i %i %i %i %i %i %i\n", m[0].L, m[0].T, m[0].R, m[0].B, m[1].L, m[1].T, m[1].R, m[1].B);
    }
    for (int i = 0; i < nw; i++) {
        WIN *w = &wins[i];
        fprintf(f, "window %li %i %i %i %i %i %i %i %i\n", w->h, w->pid, w->vis, w->style, w->max, w->r.L, w->r.T, w->r.R, w->r.B);
    }
    fclose(f);
    rename(t, p);
}

static WIN *find(intptr_t h) {
    for (int i = 0; i < nw; i++) if (wins[i].h == h) return &wins[i];
    return 0;
}

/* The monitor that overlaps r most, else the nearest one; handles are 1, 2, ... */
static intptr_t pick(RECT r) {
    intptr_t best = 0;
    long low = 0;
    for (int i = 0; i < nm; i++) {
        RECT m = mons[i][0];
        long w = (r.R < m.R ? r.R : m.R) - (r.L > m.L ? r.L : m.L);
        long h = (r.B < m.B ? r.B : m.B) - (r.T > m.T ? r.T : m.T);
        long s = w > 0 && h > 0 ? -w * h : (w < 0 ? w * w : 0) + (h < 0 ? h * h : 0);
        if (!best || s < low) low = s, best = i + 1;
    }
    return best;
}

int EnumWindows(int (*f)(intptr_t, intptr_t), intptr_t lp) {
    load();
    for (int i = 0; i < nw && f(wins[i].h, lp); i++);
    save();
    return 1;
}

int GetWindowRect(intptr_t h, RECT *r) {
    WIN *w = find(h);
    if (w) *r = w->r;
    return w != 0;
}

int SetWindowPos(intptr_t h, intptr_t after, int x, int y, int cx, int cy, unsigned flags) {
    WIN *w = find(h);
    if (!w) return 0;
    w->r = (RECT){ x, y, x + cx, y + cy };
    printf("window %li moved to %i %i %i %i\n", w->h, x, y, x + cx, y + cy);
    fflush(stdout);
    return 1;
}

int ShowWindow(intptr_t h, int n) {
    WIN *w = find(h);
    if (!w) return 0;
    if (n == 9) w->max = 0;
    printf("window %li shown with %i\n", w->h, n);
    fflush(stdout);
    return w->vis;
}

int IsWindowVisible(intptr_t h) { WIN *w = find(h); return w && w->vis; }
int GetWindowLong(intptr_t h, int n) { WIN *w = find(h); return w && n == -16 ? w->style : 0; }
int IsZoomed(intptr_t h) { WIN *w = find(h); return w && w->max; }

unsigned GetWindowThreadProcessId(intptr_t h, unsigned *pid) {
    WIN *w = find(h);
    *pid = w ? w->pid : 0;
    return w != 0;
}

intptr_t MonitorFromPoint(POINT p, unsigned flags) { return pick((RECT){ p.X, p.Y, p.X + 1, p.Y + 1 }); }

intptr_t MonitorFromWindow(intptr_t h, unsigned flags) {
    WIN *w = find(h);
    return w ? pick(w->r) : 0;
}

int GetMonitorInfo(intptr_t m, MONITORINFO *mi) {
    if (m < 1 || m > nm) return 0;
    mi->rcMonitor = mons[m - 1][0];
    mi->rcWork = mons[m - 1][1];
    return 1;
}

/*
 * user32.c - stand-in for Windows' user32.dll on Linux/X11.
 *
 * The tablet utilities P/Invoke FindWindow, GetWindowLong and PostMessage
 * from "User32.dll"/"user32.dll"; under Mono this library answers them
 * using X11 window names, _NET_WM_STATE and ClientMessage events.
 * Every call opens and closes its own Display, so callers on different
 * threads never share a connection.
 */
#include <stdio.h>
#include <string.h>
#include <pthread.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>

#define GWL_EXSTYLE   (-20)
#define WS_EX_TOPMOST 0x8
#define WM_CLOSE      0x10

/* The display this thread is using, and whether an X error hit it. */
static __thread Display *cur_dpy;
static __thread int cur_err;

static XErrorHandler prev_handler;
static pthread_mutex_t handler_lock = PTHREAD_MUTEX_INITIALIZER;

static int on_xerror(Display *dpy, XErrorEvent *ev)
{
    if (dpy == cur_dpy) {
        cur_err = 1;            /* ours: just make the call fail */
        return 0;
    }
    /* someone else's connection (e.g. Mono's own): leave it to them */
    return prev_handler ? prev_handler(dpy, ev) : 0;
}

/*
 * The handler is process-wide. Mono's Windows Forms sets its own when it
 * starts, which may be after our first call, so (re)install ours each
 * call and keep whatever was there for connections that are not ours.
 */
static void install_handler(void)
{
    XErrorHandler h;

    pthread_mutex_lock(&handler_lock);
    h = XSetErrorHandler(on_xerror);
    if (h != on_xerror)
        prev_handler = h;
    pthread_mutex_unlock(&handler_lock);
}

static Display *open_dpy(void)
{
    install_handler();
    cur_err = 0;
    cur_dpy = XOpenDisplay(NULL);
    return cur_dpy;
}

static void close_dpy(Display *dpy)
{
    XCloseDisplay(dpy);
    cur_dpy = NULL;
}

static Window find_named(Display *dpy, Window w, const char *title)
{
    Window root, parent, *kids = NULL, found = 0;
    unsigned int n = 0, i;
    char *name = NULL;

    cur_err = 0;
    if (XFetchName(dpy, w, &name) && name) {
        int same = !cur_err && strcmp(name, title) == 0;
        XFree(name);
        if (same)
            return w;
    }
    cur_err = 0;
    if (!XQueryTree(dpy, w, &root, &parent, &kids, &n) || cur_err)
        return 0;               /* window went away mid-walk: skip it */
    for (i = 0; i < n && !found; i++)
        found = find_named(dpy, kids[i], title);
    if (kids)
        XFree(kids);
    return found;
}

void *FindWindow(const char *cls, const char *title)
{
    Display *dpy;
    Window w;

    (void)cls;
    if (!title)
        return NULL;
    if (!(dpy = open_dpy()))
        return NULL;
    w = find_named(dpy, DefaultRootWindow(dpy), title);
    close_dpy(dpy);
    return (void *)w;
}

int GetWindowLong(void *hwnd, int index)
{
    Display *dpy;
    Atom state, above, type;
    int format, style = 0;
    unsigned long n = 0, after, i;
    unsigned char *data = NULL;

    if (index != GWL_EXSTYLE || !hwnd)
        return 0;
    if (!(dpy = open_dpy()))
        return 0;
    state = XInternAtom(dpy, "_NET_WM_STATE", False);
    above = XInternAtom(dpy, "_NET_WM_STATE_ABOVE", False);
    if (XGetWindowProperty(dpy, (Window)hwnd, state, 0, 1024, False, XA_ATOM,
                           &type, &format, &n, &after, &data) == Success
        && !cur_err && data) {
        if (type == XA_ATOM && format == 32)
            for (i = 0; i < n; i++)
                if (((Atom *)data)[i] == above)
                    style = WS_EX_TOPMOST;
    }
    if (data)
        XFree(data);
    close_dpy(dpy);
    return style;
}

int PostMessage(void *hwnd, int msg, int wparam, int lparam)
{
    Display *dpy;
    XEvent ev;
    Window w = (Window)hwnd;
    int ok;

    if (!(dpy = open_dpy()))
        return 0;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = w;
    ev.xclient.format = 32;
    if (msg == WM_CLOSE) {
        ev.xclient.message_type = XInternAtom(dpy, "WM_PROTOCOLS", False);
        ev.xclient.data.l[0] = XInternAtom(dpy, "WM_DELETE_WINDOW", False);
        ev.xclient.data.l[1] = CurrentTime;
    } else {
        ev.xclient.message_type = XInternAtom(dpy, "WIN32_MESSAGE", False);
        ev.xclient.data.l[0] = msg;
        ev.xclient.data.l[1] = wparam;
        ev.xclient.data.l[2] = lparam;
    }
    ok = XSendEvent(dpy, w, False, NoEventMask, &ev) != 0;
    XSync(dpy, False);          /* flush, and collect a BadWindow if any */
    ok = ok && !cur_err;
    close_dpy(dpy);
    return ok;
}

void *FindWindowA(const char *cls, const char *title)
{
    return FindWindow(cls, title);
}

int GetWindowLongA(void *hwnd, int index)
{
    return GetWindowLong(hwnd, index);
}

int PostMessageA(void *hwnd, int msg, int wparam, int lparam)
{
    return PostMessage(hwnd, msg, wparam, lparam);
}

/*
 * winstub.c - stand-in for the windows of the other vendor programs
 * (e.g. "MainDlg", "UPANEL_TRAY_WND") that the tablet utilities look for.
 *
 * Used by the tests: opens one named X11 window per TITLE, marks those
 * after -top as _NET_WM_STATE_ABOVE, then prints each ClientMessage the
 * user32 stand-in posts to them and exits on WM_CLOSE.
 *
 * usage: winstub [-top] TITLE [[-top] TITLE ...]
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>

#define WM_CLOSE 0x10

static void usage(void)
{
    fprintf(stderr, "usage: winstub [-top] TITLE [[-top] TITLE ...]\n");
    exit(2);
}

int main(int argc, char **argv)
{
    Display *dpy;
    Window *wins;
    char **titles, *tops;
    Atom protocols, delwin, w32msg, state, above;
    int n = 0, i, top = 0;
    XEvent ev;

    titles = malloc(argc * sizeof *titles);
    wins = malloc(argc * sizeof *wins);
    tops = malloc(argc);
    if (!titles || !wins || !tops)
        return 1;
    for (i = 1; i < argc; i++) {
        if (strcmp(argv[i], "-top") == 0) {
            if (i + 1 >= argc)
                usage();
            top = 1;
            continue;
        }
        titles[n] = argv[i];
        tops[n] = top;
        top = 0;
        n++;
    }
    if (n == 0)
        usage();

    if (!(dpy = XOpenDisplay(NULL))) {
        fprintf(stderr, "winstub: cannot open display %s\n", XDisplayName(NULL));
        return 1;
    }
    protocols = XInternAtom(dpy, "WM_PROTOCOLS", False);
    delwin = XInternAtom(dpy, "WM_DELETE_WINDOW", False);
    w32msg = XInternAtom(dpy, "WIN32_MESSAGE", False);
    state = XInternAtom(dpy, "_NET_WM_STATE", False);
    above = XInternAtom(dpy, "_NET_WM_STATE_ABOVE", False);

    for (i = 0; i < n; i++) {
        Window w = XCreateSimpleWindow(dpy, DefaultRootWindow(dpy),
                                       10 + 20 * i, 10 + 20 * i, 120, 40, 0,
                                       BlackPixel(dpy, DefaultScreen(dpy)),
                                       WhitePixel(dpy, DefaultScreen(dpy)));
        XStoreName(dpy, w, titles[i]);
        XSetWMProtocols(dpy, w, &delwin, 1);
        if (tops[i])
            XChangeProperty(dpy, w, state, XA_ATOM, 32, PropModeReplace,
                            (unsigned char *)&above, 1);
        wins[i] = w;
    }
    for (i = 0; i < n; i++)
        XMapWindow(dpy, wins[i]);
    XSync(dpy, False);
    for (i = 0; i < n; i++)
        printf("open %s\n", titles[i]);
    fflush(stdout);

    for (;;) {
        const char *title = NULL;
        long msg, wp, lp;

        XNextEvent(dpy, &ev);
        if (ev.type != ClientMessage || ev.xclient.format != 32)
            continue;
        for (i = 0; i < n; i++)
            if (wins[i] == ev.xclient.window)
                title = titles[i];
        if (!title)
            continue;
        if (ev.xclient.message_type == w32msg) {
            msg = ev.xclient.data.l[0];
            wp = ev.xclient.data.l[1];
            lp = ev.xclient.data.l[2];
        } else if (ev.xclient.message_type == protocols
                   && (Atom)ev.xclient.data.l[0] == delwin) {
            msg = WM_CLOSE;
            wp = lp = 0;
        } else {
            continue;
        }
        printf("%s msg=0x%X wParam=0x%lX lParam=0x%lX\n",
               title, (unsigned)msg, (unsigned long)wp, (unsigned long)lp);
        fflush(stdout);
        if (msg == WM_CLOSE)
            break;
    }
    XCloseDisplay(dpy);
    return 0;
}

/*
 * Stand-in for Windows' user32 (a host these machines lack), on Xlib and the DISPLAY of the process:
 * the five functions the launcher imports. Mono loads this as libuser32.so for DllImport "user32".
 * A window handle is the X window id; the top-level windows are the children of the root window.
 */
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

typedef int (*EnumWindowsCallback)(long hwnd, long lParam);

static Display *display;

/* X errors (a window that is gone, focus on an unmapped window) fail the call, not the process. */
static int ignore_error(Display *d, XErrorEvent *e)
{
    (void)d;
    (void)e;
    return 0;
}

static Display *get_display(void)
{
    if (display == NULL) {
        display = XOpenDisplay(NULL);
        if (display != NULL)
            XSetErrorHandler(ignore_error);
    }
    return display;
}

int EnumWindows(EnumWindowsCallback callback, long lParam)
{
    Display *d = get_display();
    Window root, parent, *children = NULL;
    unsigned int count = 0, i;

    if (d == NULL || !XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count; i++) {
        if (!callback((long)children[i], lParam))
            break;
    }
    if (children != NULL)
        XFree(children);
    return 1;
}

/* The window's owner (WM_TRANSIENT_FOR), else 0. */
long GetParent(long hwnd)
{
    Display *d = get_display();
    Window owner = 0;

    if (d == NULL || !XGetTransientForHint(d, (Window)hwnd, &owner))
        return 0;
    return (long)owner;
}

/* Copies the window's name, cut to count - 1 characters, and returns its length. */
int GetWindowText(long hwnd, char *text, int count)
{
    Display *d = get_display();
    char *name = NULL;
    int n = 0;

    if (count <= 0)
        return 0;
    text[0] = '\0';
    if (d == NULL || !XFetchName(d, (Window)hwnd, &name) || name == NULL)
        return 0;
    n = (int)strlen(name);
    if (n > count - 1)
        n = count - 1;
    memcpy(text, name, n);
    text[n] = '\0';
    XFree(name);
    return n;
}

/* 3 (SW_SHOWMAXIMIZED) maps and raises the window and sizes it to the screen. Returns whether it
 * was visible before. */
int ShowWindow(long hwnd, int command)
{
    Display *d = get_display();
    XWindowAttributes attributes;
    int wasVisible;

    if (d == NULL || !XGetWindowAttributes(d, (Window)hwnd, &attributes))
        return 0;
    wasVisible = attributes.map_state == IsViewable;
    if (command == 3) {
        XMapRaised(d, (Window)hwnd);
        XMoveResizeWindow(d, (Window)hwnd, 0, 0, DisplayWidth(d, DefaultScreen(d)),
                          DisplayHeight(d, DefaultScreen(d)));
        XSync(d, False);
    }
    return wasVisible;
}

/* Raises the window and gives it the input focus. */
int SetForegroundWindow(long hwnd)
{
    Display *d = get_display();
    Window focus;
    int revert;

    if (d == NULL)
        return 0;
    XRaiseWindow(d, (Window)hwnd);
    XSetInputFocus(d, (Window)hwnd, RevertToParent, CurrentTime);
    XSync(d, False);
    XGetInputFocus(d, &focus, &revert);
    return focus == (Window)hwnd;
}

/*
 * Stand-in for the parts of the Windows API (user32, gdi32, winmm) that Hotkeycontrol calls,
 * for running it under Mono on X11. Hotkeycontrol.exe.config maps the three dlls here.
 * Keys are read and pressed through the X server (XQueryKeymap, XTest); drawing calls succeed
 * without drawing; the wave-out volume is a level kept in this library; ExitWindowsEx only
 * says on stderr what was asked and never shuts down, restarts or logs off.
 */
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/XF86keysym.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>

static Display *dpy;

static Display *display(void)
{
    if (!dpy)
        dpy = XOpenDisplay(NULL);
    return dpy;
}

/* Virtual-key code to X keysyms (a second one for the other side of Shift, Ctrl, Alt, Win). */
static void keysyms(int vk, KeySym *first, KeySym *second)
{
    *first = *second = NoSymbol;
    if (vk >= 0x41 && vk <= 0x5A) *first = XK_a + (vk - 0x41);
    else if (vk >= 0x30 && vk <= 0x39) *first = XK_0 + (vk - 0x30);
    else if (vk >= 0x70 && vk <= 0x87) *first = XK_F1 + (vk - 0x70);
    else switch (vk)
    {
    case 0x25: *first = XK_Left; break;
    case 0x26: *first = XK_Up; break;
    case 0x27: *first = XK_Right; break;
    case 0x28: *first = XK_Down; break;
    case 0x20: *first = XK_space; break;
    case 0x0D: *first = XK_Return; break;
    case 0x1B: *first = XK_Escape; break;
    case 0x09: *first = XK_Tab; break;
    case 0x2D: *first = XK_Insert; break;
    case 0x2E: *first = XK_Delete; break;
    case 0x24: *first = XK_Home; break;
    case 0x23: *first = XK_End; break;
    case 0x21: *first = XK_Prior; break;
    case 0x22: *first = XK_Next; break;
    case 0x10: *first = XK_Shift_L; *second = XK_Shift_R; break;
    case 0x11: *first = XK_Control_L; *second = XK_Control_R; break;
    case 0x12: *first = XK_Alt_L; *second = XK_Alt_R; break;
    case 0x5B: *first = XK_Super_L; break;
    case 0x5C: *first = XK_Super_R; break;
    case 0xAD: *first = XF86XK_AudioMute; break;
    case 0xAE: *first = XF86XK_AudioLowerVolume; break;
    case 0xAF: *first = XF86XK_AudioRaiseVolume; break;
    case 0xB0: *first = XF86XK_AudioNext; break;
    case 0xB1: *first = XF86XK_AudioPrev; break;
    case 0xB2: *first = XF86XK_AudioStop; break;
    case 0xB3: *first = XF86XK_AudioPlay; break;
    }
}

static int keycode_down(const char *keymap, KeySym sym)
{
    KeyCode code = sym == NoSymbol ? 0 : XKeysymToKeycode(dpy, sym);
    return code && (keymap[code / 8] & (1 << (code % 8)));
}

#define MAX_HOTKEYS 256
static struct { int hwnd, id, modifiers, vk; } hotkeys[MAX_HOTKEYS];
static int hotkeyCount;

int RegisterHotKey(int hwnd, int id, int modifiers, int vk)
{
    if (hotkeyCount < MAX_HOTKEYS)
    {
        hotkeys[hotkeyCount].hwnd = hwnd;
        hotkeys[hotkeyCount].id = id;
        hotkeys[hotkeyCount].modifiers = modifiers;
        hotkeys[hotkeyCount++].vk = vk;
    }
    return 1;
}

int UnregisterHotKey(int hwnd, int id)
{
    for (int i = 0; i < hotkeyCount; i++)
        if (hotkeys[i].hwnd == hwnd && hotkeys[i].id == id)
            hotkeys[i--] = hotkeys[--hotkeyCount];
    return 1;
}

/* 0x8000 while the key is down, 0x0001 when it went down since the previous call for it. */
short GetAsyncKeyState(int vk)
{
    static char keymap[32];
    static char wasDown[256];
    static struct timespec queried;
    struct timespec now;
    KeySym first, second;
    int down;

    if (!display() || vk < 0 || vk > 255)
        return 0;
    clock_gettime(CLOCK_MONOTONIC, &now);
    /* One keymap query serves a whole poll of the 256 keys. */
    if ((now.tv_sec - queried.tv_sec) * 1000000000L + (now.tv_nsec - queried.tv_nsec) > 5000000L)
    {
        XQueryKeymap(dpy, keymap);
        queried = now;
    }
    keysyms(vk, &first, &second);
    down = keycode_down(keymap, first) || keycode_down(keymap, second);
    short state = (short)((down ? 0x8000 : 0) | (down && !wasDown[vk] ? 0x0001 : 0));
    wasDown[vk] = (char)down;
    return state;
}

void keybd_event(unsigned char vk, unsigned char scan, unsigned int flags, void *extraInfo)
{
    KeySym first, second;
    KeyCode code;

    keysyms(vk, &first, &second);
    if (!display() || first == NoSymbol || !(code = XKeysymToKeycode(dpy, first)))
        return;
    XTestFakeKeyEvent(dpy, code, (flags & 0x0002) ? False : True, CurrentTime);
    XFlush(dpy);
}

static int badWindow;

static int catch_error(Display *d, XErrorEvent *e)
{
    badWindow = 1;
    return 0;
}

/* Delivers the message to a Mono window: Mono's WinForms turns this ClientMessage into one. */
int PostMessage(long hwnd, unsigned int msg, long wParam, long lParam)
{
    XEvent ev;
    int (*previous)(Display *, XErrorEvent *);

    if (!display())
        return 0;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = (Window)hwnd;
    ev.xclient.message_type = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = hwnd;
    ev.xclient.data.l[1] = msg;
    ev.xclient.data.l[2] = wParam;
    ev.xclient.data.l[3] = lParam;
    XSync(dpy, False);
    badWindow = 0;
    previous = XSetErrorHandler(catch_error);
    XSendEvent(dpy, (Window)hwnd, False, 0, &ev);
    XSync(dpy, False);
    XSetErrorHandler(previous);
    return !badWindow;
}

/* The foreground window: the top-level window that holds the X input focus. */
long GetForegroundWindow(void)
{
    Window focus, root, parent, *children;
    unsigned int count;
    int revert;

    if (!display())
        return 0;
    XGetInputFocus(dpy, &focus, &revert);
    if (focus == None || focus == PointerRoot)
        return 0;
    while (XQueryTree(dpy, focus, &root, &parent, &children, &count))
    {
        if (children)
            XFree(children);
        if (parent == root || parent == None)
            break;
        focus = parent;
    }
    return (long)focus;
}

/* No window manager runs here: minimize unmaps the window, maximize fills the screen with it. */
int ShowWindow(long hwnd, int cmdShow)
{
    if (!display() || !hwnd)
        return 0;
    if (cmdShow == 6)
        XUnmapWindow(dpy, (Window)hwnd);
    else if (cmdShow == 3)
        XMoveResizeWindow(dpy, (Window)hwnd, 0, 0, DisplayWidth(dpy, DefaultScreen(dpy)), DisplayHeight(dpy, DefaultScreen(dpy)));
    XFlush(dpy);
    return 1;
}

int ExitWindowsEx(unsigned int flags, unsigned int reason)
{
    const char *what = (flags & 0x2) ? "restart" : (flags & 0x1) ? "shutdown" : "log off";
    fprintf(stderr, "ExitWindowsEx: %s asked (flags 0x%x); the stand-in does nothing\n", what, flags);
    return 1;
}

/* The layered overlay is not rendered here: these succeed without drawing. */
void *GetDC(void *hwnd) { return (void *)1; }
int ReleaseDC(void *hwnd, void *hdc) { return 1; }
void *CreateCompatibleDC(void *hdc) { return (void *)1; }
void *SelectObject(void *hdc, void *object) { return (void *)1; }
int DeleteObject(void *object) { return 1; }
int DeleteDC(void *hdc) { return 1; }
int UpdateLayeredWindow(void *hwnd, void *hdcDst, void *ptDst, void *size, void *hdcSrc, void *ptSrc,
                        unsigned int key, void *blend, unsigned int flags) { return 1; }

/* The wave-out volume: low word left, high word right, starting at half. */
static unsigned int volume = 0x7FFF7FFF;

unsigned int waveOutGetVolume(void *hwo, unsigned int *level)
{
    *level = volume;
    return 0;
}

unsigned int waveOutSetVolume(void *hwo, unsigned int level)
{
    volume = level;
    return 0;
}

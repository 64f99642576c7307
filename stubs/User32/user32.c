/*
 * Stand-in for the few user32 functions the tray app (032 syrelia) imports, which Mono on Linux
 * does not have: global hot keys, power-setting notifications and the time of the last input.
 * Registrations are kept in tables the way Windows keeps them. A hot key is also grabbed on the X
 * display (on the root window, with and without NumLock and CapsLock), and when it is pressed a
 * thread of this library posts WM_HOTKEY to the registering window through Mono's own
 * XplatUI.PostMessage (the Mono embedding API, found with dlsym in the mono process). The last
 * input is the X server's idle time (XScreenSaver extension). No power event is produced here
 * (under Mono it reaches the window as a WM_POWERBROADCAST message).
 */
#include <dlfcn.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/scrnsaver.h>

typedef int BOOL;
#define MAX_ENTRIES 64
#define WM_HOTKEY 0x0312
#define MODIFIER_MASKS (Mod1Mask | ControlMask | ShiftMask | Mod4Mask)

typedef struct { void *hwnd; int id; unsigned modifiers; unsigned vk; int used; unsigned keycode, mask; } hot_key;
typedef struct { void *hwnd; unsigned char guid[16]; int flags; int used; } power_notification;
typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;

static hot_key hot_keys[MAX_ENTRIES];
static power_notification power_notifications[MAX_ENTRIES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static const unsigned lock_masks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask }; /* CapsLock, NumLock */

/* This library's own X connection, used under the lock only; its errors are kept in x_error, those
   of other connections (Mono's) go to the handler that was there before. */
static Display *display;
static int x_error;
static int (*other_handler)(Display *, XErrorEvent *);

/* XplatUI.PostMessage(IntPtr, Msg, IntPtr, IntPtr), the domain it is called in, and the calls of
   the embedding API that call it from the listening thread. */
static void *post_message, *domain;
static void *(*thread_attach)(void *);
static void *(*runtime_invoke)(void *, void *, void **, void **);
static void *(*enter_gc_safe)(void **);
static void (*exit_gc_safe)(void *, void **);

/* Milliseconds since boot on the coarse clock that Mono's Environment.TickCount reads (the precise
   one runs a few ms ahead of it, which would put the last input after the code's "now"). */
static uint32_t tick_count(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC_COARSE, &now);
    return (uint32_t)((uint64_t)now.tv_sec * 1000u + (uint64_t)now.tv_nsec / 1000000u);
}

static int on_x_error(Display *d, XErrorEvent *e)
{
    if (d != display) return other_handler(d, e);
    x_error = e->error_code;
    return 0;
}

/* Called from managed code (RegisterHotKey), so the type is found in the caller's domain. */
static int find_post_message(void)
{
    char name[] = "System.Windows.Forms.XplatUI, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
    void *(*type_from_name)(char *, void *) = dlsym(RTLD_DEFAULT, "mono_reflection_type_from_name");
    void *(*class_from_type)(void *) = dlsym(RTLD_DEFAULT, "mono_class_from_mono_type");
    void *(*method_from_name)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *(*domain_get)(void) = dlsym(RTLD_DEFAULT, "mono_domain_get");
    void *type;
    thread_attach = dlsym(RTLD_DEFAULT, "mono_thread_attach");
    runtime_invoke = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    enter_gc_safe = dlsym(RTLD_DEFAULT, "mono_threads_enter_gc_safe_region");
    exit_gc_safe = dlsym(RTLD_DEFAULT, "mono_threads_exit_gc_safe_region");
    if (!type_from_name || !class_from_type || !method_from_name || !domain_get || !thread_attach ||
        !runtime_invoke || !enter_gc_safe || !exit_gc_safe || !(type = type_from_name(name, NULL)))
        return 0;
    domain = domain_get();
    return (post_message = method_from_name(class_from_type(type), "PostMessage", 4)) != NULL;
}

static void post_hot_key(const hot_key *key)
{
    intptr_t hwnd = (intptr_t)key->hwnd, wparam = key->id, lparam = key->modifiers | (key->vk << 16);
    int msg = WM_HOTKEY;
    void *args[] = { &hwnd, &msg, &wparam, &lparam }, *exception = NULL;
    runtime_invoke(post_message, NULL, args, &exception);
}

/* Reads the key presses that the grabs bring to this connection, until the X server goes away
   (reading then would end the process in Xlib's or GDK's IO error handler). */
static void *listen(void *unused)
{
    struct pollfd fd = { ConnectionNumber(display), POLLIN, 0 };
    /* Attached to the runtime at the first post and from then on in a GC-safe region outside it, so
       that a collection never waits on this thread (a detached one still counted as running). */
    void *stackdata, *cookie = NULL;
    int attached = 0;
    (void)unused;
    for (;;) {
        XEvent event;
        hot_key pressed = { 0 };
        int i, got;
        if (poll(&fd, 1, 0) > 0 && (fd.revents & (POLLHUP | POLLERR))) return NULL;
        pthread_mutex_lock(&lock);
        if ((got = XPending(display) > 0)) XNextEvent(display, &event);
        for (i = 0; got && event.type == KeyPress && i < MAX_ENTRIES; i++)
            if (hot_keys[i].used && hot_keys[i].keycode == event.xkey.keycode &&
                hot_keys[i].mask == (event.xkey.state & MODIFIER_MASKS))
                pressed = hot_keys[i];
        pthread_mutex_unlock(&lock);
        if (pressed.used) {
            if (attached) exit_gc_safe(cookie, &stackdata);
            else attached = (thread_attach(domain), 1);
            post_hot_key(&pressed);
            cookie = enter_gc_safe(&stackdata);
        }
        /* Events that another call's XSync read in wait here for the next round at most. */
        else if (!got) poll(&fd, 1, 100);
    }
    return NULL;
}

/* Under the lock. */
static int open_display(void)
{
    pthread_t thread;
    if (display) return 1;
    if (!(display = XOpenDisplay(NULL))) return 0;
    other_handler = XSetErrorHandler(on_x_error);
    if (pthread_create(&thread, NULL, listen, NULL) == 0) pthread_detach(thread);
    return 1;
}

/* Letters and digits have the same codes as keys and as keysyms; F1..F24 are mapped, no others. */
static KeySym keysym_of(unsigned vk)
{
    if ((vk >= '0' && vk <= '9') || (vk >= 'A' && vk <= 'Z')) return vk;
    return vk >= 0x70 && vk <= 0x87 ? XK_F1 + (vk - 0x70) : NoSymbol;
}

static void grab(const hot_key *key, int on)
{
    int i;
    for (i = 0; i < 4; i++)
        if (on) XGrabKey(display, key->keycode, key->mask | lock_masks[i], DefaultRootWindow(display), True, GrabModeAsync, GrabModeAsync);
        else XUngrabKey(display, key->keycode, key->mask | lock_masks[i], DefaultRootWindow(display));
    XSync(display, False);
}

/* Fails when the key combination is registered already (here or by another X client); a window
   may hold one id several times, each registration kept until it is unregistered. */
BOOL RegisterHotKey(void *hwnd, int id, unsigned modifiers, unsigned vk)
{
    BOOL ok = 1;
    int i, free_slot = -1;
    hot_key key = { hwnd, id, modifiers & ~0x4000u, vk, 1, 0,
        (modifiers & 1 ? Mod1Mask : 0) | (modifiers & 2 ? ControlMask : 0) | (modifiers & 4 ? ShiftMask : 0) | (modifiers & 8 ? Mod4Mask : 0) };
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_ENTRIES; i++) {
        if (!hot_keys[i].used) { if (free_slot < 0) free_slot = i; continue; }
        if (hot_keys[i].modifiers == key.modifiers && hot_keys[i].vk == vk) ok = 0;
    }
    ok = ok && free_slot >= 0 && (post_message || find_post_message()) && open_display() &&
        (key.keycode = XKeysymToKeycode(display, keysym_of(vk))) != 0;
    if (ok) {
        x_error = 0;
        grab(&key, 1);
        if (x_error) grab(&key, 0);
        else hot_keys[free_slot] = key;
    }
    pthread_mutex_unlock(&lock);
    return ok && !x_error;
}

BOOL UnregisterHotKey(void *hwnd, int id)
{
    BOOL found = 0;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_ENTRIES && !found; i++)
        if (hot_keys[i].used && hot_keys[i].hwnd == hwnd && hot_keys[i].id == id) {
            hot_keys[i].used = 0;
            grab(&hot_keys[i], 0);
            found = 1;
        }
    pthread_mutex_unlock(&lock);
    return found;
}

/* Returns the notification handle (never 0 on success), as the real call does. */
void *RegisterPowerSettingNotification(void *recipient, const unsigned char *power_setting_guid, int flags)
{
    void *handle = 0;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_ENTRIES && !handle; i++)
        if (!power_notifications[i].used) {
            power_notifications[i].hwnd = recipient;
            memcpy(power_notifications[i].guid, power_setting_guid, 16);
            power_notifications[i].flags = flags;
            power_notifications[i].used = 1;
            handle = (void *)(intptr_t)(i + 1);
        }
    pthread_mutex_unlock(&lock);
    return handle;
}

/* The tick count of the last input: now less the time the X server has been idle. */
BOOL GetLastInputInfo(LASTINPUTINFO *info)
{
    XScreenSaverInfo saver;
    BOOL ok;
    if (!info || info->cbSize != sizeof(LASTINPUTINFO)) return 0;
    pthread_mutex_lock(&lock);
    ok = open_display() && XScreenSaverQueryInfo(display, DefaultRootWindow(display), &saver);
    pthread_mutex_unlock(&lock);
    if (ok) info->dwTime = tick_count() - (uint32_t)saver.idle;
    return ok;
}

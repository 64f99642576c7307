/*
 * Stand-in for the few user32 functions the tray app (032 syrelia) imports, which Mono on Linux
 * does not have: global hot keys, power-setting notifications and the time of the last input.
 * Registrations are kept in tables the way Windows keeps them; no key press or power event is
 * produced here (under Mono they reach the window as WM_HOTKEY / WM_POWERBROADCAST messages), and
 * as no input is watched, the last input is the moment this library was loaded.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

typedef int BOOL;
#define MAX_ENTRIES 64

typedef struct { void *hwnd; int id; unsigned modifiers; unsigned vk; int used; } hot_key;
typedef struct { void *hwnd; unsigned char guid[16]; int flags; int used; } power_notification;
typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;

static hot_key hot_keys[MAX_ENTRIES];
static power_notification power_notifications[MAX_ENTRIES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint32_t load_tick;

/* Milliseconds since boot, the clock of GetTickCount and of Mono's Environment.TickCount. */
static uint32_t tick_count(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint32_t)((uint64_t)now.tv_sec * 1000u + (uint64_t)now.tv_nsec / 1000000u);
}

__attribute__((constructor)) static void on_load(void) { load_tick = tick_count(); }

/* Fails when the key combination is registered already; a window may hold one id several times,
   each registration kept until it is unregistered. */
BOOL RegisterHotKey(void *hwnd, int id, unsigned modifiers, unsigned vk)
{
    BOOL ok = 1;
    int i, free_slot = -1;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_ENTRIES; i++) {
        if (!hot_keys[i].used) { if (free_slot < 0) free_slot = i; continue; }
        if (hot_keys[i].modifiers == (modifiers & ~0x4000u) && hot_keys[i].vk == vk) ok = 0;
    }
    if (ok && free_slot >= 0)
        hot_keys[free_slot] = (hot_key){ hwnd, id, modifiers & ~0x4000u, vk, 1 };
    pthread_mutex_unlock(&lock);
    return ok && free_slot >= 0;
}

BOOL UnregisterHotKey(void *hwnd, int id)
{
    BOOL found = 0;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_ENTRIES && !found; i++)
        if (hot_keys[i].used && hot_keys[i].hwnd == hwnd && hot_keys[i].id == id) {
            hot_keys[i].used = 0;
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

BOOL GetLastInputInfo(LASTINPUTINFO *info)
{
    if (!info || info->cbSize != sizeof(LASTINPUTINFO)) return 0;
    info->dwTime = load_tick;
    return 1;
}

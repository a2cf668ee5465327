/*
 * Stand-in for the phone's coredll.dll: the functions the programs import, over the phone
 * state of device.c. Strings arrive as UTF-8 (the imports name no CharSet). Window lookups
 * use the X server Mono's WinForms draws on, through libX11 loaded at run time.
 */
#include "device.h"
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ---- registry ---- */

int RegOpenKeyExW(uint32_t root, const char *path, int reserved0, int reserved1, uint32_t *handle)
{
    return reg_open(root, path, 0, handle, NULL);
}

int RegCreateKeyExW(uint32_t root, const char *path, int reserved0, const char *class_, int options,
                    int sam, void *security, uint32_t *handle, int *disposition)
{
    int created = 0;
    int result = reg_open(root, path, 1, handle, &created);
    if (result == ERROR_SUCCESS && disposition != NULL)
        *disposition = created ? 1 : 2; /* REG_CREATED_NEW_KEY, REG_OPENED_EXISTING_KEY */
    return result;
}

int RegQueryValueExW(uint32_t handle, const char *name, int *reserved, uint32_t *type, uint8_t *data, uint32_t *length)
{
    return reg_query(handle, name, type, data, length);
}

int RegSetValueExW(uint32_t handle, const char *name, int reserved, uint32_t type, const uint8_t *data, uint32_t length)
{
    return reg_set(handle, name, type, data, length);
}

int RegCloseKey(uint32_t handle)
{
    return reg_close(handle);
}

int RegDeleteKeyW(uint32_t root, const char *path)
{
    return reg_delete_key(root, path);
}

/* ---- display ---- */

#define SETPOWERMANAGEMENT 6147

void *GetDC(void *hwnd)
{
    /* The phone's screen device context: any handle that is not zero. */
    return hwnd != NULL ? hwnd : (void *)1;
}

int ReleaseDC(void *hwnd, void *hdc)
{
    return 1;
}

/* SETPOWERMANAGEMENT takes three DWORDs: the block's size, a version and the power state. */
int ExtEscape(void *hdc, uint32_t escape, uint32_t in_size, const uint8_t *in, uint32_t out_size, void *out)
{
    static const char *states[] = { "?", "on", "standby", "suspend", "off" };
    uint32_t block[3];
    if (escape != SETPOWERMANAGEMENT || in == NULL || in_size < 12)
        return -1; /* escape not supported */
    memcpy(block, in, sizeof block);
    if (block[0] != 12 || block[2] < 1 || block[2] > 4)
        return -1;
    device_log("display %s", states[block[2]]);
    device_state("display", states[block[2]]);
    return 1;
}

/* ---- windows, through the X server ---- */

typedef unsigned long XID;
static void *x_display;
static XID x_root;
static int (*x_query_tree)(void *, XID, XID *, XID *, XID **, unsigned int *);
static int (*x_fetch_name)(void *, XID, char **);
static int (*x_free)(void *);
static int (*x_get_input_focus)(void *, XID *, int *);
static int (*x_raise)(void *, XID);
static int (*x_flush)(void *);

static int x_open(void)
{
    void *lib;
    if (x_display != NULL)
        return 1;
    lib = dlopen("libX11.so.6", RTLD_NOW);
    if (lib == NULL)
        return 0;
    x_query_tree = dlsym(lib, "XQueryTree");
    x_fetch_name = dlsym(lib, "XFetchName");
    x_free = dlsym(lib, "XFree");
    x_get_input_focus = dlsym(lib, "XGetInputFocus");
    x_raise = dlsym(lib, "XRaiseWindow");
    x_flush = dlsym(lib, "XFlush");
    x_display = ((void *(*)(const char *))dlsym(lib, "XOpenDisplay"))(NULL);
    if (x_display != NULL)
        x_root = ((XID (*)(void *))dlsym(lib, "XDefaultRootWindow"))(x_display);
    return x_display != NULL;
}

static XID find_by_name(XID window, const char *caption)
{
    XID root, parent, *children = NULL, found = 0;
    unsigned int count = 0, i;
    char *name = NULL;
    if (x_fetch_name(x_display, window, &name) && name != NULL) {
        int same = strcmp(name, caption) == 0;
        x_free(name);
        if (same)
            return window;
    }
    if (!x_query_tree(x_display, window, &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count && found == 0; i++)
        found = find_by_name(children[i], caption);
    if (children != NULL)
        x_free(children);
    return found;
}

void *FindWindow(const char *class_name, const char *caption)
{
    if (caption == NULL || !x_open())
        return NULL;
    return (void *)(uintptr_t)find_by_name(x_root, caption);
}

void *GetForegroundWindow(void)
{
    XID focus = 0;
    int revert;
    if (!x_open())
        return NULL;
    x_get_input_focus(x_display, &focus, &revert);
    return (void *)(uintptr_t)(focus > 1 ? focus : 0);
}

int SetForegroundWindow(void *hwnd)
{
    if (hwnd == NULL || !x_open())
        return 0;
    x_raise(x_display, (XID)(uintptr_t)hwnd);
    x_flush(x_display);
    device_log("window 0x%lx brought to the foreground", (unsigned long)(uintptr_t)hwnd);
    return 1;
}

int SetWindowPos(void *hwnd, int insert_after, int x, int y, int cx, int cy, uint32_t flags)
{
    if (hwnd == NULL)
        return 0;
    if (insert_after == -1)
        device_log("window 0x%lx made topmost", (unsigned long)(uintptr_t)hwnd);
    else
        device_log("window 0x%lx placed after %d at %d,%d size %dx%d (flags 0x%x)",
                   (unsigned long)(uintptr_t)hwnd, insert_after, x, y, cx, cy, flags);
    return 1;
}

int SendMessage(void *hwnd, uint32_t message, int wparam, int lparam)
{
    device_log("message 0x%04x (%d, %d) sent to window 0x%lx", message, wparam, lparam, (unsigned long)(uintptr_t)hwnd);
    return 0;
}

/* ---- power ---- */

/* SYSTEM_POWER_STATUS_EX; only the AC line is an input here, the battery reads as unknown. */
struct power_status {
    uint8_t ac_line, battery_flag, battery_percent, reserved1;
    uint32_t battery_life, battery_full_life;
    uint8_t reserved2, backup_flag, backup_percent, reserved3;
    uint32_t backup_life, backup_full_life;
};

int GetSystemPowerStatusEx(struct power_status *status, int update)
{
    char text[256];
    if (status == NULL)
        return 0;
    memset(status, 0, sizeof *status);
    status->ac_line = 255; /* AC_LINE_UNKNOWN */
    if (device_input("ac", text, sizeof text))
        status->ac_line = strcmp(text, "on") == 0 ? 1 : strcmp(text, "off") == 0 ? 0 : 255;
    status->battery_flag = status->backup_flag = 255;      /* BATTERY_FLAG_UNKNOWN */
    status->battery_percent = status->backup_percent = 255; /* BATTERY_PERCENTAGE_UNKNOWN */
    status->battery_life = status->battery_full_life = 0xFFFFFFFFu;
    status->backup_life = status->backup_full_life = 0xFFFFFFFFu;
    return 1;
}

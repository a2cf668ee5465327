/*
 * Stand-in for the phone's coredll.dll: the functions the programs import, over the phone
 * state of device.c. Strings arrive as UTF-8 (the imports name no CharSet). Window lookups
 * use the X server Mono's WinForms draws on, through libX11 loaded at run time.
 */
#define _GNU_SOURCE
#include "device.h"
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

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

int RegDeleteValueW(uint32_t handle, const char *name)
{
    return reg_delete_value(handle, name);
}

/* The same functions under the names PocketEarth imports (no W). */
int RegOpenKeyEx(uint32_t, const char *, int, int, uint32_t *) __attribute__((alias("RegOpenKeyExW")));
int RegQueryValueEx(uint32_t, const char *, int *, uint32_t *, uint8_t *, uint32_t *) __attribute__((alias("RegQueryValueExW")));
int RegSetValueEx(uint32_t, const char *, int, uint32_t, const uint8_t *, uint32_t) __attribute__((alias("RegSetValueExW")));
int RegDeleteValue(uint32_t, const char *) __attribute__((alias("RegDeleteValueW")));

/* ---- shell folders and processes ---- */

#define CSIDL_PERSONAL 5

/* "My Documents" is the folder of that name in the phone's folder. */
int SHGetSpecialFolderPath(void *hwnd, char *path, int csidl, int create)
{
    char buf[1024];
    if (csidl != CSIDL_PERSONAL || path == NULL)
        return 0;
    device_path("My Documents", buf, sizeof buf);
    if (create)
        mkdir(buf, 0755);
    buf[259] = 0;
    strcpy(path, buf);
    return 1;
}

/* A launch is recorded in device.log, with whether the file the command line names exists:
   the phone's paths take '\\' as separator. */
int CreateProcess(const char *application, const char *command_line, void *pa, void *ta, int inherit,
                  int flags, void *environment, void *directory, void *startup, void *info)
{
    char file[1024];
    struct stat st;
    size_t i;
    snprintf(file, sizeof file, "%s", command_line ? command_line : "");
    for (i = 0; file[i]; i++)
        if (file[i] == '\\')
            file[i] = '/';
    device_log("process launched: %s %s%s", application, command_line ? command_line : "",
               file[0] == '/' ? (stat(file, &st) == 0 ? " (file found)" : " (file not found)") : "");
    return 1;
}

/* ---- screen ---- */

#define LOGPIXELSX 88
#define LOGPIXELSY 90

/* The phone's screen has 96 dots an inch. */
int GetDeviceCaps(void *hdc, int index)
{
    return index == LOGPIXELSX || index == LOGPIXELSY ? 96 : 0;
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

/* ---- focus and clipboard: Mono's WinForms is the window system here ----
 * Its windows are not the X server's, so these ask it through Mono's embedding API, in the
 * running process: XplatUI.GetFocus for the focused window, Control.FromHandle for its
 * control, Clipboard.ContainsText for the clipboard. */

typedef void *(*invoke_t)(void *method, void *object, void **params, void **exception);
static void *(*m_image_loaded)(const char *);
static void *(*m_class_from_name)(void *, const char *, const char *);
static void *(*m_method_from_name)(void *, const char *, int);
static invoke_t m_invoke;
static void *(*m_unbox)(void *);
static void *(*m_isinst)(void *, void *);

/* A static or instance method of a System.Windows.Forms class; NULL outside a Mono WinForms process. */
static void *forms_method(const char *class_name, const char *method, int params, void **class_out)
{
    void *image, *klass;
    if (m_invoke == NULL) {
        m_image_loaded = dlsym(RTLD_DEFAULT, "mono_image_loaded");
        m_class_from_name = dlsym(RTLD_DEFAULT, "mono_class_from_name");
        m_method_from_name = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
        m_unbox = dlsym(RTLD_DEFAULT, "mono_object_unbox");
        m_isinst = dlsym(RTLD_DEFAULT, "mono_object_isinst");
        m_invoke = (invoke_t)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    }
    if (m_invoke == NULL || m_image_loaded == NULL || (image = m_image_loaded("System.Windows.Forms")) == NULL)
        return NULL;
    klass = m_class_from_name(image, "System.Windows.Forms", class_name);
    if (class_out != NULL)
        *class_out = klass;
    return klass != NULL ? m_method_from_name(klass, method, params) : NULL;
}

void *GetFocus(void)
{
    void *method = forms_method("XplatUI", "GetFocus", 0, NULL), *exception = NULL, *result;
    if (method == NULL || (result = m_invoke(method, NULL, NULL, &exception)) == NULL || exception != NULL)
        return NULL;
    return *(void **)m_unbox(result);
}

#define WM_PASTE 0x0302

int SendMessage(void *hwnd, uint32_t message, int wparam, int lparam)
{
    if (message == WM_PASTE) {
        /* The focused text box pastes the clipboard's text. */
        void *text_box_class, *exception = NULL, *control, *params[1];
        void *paste = forms_method("TextBoxBase", "Paste", 0, &text_box_class);
        void *from_handle = forms_method("Control", "FromHandle", 1, NULL);
        params[0] = &hwnd;
        if (paste != NULL && from_handle != NULL && (control = m_invoke(from_handle, NULL, params, &exception)) != NULL
            && exception == NULL && m_isinst(control, text_box_class) != NULL)
            m_invoke(paste, control, NULL, &exception);
        return 0;
    }
    device_log("message 0x%04x (%d, %d) sent to window 0x%lx", message, wparam, lparam, (unsigned long)(uintptr_t)hwnd);
    return 0;
}

#define CF_TEXT 1
#define CF_UNICODETEXT 13

int IsClipboardFormatAvailable(uint32_t format)
{
    void *method = forms_method("Clipboard", "ContainsText", 0, NULL), *exception = NULL, *result;
    if ((format != CF_TEXT && format != CF_UNICODETEXT) || method == NULL
        || (result = m_invoke(method, NULL, NULL, &exception)) == NULL || exception != NULL)
        return 0;
    return *(uint8_t *)m_unbox(result);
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

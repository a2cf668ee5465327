/*
 * Stand-in for the phone's OS: the shared state of the stand-in libraries (see device.h).
 * The registry is kept as a regedit .reg file; every call reads it again under a lock, and
 * every change writes it back, so programs started one after another share their settings.
 */
#include "device.h"
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>
#include <fcntl.h>
#include <unistd.h>

const char *device_path(const char *name, char *buf, int size)
{
    const char *dir = getenv("WINCE_DEVICE");
    char def[512];
    if (dir == NULL || *dir == 0) {
        snprintf(def, sizeof def, "%s/.wince-device", getenv("HOME") ? getenv("HOME") : "/tmp");
        dir = def;
    }
    mkdir(dir, 0755);
    snprintf(buf, size, "%s/%s", dir, name);
    return buf;
}

void device_log(const char *fmt, ...)
{
    char path[1024], line[2048];
    struct timeval tv;
    struct tm tm;
    va_list ap;
    int n, fd;
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tm);
    n = snprintf(line, sizeof line, "%02d:%02d:%02d.%03d ", tm.tm_hour, tm.tm_min, tm.tm_sec, (int)(tv.tv_usec / 1000));
    va_start(ap, fmt);
    n += vsnprintf(line + n, sizeof line - n - 1, fmt, ap);
    va_end(ap);
    if (n > (int)sizeof line - 2)
        n = sizeof line - 2;
    line[n++] = '\n';
    fd = open(device_path("device.log", path, sizeof path), O_WRONLY | O_CREAT | O_APPEND, 0644);
    if (fd >= 0) {
        if (write(fd, line, n) < 0) { /* nothing more to do */ }
        close(fd);
    }
}

int device_input(const char *name, char *buf, int size)
{
    char path[1024];
    FILE *f = fopen(device_path(name, path, sizeof path), "r");
    int ok;
    if (f == NULL)
        return 0;
    ok = fscanf(f, "%255s", buf) == 1;
    fclose(f);
    buf[size - 1] = 0;
    return ok;
}

void device_state(const char *name, const char *text)
{
    char path[1024];
    FILE *f = fopen(device_path(name, path, sizeof path), "w");
    if (f != NULL) {
        fprintf(f, "%s\n", text);
        fclose(f);
    }
}

/* ---- registry ---- */

struct value { char *name; uint32_t type, length; uint8_t *data; };
struct key { char *path; int count; struct value *values; };

static struct key *keys;
static int key_count;
static char *handles[1024];
static int lock_fd = -1;

static const char *root_name(uint32_t root)
{
    switch (root) {
    case 0x80000000u: return "HKEY_CLASSES_ROOT";
    case 0x80000001u: return "HKEY_CURRENT_USER";
    case 0x80000002u: return "HKEY_LOCAL_MACHINE";
    case 0x80000003u: return "HKEY_USERS";
    }
    if (root >= 0x1000 && root < 0x1000 + 1024)
        return handles[root - 0x1000];
    return NULL;
}

static void free_all(void)
{
    int i, j;
    for (i = 0; i < key_count; i++) {
        for (j = 0; j < keys[i].count; j++) {
            free(keys[i].values[j].name);
            free(keys[i].values[j].data);
        }
        free(keys[i].values);
        free(keys[i].path);
    }
    free(keys);
    keys = NULL;
    key_count = 0;
}

static struct key *find_key(const char *path, int create)
{
    int i;
    for (i = 0; i < key_count; i++)
        if (strcasecmp(keys[i].path, path) == 0)
            return &keys[i];
    if (!create)
        return NULL;
    keys = realloc(keys, (key_count + 1) * sizeof *keys);
    keys[key_count].path = strdup(path);
    keys[key_count].count = 0;
    keys[key_count].values = NULL;
    return &keys[key_count++];
}

/* A key stands when it is listed itself or when a subkey of it is listed. */
static int key_exists(const char *path)
{
    size_t n = strlen(path);
    int i;
    for (i = 0; i < key_count; i++)
        if (strcasecmp(keys[i].path, path) == 0
            || (strlen(keys[i].path) > n && keys[i].path[n] == '\\' && strncasecmp(keys[i].path, path, n) == 0))
            return 1;
    return 0;
}

static struct value *find_value(struct key *k, const char *name, int create)
{
    int i;
    for (i = 0; i < k->count; i++)
        if (strcasecmp(k->values[i].name, name) == 0)
            return &k->values[i];
    if (!create)
        return NULL;
    k->values = realloc(k->values, (k->count + 1) * sizeof *k->values);
    k->values[k->count].name = strdup(name);
    k->values[k->count].data = NULL;
    k->values[k->count].length = 0;
    return &k->values[k->count++];
}

/* UTF-8 text to UTF-16LE with its terminating zero. */
static uint8_t *to_utf16(const char *s, uint32_t *length)
{
    uint8_t *out = malloc(strlen(s) * 4 + 2);
    uint32_t n = 0, c;
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        if (*p < 0x80) c = *p++;
        else if ((*p & 0xE0) == 0xC0) { c = (*p++ & 0x1F) << 6; c |= *p ? (*p++ & 0x3F) : 0; }
        else if ((*p & 0xF0) == 0xE0) { c = (*p++ & 0x0F) << 12; c |= *p ? (*p++ & 0x3F) << 6 : 0; c |= *p ? (*p++ & 0x3F) : 0; }
        else { c = (*p++ & 0x07) << 18; c |= *p ? (*p++ & 0x3F) << 12 : 0; c |= *p ? (*p++ & 0x3F) << 6 : 0; c |= *p ? (*p++ & 0x3F) : 0; }
        if (c >= 0x10000) {
            c -= 0x10000;
            out[n++] = ((0xD800 | (c >> 10)) & 0xFF); out[n++] = (0xD800 | (c >> 10)) >> 8;
            c = 0xDC00 | (c & 0x3FF);
        }
        out[n++] = c & 0xFF; out[n++] = c >> 8;
    }
    out[n++] = 0; out[n++] = 0;
    *length = n;
    return out;
}

/* UTF-16LE data, up to its zero, as UTF-8 text. */
static void write_utf16(FILE *f, const uint8_t *d, uint32_t length)
{
    uint32_t i, c, c2;
    for (i = 0; i + 1 < length; i += 2) {
        c = d[i] | d[i + 1] << 8;
        if (c == 0)
            break;
        if (c >= 0xD800 && c < 0xDC00 && i + 3 < length) {
            c2 = d[i + 2] | d[i + 3] << 8;
            c = 0x10000 + ((c - 0xD800) << 10) + (c2 - 0xDC00);
            i += 2;
        }
        if (c == '"' || c == '\\') fputc('\\', f);
        if (c < 0x80) fputc(c, f);
        else if (c < 0x800) { fputc(0xC0 | c >> 6, f); fputc(0x80 | (c & 0x3F), f); }
        else if (c < 0x10000) { fputc(0xE0 | c >> 12, f); fputc(0x80 | ((c >> 6) & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
        else { fputc(0xF0 | c >> 18, f); fputc(0x80 | ((c >> 12) & 0x3F), f); fputc(0x80 | ((c >> 6) & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
    }
}

/* Reads a quoted .reg string at p (after its opening quote) into out; returns the rest. */
static char *read_quoted(char *p, char *out)
{
    while (*p && *p != '"') {
        if (*p == '\\' && p[1])
            p++;
        *out++ = *p++;
    }
    *out = 0;
    return *p ? p + 1 : p;
}

static void load(void)
{
    char path[1024], *line = NULL, *full = NULL, name[1024], *p, *q;
    size_t cap = 0, full_len;
    struct key *current = NULL;
    struct value *v;
    FILE *f;
    free_all();
    f = fopen(device_path("registry.reg", path, sizeof path), "r");
    if (f == NULL)
        return;
    while (getline(&line, &cap, f) > 0) {
        /* join lines continued by a trailing backslash */
        free(full);
        full = strdup(line);
        full_len = strcspn(full, "\r\n");
        full[full_len] = 0;
        while (full_len > 0 && full[full_len - 1] == '\\' && getline(&line, &cap, f) > 0) {
            full[--full_len] = 0;
            p = line + strspn(line, " \t");
            p[strcspn(p, "\r\n")] = 0;
            full = realloc(full, full_len + strlen(p) + 1);
            strcpy(full + full_len, p);
            full_len = strlen(full);
        }
        p = full + strspn(full, " \t");
        if (*p == '[') {
            q = strrchr(p, ']');
            if (q != NULL) *q = 0;
            current = p[1] == '-' ? NULL : find_key(p + 1, 1);
            continue;
        }
        if (current == NULL || (*p != '"' && *p != '@'))
            continue;
        if (*p == '@') { name[0] = 0; p++; }
        else p = read_quoted(p + 1, name);
        if (*p++ != '=')
            continue;
        v = find_value(current, name, 1);
        free(v->data);
        v->data = NULL;
        if (*p == '"') {
            char *text = malloc(strlen(p) + 1);
            read_quoted(p + 1, text);
            v->type = 1;
            v->data = to_utf16(text, &v->length);
            free(text);
        } else if (strncasecmp(p, "dword:", 6) == 0) {
            uint32_t d = (uint32_t)strtoul(p + 6, NULL, 16);
            v->type = 4;
            v->length = 4;
            v->data = malloc(4);
            memcpy(v->data, &d, 4);
        } else if (strncasecmp(p, "hex", 3) == 0) {
            v->type = 3;
            p += 3;
            if (*p == '(') v->type = (uint32_t)strtoul(p + 1, &p, 16), p++;
            if (*p == ':') p++;
            v->data = malloc(strlen(p) / 2 + 1);
            v->length = 0;
            while (*p) {
                unsigned long b = strtoul(p, &q, 16);
                if (q == p) break;
                v->data[v->length++] = (uint8_t)b;
                p = q + strspn(q, ", \t");
            }
        }
    }
    free(full);
    free(line);
    fclose(f);
}

static void save(void)
{
    char path[1024], tmp[1100];
    int i, j;
    uint32_t b;
    FILE *f;
    device_path("registry.reg", path, sizeof path);
    snprintf(tmp, sizeof tmp, "%s.new", path);
    f = fopen(tmp, "w");
    if (f == NULL)
        return;
    fprintf(f, "Windows Registry Editor Version 5.00\n");
    for (i = 0; i < key_count; i++) {
        fprintf(f, "\n[%s]\n", keys[i].path);
        for (j = 0; j < keys[i].count; j++) {
            struct value *v = &keys[i].values[j];
            if (*v->name) {
                fputc('"', f);
                {
                    const char *c;
                    for (c = v->name; *c; c++) {
                        if (*c == '"' || *c == '\\') fputc('\\', f);
                        fputc(*c, f);
                    }
                }
                fputs("\"=", f);
            } else
                fputs("@=", f);
            if (v->type == 4 && v->length == 4) {
                uint32_t d;
                memcpy(&d, v->data, 4);
                fprintf(f, "dword:%08x\n", d);
            } else if (v->type == 1) {
                fputc('"', f);
                write_utf16(f, v->data, v->length);
                fputs("\"\n", f);
            } else {
                if (v->type == 3) fputs("hex:", f);
                else fprintf(f, "hex(%x):", v->type);
                for (b = 0; b < v->length; b++)
                    fprintf(f, b ? ",%02x" : "%02x", v->data[b]);
                fputc('\n', f);
            }
        }
    }
    fclose(f);
    rename(tmp, path);
}

static void lock(void)
{
    char path[1024];
    lock_fd = open(device_path("registry.lock", path, sizeof path), O_RDWR | O_CREAT, 0644);
    if (lock_fd >= 0)
        flock(lock_fd, LOCK_EX);
    load();
}

static int unlock(int result)
{
    if (lock_fd >= 0)
        close(lock_fd);
    lock_fd = -1;
    return result;
}

/* The full path of a subkey of root (a predefined key or an open handle); NULL for a bad root. */
static char *full_path(uint32_t root, const char *path)
{
    const char *base = root_name(root);
    char *full;
    if (base == NULL)
        return NULL;
    full = malloc(strlen(base) + (path ? strlen(path) : 0) + 2);
    strcpy(full, base);
    if (path != NULL && *path) {
        strcat(full, "\\");
        strcat(full, path);
    }
    while (strlen(full) > 0 && full[strlen(full) - 1] == '\\')
        full[strlen(full) - 1] = 0;
    return full;
}

int reg_open(uint32_t root, const char *path, int create, uint32_t *handle, int *created)
{
    char *full = full_path(root, path);
    int i, exists;
    if (full == NULL)
        return ERROR_INVALID_HANDLE;
    lock();
    exists = key_exists(full);
    if (!exists && !create) {
        free(full);
        return unlock(ERROR_FILE_NOT_FOUND);
    }
    if (!exists) {
        find_key(full, 1);
        save();
    }
    if (created != NULL)
        *created = !exists;
    for (i = 0; i < 1024 && handles[i] != NULL; i++)
        ;
    if (i == 1024) {
        free(full);
        return unlock(ERROR_INVALID_HANDLE);
    }
    handles[i] = full;
    *handle = 0x1000 + i;
    return unlock(ERROR_SUCCESS);
}

int reg_close(uint32_t handle)
{
    if (handle < 0x1000 || handle >= 0x1000 + 1024 || handles[handle - 0x1000] == NULL)
        return ERROR_INVALID_HANDLE;
    free(handles[handle - 0x1000]);
    handles[handle - 0x1000] = NULL;
    return ERROR_SUCCESS;
}

int reg_delete_key(uint32_t root, const char *path)
{
    char *full = full_path(root, path);
    size_t n;
    int i, found = 0;
    if (full == NULL)
        return ERROR_INVALID_HANDLE;
    n = strlen(full);
    lock();
    for (i = key_count - 1; i >= 0; i--) {
        if (strcasecmp(keys[i].path, full) == 0
            || (strlen(keys[i].path) > n && keys[i].path[n] == '\\' && strncasecmp(keys[i].path, full, n) == 0)) {
            int j;
            for (j = 0; j < keys[i].count; j++) {
                free(keys[i].values[j].name);
                free(keys[i].values[j].data);
            }
            free(keys[i].values);
            free(keys[i].path);
            keys[i] = keys[--key_count];
            found = 1;
        }
    }
    free(full);
    if (found)
        save();
    return unlock(found ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND);
}

/* Locks the registry and finds (or, with create, makes) a value of the key a valid handle names. */
static struct value *locked_value(uint32_t handle, const char *name, int create)
{
    struct key *k;
    lock();
    k = find_key(root_name(handle), create);
    return k ? find_value(k, name ? name : "", create) : NULL;
}

int reg_query(uint32_t handle, const char *name, uint32_t *type, uint8_t *data, uint32_t *length)
{
    struct value *v;
    if (root_name(handle) == NULL)
        return ERROR_INVALID_HANDLE;
    v = locked_value(handle, name, 0);
    if (v == NULL)
        return unlock(ERROR_FILE_NOT_FOUND);
    if (type != NULL)
        *type = v->type;
    if (data != NULL) {
        if (length == NULL || *length < v->length) {
            if (length != NULL) *length = v->length;
            return unlock(ERROR_MORE_DATA);
        }
        memcpy(data, v->data, v->length);
    }
    if (length != NULL)
        *length = v->length;
    return unlock(ERROR_SUCCESS);
}

int reg_delete_value(uint32_t handle, const char *name)
{
    struct value *v;
    struct key *k;
    if (root_name(handle) == NULL)
        return ERROR_INVALID_HANDLE;
    v = locked_value(handle, name, 0);
    if (v == NULL)
        return unlock(ERROR_FILE_NOT_FOUND);
    k = find_key(root_name(handle), 0);
    free(v->name);
    free(v->data);
    *v = k->values[--k->count];
    save();
    return unlock(ERROR_SUCCESS);
}

int reg_set(uint32_t handle, const char *name, uint32_t type, const uint8_t *data, uint32_t length)
{
    struct value *v;
    if (root_name(handle) == NULL)
        return ERROR_INVALID_HANDLE;
    v = locked_value(handle, name, 1);
    free(v->data);
    v->type = type;
    v->length = length;
    v->data = malloc(length ? length : 1);
    if (length)
        memcpy(v->data, data, length);
    save();
    return unlock(ERROR_SUCCESS);
}

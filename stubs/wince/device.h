/*
 * Stand-in for the phone's OS: what the stand-in libraries (coredll, aygshell, gx, bthutil)
 * share. The phone's state lives in the folder named by WINCE_DEVICE (default
 * $HOME/.wince-device) so that several programs and a test see the same phone:
 *   registry.reg  the registry, in regedit's .reg format, read on open and written on change
 *   ac            an input: "on" or "off", is the phone on AC power
 *   COMn          an input: the tty or pty standing behind the serial port COMn:
 *   device.log    one line for each thing the phone would do that has no screen here
 */
#ifndef DEVICE_H
#define DEVICE_H

#include <stdint.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234

/* The path of a file in the folder of the phone's state, written into buf. */
const char *device_path(const char *name, char *buf, int size);
/* Appends one line to device.log. */
void device_log(const char *fmt, ...);
/* Reads an input file's first word into buf; returns 0 when absent. */
int device_input(const char *name, char *buf, int size);
/* Writes a state file. */
void device_state(const char *name, const char *text);

int reg_open(uint32_t root, const char *path, int create, uint32_t *handle, int *created);
int reg_close(uint32_t handle);
int reg_delete_key(uint32_t root, const char *path);
int reg_query(uint32_t handle, const char *name, uint32_t *type, uint8_t *data, uint32_t *length);
int reg_delete_value(uint32_t handle, const char *name);
int reg_set(uint32_t handle, const char *name, uint32_t type, const uint8_t *data, uint32_t length);

#endif

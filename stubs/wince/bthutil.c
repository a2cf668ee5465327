/*
 * Stand-in for the phone's bthutil.dll: the Bluetooth radio's mode is kept in the file
 * "bluetooth" of WINCE_DEVICE ("off", "connectable" or "discoverable") and every change is
 * written to device.log (see device.h).
 */
#include "device.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const char *modes[] = { "off", "connectable", "discoverable" };

int BthGetMode(int *mode)
{
    char text[256];
    int i;
    if (mode == NULL)
        return ERROR_FILE_NOT_FOUND;
    *mode = 0;
    if (device_input("bluetooth", text, sizeof text))
        for (i = 0; i < 3; i++)
            if (strcmp(text, modes[i]) == 0)
                *mode = i;
    return ERROR_SUCCESS;
}

int BthSetMode(int mode)
{
    if (mode < 0 || mode > 2)
        return 87; /* ERROR_INVALID_PARAMETER */
    device_state("bluetooth", modes[mode]);
    device_log("bluetooth radio %s", modes[mode]);
    return ERROR_SUCCESS;
}

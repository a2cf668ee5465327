/*
 * Stand-in for the phone's aygshell.dll: the shell's full-screen items have no screen here,
 * so each change is written to device.log (see device.h).
 */
#include "device.h"
#include <stddef.h>
#include <stdint.h>

int SHFullScreen(void *hwnd, uint32_t state)
{
    static const char *items[] = { "taskbar", "SIP button", "start icon" };
    int i;
    if (hwnd == NULL)
        return 0;
    for (i = 0; i < 3; i++) {
        if (state & (1u << (2 * i)))
            device_log("full screen: %s shown", items[i]);
        if (state & (2u << (2 * i)))
            device_log("full screen: %s hidden", items[i]);
    }
    return 1;
}

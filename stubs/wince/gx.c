/*
 * Stand-in for the phone's gx.dll (the Game API). The programs import it by ordinal:
 * #9 GXOpenInput and #3 GXCloseInput; the Makefile gives the symbols those names.
 * Grabbing the hardware buttons has no device here, so it is written to device.log.
 */
#include "device.h"

static int opened;

int GXOpenInput(void)
{
    opened++;
    device_log("buttons grabbed");
    return 1;
}

int GXCloseInput(void)
{
    if (opened == 0)
        return 0;
    opened--;
    device_log("buttons released");
    return 1;
}

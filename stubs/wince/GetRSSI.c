/*
 * Stand-in for the phone's GetRSSI.dll: the Wi-Fi adapter and the access points in range.
 * The phone's input file "wifi" lists the access points, one a line: "MAC RSSI", e.g.
 * "00:1A:2B:3C:4D:5E -60". Without the file the phone has no Wi-Fi adapter; with it the adapter
 * is WLN1.
 */
#include "device.h"
#include <stdio.h>
#include <string.h>

static FILE *open_wifi(void)
{
    char path[1024];
    return fopen(device_path("wifi", path, sizeof path), "r");
}

/* The adapters' names, tab-separated. */
int GetEthernetAdapterNames(char *names, int max)
{
    FILE *f = open_wifi();
    names[0] = 0;
    if (f == NULL)
        return 0;
    fclose(f);
    snprintf(names, max, "WLN1");
    return 1;
}

int Trigger(const char *device)
{
    device_log("wifi scan on %s", device);
    return 1;
}

/* Six ints of MAC and the RSSI for each access point; 0 when none is in range. */
int GetRSSI(const char *device, int *count, int max, int *mac, int *rssi)
{
    FILE *f = open_wifi();
    char line[256];
    *count = 0;
    if (f == NULL || strcmp(device, "WLN1") != 0)
        return f != NULL ? fclose(f), 0 : 0;
    while (*count < max && fgets(line, sizeof line, f) != NULL) {
        int *m = mac + 6 * *count;
        if (sscanf(line, "%x:%x:%x:%x:%x:%x %d", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5], &rssi[*count]) == 7)
            (*count)++;
    }
    fclose(f);
    return *count > 0;
}

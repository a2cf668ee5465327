/*
 * Stand-in for the phone's ole32.dll: CoCreateGuid, a random (version 4) GUID from the
 * system's random source.
 */
#include <stdint.h>
#include <stdio.h>

long CoCreateGuid(uint8_t guid[16])
{
    FILE *f = fopen("/dev/urandom", "rb");
    size_t n = 0;
    if (f != NULL) {
        n = fread(guid, 1, 16, f);
        fclose(f);
    }
    if (n != 16)
        return 0x80004005L; /* E_FAIL */
    guid[7] = (guid[7] & 0x0F) | 0x40; /* version 4, in the high nibble of data3 */
    guid[8] = (guid[8] & 0x3F) | 0x80; /* variant */
    return 0;
}

/*
 * Stand-in for a serial GPS receiver: a pseudo-terminal that the phone's port COMn: stands for
 * (its name is written to the input file COMn, removed again when it ends on Ctrl-C or kill),
 * on which it sends an NMEA GGA sentence every second for the position it is given; "nofix"
 * sends sentences without a fix.
 *   gps-receiver COM3 47.6062 -122.3321
 *   gps-receiver COM3 nofix
 */
#define _GNU_SOURCE
#include "device.h"
#include <fcntl.h>
#include <math.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

/* ddmm.mmmm (or dddmm.mmmm) and its hemisphere letter. */
static void degrees_minutes(char *out, size_t size, double value, int digits, char positive, char negative)
{
    double a = fabs(value);
    int degrees = (int)a;
    snprintf(out, size, "%0*d%07.4f,%c", digits, degrees, (a - degrees) * 60, value < 0 ? negative : positive);
}

/* The input file COMn, so that a port with no receiver behind it has nothing standing for it. */
static char port_file[1024];

static void stop(int signal_number)
{
    unlink(port_file);
    _exit(0);
}

int main(int argc, char **argv)
{
    char sentence[160], latitude[32], longitude[32];
    int fix, master, slave;
    double lat = 0, lon = 0;
    struct termios raw;
    if (argc < 3 || (strcmp(argv[2], "nofix") != 0 && argc < 4)) {
        fprintf(stderr, "usage: %s COMn LATITUDE LONGITUDE | %s COMn nofix\n", argv[0], argv[0]);
        return 2;
    }
    fix = strcmp(argv[2], "nofix") != 0;
    if (fix) {
        lat = atof(argv[2]);
        lon = atof(argv[3]);
    }
    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
        return 1;
    /* A serial line passes its bytes as they are; keep the slave open so writes never fail. */
    slave = open(ptsname(master), O_RDWR | O_NOCTTY);
    tcgetattr(slave, &raw);
    cfmakeraw(&raw);
    tcsetattr(slave, TCSANOW, &raw);
    fcntl(master, F_SETFL, O_NONBLOCK);
    device_state(argv[1], ptsname(master));
    device_path(argv[1], port_file, sizeof port_file);
    signal(SIGINT, stop);
    signal(SIGTERM, stop);
    printf("%s is %s\n", argv[1], ptsname(master));
    fflush(stdout);
    for (;;) {
        time_t now = time(NULL);
        struct tm t;
        unsigned char sum = 0;
        char *c;
        int n;
        gmtime_r(&now, &t);
        degrees_minutes(latitude, sizeof latitude, lat, 2, 'N', 'S');
        degrees_minutes(longitude, sizeof longitude, lon, 3, 'E', 'W');
        n = snprintf(sentence, sizeof sentence, "$GPGGA,%02d%02d%02d.00,%s,%s,%d,%02d,0.9,56.0,M,-17.0,M,,",
                     t.tm_hour, t.tm_min, t.tm_sec, fix ? latitude : ",", fix ? longitude : ",", fix, fix ? 8 : 0);
        for (c = sentence + 1; *c; c++)
            sum ^= (unsigned char)*c;
        snprintf(sentence + n, sizeof sentence - n, "*%02X\r\n", sum);
        if (write(master, sentence, strlen(sentence)) < 0) { /* nobody reading: the sentence is lost */ }
        sleep(1);
    }
}

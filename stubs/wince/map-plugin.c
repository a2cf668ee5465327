/*
 * Stand-in for the Today-screen plug-in that shows PocketEarth's GPS map: it sends each command
 * given to the map agent over the queue "Location.P2PMQ.fromPlugin" (UTF-16) and prints every
 * answer arriving on "Location.P2PMQ.fromAgent" within two seconds, and after "gps=1" the
 * picture's path and size.
 *   map-plugin size=240,120 get-gps-map,zoomlevel=14
 */
#include "device.h"
#include <stdint.h>
#include <stdio.h>
#include <string.h>

struct msgqueue_options { uint32_t size, flags, max_messages, max_message, read_access; };
void *CreateMsgQueue(const char *name, struct msgqueue_options *options);
int ReadMsgQueue(void *handle, uint8_t *buffer, uint32_t size, uint32_t *read, uint32_t ms, uint32_t *flags);
int WriteMsgQueue(void *handle, const uint8_t *data, uint32_t size, uint32_t ms, uint32_t flags);
void *OpenEvent(int access, int inherit, const char *name);
uint32_t WaitForSingleObject(void *handle, uint32_t ms);

static void answers(void *from_agent)
{
    uint8_t buffer[1024], png[24];
    uint32_t n, flags, i;
    char text[512], path[1024];
    while (ReadMsgQueue(from_agent, buffer, sizeof buffer, &n, 2000, &flags)) {
        for (i = 0; i < n / 2 && i < sizeof text - 1; i++)
            text[i] = (char)buffer[2 * i];
        text[i] = 0;
        printf("answer: %s\n", text);
        if (strcmp(text, "gps=1") == 0) {
            FILE *f = fopen(device_path("My Documents/MapAgent-Location.png", path, sizeof path), "rb");
            if (f != NULL && fread(png, 1, sizeof png, f) == sizeof png)
                printf("image: %s (%ux%u)\n", path, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19],
                       png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
            if (f != NULL)
                fclose(f);
        }
        fflush(stdout);
    }
}

int main(int argc, char **argv)
{
    struct msgqueue_options options = { sizeof options, 2, 256, 1024, 0 };
    void *event = OpenEvent(3, 0, "MapAgent-Location-Event"), *to_agent, *from_agent;
    int i;
    if (event == NULL || WaitForSingleObject(event, 0) != 0) {
        printf("no map agent\n");
        return 1;
    }
    to_agent = CreateMsgQueue("Location.P2PMQ.fromPlugin", &options);
    options.read_access = 1;
    from_agent = CreateMsgQueue("Location.P2PMQ.fromAgent", &options);
    if (to_agent == NULL || from_agent == NULL)
        return 1;
    for (i = 1; i < argc; i++) {
        uint8_t message[1024];
        size_t j, n = strlen(argv[i]);
        for (j = 0; j < n && j < 512; j++) {
            message[2 * j] = (uint8_t)argv[i][j];
            message[2 * j + 1] = 0;
        }
        printf("sent: %s\n", argv[i]);
        WriteMsgQueue(to_agent, message, (uint32_t)(2 * j), 3000, 0);
        answers(from_agent);
    }
    return 0;
}

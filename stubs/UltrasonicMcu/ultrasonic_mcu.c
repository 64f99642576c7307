/* Stand-in for the ultrasonic-sensor microcontroller that 018 (UltrasonicSensor) drives over a
   serial line. It serves a pseudo-terminal and links it at <link> (for example ./COM7, the name
   the library opens), prints the terminal's path, then answers the commands, one per line:
     config ...     -> "Ultrasonic Sensor version <version>"   (version default 3.0)
     reset          -> "Reset"
     getBufferSize  -> N, the size of <measure file> in 8-byte samples
     measure        -> the N x 8 bytes of <measure file>, raw
     abort          -> "Aborted"
   Usage: ultrasonic-mcu <link> <measure file> [version]; it runs until it is stopped. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

static const char *link_path;

static void on_stop(int sig)
{
    (void)sig;
    unlink(link_path);
    _exit(0);
}

static void write_all(int fd, const char *data, size_t size)
{
    while (size > 0) {
        ssize_t n = write(fd, data, size);
        if (n <= 0)
            return;
        data += n;
        size -= (size_t)n;
    }
}

static char *read_file(const char *path, long *size)
{
    FILE *f = fopen(path, "rb");
    char *data = NULL;
    *size = 0;
    if (!f)
        return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (*size = ftell(f)) > 0 && fseek(f, 0, SEEK_SET) == 0) {
        data = malloc((size_t)*size);
        if (data && fread(data, 1, (size_t)*size, f) != (size_t)*size) {
            free(data);
            data = NULL;
        }
    }
    fclose(f);
    if (!data)
        *size = 0;
    return data;
}

static void answer(int fd, const char *command, const char *measure_path, const char *version)
{
    char reply[128];
    long size;
    char *data;

    if (strncmp(command, "config", 6) == 0) {
        snprintf(reply, sizeof reply, "Ultrasonic Sensor version %s\r\n", version);
    } else if (strcmp(command, "reset") == 0) {
        snprintf(reply, sizeof reply, "Reset\r\n");
    } else if (strcmp(command, "getBufferSize") == 0) {
        free(read_file(measure_path, &size));
        snprintf(reply, sizeof reply, "%ld\r\n", size / 8);
    } else if (strcmp(command, "measure") == 0) {
        data = read_file(measure_path, &size);
        write_all(fd, data, (size_t)(size / 8 * 8));
        free(data);
        return;
    } else if (strcmp(command, "abort") == 0) {
        snprintf(reply, sizeof reply, "Aborted\r\n");
    } else {
        snprintf(reply, sizeof reply, "Unknown command\r\n");
    }
    write_all(fd, reply, strlen(reply));
}

int main(int argc, char **argv)
{
    struct termios raw;
    char line[256], buffer[256];
    size_t used = 0;
    int master, slave;

    if (argc < 3) {
        fprintf(stderr, "usage: %s <link> <measure file> [version]\n", argv[0]);
        return 2;
    }
    link_path = argv[1];

    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) {
        perror("pseudo-terminal");
        return 1;
    }
    /* Keep the far side open and raw, so nothing is echoed or translated. */
    slave = open(ptsname(master), O_RDWR | O_NOCTTY);
    if (slave < 0 || tcgetattr(slave, &raw) != 0) {
        perror(ptsname(master));
        return 1;
    }
    cfmakeraw(&raw);
    tcsetattr(slave, TCSANOW, &raw);

    unlink(link_path);
    if (symlink(ptsname(master), link_path) != 0) {
        perror(link_path);
        return 1;
    }
    signal(SIGTERM, on_stop);
    signal(SIGINT, on_stop);
    printf("%s\n", ptsname(master));
    fflush(stdout);

    for (;;) {
        ssize_t n = read(master, buffer, sizeof buffer);
        if (n <= 0)
            break;
        for (ssize_t i = 0; i < n; i++) {
            if (buffer[i] == '\n') {
                line[used] = '\0';
                if (used > 0 && line[used - 1] == '\r')
                    line[used - 1] = '\0';
                answer(master, line, argv[2], argc > 3 ? argv[3] : "3.0");
                used = 0;
            } else if (used < sizeof line - 1) {
                line[used++] = buffer[i];
            }
        }
    }
    unlink(link_path);
    return 0;
}

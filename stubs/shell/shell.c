/*
 * Plain stand-in for the Windows shell calls (user32 and kernel32) that the suite declares,
 * which can't be had here. Mono loads it in their place through the dllmap files beside the
 * assemblies. There are no Windows windows: the desktop and screen saver settings it is given
 * are kept as files in the folder named by ELSALOR_SHELL_STATE (default /tmp/elsalor-shell),
 * where a run can read them back, and window messages are appended to its file "messages".
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

static const char *state_path(const char *name, char *path, size_t size)
{
    const char *dir = getenv("ELSALOR_SHELL_STATE");
    if (dir == NULL || *dir == 0)
        dir = "/tmp/elsalor-shell";
    mkdir(dir, 0755);
    snprintf(path, size, "%s/%s", dir, name);
    return path;
}

static int write_state(const char *name, const char *value)
{
    char path[4096];
    FILE *file = fopen(state_path(name, path, sizeof path), "w");
    if (file == NULL)
        return 0;
    fputs(value, file);
    fclose(file);
    return 1;
}

/* SPI_SETDESKWALLPAPER, SPI_GETDESKWALLPAPER, SPI_SETSCREENSAVEACTIVE, SPI_SETSCREENSAVETIMEOUT. */
int SystemParametersInfo(int action, int param, char *value, int winIni)
{
    char path[4096], number[32];
    FILE *file;
    switch (action) {
    case 0x14:
        return write_state("wallpaper", value == NULL ? "" : value);
    case 0x73:
        file = fopen(state_path("wallpaper", path, sizeof path), "r");
        if (value == NULL || param <= 0)
            return 0;
        value[0] = 0;
        if (file != NULL) {
            size_t length = fread(value, 1, (size_t)param - 1, file);
            value[length] = 0;
            fclose(file);
        }
        return 1;
    case 0x11:
    case 0x0F:
        snprintf(number, sizeof number, "%d", param);
        return write_state(action == 0x11 ? "screensaveactive" : "screensavetimeout", number);
    }
    return 0;
}

/* The same name gives the same number, in the range Windows keeps for registered messages. */
int RegisterWindowMessage(const char *name)
{
    uint32_t hash = 2166136261u;
    for (; name != NULL && *name; name++)
        hash = (hash ^ (unsigned char)*name) * 16777619u;
    return 0xC000 + (int)(hash % 0x4000);
}

static intptr_t record_message(intptr_t window, int message, intptr_t wparam, intptr_t lparam)
{
    char path[4096];
    FILE *file = fopen(state_path("messages", path, sizeof path), "a");
    if (file == NULL)
        return 0;
    fprintf(file, "%ld %d %ld %ld\n", (long)window, message, (long)wparam, (long)lparam);
    fclose(file);
    return 1;
}

int PostMessage(intptr_t window, int message, intptr_t wparam, intptr_t lparam)
{
    return (int)record_message(window, message, wparam, lparam);
}

intptr_t SendMessage(intptr_t window, int message, intptr_t wparam, intptr_t lparam)
{
    record_message(window, message, wparam, lparam);
    return 0;
}

intptr_t FindWindow(const char *className, const char *windowName) { return 0; }
int IsWindowVisible(intptr_t window) { return 0; }
intptr_t SetParent(intptr_t child, intptr_t parent) { return 0; }

int GetClientRect(intptr_t window, int32_t *rect)
{
    memset(rect, 0, 4 * sizeof(int32_t));
    return 0;
}

static struct { intptr_t window; int index; intptr_t value; } longs[64];

int SetWindowLong(intptr_t window, int index, intptr_t value)
{
    int i, free = -1;
    for (i = 0; i < 64; i++) {
        if (longs[i].window == window && longs[i].index == index) {
            intptr_t old = longs[i].value;
            longs[i].value = value;
            return (int)old;
        }
        if (free < 0 && longs[i].window == 0)
            free = i;
    }
    if (free >= 0) {
        longs[free].window = window;
        longs[free].index = index;
        longs[free].value = value;
    }
    return 0;
}

int GetWindowLong(intptr_t window, int index)
{
    int i;
    for (i = 0; i < 64; i++)
        if (longs[i].window == window && longs[i].index == index)
            return (int)longs[i].value;
    return 0;
}

/* No input reaches this stand-in, so the last input is when it was loaded, in the monotonic
 * milliseconds that Mono's Environment.TickCount counts. */
static uint32_t ticks(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint32_t)(now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

static uint32_t loaded;
__attribute__((constructor)) static void on_load(void) { loaded = ticks(); }

int GetLastInputInfo(uint32_t *info)
{
    info[1] = loaded;
    return 1;
}

uint32_t GetLastError(void) { return 0; }

int RtlZeroMemory(void *destination, int length)
{
    memset(destination, 0, (size_t)length);
    return 1;
}

/* There are no short (8.3) names here: the long path is the short one. */
int GetShortPathName(const char *longPath, char *buffer, int size)
{
    int length = (int)strlen(longPath);
    if (length >= size)
        return length + 1;
    memcpy(buffer, longPath, (size_t)length + 1);
    return length;
}

static void narrow(const uint16_t *wide, char *text, size_t size)
{
    size_t i = 0;
    for (; wide != NULL && wide[i] && i + 1 < size; i++)
        text[i] = wide[i] < 0x80 ? (char)wide[i] : '?';
    text[i] = 0;
}

/* Sets key=value in [section] of the ini file, adding the section or the key when missing. */
int WritePrivateProfileStringW(const uint16_t *section, const uint16_t *key, const uint16_t *value, const uint16_t *file)
{
    char name[256], entry[256], text[1024], path[4096], line[1024];
    char *out = malloc(1 << 16);
    size_t used = 0;
    int in_section = 0, done = 0;
    FILE *ini;
    narrow(section, name, sizeof name);
    narrow(key, entry, sizeof entry);
    narrow(value, text, sizeof text);
    narrow(file, path, sizeof path);
    out[0] = 0;
    ini = fopen(path, "r");
    while (ini != NULL && fgets(line, sizeof line, ini) != NULL && used < (1 << 15)) {
        if (line[0] == '[') {
            if (in_section && !done)
                used += (size_t)sprintf(out + used, "%s=%s\n", entry, text), done = 1;
            in_section = strncmp(line + 1, name, strlen(name)) == 0 && line[1 + strlen(name)] == ']';
        } else if (in_section && !done && strncmp(line, entry, strlen(entry)) == 0 && line[strlen(entry)] == '=') {
            used += (size_t)sprintf(out + used, "%s=%s\n", entry, text), done = 1;
            continue;
        }
        used += (size_t)sprintf(out + used, "%s", line);
    }
    if (ini != NULL)
        fclose(ini);
    if (!done)
        used += (size_t)sprintf(out + used, in_section ? "%s=%s\n" : "[%s]\n%s=%s\n", in_section ? entry : name, in_section ? text : entry, text);
    ini = fopen(path, "w");
    if (ini != NULL) {
        fputs(out, ini);
        fclose(ini);
    }
    free(out);
    return ini != NULL;
}

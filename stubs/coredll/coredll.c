/*
 * Stand-in for Windows CE's coredll.dll (the device's own library), built into libcoredll.so
 * for Mono. Only the functions that RemoteBatteryWatcherWM calls. The CE scheduler and the power
 * manager are not rebuilt: their calls are written on standard error and answer success.
 * GetSystemPowerStatusEx reads Linux's power_supply class in sysfs, or the folder that
 * COREDLL_POWER_SUPPLY names, laid out the same way.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define FILETIME_UNIX_EPOCH 116444736000000000LL /* 1970-01-01 in 100 ns ticks since 1601 */

typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

typedef struct {
    uint32_t dwSize, dwType, dwEvent;
    uint16_t *lpszApplication, *lpszArguments;
    SYSTEMTIME stStartTime, stEndTime;
} CE_NOTIFICATION_TRIGGER;

typedef struct {
    uint8_t ACLineStatus, BatteryFlag, BatteryLifePercent, Reserved1;
    uint32_t BatteryLifeTime, BatteryFullLifeTime;
    uint8_t Reserved2, BackupBatteryFlag, BackupBatteryLifePercent, Reserved3;
    uint32_t BackupBatteryLifeTime, BackupBatteryFullLifeTime;
} SYSTEM_POWER_STATUS_EX;

void *LocalAlloc(int flags, int bytes) { return calloc(1, bytes); }

void *LocalFree(void *mem) { free(mem); return NULL; }

int FileTimeToLocalFileTime(const int64_t *fileTime, int64_t *localFileTime)
{
    time_t seconds = (time_t)((*fileTime - FILETIME_UNIX_EPOCH) / 10000000);
    struct tm local;
    localtime_r(&seconds, &local);
    *localFileTime = *fileTime + (int64_t)local.tm_gmtoff * 10000000;
    return 1;
}

int FileTimeToSystemTime(const int64_t *fileTime, SYSTEMTIME *systemTime)
{
    time_t seconds = (time_t)((*fileTime - FILETIME_UNIX_EPOCH) / 10000000);
    struct tm t;
    gmtime_r(&seconds, &t);
    systemTime->wYear = t.tm_year + 1900;
    systemTime->wMonth = t.tm_mon + 1;
    systemTime->wDayOfWeek = t.tm_wday;
    systemTime->wDay = t.tm_mday;
    systemTime->wHour = t.tm_hour;
    systemTime->wMinute = t.tm_min;
    systemTime->wSecond = t.tm_sec;
    systemTime->wMilliseconds = (*fileTime / 10000) % 1000;
    return 1;
}

/* UTF-16 text of the managed side, written as far as it is ASCII */
static void putWide(const uint16_t *s)
{
    for (; s && *s; s++)
        fputc(*s < 128 ? *s : '?', stderr);
}

void *CeSetUserNotificationEx(void *notification, CE_NOTIFICATION_TRIGGER *trigger, void *userNotification)
{
    static intptr_t count;
    const SYSTEMTIME *t = &trigger->stStartTime;
    intptr_t handle = (getpid() % 100000) * 100 + ++count;
    fprintf(stderr, "coredll: CeSetUserNotificationEx: launch \"");
    putWide(trigger->lpszApplication);
    fprintf(stderr, "\" ");
    putWide(trigger->lpszArguments);
    fprintf(stderr, " at %04d-%02d-%02d %02d:%02d:%02d, handle %ld\n", t->wYear, t->wMonth, t->wDay,
            t->wHour, t->wMinute, t->wSecond, (long)handle);
    return (void *)handle;
}

int CeClearUserNotification(int handle)
{
    fprintf(stderr, "coredll: CeClearUserNotification: handle %d cleared\n", handle);
    return 1;
}

int PowerPolicyNotify(int message, int data)
{
    fprintf(stderr, "coredll: PowerPolicyNotify(%d, %d)\n", message, data);
    return 1;
}

int DevicePowerNotify(const char *name, int state, int flags)
{
    fprintf(stderr, "coredll: DevicePowerNotify(%s, D%d, %d)\n", name, state, flags);
    return 0;
}

int SetSystemPowerState(const char *state, int stateFlags, int options)
{
    fprintf(stderr, "coredll: SetSystemPowerState(%s, 0x%08x, 0x%x)\n", state ? state : "NULL", stateFlags, options);
    return 0;
}

/* the first line of folder/entry/name, or "" */
static void readLine(const char *folder, const char *entry, const char *name, char *line, int size)
{
    char path[4096];
    FILE *f;
    line[0] = '\0';
    snprintf(path, sizeof path, "%s/%s/%s", folder, entry, name);
    if ((f = fopen(path, "r")) != NULL) {
        if (fgets(line, size, f) != NULL)
            line[strcspn(line, "\r\n")] = '\0';
        fclose(f);
    }
}

int GetSystemPowerStatusEx(SYSTEM_POWER_STATUS_EX *status, int update)
{
    const char *folder = getenv("COREDLL_POWER_SUPPLY");
    char type[64], value[64];
    struct dirent *entry;
    DIR *dir;
    memset(status, 0, sizeof *status);
    status->BatteryLifePercent = 255; /* unknown, as CE reports it with no battery */
    if (folder == NULL || *folder == '\0')
        folder = "/sys/class/power_supply";
    if ((dir = opendir(folder)) == NULL)
        return 1;
    while ((entry = readdir(dir)) != NULL) {
        if (entry->d_name[0] == '.')
            continue;
        readLine(folder, entry->d_name, "type", type, sizeof type);
        if (strcmp(type, "Battery") == 0) {
            readLine(folder, entry->d_name, "capacity", value, sizeof value);
            if (value[0] != '\0')
                status->BatteryLifePercent = atoi(value);
        } else if (strcmp(type, "Mains") == 0 || strcmp(type, "USB") == 0) {
            readLine(folder, entry->d_name, "online", value, sizeof value);
            if (atoi(value) == 1)
                status->ACLineStatus = 1;
        }
    }
    closedir(dir);
    return 1;
}

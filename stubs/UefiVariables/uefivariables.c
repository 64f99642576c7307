/*
 * Stand-in for the parts of kernel32.dll and advapi32.dll that PRINEREL.BiosTool.Net (026) imports
 * to read UEFI variables, which cannot be had here: GetFirmwareEnvironmentVariableA (kernel32) and
 * OpenProcessToken, LookupPrivilegeValue, AdjustTokenPrivileges (advapi32), which enable
 * SeSystemEnvironmentPrivilege first. The firmware's variables come from a text file that the tester
 * writes: $UEFI_VARIABLES_FILE, else ./uefi-variables.txt, read again on every call.
 *
 * File lines ('#' starts a comment):  <name> <guid> <bytes in hex, without 0x>
 * The GUID may be written with or without braces, in either case.
 *
 * As on Windows, the process token holds SeSystemEnvironmentPrivilege disabled, and a variable is read
 * only while it is enabled. Failures return 0/FALSE and leave the Win32 error code in errno, which
 * .NET reads as the last Win32 error of a SetLastError import.
 */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define EXPORT __attribute__((visibility("default")))
#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ENVVAR_NOT_FOUND 203
#define ERROR_NOT_ALL_ASSIGNED 1300
#define ERROR_NO_SUCH_PRIVILEGE 1313
#define ERROR_PRIVILEGE_NOT_HELD 1314
#define SE_PRIVILEGE_ENABLED 0x2u
#define SE_SYSTEM_ENVIRONMENT_PRIVILEGE 22u

typedef int32_t BOOL;
typedef struct { uint32_t low; int32_t high; } LUID;
typedef struct { LUID luid; uint32_t attributes; } LUID_AND_ATTRIBUTES;
typedef struct { uint32_t count; LUID_AND_ATTRIBUTES privileges[1]; } TOKEN_PRIVILEGES;

/* The one token of this process and the state of the one privilege it holds. */
static int token;
static int system_environment_enabled;

static BOOL fail(int code)
{
    errno = code;
    return 0;
}

/* Drops braces and compares the rest without regard to case. */
static int same_guid(const char *a, const char *b)
{
    size_t la, lb;
    if (*a == '{') a++;
    if (*b == '{') b++;
    la = strcspn(a, "}");
    lb = strcspn(b, "}");
    return la == lb && strncasecmp(a, b, la) == 0;
}

static int hex_value(int c)
{
    return isdigit(c) ? c - '0' : tolower(c) - 'a' + 10;
}

EXPORT int GetFirmwareEnvironmentVariableA(const char *name, const char *guid, void *buffer, int size)
{
    const char *path = getenv("UEFI_VARIABLES_FILE");
    char line[65536], var_name[256], var_guid[64], bytes[sizeof(line)];
    int found = -1;
    FILE *file;
    if (!system_environment_enabled) return fail(ERROR_PRIVILEGE_NOT_HELD);
    if (!name || !guid || (!buffer && size > 0)) return fail(ERROR_ENVVAR_NOT_FOUND);
    file = fopen(path && *path ? path : "uefi-variables.txt", "r");
    if (!file) return fail(ERROR_ENVVAR_NOT_FOUND);
    while (found < 0 && fgets(line, sizeof(line), file)) {
        char *hash = strchr(line, '#');
        if (hash) *hash = 0;
        if (sscanf(line, "%255s %63s %65535s", var_name, var_guid, bytes) != 3) continue;
        if (strcmp(var_name, name) != 0 || !same_guid(var_guid, guid)) continue;
        found = (int)(strlen(bytes) / 2);
    }
    fclose(file);
    if (found < 0) return fail(ERROR_ENVVAR_NOT_FOUND);
    if (found > size) return fail(ERROR_INSUFFICIENT_BUFFER);
    for (int i = 0; i < found; i++)
        ((uint8_t *)buffer)[i] = (uint8_t)(hex_value(bytes[2 * i]) << 4 | hex_value(bytes[2 * i + 1]));
    return found;
}

EXPORT BOOL OpenProcessToken(void *process, uint32_t desiredAccess, void **tokenHandle)
{
    (void)process; (void)desiredAccess;
    if (!tokenHandle) return fail(ERROR_INVALID_HANDLE);
    *tokenHandle = &token;
    return 1;
}

/* Only the privilege that the UEFI calls need is known. The import's name carries no A suffix, which
 * the runtime adds only on Windows, so the ANSI function is exported under that name. */
EXPORT BOOL LookupPrivilegeValue(const char *systemName, const char *privilegeName, LUID *luid)
{
    (void)systemName;
    if (!privilegeName || !luid || strcasecmp(privilegeName, "SeSystemEnvironmentPrivilege") != 0) return fail(ERROR_NO_SUCH_PRIVILEGE);
    luid->low = SE_SYSTEM_ENVIRONMENT_PRIVILEGE;
    luid->high = 0;
    return 1;
}

EXPORT BOOL AdjustTokenPrivileges(void *tokenHandle, BOOL disableAll, const TOKEN_PRIVILEGES *newState, uint32_t bufferLength,
                                  void *previousState, uint32_t *returnLength)
{
    (void)bufferLength; (void)previousState; (void)returnLength;
    errno = 0;
    if (tokenHandle != &token) return fail(ERROR_INVALID_HANDLE);
    if (disableAll) {
        system_environment_enabled = 0;
        return 1;
    }
    for (uint32_t i = 0; newState && i < newState->count; i++) {
        const LUID_AND_ATTRIBUTES *privilege = &newState->privileges[i];
        if (privilege->luid.low == SE_SYSTEM_ENVIRONMENT_PRIVILEGE && privilege->luid.high == 0)
            system_environment_enabled = (privilege->attributes & SE_PRIVILEGE_ENABLED) != 0;
        else
            errno = ERROR_NOT_ALL_ASSIGNED; /* succeeds, as on Windows, with the others left as they are */
    }
    return 1;
}

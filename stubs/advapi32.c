/* Stand-in for advapi32.dll's registry reads (RegOpenKeyA, RegEnumValueA, RegCloseKey), which
 * SharpExModule's Ex_ModbusHelp.GetSerialPortNames calls through Ex_WinDllApi. The registry is a
 * folder named by the environment variable SHARPEX_REGISTRY: a key is a subfolder
 * (HKEY_LOCAL_MACHINE\HARDWARE\DEVICEMAP\SERIALCOMM is HKEY_LOCAL_MACHINE/HARDWARE/DEVICEMAP/SERIALCOMM
 * under it), a value is a file whose name is the value's name and whose content is its data.
 * Keys are pointer-sized handles, as HKEY is, and a predefined root key is its 32-bit value
 * sign-extended. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define MAX_KEYS 64

static char *open_keys[MAX_KEYS];     /* handle h is the folder open_keys[h - 1] */

static const char *root_name(intptr_t hkey)
{
    switch (hkey) {
    case (intptr_t)(int32_t)0x80000000: return "HKEY_CLASSES_ROOT";
    case (intptr_t)(int32_t)0x80000001: return "HKEY_CURRENT_USER";
    case (intptr_t)(int32_t)0x80000002: return "HKEY_LOCAL_MACHINE";
    case (intptr_t)(int32_t)0x80000003: return "HKEY_USERS";
    default: return NULL;
    }
}

int RegOpenKeyA(intptr_t hkey, const char *subkey, intptr_t *result)
{
    const char *registry = getenv("SHARPEX_REGISTRY");
    const char *root = root_name(hkey);
    if (!registry || !root)
        return ERROR_FILE_NOT_FOUND;
    char *path = malloc(strlen(registry) + strlen(root) + (subkey ? strlen(subkey) : 0) + 3);
    sprintf(path, "%s/%s/%s", registry, root, subkey ? subkey : "");
    for (char *p = path + strlen(registry); *p; p++)
        if (*p == '\\') *p = '/';
    struct stat st;
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    for (int i = 0; i < MAX_KEYS; i++)
        if (!open_keys[i]) {
            open_keys[i] = path;
            *result = i + 1;
            return ERROR_SUCCESS;
        }
    free(path);
    return ERROR_FILE_NOT_FOUND;
}

/* The folder of an open key, or NULL for a handle that is not open. */
static char *key_folder(intptr_t hkey)
{
    return hkey >= 1 && hkey <= MAX_KEYS ? open_keys[hkey - 1] : NULL;
}

int RegCloseKey(intptr_t hkey)
{
    if (!key_folder(hkey))
        return ERROR_INVALID_HANDLE;
    free(open_keys[hkey - 1]);
    open_keys[hkey - 1] = NULL;
    return ERROR_SUCCESS;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

static int is_value(const struct dirent *entry)
{
    return entry->d_name[0] != '.';
}

/* Values come in name order. The data is returned as a string with its terminating NUL, and
 * *data_len counts that NUL, as for REG_SZ. */
int RegEnumValueA(intptr_t hkey, int index, char *name, int *name_len, int *reserved, int *type,
                  char *data, int *data_len)
{
    const char *folder = key_folder(hkey);
    if (!folder)
        return ERROR_INVALID_HANDLE;
    struct dirent **entries;
    int count = scandir(folder, &entries, is_value, by_name);
    if (count < 0)
        return ERROR_INVALID_HANDLE;
    int rc = ERROR_NO_MORE_ITEMS;
    if (index >= 0 && index < count) {
        const char *value = entries[index]->d_name;
        char *path = malloc(strlen(folder) + strlen(value) + 2);
        sprintf(path, "%s/%s", folder, value);
        char content[4096];
        size_t len = 0;
        FILE *f = fopen(path, "rb");
        if (f) {
            len = fread(content, 1, sizeof content - 1, f);
            fclose(f);
        }
        free(path);
        while (len > 0 && (content[len - 1] == '\n' || content[len - 1] == '\r'))
            len--;
        content[len] = 0;
        rc = ERROR_SUCCESS;
        if ((int)strlen(value) >= *name_len || (data && (int)len + 1 > *data_len)) {
            rc = ERROR_MORE_DATA;
        } else {
            strcpy(name, value);
            if (data)
                memcpy(data, content, len + 1);
        }
        *name_len = (int)strlen(value);
        if (data_len)
            *data_len = (int)len + 1;
        if (type)
            *type = 1;                        /* REG_SZ */
    }
    for (int i = 0; i < count; i++)
        free(entries[i]);
    free(entries);
    return rc;
}

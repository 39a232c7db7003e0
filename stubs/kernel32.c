/* Stand-in for kernel32.dll's private-profile (INI file) functions, which SharpExModule's
 * Ex_Config calls through Ex_WinDllApi. It reads and writes real INI files on the path given:
 * "[section]" lines, then "name=value" lines, the name being what stands before the first "=".
 * Names and sections match without regard to case; values are kept as they are written. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char **line; int count; } Ini;

static void ini_load(const char *path, Ini *ini)
{
    ini->line = NULL;
    ini->count = 0;
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f)
        return;
    char *text = NULL;
    size_t size = 0;
    ssize_t n;
    while ((n = getline(&text, &size, f)) >= 0) {
        while (n > 0 && (text[n - 1] == '\n' || text[n - 1] == '\r'))
            text[--n] = 0;
        ini->line = realloc(ini->line, sizeof(char *) * (ini->count + 1));
        ini->line[ini->count++] = strdup(text);
    }
    free(text);
    fclose(f);
}

static int ini_save(const char *path, Ini *ini)
{
    FILE *f = fopen(path, "wb");
    if (!f)
        return 0;
    for (int i = 0; i < ini->count; i++)
        fprintf(f, "%s\r\n", ini->line[i]);
    return fclose(f) == 0;
}

static void ini_free(Ini *ini)
{
    for (int i = 0; i < ini->count; i++)
        free(ini->line[i]);
    free(ini->line);
}

static void ini_insert(Ini *ini, int at, const char *text)
{
    ini->line = realloc(ini->line, sizeof(char *) * (ini->count + 1));
    memmove(ini->line + at + 1, ini->line + at, sizeof(char *) * (ini->count - at));
    ini->line[at] = strdup(text);
    ini->count++;
}

static void ini_remove(Ini *ini, int at)
{
    free(ini->line[at]);
    memmove(ini->line + at, ini->line + at + 1, sizeof(char *) * (ini->count - at - 1));
    ini->count--;
}

/* Copies s[0..len) into out with its surrounding blanks removed. */
static void trimmed(const char *s, size_t len, char *out, size_t size)
{
    while (len > 0 && isspace((unsigned char)*s)) { s++; len--; }
    while (len > 0 && isspace((unsigned char)s[len - 1])) len--;
    if (len >= size) len = size - 1;
    memcpy(out, s, len);
    out[len] = 0;
}

/* The section name of a "[name]" line into name; 0 when the line is no section header. */
static int section_of(const char *line, char *name, size_t size)
{
    while (isspace((unsigned char)*line)) line++;
    const char *end = strchr(line, ']');
    if (*line != '[' || !end)
        return 0;
    trimmed(line + 1, end - line - 1, name, size);
    return 1;
}

/* Index of the header line of section app, or -1. */
static int find_section(Ini *ini, const char *app)
{
    char name[4096];
    for (int i = 0; i < ini->count; i++)
        if (section_of(ini->line[i], name, sizeof name) && strcasecmp(name, app) == 0)
            return i;
    return -1;
}

/* Index just past the last line of the section whose header is at start. */
static int section_end(Ini *ini, int start)
{
    char name[4096];
    int i = start + 1;
    while (i < ini->count && !section_of(ini->line[i], name, sizeof name))
        i++;
    return i;
}

/* Index of key's line in the section whose header is at start, or -1. */
static int find_key(Ini *ini, int start, const char *key)
{
    char name[4096];
    for (int i = start + 1, end = section_end(ini, start); i < end; i++) {
        const char *eq = strchr(ini->line[i], '=');
        if (!eq)
            continue;
        trimmed(ini->line[i], eq - ini->line[i], name, sizeof name);
        if (strcasecmp(name, key) == 0)
            return i;
    }
    return -1;
}

/* Appends a "[app]" header at the end of the file; returns its index. */
static int add_section(Ini *ini, const char *app)
{
    char *header = malloc(strlen(app) + 3);
    sprintf(header, "[%s]", app);
    ini_insert(ini, ini->count, header);
    free(header);
    return ini->count - 1;
}

static int is_entry(const char *line)
{
    while (isspace((unsigned char)*line)) line++;
    return *line && *line != ';' && *line != '#';
}

/* Writes the strings NUL-terminated, one more NUL at the end. Returns the characters written
 * without that last NUL, or size - 2 when the list is cut. */
static int put_list(char *buf, int size, char **items, int count)
{
    int pos = 0;
    if (size < 2) {
        if (size == 1) buf[0] = 0;
        return 0;
    }
    for (int i = 0; i < count; i++) {
        int len = (int)strlen(items[i]);
        if (pos + len + 2 > size) {
            int fit = size - 2 - pos;
            if (fit > 0) memcpy(buf + pos, items[i], fit);
            buf[size - 2] = 0;
            buf[size - 1] = 0;
            return size - 2;
        }
        memcpy(buf + pos, items[i], len + 1);
        pos += len + 1;
    }
    buf[pos] = 0;
    return pos;
}

int GetPrivateProfileStringA(const char *app, const char *key, const char *def, char *buf, int size, const char *path)
{
    Ini ini;
    const char *value = def ? def : "";
    char found[32768];
    ini_load(path, &ini);
    int start = app ? find_section(&ini, app) : -1;
    int at = start >= 0 && key ? find_key(&ini, start, key) : -1;
    if (at >= 0) {
        const char *eq = strchr(ini.line[at], '=');
        trimmed(eq + 1, strlen(eq + 1), found, sizeof found);
        value = found;
    }
    int len = 0;
    if (size > 0) {
        len = (int)strlen(value);
        if (len > size - 1) len = size - 1;
        memcpy(buf, value, len);
        buf[len] = 0;
    }
    ini_free(&ini);
    return len;
}

int WritePrivateProfileStringA(const char *app, const char *key, const char *value, const char *path)
{
    Ini ini;
    if (!app || !path)
        return 0;
    ini_load(path, &ini);
    int start = find_section(&ini, app);
    if (!key) {                               /* a NULL key deletes the whole section */
        if (start >= 0)
            for (int end = section_end(&ini, start); end > start; end--)
                ini_remove(&ini, start);
    } else if (!value) {                      /* a NULL value deletes the key */
        int at = start >= 0 ? find_key(&ini, start, key) : -1;
        if (at >= 0)
            ini_remove(&ini, at);
    } else {
        char *text = malloc(strlen(key) + strlen(value) + 2);
        sprintf(text, "%s=%s", key, value);
        if (start < 0)
            start = add_section(&ini, app);
        int at = find_key(&ini, start, key);
        if (at >= 0) {
            free(ini.line[at]);
            ini.line[at] = strdup(text);
        } else {
            int end = section_end(&ini, start);
            while (end > start + 1 && !is_entry(ini.line[end - 1]))
                end--;                        /* keep blank lines after the section's last entry */
            ini_insert(&ini, end, text);
        }
        free(text);
    }
    int ok = ini_save(path, &ini);
    ini_free(&ini);
    return ok;
}

int GetPrivateProfileSectionA(const char *app, char *buf, int size, const char *path)
{
    Ini ini;
    ini_load(path, &ini);
    int start = app ? find_section(&ini, app) : -1;
    char **items = malloc(sizeof(char *) * (ini.count + 1));
    int count = 0;
    if (start >= 0)
        for (int i = start + 1, end = section_end(&ini, start); i < end; i++)
            if (is_entry(ini.line[i]))
                items[count++] = ini.line[i];
    int len = put_list(buf, size, items, count);
    free(items);
    ini_free(&ini);
    return len;
}

int WritePrivateProfileSectionA(const char *app, const char *entries, const char *path)
{
    Ini ini;
    if (!app || !path)
        return 0;
    ini_load(path, &ini);
    int start = find_section(&ini, app);
    if (start < 0) {
        start = add_section(&ini, app);
    } else {
        for (int end = section_end(&ini, start); end > start + 1; end--)
            ini_remove(&ini, start + 1);
    }
    int at = start + 1;
    for (const char *p = entries; p && *p; p += strlen(p) + 1)
        ini_insert(&ini, at++, p);
    int ok = ini_save(path, &ini);
    ini_free(&ini);
    return ok;
}

int GetPrivateProfileSectionNamesA(char *buf, int size, const char *path)
{
    Ini ini;
    ini_load(path, &ini);
    char **items = malloc(sizeof(char *) * (ini.count + 1));
    int count = 0;
    for (int i = 0; i < ini.count; i++) {
        char name[4096];
        if (section_of(ini.line[i], name, sizeof name))
            items[count++] = strdup(name);
    }
    int len = put_list(buf, size, items, count);
    for (int i = 0; i < count; i++)
        free(items[i]);
    free(items);
    ini_free(&ini);
    return len;
}

/* Stand-in for the Windows host: the kernel32, user32 and ntdll functions that RangeProtocol
   calls, for running it off Windows (Mono maps the DLL names here through
   RangeProtocol.dll.config). The profile functions do the real work on an INI file; the window,
   cursor, privilege and shutdown functions change nothing on this machine: each writes one line
   with its arguments to the file named by STUBS_LOG, else to standard error, and succeeds. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int left, top, right, bottom; } RECT;

static void log_line(const char *format, ...)
{
    const char *path = getenv("STUBS_LOG");
    FILE *out = path ? fopen(path, "a") : stderr;
    va_list args;
    if (!out)
        return;
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
    if (out != stderr)
        fclose(out);
}

/* Every library name gives this library itself, where the ntdll functions below stand. */
void *LoadLibrary(const char *name)
{
    Dl_info self;
    dladdr((void *)LoadLibrary, &self);
    return dlopen(self.dli_fname, RTLD_NOW);
}

void *GetProcAddress(void *lib, const char *name) { return dlsym(lib, name); }

int FreeLibrary(void *lib) { return dlclose(lib) == 0; }

/* Finds "[section]" in the file and, when key is given, the line "key=..." in it. Sets *end to
   the end of that line, or to where a new key would go. */
static char *find(char *text, const char *section, const char *key, char **end)
{
    size_t keylen = strlen(key);
    char *line = text, *next;
    int inside = 0;
    *end = NULL;
    for (; *line; line = next) {
        next = line + strcspn(line, "\n");
        if (*next)
            next++;
        if (*line == '[') {
            if (inside)
                return NULL;
            inside = strncmp(line + 1, section, strlen(section)) == 0 && line[1 + strlen(section)] == ']';
            if (inside)
                *end = next;
        } else if (inside) {
            if (strncmp(line, key, keylen) == 0 && line[keylen] == '=') {
                *end = next;
                return line;
            }
            if (*line != '\n' && *line != '\r')
                *end = next;
        }
    }
    return NULL;
}

static char *read_all(const char *path)
{
    FILE *in = fopen(path, "rb");
    long size = 0;
    char *text;
    if (in) {
        fseek(in, 0, SEEK_END);
        size = ftell(in);
        rewind(in);
    }
    text = calloc(size + 1, 1);
    if (in) {
        size = fread(text, 1, size, in);
        fclose(in);
    }
    text[size] = 0;
    return text;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    char *text = read_all(path), *end;
    char *line = find(text, section, key, &end);
    const char *value = def ? def : "";
    int length;
    if (line) {
        value = line + strlen(key) + 1;
        line[strcspn(line, "\r\n")] = 0;
    }
    length = (int)strlen(value);
    if (length > size - 1)
        length = size - 1;
    memcpy(ret, value, length);
    ret[length] = 0;
    free(text);
    return length;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = read_all(path), *end;
    char *line = find(text, section, key, &end);
    FILE *out = fopen(path, "wb");
    if (!out) {
        free(text);
        return 0;
    }
    if (line) {
        fwrite(text, 1, line - text, out);
    } else if (end) {
        fwrite(text, 1, end - text, out);
        if (end > text && end[-1] != '\n')
            fputc('\n', out);
    } else {
        fputs(text, out);
        if (*text && text[strlen(text) - 1] != '\n')
            fputc('\n', out);
        fprintf(out, "[%s]\n", section);
    }
    fprintf(out, "%s=%s\n", key, value);
    if (end)
        fputs(end, out);
    fclose(out);
    free(text);
    return 1;
}

/* The handle of a window is its class name, so that ShowWindow can say which window it is. */
void *FindWindowEx(void *parent, void *after, const char *class_name, const char *window_name)
{
    log_line("FindWindowEx %s", class_name);
    return strdup(class_name);
}

int ShowWindow(const char *window, unsigned show)
{
    log_line("ShowWindow %s %u", window, show);
    return 1;
}

int ClipCursor(const RECT *rect)
{
    if (rect)
        log_line("ClipCursor %d,%d,%d,%d", rect->left, rect->top, rect->right, rect->bottom);
    else
        log_line("ClipCursor none");
    return 1;
}

unsigned RtlAdjustPrivilege(int privilege, int enable, int current_thread, int *enabled)
{
    log_line("RtlAdjustPrivilege %d %d %d", privilege, enable, current_thread);
    *enabled = 0;
    return 0;
}

unsigned ZwShutdownSystem(int action)
{
    log_line("ZwShutdownSystem %d", action);
    return 0;
}

/*
 * Stand-in for the Windows kernel32.dll functions that the code calls through
 * [DllImport("kernel32")]: GetPrivateProfileString and WritePrivateProfileString.
 * Built into libkernel32.so beside the assemblies; Mono resolves "kernel32" to it.
 * It reads and writes real INI files ("[section]" lines and "key=value" lines),
 * matching section and key names regardless of case, as Windows does.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *trim(char *s)
{
    char *e;
    while (*s && isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* A Windows path separates folders with a backslash as well as a slash: map it to a slash. */
static const char *unix_path(const char *path, char *out, size_t size)
{
    size_t i;
    for (i = 0; path[i] && i + 1 < size; i++) out[i] = path[i] == '\\' ? '/' : path[i];
    out[i] = 0;
    return out;
}

/* Reads the whole file into a buffer that ends in "\n\0"; NULL when it can't be read. */
static char *load(const char *path, long *len)
{
    char p[4096];
    FILE *f = fopen(unix_path(path, p, sizeof p), "rb");
    char *buf;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(*len + 2);
    *len = (long)fread(buf, 1, *len, f);
    fclose(f);
    buf[*len] = '\n';
    buf[*len + 1] = 0;
    return buf;
}

/* Copies at most size-1 bytes and a terminator; returns the count copied, as Windows does. */
static int put(char *out, int size, const char *val)
{
    int n = (int)strlen(val);
    if (size <= 0) return 0;
    if (n > size - 1) n = size - 1;
    memcpy(out, val, n);
    out[n] = 0;
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *out, int size, const char *path)
{
    long len;
    char *buf = load(path, &len), *line, *next, *t, *eq;
    int in = 0, r;
    if (buf) {
        for (line = buf; *line; line = next) {
            next = strchr(line, '\n');
            *next++ = 0;
            t = trim(line);
            if (*t == '[') {
                char *close = strchr(t, ']');
                if (close) *close = 0;
                in = strcasecmp(trim(t + 1), section) == 0;
            } else if (in && (eq = strchr(t, '=')) != NULL) {
                *eq = 0;
                if (strcasecmp(trim(t), key) == 0) {
                    char *v = trim(eq + 1);
                    size_t vl = strlen(v);
                    if (vl >= 2 && (v[0] == '"' || v[0] == '\'') && v[vl - 1] == v[0]) {
                        v[vl - 1] = 0;
                        v++;
                    }
                    r = put(out, size, v);
                    free(buf);
                    return r;
                }
            }
        }
        free(buf);
    }
    return put(out, size, def ? def : "");
}

/* Writes key=val into the section, adding the section or key where missing;
   a NULL val deletes the key, a NULL key the whole section. Returns 1, or 0 when the file can't be written. */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    long len = 0;
    char *buf = load(path, &len), *line, *next, *t, *eq, p[4096];
    FILE *f;
    int in = 0, found_sec = 0, done = 0;
    if (!buf) { buf = malloc(2); buf[0] = 0; }
    else buf[len] = 0;
    f = fopen(unix_path(path, p, sizeof p), "wb");
    if (!f) { free(buf); return 0; }
    for (line = buf; *line; line = next) {
        char copy[4096];
        next = strchr(line, '\n');
        if (next) *next++ = 0; else next = line + strlen(line);
        snprintf(copy, sizeof copy, "%s", line);
        t = trim(copy);
        if (*t == '[') {
            char *close = strchr(t, ']');
            if (in && !done && key && val) { fprintf(f, "%s=%s\r\n", key, val); done = 1; }
            if (close) *close = 0;
            in = strcasecmp(trim(t + 1), section) == 0;
            if (in) found_sec = 1;
            if (in && !key) continue;
        } else if (in) {
            if (!key) continue;
            if ((eq = strchr(t, '=')) != NULL) {
                *eq = 0;
                if (strcasecmp(trim(t), key) == 0) {
                    if (val && !done) fprintf(f, "%s=%s\r\n", key, val);
                    done = 1;
                    continue;
                }
            }
        }
        fprintf(f, "%s\n", line);
    }
    if (key && val && !done) {
        if (!found_sec) fprintf(f, "[%s]\r\n", section);
        fprintf(f, "%s=%s\r\n", key, val);
    }
    fclose(f);
    free(buf);
    return 1;
}

/*
 * LoadLibrary, GetProcAddress and FreeLibrary (003 QYMLIDLL_USE loads asjwss.dll by path and calls
 * its copy function): they map to dlopen, dlsym and dlclose. A "<dir>/<name>.dll" that is not a
 * loadable file is looked for as "<dir>/lib<name>.so", the name the build gives each stub.
 */
#include <dlfcn.h>

void *LoadLibrary(const char *name)
{
    char so[4096];
    const char *base = strrchr(name, '/');
    size_t n = strlen(name);
    void *h = dlopen(name, RTLD_NOW);
    if (h || n < 4 || strcasecmp(name + n - 4, ".dll") != 0) return h;
    base = base ? base + 1 : name;
    snprintf(so, sizeof so, "%.*slib%.*s.so", (int)(base - name), name, (int)(name + n - 4 - base), base);
    return dlopen(so, RTLD_NOW);
}

void *GetProcAddress(void *handle, const char *name)
{
    return handle ? dlsym(handle, name) : NULL;
}

int FreeLibrary(void *handle)
{
    return handle && dlclose(handle) == 0;
}

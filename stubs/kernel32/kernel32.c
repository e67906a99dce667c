/* kernel32.c - stand-in for the Windows kernel32 INI functions
 * (GetPrivateProfileString / WritePrivateProfileString) used by Ini.IniFile.
 * Linux has no kernel32, so this is built as libkernel32.so and placed beside
 * pivoine.exe, so that Mono finds it for [DllImport("kernel32")]:
 *     gcc -shared -fPIC -O2 -o libkernel32.so kernel32.c
 * Mono passes strings as UTF-8 char*, the StringBuilder as a char buffer.
 */
#define _POSIX_C_SOURCE 200809L /* strdup, strncasecmp */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char *buf; char **line; int n; } Ini;

/* Windows-style path -> Linux path: every backslash becomes a slash. */
static char *fix_path(const char *p)
{
    char *s = p ? strdup(p) : NULL;
    for (char *c = s; c && *c; c++)
        if (*c == '\\') *c = '/';
    return s;
}

/* Trim [*s, e) of surrounding whitespace; returns the remaining length. */
static size_t trim(const char **s, const char *e)
{
    while (*s < e && isspace((unsigned char)**s)) (*s)++;
    while (e > *s && isspace((unsigned char)e[-1])) e--;
    return (size_t)(e - *s);
}

/* Does [s, s+len) equal name (trimmed), ignoring case? */
static int match(const char *s, size_t len, const char *name)
{
    if (!name) return 0;
    size_t nl = trim(&name, name + strlen(name));
    return nl == len && strncasecmp(s, name, len) == 0;
}

static int is_section(const char *l, const char **name, size_t *len)
{
    size_t n = trim(&l, l + strlen(l));
    if (n < 2 || l[0] != '[' || l[n - 1] != ']') return 0;
    *name = l + 1;
    *len = trim(name, l + n - 1);
    return 1;
}

static int is_key(const char *l, const char **k, size_t *kl, const char **v, size_t *vl)
{
    const char *eq = strchr(l, '=');
    if (!eq || l[strspn(l, " \t")] == ';') return 0;
    *k = l; *kl = trim(k, eq);
    *v = eq + 1; *vl = trim(v, eq + 1 + strlen(eq + 1));
    return 1;
}

/* Read the whole file and split it into lines (\n or \r\n).
 * Returns 0 on success or if the file does not exist, -1 on error;
 * either way ini can be freed (free(line), free(buf)). */
static int load(Ini *ini, const char *path)
{
    FILE *f = fopen(path, "rb");
    long sz;
    ini->buf = NULL; ini->line = NULL; ini->n = 0;
    if (!f) return errno == ENOENT ? 0 : -1;
    if (fseek(f, 0, SEEK_END) || (sz = ftell(f)) < 0 || fseek(f, 0, SEEK_SET) ||
        !(ini->buf = malloc((size_t)sz + 1))) { fclose(f); return -1; }
    size_t len = fread(ini->buf, 1, (size_t)sz, f);
    fclose(f);
    ini->buf[len] = '\0';
    int max = 1;
    for (size_t i = 0; i < len; i++) max += ini->buf[i] == '\n';
    if (!(ini->line = malloc(sizeof(char *) * (size_t)max))) return -1;
    for (char *p = ini->buf, *q; *p; p = q + 1) {
        ini->line[ini->n++] = p;
        q = p + strcspn(p, "\n");
        if (q > p && q[-1] == '\r') q[-1] = '\0';
        if (!*q) break;
        *q = '\0';
    }
    return 0;
}

/* Find the first [sec] header (hdr), the index just past that section (end),
 * the line holding key (keyl) and the last non-blank line of the section (last). */
static void locate(Ini *ini, const char *sec, const char *key,
                   int *hdr, int *end, int *keyl, int *last)
{
    const char *p, *v;
    size_t pl, vl;
    int in = 0;
    *hdr = *keyl = *last = -1;
    *end = ini->n;
    for (int i = 0; i < ini->n; i++) {
        const char *l = ini->line[i];
        if (is_section(l, &p, &pl)) {
            if (in) { *end = i; break; }
            if ((in = match(p, pl, sec))) *hdr = *last = i;
            continue;
        }
        if (!in) continue;
        if (l[strspn(l, " \t")]) *last = i;
        if (*keyl < 0 && is_key(l, &p, &pl, &v, &vl) && match(p, pl, key)) *keyl = i;
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    Ini ini = { NULL, NULL, 0 };
    const char *val = def ? def : "", *k;
    size_t len, kl;
    int hdr, end, keyl, last, n;
    char *path = fix_path(filePath);
    if (!retVal || size <= 0) { free(path); return 0; }
    if (!path || load(&ini, path) < 0) ini.n = 0;        /* treat as absent */
    locate(&ini, section, key, &hdr, &end, &keyl, &last);
    if (keyl >= 0) is_key(ini.line[keyl], &k, &kl, &val, &len);
    else len = trim(&val, val + strlen(val));
    n = (int)(len < (size_t)size - 1 ? len : (size_t)size - 1);
    memcpy(retVal, val, (size_t)n);
    retVal[n] = '\0';
    free(ini.line); free(ini.buf);
    free(path);
    return n;
}

/* val == NULL deletes the key, key == NULL deletes the whole section. */
long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *filePath)
{
    Ini ini = { NULL, NULL, 0 };
    int hdr, end, keyl, last, ok = 0;
    char *path = fix_path(filePath);
    FILE *f;
    if (!path || !section) { free(path); return 0; }
    if (load(&ini, path) < 0) { free(ini.line); free(ini.buf); free(path); return 0; }
    locate(&ini, section, key, &hdr, &end, &keyl, &last);
    if (hdr < 0 && (!key || !val)) ok = 1;               /* nothing to delete */
    else if ((f = fopen(path, "w"))) {
        for (int i = 0; i < ini.n; i++) {
            if (!key && i >= hdr && i < end) continue;   /* delete section */
            if (i == keyl) {
                if (val) fprintf(f, "%s=%s\n", key, val); /* replace / delete key */
            } else
                fprintf(f, "%s\n", ini.line[i]);
            if (i == last && keyl < 0 && key && val) fprintf(f, "%s=%s\n", key, val);
        }
        if (hdr < 0) fprintf(f, "[%s]\n%s=%s\n", section, key, val);
        ok = !ferror(f);
        ok = (fclose(f) == 0) && ok;
    }
    free(ini.line); free(ini.buf); free(path);
    return ok;
}

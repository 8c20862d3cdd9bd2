/* Stand-in for the private-profile (ini) functions of kernel32.dll (GetPrivateProfileString(A),
 * GetPrivateProfileInt, WritePrivateProfileString, GetPrivateProfileSectionNames), reached through the
 * <dllmap dll="kernel32.dll"> of the assemblies that declare them. Win32 behaviour as the callers rely on it:
 * names match case-insensitively, keys and values are trimmed and lose surrounding quotes, lists are
 * NUL-separated with a double NUL at the end, writes keep the rest of the file as it was.
 * Mono hands strings over as UTF-8; the files are cp932 (or UTF-16 LE with a byte order mark). */
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include "native.h"

char *ns_path(const char *w)
{
    char *p = strdup(w), *q, *r, *save = NULL;
    struct stat st;
    for (q = p; *q; q++) if (*q == '\\') *q = '/';
    if (isalpha((unsigned char)p[0]) && p[1] == ':') memmove(p, p + 2, strlen(p + 2) + 1);
    if (stat(p, &st) == 0) return p;
    /* Resolve each missing component case-insensitively. */
    r = calloc(strlen(p) + 2, 1);
    if (p[0] == '/') strcpy(r, "/");
    for (q = strtok_r(p, "/", &save); q; q = strtok_r(NULL, "/", &save)) {
        size_t n = strlen(r);
        strcat(r, q);
        if (stat(r, &st) != 0) {
            DIR *d;
            struct dirent *e = NULL;
            r[n] = 0;
            d = opendir(n ? r : ".");
            while (d && (e = readdir(d)) != NULL && strcasecmp(e->d_name, q) != 0) ;
            strcat(r, e ? e->d_name : q);
            if (d) closedir(d);
        }
        strcat(r, "/");
    }
    if (strlen(r) > 1) r[strlen(r) - 1] = 0;
    free(p);
    return r;
}

char *ns_conv(const char *from, const char *to, const char *in, size_t inlen, size_t *outlen)
{
    iconv_t cd = iconv_open(to, from);
    char *out = malloc(inlen * 4 + 4), *ip = (char *)in, *op = out;
    size_t il = inlen, ol = inlen * 4 + 2;
    while (il > 0) {
        if (cd == (iconv_t)-1 || iconv(cd, &ip, &il, &op, &ol) == (size_t)-1) { *op++ = *ip++; il--; ol--; }
    }
    if (cd != (iconv_t)-1) iconv_close(cd);
    op[0] = op[1] = 0;
    if (outlen) *outlen = op - out;
    return out;
}

char *ns_read_file(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    char *b;
    long n;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END); n = ftell(f); fseek(f, 0, SEEK_SET);
    b = malloc(n + 2);
    n = fread(b, 1, n, f);
    fclose(f);
    b[n] = b[n + 1] = 0;
    if (len) *len = n;
    return b;
}

int ns_write_file(const char *path, const char *data, size_t len)
{
    FILE *f = fopen(path, "wb");
    if (!f) return 0;
    fwrite(data, 1, len, f);
    return fclose(f) == 0;
}

int ns_copy(char *out, int size, const char *s)
{
    int n = (int)strlen(s);
    if (size <= 0) return 0;
    if (n > size - 1) { n = size - 1; while (n > 0 && ((unsigned char)s[n] & 0xC0) == 0x80) n--; }
    memcpy(out, s, n);
    out[n] = 0;
    return n;
}

/* The file as UTF-8 text; *utf16 tells whether it is UTF-16 LE. NULL when it does not exist. */
static char *load(const char *path, int *utf16)
{
    size_t n;
    char *raw = ns_read_file(path, &n), *s;
    *utf16 = raw && n >= 2 && (unsigned char)raw[0] == 0xFF && (unsigned char)raw[1] == 0xFE;
    if (!raw) return NULL;
    s = *utf16 ? ns_conv("UTF-16LE", "UTF-8", raw + 2, n - 2, NULL) : ns_conv("CP932", "UTF-8", raw, n, NULL);
    free(raw);
    return s;
}

static void trim(const char **a, const char **b)
{
    while (*a < *b && (**a == ' ' || **a == '\t')) (*a)++;
    while (*b > *a && ((*b)[-1] == ' ' || (*b)[-1] == '\t' || (*b)[-1] == '\r')) (*b)--;
}

/* One line [s,e): 0 = blank/comment, 1 = section header (name in [a,b)), 2 = key (name [a,b), value [v,ve)). */
static int parse(const char *s, const char *e, const char **a, const char **b, const char **v, const char **ve)
{
    const char *q;
    trim(&s, &e);
    if (s == e || *s == ';') return 0;
    if (*s == '[') {
        for (q = s + 1; q < e && *q != ']'; q++) ;
        *a = s + 1; *b = q; trim(a, b);
        return 1;
    }
    for (q = s; q < e && *q != '='; q++) ;
    *a = s; *b = q; trim(a, b);
    *v = q < e ? q + 1 : e; *ve = e; trim(v, ve);
    return 2;
}

static int same(const char *a, const char *b, const char *name)
{
    return name && (size_t)(b - a) == strlen(name) && strncasecmp(a, name, b - a) == 0;
}

#define NEXT_LINE(p, e) for (e = p; *e && *e != '\n'; e++)

unsigned int GetPrivateProfileString(const char *app, const char *key, const char *def, char *out, unsigned int size, const char *file)
{
    int utf16, in = 0, kind;
    char *path = ns_path(file ? file : ""), *doc = load(path, &utf16), *list = NULL, *p, *e;
    const char *a, *b, *v, *ve;
    size_t n = 0;
    unsigned int ret = 0;
    free(path);
    if (!out || size == 0) { free(doc); return 0; }
    if (!app || !key) list = calloc(doc ? strlen(doc) + 2 : 2, 1);
    for (p = doc; p && *p; p = *e ? e + 1 : e) {
        NEXT_LINE(p, e);
        kind = parse(p, e, &a, &b, &v, &ve);
        if (kind == 1) in = same(a, b, app);
        if (list && ((!app && kind == 1) || (app && in && kind == 2))) { memcpy(list + n, a, b - a); n += b - a + 1; }
        if (!list && in && kind == 2 && same(a, b, key)) {
            char *val = strndup(v, ve - v);
            size_t l = strlen(val);
            if (l >= 2 && (val[0] == '"' || val[0] == '\'') && val[l - 1] == val[0]) { val[l - 1] = 0; ret = ns_copy(out, size, val + 1); }
            else ret = ns_copy(out, size, val);
            free(val); free(doc);
            return ret;
        }
    }
    free(doc);
    if (list) {
        if (n + 1 <= size) { memcpy(out, list, n); out[n] = 0; ret = n; }
        else if (size >= 2) { memcpy(out, list, size - 2); out[size - 2] = out[size - 1] = 0; ret = size - 2; }
        else { out[0] = 0; }
        free(list);
        return ret;
    }
    /* Missing key: the default, without trailing blanks. */
    p = strdup(def ? def : "");
    for (n = strlen(p); n > 0 && p[n - 1] == ' '; n--) p[n - 1] = 0;
    ret = ns_copy(out, size, p);
    free(p);
    return ret;
}

unsigned int GetPrivateProfileStringA(const char *app, const char *key, const char *def, char *out, unsigned int size, const char *file)
{
    return GetPrivateProfileString(app, key, def, out, size, file);
}

unsigned int GetPrivateProfileInt(const char *app, const char *key, int def, const char *file)
{
    char buf[64];
    GetPrivateProfileString(app, key, "", buf, sizeof buf, file);
    return buf[0] ? (unsigned int)strtol(buf, NULL, 10) : (unsigned int)def;
}

unsigned int GetPrivateProfileSectionNames(char *out, unsigned int size, const char *file)
{
    return GetPrivateProfileString(NULL, NULL, NULL, out, size, file);
}

int WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file)
{
    int utf16, in = 0, found = 0, done = 0, kind, ok = 1;
    char *path, *doc, *sb, *p, *e, *line, *data;
    const char *a, *b, *v, *ve, *eol;
    size_t n = 0, ins = 0, len;
    if (!app || !file) { errno = EINVAL; return 0; }
    path = ns_path(file);
    doc = load(path, &utf16);
    if (!doc && !key) { free(path); return 1; }
    eol = !doc || strstr(doc, "\r\n") || !strchr(doc, '\n') ? "\r\n" : "\n";
    len = (doc ? strlen(doc) : 0) + strlen(app) + (key ? strlen(key) : 0) + (value ? strlen(value) : 0) + 16;
    sb = malloc(len);
    line = malloc(len);
    line[0] = 0;
    if (key && value) sprintf(line, "%s=%s", key, value);
    /* Copy the file line by line, dropping or replacing what the call changes; ins = end of the section's last entry. */
    for (p = doc; p && *p; p = *e ? e + 1 : e) {
        NEXT_LINE(p, e);
        kind = parse(p, e, &a, &b, &v, &ve);
        if (kind == 1) {
            in = same(a, b, app);
            found |= in;
            if (in && !key) continue;
        } else if (in && (!key || (kind == 2 && same(a, b, key)))) {
            if (!key || !value || done) continue;
            n += sprintf(sb + n, "%.*s=%s%s", (int)(b - a), a, value, *e ? (e > p && e[-1] == '\r' ? "\r\n" : "\n") : "");
            done = 1; ins = n;
            continue;
        }
        memcpy(sb + n, p, e - p + (*e ? 1 : 0));
        n += e - p + (*e ? 1 : 0);
        if (in && kind) ins = n;
    }
    if (key && value && !done) {
        if (found) {
            /* After the section's last entry (a file ending without a line break gets one first). */
            int cut = ins > 0 && sb[ins - 1] != '\n';
            size_t l = strlen(line) + strlen(eol);
            memmove(sb + ins + l, sb + ins, n - ins);
            memcpy(sb + ins, cut ? eol : line, cut ? strlen(eol) : strlen(line));
            memcpy(sb + ins + (cut ? strlen(eol) : strlen(line)), cut ? line : eol, cut ? strlen(line) : strlen(eol));
            n += l;
        } else {
            if (n > 0 && sb[n - 1] != '\n') n += sprintf(sb + n, "%s", eol);
            n += sprintf(sb + n, "[%s]%s%s%s", app, eol, line, eol);
        }
    }
    if (doc || (key && value)) {
        data = utf16 ? ns_conv("UTF-8", "UTF-16LE", sb, n, &len) : ns_conv("UTF-8", "CP932", sb, n, &len);
        if (utf16) {
            char *w = malloc(len + 2);
            w[0] = (char)0xFF; w[1] = (char)0xFE; memcpy(w + 2, data, len);
            free(data); data = w; len += 2;
        }
        ok = ns_write_file(path, data, len);
        free(data);
    }
    free(path); free(doc); free(sb); free(line);
    return ok;
}

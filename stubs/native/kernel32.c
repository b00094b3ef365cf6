/* kernel32.c - stand-in for the two INI-file calls of Windows' kernel32.dll
 * (GetPrivateProfileString, WritePrivateProfileString), loaded by Mono as
 * "kernel32" (libkernel32.so) for the C# tools of the Linux/Mono port.
 * The path is used exactly as given (relative to the working directory). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

struct hit {
    int section, key;  /* first matching section seen / key found in it */
    size_t line, next; /* the key's line: [line, next) */
    size_t val, vend;  /* the key's value, trimmed */
    size_t insert;     /* where a new key of the section goes */
};

static int blank(char c)
{
    return c == ' ' || c == '\t' || c == '\r';
}

static void trim(const char *b, size_t *s, size_t *e)
{
    while (*s < *e && blank(b[*s]))
        (*s)++;
    while (*e > *s && blank(b[*e - 1]))
        (*e)--;
}

static int same(const char *a, size_t alen, const char *b, size_t blen)
{
    return alen == blen && strncasecmp(a, b, alen) == 0;
}

/* Whole file in a NUL-terminated buffer, or NULL if it cannot be read. */
static char *load(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    size_t cap = 4096, n = 0, r;
    char *buf, *nb;

    if (!f)
        return NULL;
    buf = malloc(cap + 1);
    while (buf && (r = fread(buf + n, 1, cap - n, f)) > 0) {
        n += r;
        if (n == cap) {
            nb = realloc(buf, cap * 2 + 1);
            if (!nb) {
                free(buf);
                buf = NULL;
                break;
            }
            buf = nb;
            cap *= 2;
        }
    }
    fclose(f);
    if (buf)
        buf[n] = '\0';
    *len = n;
    return buf;
}

static void scan(const char *b, size_t len, const char *sec, size_t slen,
                 const char *key, size_t klen, struct hit *h)
{
    size_t pos = 0, s, e, next, ks, ke, vs, ve;
    const char *nl, *p;
    int in = 0;

    memset(h, 0, sizeof *h);
    while (pos < len) {
        nl = memchr(b + pos, '\n', len - pos);
        next = nl ? (size_t)(nl - b) + 1 : len;
        s = pos;
        e = nl ? next - 1 : len;
        trim(b, &s, &e);
        if (s < e && b[s] == '[') {
            p = memchr(b + s, ']', e - s);
            ks = s + 1;
            ke = p ? (size_t)(p - b) : e;
            trim(b, &ks, &ke);
            in = !h->section && same(b + ks, ke - ks, sec, slen);
            if (in) {
                h->section = 1;
                h->insert = next;
            }
        } else if (in && s < e && b[s] != ';' && (p = memchr(b + s, '=', e - s))) {
            ks = s;
            ke = (size_t)(p - b);
            vs = ke + 1;
            ve = e;
            trim(b, &ks, &ke);
            trim(b, &vs, &ve);
            if (!h->key && same(b + ks, ke - ks, key, klen)) {
                h->key = 1;
                h->line = pos;
                h->next = next;
                h->val = vs;
                h->vend = ve;
            }
            h->insert = next;
        }
        pos = next;
    }
}

/* Trimmed [*p, *p + *n) of a C string. */
static void trims(const char **p, size_t *n)
{
    size_t s = 0, e = strlen(*p);
    trim(*p, &s, &e);
    *p += s;
    *n = e - s;
}

long WritePrivateProfileString(const char *section, const char *key,
                               const char *val, const char *path)
{
    size_t slen, klen, vlen, len = 0;
    char *b;
    FILE *f;
    const char *eol;
    struct hit h;
    int ok;

    if (!section || !key || !val || !path)
        return 0;
    trims(&section, &slen);
    trims(&key, &klen);
    trims(&val, &vlen);
    b = load(path, &len);
    if (!b)
        len = 0;
    scan(b ? b : "", len, section, slen, key, klen, &h);
    eol = b && strstr(b, "\r\n") ? "\r\n" : "\n"; /* keep the file's style */
    f = fopen(path, "wb");
    if (!f) {
        free(b);
        return 0;
    }
    if (h.key) {
        fwrite(b, 1, h.line, f);
        fprintf(f, "%.*s=%.*s%s", (int)klen, key, (int)vlen, val, eol);
        fwrite(b + h.next, 1, len - h.next, f);
    } else if (h.section) {
        fwrite(b, 1, h.insert, f);
        if (b[h.insert - 1] != '\n')
            fputs(eol, f);
        fprintf(f, "%.*s=%.*s%s", (int)klen, key, (int)vlen, val, eol);
        fwrite(b + h.insert, 1, len - h.insert, f);
    } else {
        if (len) {
            fwrite(b, 1, len, f);
            if (b[len - 1] != '\n')
                fputs(eol, f);
        }
        fprintf(f, "[%.*s]%s%.*s=%.*s%s", (int)slen, section, eol,
                (int)klen, key, (int)vlen, val, eol);
    }
    ok = !ferror(f);
    if (fclose(f) != 0)
        ok = 0;
    free(b);
    return ok;
}

int GetPrivateProfileString(const char *section, const char *key,
                            const char *def, char *ret, int size,
                            const char *path)
{
    const char *src = def ? def : "";
    size_t n = strlen(src), slen, klen, len;
    char *b = NULL;
    struct hit h;

    if (!ret || size <= 0)
        return 0;
    if (section && key && path && (b = load(path, &len)) != NULL) {
        trims(&section, &slen);
        trims(&key, &klen);
        scan(b, len, section, slen, key, klen, &h);
        if (h.key) {
            src = b + h.val;
            n = h.vend - h.val;
            /* Windows drops one pair of surrounding quotes. */
            if (n >= 2 && (src[0] == '"' || src[0] == '\'') && src[n - 1] == src[0]) {
                src++;
                n -= 2;
            }
        }
    }
    if (n > (size_t)size - 1)
        n = (size_t)size - 1;
    memcpy(ret, src, n);
    ret[n] = '\0';
    free(b);
    return (int)n;
}

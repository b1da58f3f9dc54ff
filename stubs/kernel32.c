/* Replacement for kernel32's GetPrivateProfileString / WritePrivateProfileString (as IniUtil declares them), for Mono on Linux. */
/*
 * IniUtil's DllImports carry no CharSet, so Mono hands every string over as a UTF-8 char*;
 * GetPrivateProfileString returns a 32-bit count and WritePrivateProfileString a C# long (64 bits).
 * Sections and keys match case-insensitively (ASCII). Files may be UTF-8 (a BOM is kept) or, when
 * they are not valid UTF-8, GBK/GB18030 as Windows writes them; such a file is read through iconv
 * and written back in GB18030.
 * With section NULL the section names come back, with key NULL the key names of the section:
 * each ended by a NUL, the list by one more, the return value not counting that last NUL.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    char *text;      /* whole file as UTF-8 (BOM removed), NUL-terminated */
    size_t len;
    int bom;         /* file began with a UTF-8 BOM */
    int gbk;         /* file was not UTF-8 and was converted from GB18030 */
} IniFile;

static int valid_utf8(const unsigned char *s, size_t n)
{
    size_t i = 0;
    while (i < n)
    {
        unsigned char c = s[i];
        size_t extra = c < 0x80 ? 0 : (c & 0xE0) == 0xC0 ? 1 : (c & 0xF0) == 0xE0 ? 2 : (c & 0xF8) == 0xF0 ? 3 : 9;
        if (extra == 9 || i + extra >= n)
        {
            return 0;
        }
        for (size_t k = 1; k <= extra; k++)
        {
            if ((s[i + k] & 0xC0) != 0x80)
            {
                return 0;
            }
        }
        i += extra + 1;
    }
    return 1;
}

/* Converts n bytes between encodings; returns a malloc'd NUL-terminated buffer or NULL. */
static char *convert(const char *to, const char *from, const char *src, size_t n, size_t *outLen)
{
    iconv_t cd = iconv_open(to, from);
    if (cd == (iconv_t)-1)
    {
        return NULL;
    }
    size_t cap = n * 2 + 4;
    char *out = malloc(cap);
    char *in = (char *)src;
    char *dst = out;
    size_t inLeft = n, outLeft = cap - 1;
    size_t r = iconv(cd, &in, &inLeft, &dst, &outLeft);
    iconv_close(cd);
    if (r == (size_t)-1)
    {
        free(out);
        return NULL;
    }
    *dst = '\0';
    *outLen = (size_t)(dst - out);
    return out;
}

/* Opens the file with its backslashes read as slashes, as Windows callers write paths. */
static FILE *open_path(const char *path, const char *mode)
{
    char *name = strdup(path);
    for (char *c = name; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }
    FILE *fp = fopen(name, mode);
    free(name);
    return fp;
}

/* Reads the file; a missing file reads as empty. Returns 0 when it cannot be decoded. */
static int ini_load(const char *path, IniFile *f)
{
    memset(f, 0, sizeof(*f));
    FILE *fp = path ? open_path(path, "rb") : NULL;
    char *raw = NULL;
    size_t n = 0;
    if (fp)
    {
        fseek(fp, 0, SEEK_END);
        long size = ftell(fp);
        fseek(fp, 0, SEEK_SET);
        raw = malloc((size_t)size + 1);
        n = fread(raw, 1, (size_t)size, fp);
        fclose(fp);
    }
    else
    {
        raw = malloc(1);
    }
    raw[n] = '\0';
    char *start = raw;
    if (n >= 3 && (unsigned char)raw[0] == 0xEF && (unsigned char)raw[1] == 0xBB && (unsigned char)raw[2] == 0xBF)
    {
        f->bom = 1;
        start += 3;
        n -= 3;
    }
    if (valid_utf8((const unsigned char *)start, n))
    {
        f->text = malloc(n + 1);
        memcpy(f->text, start, n + 1);
        f->len = n;
    }
    else
    {
        f->text = convert("UTF-8", "GB18030", start, n, &f->len);
        f->gbk = 1;
    }
    free(raw);
    return f->text != NULL;
}

/* One line: [b, e) without the line break; next points past the break. */
static const char *next_line(const char *p, const char **b, const char **e)
{
    *b = p;
    while (*p && *p != '\n')
    {
        p++;
    }
    *e = p;
    if (*e > *b && (*e)[-1] == '\r')
    {
        (*e)--;
    }
    return *p ? p + 1 : p;
}

static void trim(const char **b, const char **e)
{
    while (*b < *e && (**b == ' ' || **b == '\t'))
    {
        (*b)++;
    }
    while (*e > *b && ((*e)[-1] == ' ' || (*e)[-1] == '\t'))
    {
        (*e)--;
    }
}

static int same_name(const char *b, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - b) == n && strncasecmp(b, name, n) == 0;
}

/* If the line is "[name]", sets [nb, ne) to the name and returns 1. */
static int section_line(const char *b, const char *e, const char **nb, const char **ne)
{
    trim(&b, &e);
    if (b >= e || *b != '[')
    {
        return 0;
    }
    const char *close = memchr(b, ']', (size_t)(e - b));
    if (!close)
    {
        return 0;
    }
    *nb = b + 1;
    *ne = close;
    trim(nb, ne);
    return 1;
}

/* If the line is "key=value", sets the trimmed key and value ranges and returns 1. */
static int key_line(const char *b, const char *e, const char **kb, const char **ke, const char **vb, const char **ve)
{
    trim(&b, &e);
    if (b >= e || *b == ';')
    {
        return 0;
    }
    const char *eq = memchr(b, '=', (size_t)(e - b));
    if (!eq)
    {
        return 0;
    }
    *kb = b;
    *ke = eq;
    trim(kb, ke);
    *vb = eq + 1;
    *ve = e;
    trim(vb, ve);
    return 1;
}

/* Appends a name to a NUL-separated list of at most size bytes; returns 0 once it is full. */
static int list_add(char *buf, unsigned int size, unsigned int *used, const char *b, const char *e)
{
    size_t n = (size_t)(e - b);
    if (*used + n + 2 > size)
    {
        /* Windows truncates the name that does not fit and ends the list there. */
        size_t room = size - *used >= 2 ? size - *used - 2 : 0;
        memcpy(buf + *used, b, room);
        *used += (unsigned int)room;
        buf[*used] = '\0';
        return 0;
    }
    memcpy(buf + *used, b, n);
    *used += (unsigned int)n;
    buf[(*used)++] = '\0';
    return 1;
}

/* Copies at most size - 1 bytes, not cutting a UTF-8 character; returns the bytes copied. */
static unsigned int copy_value(char *buf, unsigned int size, const char *b, const char *e)
{
    size_t n = (size_t)(e - b);
    if (n > size - 1)
    {
        n = size - 1;
        while (n > 0 && ((unsigned char)b[n] & 0xC0) == 0x80)
        {
            n--;
        }
    }
    memcpy(buf, b, n);
    buf[n] = '\0';
    return (unsigned int)n;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *buf, unsigned int size, const char *path)
{
    if (buf == NULL || size == 0)
    {
        return 0;
    }
    if (def == NULL)
    {
        def = "";
    }
    IniFile f;
    if (!ini_load(path, &f))
    {
        return copy_value(buf, size, def, def + strlen(def));
    }

    int listing = section == NULL || key == NULL;
    unsigned int used = 0;
    int full = 0;
    int inSection = 0;
    int found = 0;
    unsigned int result = 0;
    const char *p = f.text;
    while (*p && !full && !found)
    {
        const char *b, *e, *nb, *ne, *vb, *ve;
        p = next_line(p, &b, &e);
        if (section_line(b, e, &nb, &ne))
        {
            if (section == NULL)
            {
                full = !list_add(buf, size, &used, nb, ne);
            }
            else if (inSection)
            {
                break;  /* only the first section of that name is read */
            }
            else
            {
                inSection = same_name(nb, ne, section);
            }
        }
        else if (inSection && key_line(b, e, &nb, &ne, &vb, &ve))
        {
            if (key == NULL)
            {
                full = !list_add(buf, size, &used, nb, ne);
            }
            else if (same_name(nb, ne, key))
            {
                /* Matching quotes around a value are dropped, as Windows does. */
                if (ve - vb >= 2 && (*vb == '"' || *vb == '\'') && ve[-1] == *vb)
                {
                    vb++;
                    ve--;
                }
                result = copy_value(buf, size, vb, ve);
                found = 1;
            }
        }
    }
    free(f.text);

    if (listing)
    {
        if (size == 1)
        {
            buf[0] = '\0';
            return 0;
        }
        if (full)
        {
            buf[size - 1] = '\0';
            return size - 2;
        }
        if (used == 0)
        {
            buf[0] = '\0';
            buf[1] = '\0';
            return 0;
        }
        buf[used] = '\0';
        return used;
    }
    if (!found)
    {
        result = copy_value(buf, size, def, def + strlen(def));
    }
    return result;
}

int64_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (section == NULL || key == NULL || value == NULL || path == NULL)
    {
        return 0;
    }
    IniFile f;
    if (!ini_load(path, &f))
    {
        return 0;
    }
    const char *newline = strstr(f.text, "\r\n") || f.len == 0 ? "\r\n" : "\n";

    /* Find where the key line starts and ends, or where a new line goes. */
    const char *p = f.text;
    const char *replaceFrom = NULL, *replaceTo = NULL;  /* existing key line */
    const char *insertAt = NULL;                          /* after the section's last entry */
    int inSection = 0;
    while (*p)
    {
        const char *lineStart = p;
        const char *b, *e, *nb, *ne, *vb, *ve;
        p = next_line(p, &b, &e);
        if (section_line(b, e, &nb, &ne))
        {
            if (inSection)
            {
                break;
            }
            inSection = same_name(nb, ne, section);
            if (inSection)
            {
                insertAt = p;
            }
        }
        else if (inSection)
        {
            const char *tb = b, *te = e;
            trim(&tb, &te);
            if (tb < te)
            {
                insertAt = p;
            }
            if (key_line(b, e, &nb, &ne, &vb, &ve) && same_name(nb, ne, key))
            {
                replaceFrom = lineStart;
                replaceTo = e;
                break;
            }
        }
    }

    size_t cap = f.len + strlen(section) + strlen(key) + strlen(value) + 16;
    char *out = malloc(cap);
    size_t n = 0;
    if (replaceFrom)
    {
        n += (size_t)sprintf(out, "%.*s%s=%s", (int)(replaceFrom - f.text), f.text, key, value);
        memcpy(out + n, replaceTo, strlen(replaceTo) + 1);
        n += strlen(replaceTo);
    }
    else if (insertAt)
    {
        /* The section's last entry may lack a line break when it ends the file. */
        int needBreak = insertAt > f.text && insertAt[-1] != '\n';
        n += (size_t)sprintf(out, "%.*s%s%s=%s%s", (int)(insertAt - f.text), f.text,
                             needBreak ? newline : "", key, value, newline);
        memcpy(out + n, insertAt, strlen(insertAt) + 1);
        n += strlen(insertAt);
    }
    else
    {
        int needBreak = f.len > 0 && f.text[f.len - 1] != '\n';
        n += (size_t)sprintf(out, "%s%s[%s]%s%s=%s%s", f.text, needBreak ? newline : "",
                             section, newline, key, value, newline);
    }
    free(f.text);

    char *bytes = out;
    size_t byteLen = n;
    if (f.gbk)
    {
        bytes = convert("GB18030", "UTF-8", out, n, &byteLen);
        if (bytes == NULL)
        {
            free(out);
            return 0;
        }
    }
    FILE *fp = open_path(path, "wb");
    int ok = fp != NULL;
    if (ok)
    {
        if (f.bom)
        {
            fwrite("\xEF\xBB\xBF", 1, 3, fp);
        }
        ok = fwrite(bytes, 1, byteLen, fp) == byteLen;
        ok = fclose(fp) == 0 && ok;
    }
    if (bytes != out)
    {
        free(bytes);
    }
    free(out);
    return ok ? 1 : 0;
}

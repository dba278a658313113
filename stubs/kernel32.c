/*
 * Stand-in for kernel32's INI profile functions (GetPrivateProfileString and
 * GetPrivateProfileSectionNames), which Mono on Linux lacks. Built as libkernel32.so,
 * where Mono looks for DllImport("kernel32"). It reads the named INI file for real.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Copies src into dst of size chars, cut to fit with its NUL; returns the length copied. */
static int copy_out(char *dst, int size, const char *src)
{
    int n = (int)strlen(src);
    if (size <= 0)
        return 0;
    if (n > size - 1)
        n = size - 1;
    memcpy(dst, src, n);
    dst[n] = '\0';
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char line[4096];
    int in_section = 0;
    FILE *f = fopen(path, "r");

    if (f != NULL) {
        while (fgets(line, sizeof line, f) != NULL) {
            char *s = trim(line), *eq;
            if (*s == '[') {
                char *close = strchr(s, ']');
                if (close != NULL)
                    *close = '\0';
                in_section = strcasecmp(trim(s + 1), section) == 0;
            } else if (in_section && *s != ';' && (eq = strchr(s, '=')) != NULL) {
                *eq = '\0';
                if (strcasecmp(trim(s), key) == 0) {
                    fclose(f);
                    return copy_out(ret, size, trim(eq + 1));
                }
            }
        }
        fclose(f);
    }
    return copy_out(ret, size, def != NULL ? def : "");
}

int GetPrivateProfileSectionNames(char *ret, int size, const char *path)
{
    char line[4096];
    int used = 0;
    FILE *f = fopen(path, "r");

    if (size >= 2)
        ret[0] = ret[1] = '\0';
    if (f == NULL)
        return 0;
    while (fgets(line, sizeof line, f) != NULL) {
        char *s = trim(line), *close;
        int n;
        if (*s != '[' || (close = strchr(s, ']')) == NULL)
            continue;
        *close = '\0';
        s = trim(s + 1);
        n = (int)strlen(s);
        /* Each name keeps its NUL, and one byte stays free for the final NUL. */
        if (used + n + 2 > size)
            break;
        memcpy(ret + used, s, n + 1);
        used += n + 1;
        ret[used] = '\0';
    }
    fclose(f);
    return used;
}

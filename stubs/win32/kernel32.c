/*
 * Stand-in for Windows' kernel32 (a host these machines lack): GetPrivateProfileString only, the one
 * function the launcher imports from it. Mono loads this as libkernel32.so for DllImport "kernel32"
 * and, with CharSet.Auto, passes the strings as UTF-8 to the plain entry name.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

/* Trims white space at both ends of s in place and returns its first non-space character. */
static char *trim(char *s)
{
    char *end = s + strlen(s);

    while (isspace((unsigned char)*s))
        s++;
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Copies src into buffer, cut to size - 1 characters, and returns the number copied. */
static int copy_out(char *buffer, int size, const char *src)
{
    int n = (int)strlen(src);

    if (size <= 0)
        return 0;
    if (n > size - 1)
        n = size - 1;
    memcpy(buffer, src, n);
    buffer[n] = '\0';
    return n;
}

/*
 * Reads key=value from [section] of the INI file. Section and key names match case-insensitively,
 * with the spaces around names and values trimmed. The default text is copied when the file, the
 * section or the key is missing.
 */
int GetPrivateProfileString(const char *section, const char *key, const char *defaultText,
                            char *buffer, int size, const char *filePath)
{
    char line[4096];
    int inSection = 0;
    FILE *file = filePath ? fopen(filePath, "r") : NULL;

    if (file != NULL && section != NULL && key != NULL) {
        while (fgets(line, sizeof line, file) != NULL) {
            char *text = trim(line);
            char *equals;

            if (*text == '[') {
                char *close = strchr(text, ']');

                if (close != NULL)
                    *close = '\0';
                inSection = strcasecmp(trim(text + 1), section) == 0;
                continue;
            }
            equals = strchr(text, '=');
            if (!inSection || equals == NULL)
                continue;
            *equals = '\0';
            if (strcasecmp(trim(text), key) == 0) {
                fclose(file);
                return copy_out(buffer, size, trim(equals + 1));
            }
        }
    }
    if (file != NULL)
        fclose(file);
    return copy_out(buffer, size, defaultText ? defaultText : "");
}

/* Stand-in for the two Windows kernel32 functions the project calls through DllImport
 * (GetPrivateProfileString in the model, QueryPerformanceCounter in the application), for
 * non-Windows systems. Built by ElveRo.PG5.Stubs.csproj as Kernel32.dll.so and libKERNEL32.so.
 * Strings arrive as UTF-8 char* (default Ansi marshalling); the returned value is written into the
 * caller's char buffer. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <time.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
    {
        s++;
    }
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
    {
        *--end = '\0';
    }
    return s;
}

static int copy_out(const char *value, char *ret, int size)
{
    int n;
    if (ret == NULL || size <= 0)
    {
        return 0;
    }
    n = (int)strlen(value);
    if (n > size - 1)
    {
        n = size - 1;
    }
    memcpy(ret, value, (size_t)n);
    ret[n] = '\0';
    return n;
}

/* Looks up key in [section] of an INI file (names compared without case). Returns the number of
 * characters copied (at most size-1); the default value when the file, section or key is absent. */
int GetPrivateProfileString(const char *section, const char *key, const char *defValue,
                            char *retValue, int size, const char *filePath)
{
    char line[4096];
    int inSection = 0;
    FILE *file;
    const char *def = defValue != NULL ? defValue : "";
    if (section == NULL || key == NULL || filePath == NULL || (file = fopen(filePath, "r")) == NULL)
    {
        return copy_out(def, retValue, size);
    }
    while (fgets(line, sizeof line, file) != NULL)
    {
        char *text = trim(line);
        char *sep;
        if (strncmp(text, "\xEF\xBB\xBF", 3) == 0)
        {
            text += 3;
        }
        if (*text == '[')
        {
            char *close = strchr(text, ']');
            if (close != NULL)
            {
                *close = '\0';
                inSection = strcasecmp(trim(text + 1), section) == 0;
            }
            continue;
        }
        if (!inSection || *text == ';' || (sep = strchr(text, '=')) == NULL)
        {
            continue;
        }
        *sep = '\0';
        if (strcasecmp(trim(text), key) == 0)
        {
            char *value = trim(sep + 1);
            size_t len = strlen(value);
            if (len >= 2 && (value[0] == '"' || value[0] == '\'') && value[len - 1] == value[0])
            {
                value[len - 1] = '\0';
                value++;
            }
            fclose(file);
            return copy_out(value, retValue, size);
        }
    }
    fclose(file);
    return copy_out(def, retValue, size);
}

/* Monotonic counter in nanoseconds; returns nonzero (TRUE). */
int QueryPerformanceCounter(long long *count)
{
    struct timespec now;
    if (count == NULL || clock_gettime(CLOCK_MONOTONIC, &now) != 0)
    {
        return 0;
    }
    *count = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

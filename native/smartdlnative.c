/*
 * smartdlnative: the desktop native plugin that DefaultBridge (src/DeviceInfo/Native/DefaultBridge.cs)
 * calls through DllImport. Device strings come from the process locale and uname; free space
 * from statvfs. Every returned string lives in a per-thread buffer that stays valid after the call.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/statvfs.h>
#include <sys/utsname.h>

#define TEXT_SIZE 256
#define PATH_SIZE 4096

/* "en_US.UTF-8" or "en_US@euro" gives "en_US"; unset, "C" or "POSIX" gives "en_US". */
static void read_locale(char *locale)
{
    const char *value = getenv("LC_ALL");
    if (value == NULL || *value == '\0')
    {
        value = getenv("LANG");
    }

    if (value == NULL || *value == '\0' || strcmp(value, "C") == 0 || strncmp(value, "C.", 2) == 0 ||
        strcmp(value, "POSIX") == 0)
    {
        value = "en_US";
    }

    snprintf(locale, TEXT_SIZE, "%s", value);
    locale[strcspn(locale, ".@")] = '\0';
}

const char *GetLocale(void)
{
    static __thread char locale[TEXT_SIZE];
    read_locale(locale);
    return locale;
}

const char *GetLanguage(void)
{
    static __thread char language[TEXT_SIZE];
    read_locale(language);
    language[strcspn(language, "_")] = '\0';
    return language;
}

/* The part after '_', or "" when the locale names no country. */
const char *GetCountryCode(void)
{
    static __thread char country[TEXT_SIZE];
    char locale[TEXT_SIZE];
    read_locale(locale);
    const char *underscore = strchr(locale, '_');
    snprintf(country, TEXT_SIZE, "%s", underscore != NULL ? underscore + 1 : "");
    return country;
}

/* For example "Linux 6.1.0-18-amd64". */
const char *GetOsVersion(void)
{
    static __thread char version[TEXT_SIZE];
    struct utsname name;
    if (uname(&name) != 0)
    {
        snprintf(version, TEXT_SIZE, "%s", "Unknown");
        return version;
    }

    snprintf(version, TEXT_SIZE, "%s %s", name.sysname, name.release);
    return version;
}

/* The managed side hands the path over as UTF-16; the file system takes UTF-8. */
static void utf16_to_utf8(const uint16_t *source, char *target, size_t size)
{
    size_t length = 0;
    while (*source != 0)
    {
        uint32_t code = *source++;
        if (code >= 0xD800 && code <= 0xDBFF && *source >= 0xDC00 && *source <= 0xDFFF)
        {
            code = 0x10000 + ((code - 0xD800) << 10) + (*source++ - 0xDC00);
        }

        char bytes[4];
        size_t count;
        if (code < 0x80)
        {
            bytes[0] = (char)code;
            count = 1;
        }
        else if (code < 0x800)
        {
            bytes[0] = (char)(0xC0 | (code >> 6));
            bytes[1] = (char)(0x80 | (code & 0x3F));
            count = 2;
        }
        else if (code < 0x10000)
        {
            bytes[0] = (char)(0xE0 | (code >> 12));
            bytes[1] = (char)(0x80 | ((code >> 6) & 0x3F));
            bytes[2] = (char)(0x80 | (code & 0x3F));
            count = 3;
        }
        else
        {
            bytes[0] = (char)(0xF0 | (code >> 18));
            bytes[1] = (char)(0x80 | ((code >> 12) & 0x3F));
            bytes[2] = (char)(0x80 | ((code >> 6) & 0x3F));
            bytes[3] = (char)(0x80 | (code & 0x3F));
            count = 4;
        }

        if (length + count >= size)
        {
            break;
        }

        memcpy(target + length, bytes, count);
        length += count;
    }

    target[length] = '\0';
}

/*
 * Bytes available to the user on the file system that holds path. Returns NULL on success, or a
 * message that tells why the query failed.
 */
const char *GetAvailableFreeSpace(const uint16_t *path, long long *availableFreeSpace)
{
    static __thread char message[PATH_SIZE + TEXT_SIZE];
    char utf8Path[PATH_SIZE];
    struct statvfs stats;

    *availableFreeSpace = 0;
    utf16_to_utf8(path, utf8Path, sizeof utf8Path);
    if (statvfs(utf8Path, &stats) != 0)
    {
        snprintf(message, sizeof message, "statvfs(%s): %s", utf8Path, strerror(errno));
        return message;
    }

    *availableFreeSpace = (long long)stats.f_bavail * (long long)stats.f_frsize;
    return NULL;
}

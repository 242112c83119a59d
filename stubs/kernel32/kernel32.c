/*
 * Stand-in for the two private-profile (INI file) calls of Windows' kernel32 that
 * DALSARA.Deployment's IniFile imports: GetPrivateProfileString and WritePrivateProfileString.
 * Built with gcc into libkernel32.so next to the assemblies, so that Mono resolves
 * [DllImport("kernel32")] to it off Windows. On Windows the real kernel32 is used.
 *
 * Section and key names match without regard to case; values are the text after the first '='
 * with surrounding blanks trimmed; lines starting with ';' are comments. A write keeps every
 * other line of the file as it was.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct {
    char *text;  /* the line without its ending */
    char *eol;   /* "\n", "\r\n" or "" for a last line without an ending */
} Line;

typedef struct {
    Line *lines;
    int count;
    int capacity;
    char *data;
} IniText;

static void add_line(IniText *ini, int at, char *text, char *eol)
{
    if (ini->count == ini->capacity) {
        ini->capacity = ini->capacity ? ini->capacity * 2 : 64;
        ini->lines = realloc(ini->lines, ini->capacity * sizeof(Line));
    }
    memmove(&ini->lines[at + 1], &ini->lines[at], (ini->count - at) * sizeof(Line));
    ini->lines[at].text = text;
    ini->lines[at].eol = eol;
    ini->count++;
}

static void remove_lines(IniText *ini, int from, int to)
{
    memmove(&ini->lines[from], &ini->lines[to], (ini->count - to) * sizeof(Line));
    ini->count -= to - from;
}

/* Reads the file into lines; returns 0 when it cannot be opened. */
static int load(IniText *ini, const char *path)
{
    memset(ini, 0, sizeof(*ini));
    FILE *f = fopen(path, "rb");
    if (!f)
        return 0;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    ini->data = malloc(size + 1);
    size = (long)fread(ini->data, 1, size, f);
    fclose(f);
    ini->data[size] = '\0';
    char *p = ini->data;
    while (*p) {
        char *end = strchr(p, '\n');
        if (!end) {
            add_line(ini, ini->count, p, "");
            break;
        }
        int crlf = end > p && end[-1] == '\r';
        (crlf ? end - 1 : end)[0] = '\0';
        add_line(ini, ini->count, p, crlf ? "\r\n" : "\n");
        p = end + 1;
    }
    return 1;
}

static void release(IniText *ini)
{
    free(ini->lines);
    free(ini->data);
}

/* Copies the text between start and end (exclusive) with blanks trimmed into a new string. */
static char *trimmed(const char *start, const char *end)
{
    while (start < end && isspace((unsigned char)*start))
        start++;
    while (end > start && isspace((unsigned char)end[-1]))
        end--;
    char *result = malloc(end - start + 1);
    memcpy(result, start, end - start);
    result[end - start] = '\0';
    return result;
}

/* The section name of a "[name]" line, or NULL for any other line. */
static char *section_name(const char *line)
{
    while (isspace((unsigned char)*line))
        line++;
    if (*line != '[')
        return NULL;
    const char *close = strchr(line, ']');
    if (!close)
        return NULL;
    return trimmed(line + 1, close);
}

/* The key name of a "key=value" line, or NULL for a comment, header or line without '='. */
static char *key_name(const char *line)
{
    const char *start = line;
    while (isspace((unsigned char)*start))
        start++;
    const char *equals = strchr(start, '=');
    if (*start == ';' || *start == '[' || !equals)
        return NULL;
    return trimmed(start, equals);
}

static int names_match(char *name, const char *wanted)
{
    int match = name && strcasecmp(name, wanted) == 0;
    free(name);
    return match;
}

/* Index of the header of the named section, or -1. */
static int find_section(IniText *ini, const char *section)
{
    for (int i = 0; i < ini->count; i++)
        if (names_match(section_name(ini->lines[i].text), section))
            return i;
    return -1;
}

/* Index of the line after the last line of the section whose header is at index header. */
static int section_end(IniText *ini, int header)
{
    int i = header + 1;
    while (i < ini->count) {
        char *name = section_name(ini->lines[i].text);
        free(name);
        if (name)
            break;
        i++;
    }
    return i;
}

/* Index of the key's line within the section whose header is at index header, or -1. */
static int find_key(IniText *ini, int header, const char *key)
{
    int end = section_end(ini, header);
    for (int i = header + 1; i < end; i++)
        if (names_match(key_name(ini->lines[i].text), key))
            return i;
    return -1;
}

/* Appends name and its '\0' to a '\0'-separated list; returns 0 once the buffer is full. */
static int append_name(char *buffer, int size, int *used, const char *name)
{
    int length = (int)strlen(name);
    if (*used + length + 2 > size) {
        int room = size - 2 - *used;
        if (room > 0) {
            memcpy(buffer + *used, name, room);
            *used += room;
        }
        return 0;
    }
    memcpy(buffer + *used, name, length + 1);
    *used += length + 1;
    return 1;
}

static int copy_value(const char *value, char *buffer, int size)
{
    int length = (int)strlen(value);
    if (length > size - 1)
        length = size - 1;
    memcpy(buffer, value, length);
    buffer[length] = '\0';
    return length;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                            char *buffer, int size, const char *path)
{
    if (!buffer || size <= 0)
        return 0;
    IniText ini;
    int loaded = load(&ini, path);
    int used = 0;

    if (!section || !key) {
        if (size < 2) {
            buffer[0] = '\0';
            release(&ini);
            return 0;
        }
        int header = section ? find_section(&ini, section) : -1;
        int from = section ? header + 1 : 0;
        int to = section ? (header < 0 ? 0 : section_end(&ini, header)) : ini.count;
        for (int i = from; i < to; i++) {
            char *name = section ? key_name(ini.lines[i].text) : section_name(ini.lines[i].text);
            int fits = !name || append_name(buffer, size, &used, name);
            free(name);
            if (!fits)
                break;
        }
        buffer[used] = '\0';
        buffer[used + 1] = '\0';
        release(&ini);
        return used;
    }

    const char *value = defaultValue ? defaultValue : "";
    char *found = NULL;
    int header = loaded ? find_section(&ini, section) : -1;
    int line = header < 0 ? -1 : find_key(&ini, header, key);
    if (line >= 0) {
        const char *text = ini.lines[line].text;
        found = trimmed(strchr(text, '=') + 1, text + strlen(text));
        value = found;
    }
    used = copy_value(value, buffer, size);
    free(found);
    release(&ini);
    return used;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (!section)
        return 0;
    IniText ini;
    load(&ini, path);
    char *eol = ini.count > 0 && ini.lines[0].eol[0] ? ini.lines[0].eol : "\r\n";
    char *newText[2] = { NULL, NULL };

    int header = find_section(&ini, section);
    int line = header >= 0 && key ? find_key(&ini, header, key) : -1;
    if (!key || !value) {
        if (!key ? header < 0 : line < 0) {
            release(&ini);
            return 1;
        }
        remove_lines(&ini, !key ? header : line, !key ? section_end(&ini, header) : line + 1);
    } else {
        newText[1] = malloc(strlen(key) + strlen(value) + 2);
        sprintf(newText[1], "%s=%s", key, value);
        if (line >= 0) {
            ini.lines[line].text = newText[1];
        } else {
            int at = ini.count;
            if (header >= 0) {
                /* after the section's last non-blank line */
                at = section_end(&ini, header);
                while (at > header + 1 && ini.lines[at - 1].text[strspn(ini.lines[at - 1].text, " \t")] == '\0')
                    at--;
            }
            if (at > 0 && ini.lines[at - 1].eol[0] == '\0')
                ini.lines[at - 1].eol = eol;
            if (header < 0) {
                newText[0] = malloc(strlen(section) + 3);
                sprintf(newText[0], "[%s]", section);
                add_line(&ini, at++, newText[0], eol);
            }
            add_line(&ini, at, newText[1], eol);
        }
    }

    long result = 0;
    FILE *f = fopen(path, "wb");
    if (f) {
        for (int i = 0; i < ini.count; i++)
            fprintf(f, "%s%s", ini.lines[i].text, ini.lines[i].eol);
        result = fclose(f) == 0;
    }
    free(newText[0]);
    free(newText[1]);
    release(&ini);
    return result;
}

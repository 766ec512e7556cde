/*
 * Stand-in for the signature pad maker's native driver library (sopadd2c), which can't be had
 * here: a plain replacement with the six functions that SopadDLL declares, so that the program
 * runs without a pad. The connected pad is the text file named by the environment variable
 * SOPAD_PAD, holding its pen input: each line "x y" is a pen position in pad pixels, a blank
 * line lifts the pen. No variable, or a file that can't be opened: no pad is connected.
 * Build: gcc -shared -fPIC -o libsopadd2c.so sopadd2c.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/stat.h>

#define PAD_WIDTH 800
#define PAD_HEIGHT 300
#define ROW_BYTES (PAD_WIDTH * 3)
#define HEADER_BYTES 54
#define ALLOW_PEN_DRAW 48
#define LONG_KEYS 64

static int longValues[LONG_KEYS];
static unsigned char *bitmap;
static int bitmapBytes;
static int capturing;
static int drawn;

/* Writes the connected pad's identifier (from its file's path) into id; 0 when there is no pad. */
static int pad_identifier(char *id, unsigned int *hash)
{
    const char *path = getenv("SOPAD_PAD");
    FILE *f = path ? fopen(path, "r") : NULL;
    unsigned int h = 2166136261u;
    const char *p;

    if (!f)
        return 0;
    fclose(f);
    for (p = path; *p; p++)
        h = (h ^ (unsigned char)*p) * 16777619u;
    sprintf(id, "PAD%08X", h);
    if (hash)
        *hash = h;
    return 1;
}

/* The settings, a zero-terminated string, name the connected pad. */
static int names_connected_pad(const char *settings)
{
    char id[24];
    return settings && pad_identifier(id, NULL) && strcmp(settings, id) == 0;
}

/* Stores the settings as HKEY_CURRENT_USER\SOFTWARE\StepOver\Driver PadSettings, in Mono's registry files. */
static void save_to_registry(const char *id)
{
    static const char *folders[] = { "/.mono", "/registry", "/CurrentUser", "/software", "/stepover", "/driver" };
    const char *home = getenv("HOME");
    char path[4096];
    size_t i;
    FILE *f;

    if (!home || strlen(home) > sizeof path - 100)
        return;
    strcpy(path, home);
    for (i = 0; i < sizeof folders / sizeof folders[0]; i++)
    {
        strcat(path, folders[i]);
        mkdir(path, 0755);
    }
    strcat(path, "/values.xml");
    f = fopen(path, "w");
    if (!f)
        return;
    fprintf(f, "<values><value name=\"PadSettings\" type=\"string\">%s</value></values>\n", id);
    fclose(f);
}

static void put_le(unsigned char *at, unsigned int value, int bytes)
{
    int i;
    for (i = 0; i < bytes; i++)
        at[i] = (unsigned char)(value >> (8 * i));
}

/* A black dot 3 pixels wide; what falls outside the surface is clipped. */
static void dot(int x, int y)
{
    int dx, dy;
    for (dy = -1; dy <= 1; dy++)
        for (dx = -1; dx <= 1; dx++)
            if (x + dx >= 0 && x + dx < PAD_WIDTH && y + dy >= 0 && y + dy < PAD_HEIGHT)
            {
                /* rows are stored bottom-up */
                memset(bitmap + HEADER_BYTES + (PAD_HEIGHT - 1 - (y + dy)) * ROW_BYTES + (x + dx) * 3, 0, 3);
                drawn = 1;
            }
}

static void line(int x0, int y0, int x1, int y1)
{
    int dx = abs(x1 - x0), sx = x0 < x1 ? 1 : -1;
    int dy = -abs(y1 - y0), sy = y0 < y1 ? 1 : -1;
    int err = dx + dy, e2;

    for (;;)
    {
        dot(x0, y0);
        if (x0 == x1 && y0 == y1)
            break;
        e2 = 2 * err;
        if (e2 >= dy) { err += dy; x0 += sx; }
        if (e2 <= dx) { err += dx; y0 += sy; }
    }
}

/* Draws the pad file's strokes on a white 24-bit BMP; keeps it only when a pen point was drawn. */
static void draw_pen_input(void)
{
    FILE *f = fopen(getenv("SOPAD_PAD"), "r");
    char text[256];
    int x, y, lastX = 0, lastY = 0, penDown = 0;

    if (!f)
        return;
    bitmapBytes = HEADER_BYTES + ROW_BYTES * PAD_HEIGHT;
    bitmap = malloc(bitmapBytes);
    memset(bitmap, 0, HEADER_BYTES);
    memset(bitmap + HEADER_BYTES, 255, bitmapBytes - HEADER_BYTES);
    bitmap[0] = 'B';
    bitmap[1] = 'M';
    put_le(bitmap + 2, bitmapBytes, 4);
    put_le(bitmap + 10, HEADER_BYTES, 4);
    put_le(bitmap + 14, 40, 4);
    put_le(bitmap + 18, PAD_WIDTH, 4);
    put_le(bitmap + 22, PAD_HEIGHT, 4);
    put_le(bitmap + 26, 1, 2);
    put_le(bitmap + 28, 24, 2);
    put_le(bitmap + 34, ROW_BYTES * PAD_HEIGHT, 4);

    drawn = 0;
    while (fgets(text, sizeof text, f))
    {
        if (sscanf(text, "%d %d", &x, &y) != 2)
        {
            penDown = 0;
            continue;
        }
        if (penDown)
            line(lastX, lastY, x, y);
        else
            dot(x, y);
        lastX = x;
        lastY = y;
        penDown = 1;
    }
    fclose(f);

    if (!drawn)
    {
        free(bitmap);
        bitmap = NULL;
        bitmapBytes = 0;
    }
}

int SOPAD_initialize(void)
{
    memset(longValues, 0, sizeof longValues);
    free(bitmap);
    bitmap = NULL;
    bitmapBytes = 0;
    capturing = 0;
    return 0;
}

void SOPAD_SetDriverLong(int key, int value)
{
    if (key >= 0 && key < LONG_KEYS)
        longValues[key] = value;
}

int SOPAD_checkConnectedPad(const char *licence, int search, int showDialog, int saveToRegistry, char *padSettings)
{
    char id[24];

    if (!search)
        return names_connected_pad(padSettings);
    if (!pad_identifier(id, NULL))
    {
        padSettings[0] = '\0';
        return 0;
    }
    strcpy(padSettings, id);
    if (saveToRegistry)
        save_to_registry(id);
    return 1;
}

int SOPAD_startCapture(const char *licence, int flag1, int flag2, int flag3, int flag4, const char *padSettings)
{
    capturing = names_connected_pad(padSettings);
    return capturing;
}

/* padId: the 5-byte PidType; timeStamp: the 6-byte GMTStamType. */
int SOPAD_stopCapture(unsigned char *padId, unsigned char *timeStamp)
{
    char id[24];
    unsigned int hash = 0;
    time_t now = time(NULL);
    struct tm *utc = gmtime(&now);
    int pad = pad_identifier(id, &hash);

    put_le(padId, hash, 4);
    padId[4] = 0;
    timeStamp[0] = (unsigned char)(utc->tm_year - 100);
    timeStamp[1] = (unsigned char)utc->tm_mon;
    timeStamp[2] = (unsigned char)(utc->tm_mday - 1);
    timeStamp[3] = (unsigned char)utc->tm_hour;
    timeStamp[4] = (unsigned char)utc->tm_min;
    timeStamp[5] = (unsigned char)utc->tm_sec;

    free(bitmap);
    bitmap = NULL;
    bitmapBytes = 0;
    if (capturing && pad && longValues[ALLOW_PEN_DRAW] == 1)
        draw_pen_input();
    capturing = 0;
    return 1;
}

/* The last stop's BMP, handed to the caller, who frees it; NULL and a count of 0 when nothing was drawn. */
unsigned char *SOPAD_ReadHighResBitmap(int typeOfPic, int *byteCount)
{
    unsigned char *handed = bitmap;

    *byteCount = bitmapBytes;
    bitmap = NULL;
    bitmapBytes = 0;
    return handed;
}

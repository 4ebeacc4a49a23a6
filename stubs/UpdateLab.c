/* Stand-in for UpdateLab.dll, the native updater. There is no update server here:
   it writes the address it was asked to check and the program's name, says "no update" and returns. */
#include <stdio.h>
#include <stdint.h>

static void put(const uint16_t *s)
{
    for (; *s; s++) {
        unsigned c = *s;
        if (c < 0x80) {
            putchar(c);
        } else if (c < 0x800) {
            putchar(0xC0 | c >> 6);
            putchar(0x80 | (c & 0x3F));
        } else {
            putchar(0xE0 | c >> 12);
            putchar(0x80 | (c >> 6 & 0x3F));
            putchar(0x80 | (c & 0x3F));
        }
    }
}

void CheckUpdateV2W(void *handle, const uint16_t *checkUrl, const uint16_t *basePath, const uint16_t *mainProgramName,
    const uint16_t *restartProgramName, const uint16_t *restartParam, int forcedUpdate, int shutdownProgram, int autoComplete)
{
    put(checkUrl);
    printf(" ");
    put(mainProgramName);
    printf(": no update\n");
    fflush(stdout);
}

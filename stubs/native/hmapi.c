/* hmapi.c - stand-in for the embedded-controller/LED SDK "hmapiIOControl.dll",
 * loaded by Mono (libhmapiIOControl.dll.so) for the C# tools of the
 * Linux/Mono port. The device is always "present"; each EC write is logged
 * as one line to $EC_WRITES_FILE (default ec_writes.txt). */
#include <stdio.h>
#include <stdlib.h>

unsigned int IOCtrl_Initialize(void)
{
    return 0;
}

void IOCtrl_Uninitialize(void)
{
}

unsigned int suio_writeEC(unsigned int dwPageCmd, unsigned int dwIndex,
                          unsigned char uData)
{
    const char *path = getenv("EC_WRITES_FILE");
    FILE *f;

    if (!path || !*path)
        path = "ec_writes.txt";
    f = fopen(path, "a");
    if (f) {
        fprintf(f, "page=0x%02X index=0x%02X value=0x%02X\n",
                dwPageCmd, dwIndex, (unsigned int)uData);
        fclose(f);
    }
    return 0;
}

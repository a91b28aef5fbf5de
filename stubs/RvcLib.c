/* Stand-in for RvcLib.dll, the camera control library: a camera handle per index, and each I2C
 * write appended as "handle addr: bytes" in hex to $RVCLIB_LOG (default rvclib.log). */
#include <stdio.h>
#include <stdlib.h>

int RvcLib_Initialize(int log, int libType) { return 1; }

int RvcLib_UnInitialize(int libType) { return 1; }

int UVC_Open(int index) { return index < 0 ? -1 : index + 1; }

int UVC_Close(int index) { return 0; }

int UVC_I2CGenericWrite(int devInst, unsigned char addr, unsigned int length, const unsigned char *data)
{
    const char *path = getenv("RVCLIB_LOG");
    FILE *f = fopen(path && *path ? path : "rvclib.log", "a");
    if (!f)
        return -1;
    fprintf(f, "%d %02X:", devInst, addr);
    for (unsigned int i = 0; i < length; i++)
        fprintf(f, " %02X", data[i]);
    fprintf(f, "\n");
    fclose(f);
    return (int)length;
}

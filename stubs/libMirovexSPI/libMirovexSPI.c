/*
 * Stand-in for libMirovexSPI.so, the SPI driver library, of which ProgramImage.cs calls only
 * CalcImageCrc: it reads an Intel hex node image and gives the address of its first data record,
 * the number of data bytes and their CRC16 (xmodem, as CoreHelper.CalculateCrc16 computes it).
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

static const uint16_t crcTable[16] = { 0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
                                       0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef };

static uint16_t crcByte(uint16_t crc, uint8_t b)
{
    crc = crcTable[((crc >> 12) ^ (b >> 4)) & 0x0F] ^ (uint16_t)(crc << 4);
    return crcTable[((crc >> 12) ^ b) & 0x0F] ^ (uint16_t)(crc << 4);
}

int CalcImageCrc(const char *imageName, uint32_t *startAddress, uint32_t *progLen, uint16_t *crc)
{
    char line[1024];
    unsigned int length, address, type, b, i;
    int first = 1;
    FILE *f = fopen(imageName, "r");
    if (f == NULL) return 0;
    *startAddress = *progLen = 0;
    *crc = 0;
    while (fgets(line, sizeof line, f) != NULL) {
        if (line[0] != ':' || sscanf(line + 1, "%2x%4x%2x", &length, &address, &type) != 3) {
            fclose(f);
            return 0;
        }
        if (type != 0) continue;
        if (first) { *startAddress = address; first = 0; }
        for (i = 0; i < length; i++) {
            if (sscanf(line + 9 + 2 * i, "%2x", &b) != 1) { fclose(f); return 0; }
            *crc = crcByte(*crc, (uint8_t)b);
        }
        *progLen += length;
    }
    fclose(f);
    return 1;
}

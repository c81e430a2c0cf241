/* Stand-in for the Windows image-checksum call that Commands.Differ imports from imagehlp.dll.
 * MapFileAndCheckSumA sums the file as 16-bit little-endian words, folding each carry back into
 * the low 16 bits, and adds the file length. For a PE image the header's own CheckSum field is
 * left out of the sum and given back as the header sum; for any other file the header sum is 0.
 * Returns 0, or 1 when the file can't be read. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int MapFileAndCheckSumA(const char *fileName, int *headerSum, int *checkSum)
{
    FILE *file = fopen(fileName, "rb");
    unsigned char *data;
    long length, i, checkSumOffset = -1;
    unsigned int sum = 0;

    if (file == NULL)
        return 1;
    fseek(file, 0, SEEK_END);
    length = ftell(file);
    fseek(file, 0, SEEK_SET);
    data = malloc(length + 1);
    if (data == NULL || fread(data, 1, length, file) != (size_t)length)
    {
        free(data);
        fclose(file);
        return 1;
    }
    fclose(file);
    data[length] = 0;

    *headerSum = 0;
    if (length >= 64 && data[0] == 'M' && data[1] == 'Z')
    {
        long pe = data[60] | (data[61] << 8) | (data[62] << 16) | ((long)data[63] << 24);
        if (pe >= 0 && pe + 92 <= length && memcmp(data + pe, "PE\0\0", 4) == 0)
        {
            checkSumOffset = pe + 88;
            memcpy(headerSum, data + checkSumOffset, 4);
        }
    }

    for (i = 0; i < length; i += 2)
    {
        if (checkSumOffset >= 0 && i >= checkSumOffset && i < checkSumOffset + 4)
            continue;
        sum += data[i] | (i + 1 < length ? data[i + 1] << 8 : 0);
        sum = (sum & 0xFFFF) + (sum >> 16);
    }
    *checkSum = (int)((sum & 0xFFFF) + length);
    free(data);
    return 0;
}

/* Stand-in for SgTextBaseEnDe.dll: SgTextToByte decodes Base64 text, up to its first '=' or its end,
   into bytes and sets their count. Characters outside the Base64 alphabet are passed over. */
#include <string.h>

void SgTextToByte(const char *text, unsigned char *bytes, int *size)
{
    static const char alphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    unsigned int bits = 0;
    int pending = 0, count = 0;
    for (; *text && *text != '='; text++)
    {
        const char *at = strchr(alphabet, *text);
        if (!at) continue;
        bits = bits << 6 | (unsigned int)(at - alphabet);
        pending += 6;
        if (pending >= 8)
        {
            pending -= 8;
            bytes[count++] = (unsigned char)(bits >> pending);
        }
    }
    *size = count;
}

/* Stand-in for the MFS100 scanner's native DLL: one attached 316 x 354 scanner whose finger is the
   8-bit binary PGM file named by FINGER_IMAGE, read at each frame and cut or padded (white) to the
   frame. Quality and the ISO/IEC 19794-2 template come from the frame's 40 x 40 blocks that hold
   ridges. Return codes: 0 success, -1 no finger, -2 no ridges to make a template of. */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define WIDTH 316
#define HEIGHT 354
#define BLOCK 40
#define BLOCKS ((WIDTH / BLOCK) * (HEIGHT / BLOCK))

int MFS100GetWidth(void) { return WIDTH; }
int MFS100GetHeight(void) { return HEIGHT; }
int MFS100Init(unsigned char *hash) { return 0; }
int MFS100StartXcan(void) { return 0; }
int MFS100StopXcan(void) { return 0; }

int MFS100GetFrame(unsigned char *frame)
{
    const char *path = getenv("FINGER_IMAGE");
    FILE *file = path ? fopen(path, "rb") : NULL;
    int width, height, max, x, y, v = 0;
    if (!file) return -1;
    if (fscanf(file, "P5 %d %d %d", &width, &height, &max) != 3 || max > 255 || fgetc(file) == EOF)
    {
        fclose(file);
        return -1;
    }
    memset(frame, 255, WIDTH * HEIGHT);
    for (y = 0; y < height && v != EOF; y++)
        for (x = 0; x < width && (v = fgetc(file)) != EOF; x++)
            if (x < WIDTH && y < HEIGHT) frame[y * WIDTH + x] = (unsigned char)v;
    fclose(file);
    return 0;
}

/* Writes, when out is set, one 6-byte minutia for each block that holds ridges (a contrast of 64 or
   more): its darkest pixel, an angle from its intensity gradient, its contrast. Returns their count. */
static int minutiae(const unsigned char *frame, unsigned char *out)
{
    int count = 0, bx, by, x, y;
    for (by = 0; by + BLOCK <= HEIGHT; by += BLOCK)
        for (bx = 0; bx + BLOCK <= WIDTH; bx += BLOCK)
        {
            int min = 256, max = -1, mx = 0, my = 0;
            long gx = 0, gy = 0;
            for (y = by; y < by + BLOCK; y++)
                for (x = bx; x < bx + BLOCK; x++)
                {
                    int v = frame[y * WIDTH + x];
                    if (v < min) { min = v; mx = x; my = y; }
                    if (v > max) max = v;
                    gx += x < bx + BLOCK / 2 ? -v : v;
                    gy += y < by + BLOCK / 2 ? -v : v;
                }
            if (max - min < 64) continue;
            if (out)
            {
                unsigned char *m = out + 6 * count;
                m[0] = 0x40 | mx >> 8; m[1] = mx & 255; m[2] = my >> 8; m[3] = my & 255;
                m[4] = (((int)(atan2(gy, gx) * 180 / M_PI)) + 360) % 360 / 2;
                m[5] = (max - min) * 100 / 255;
            }
            count++;
        }
    return count;
}

int MFS100GetQuality(const unsigned char *frame, int *quality, int *ntfiq, int *nfiq)
{
    *quality = 100 * minutiae(frame, NULL) / BLOCKS;
    *ntfiq = 255 * (100 - *quality) / 100;
    *nfiq = 1 + (100 - *quality) / 25;
    return 0;
}

int MFS100ExtractISOTemplate(const unsigned char *frame, unsigned char *iso, int *size)
{
    static const unsigned char header[24] = { 'F', 'M', 'R', 0, ' ', '2', '0', 0, 0, 0, 0, 0, 0, 0,
        WIDTH >> 8, WIDTH & 255, HEIGHT >> 8, HEIGHT & 255, 0, 197, 0, 197, 1, 0 };
    int count = minutiae(frame, iso + 28), length = 30 + 6 * count;
    if (count == 0) return -2;
    memcpy(iso, header, 24);
    iso[10] = length >> 8;
    iso[11] = length & 255;
    iso[24] = iso[25] = 0;
    iso[26] = 100 * count / BLOCKS;
    iso[27] = count;
    iso[length - 2] = iso[length - 1] = 0;
    *size = length;
    return 0;
}

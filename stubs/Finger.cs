/* Stand-in helper shared by the SecuGen and NITGEN SDK stand-ins: the finger on a scanner's glass, read
   from the binary PGM file named by FINGER_IMAGE, and the ISO/IEC 19794-2 minutiae records built from
   it and read back for matching. */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal static class Finger
{
    const int Block = 40;

    /// <summary>The finger image cut or padded (white) to width x height, or null when there is none.</summary>
    public static byte[] Read(int width, int height)
    {
        string path = Environment.GetEnvironmentVariable("FINGER_IMAGE");
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
        byte[] file = File.ReadAllBytes(path);
        int pos = 0, imageWidth, imageHeight, maxValue;
        if (Token(file, ref pos) != "P5" || !int.TryParse(Token(file, ref pos), out imageWidth)
            || !int.TryParse(Token(file, ref pos), out imageHeight)
            || !int.TryParse(Token(file, ref pos), out maxValue) || maxValue > 255) return null;
        pos++;
        byte[] frame = new byte[width * height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int at = pos + y * imageWidth + x;
                frame[y * width + x] = x < imageWidth && y < imageHeight && at < file.Length ? file[at] : (byte)255;
            }
        return frame;
    }

    static string Token(byte[] file, ref int pos)
    {
        while (pos < file.Length && char.IsWhiteSpace((char)file[pos])) pos++;
        int start = pos;
        while (pos < file.Length && !char.IsWhiteSpace((char)file[pos])) pos++;
        return Encoding.ASCII.GetString(file, start, pos - start);
    }

    /// <summary>
    /// The image's minutiae record: one minutia for each 40 x 40 block that holds ridges (a contrast of
    /// 64 or more), at the block's darkest pixel, its angle from the block's intensity gradient.
    /// </summary>
    public static byte[] IsoTemplate(byte[] image, int width, int height)
    {
        List<byte> minutiae = new List<byte>();
        for (int by = 0; by + Block <= height; by += Block)
            for (int bx = 0; bx + Block <= width; bx += Block)
            {
                int min = 256, max = -1, mx = 0, my = 0;
                long gx = 0, gy = 0;
                for (int y = by; y < by + Block; y++)
                    for (int x = bx; x < bx + Block; x++)
                    {
                        int v = image[y * width + x];
                        if (v < min) { min = v; mx = x; my = y; }
                        if (v > max) max = v;
                        gx += x < bx + Block / 2 ? -v : v;
                        gy += y < by + Block / 2 ? -v : v;
                    }
                if (max - min < 64) continue;
                int angle = ((int)(Math.Atan2(gy, gx) * 180 / Math.PI) + 360) % 360 / 2;
                minutiae.AddRange(new byte[] { (byte)(0x40 | mx >> 8), (byte)mx, (byte)(my >> 8), (byte)my, (byte)angle, (byte)((max - min) * 100 / 255) });
            }
        int count = minutiae.Count / 6, length = 30 + minutiae.Count;
        int quality = 100 * count / ((width / Block) * (height / Block));
        List<byte> record = new List<byte>(Encoding.ASCII.GetBytes("FMR\0 20\0"));
        record.AddRange(new byte[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length, 0, 0,
            (byte)(width >> 8), (byte)width, (byte)(height >> 8), (byte)height, 0, 197, 0, 197, 1, 0, 0, 0, (byte)quality, (byte)count });
        record.AddRange(minutiae);
        record.AddRange(new byte[] { 0, 0 });
        return record.ToArray();
    }

    /// <summary>The x, y and angle of each minutia of the record at offset, or null when there is no record.</summary>
    public static int[][] Minutiae(byte[] buffer, int offset)
    {
        if (buffer == null || offset < 0 || buffer.Length - offset < 30 || Encoding.ASCII.GetString(buffer, offset, 4) != "FMR\0") return null;
        int length = buffer[offset + 8] << 24 | buffer[offset + 9] << 16 | buffer[offset + 10] << 8 | buffer[offset + 11];
        int count = buffer[offset + 27];
        if (length != 30 + 6 * count || length > buffer.Length - offset) return null;
        int[][] minutiae = new int[count][];
        for (int i = 0; i < count; i++)
        {
            int at = offset + 28 + 6 * i;
            minutiae[i] = new int[] { (buffer[at] & 0x3F) << 8 | buffer[at + 1], (buffer[at + 2] & 0x3F) << 8 | buffer[at + 3], buffer[at + 4] };
        }
        return minutiae;
    }

    /// <summary>How many minutiae of a have a partner in b within 4 pixels and 8 angle units.</summary>
    public static int Paired(int[][] a, int[][] b)
    {
        bool[] used = new bool[b.Length];
        int paired = 0;
        foreach (int[] m in a)
            for (int i = 0; i < b.Length; i++)
            {
                int turn = Math.Abs(m[2] - b[i][2]) % 180;
                if (!used[i] && Math.Abs(m[0] - b[i][0]) <= 4 && Math.Abs(m[1] - b[i][1]) <= 4 && Math.Min(turn, 180 - turn) <= 8)
                {
                    used[i] = true;
                    paired++;
                    break;
                }
            }
        return paired;
    }
}

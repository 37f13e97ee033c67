using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

/// <summary>
/// Runs the scanner part's example (the browser's part) with one USB device attached and a finger image
/// made in code, and gives back its three answers: OpenDevice, CaptureFingerPrint, CaptureTemplate.
/// </summary>
static class Scanner
{
    public const string SecuGen = "SecuGen Hamster Pro 20", Mfs100 = "MFS100 Biometric Device", Nitgen = "NITGEN Fingkey Hamster";

    public static string[] Run(string caption, byte[] finger, string enrollId)
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(Path.Combine(folder, "C:\\\\Temp\\\\"));
        // The device ID holds backslashes and a quote, which the WQL literal must carry escaped.
        File.WriteAllText(Path.Combine(folder, "usb.txt"), "USB\\VID_1162&PID_0320\\5&2F'7\t" + caption + "\n");
        string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalroNorExample.exe");
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + example + "\" \"" + enrollId + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = folder
        };
        start.EnvironmentVariables["USB_DEVICES"] = Path.Combine(folder, "usb.txt");
        start.EnvironmentVariables["FINGER_IMAGE"] = Path.Combine(folder, "finger.pgm");
        if (finger != null) File.WriteAllBytes(Path.Combine(folder, "finger.pgm"), finger);
        try
        {
            using (Process process = Process.Start(start))
            {
                string[] lines = process.StandardOutput.ReadToEnd().Split('\n');
                process.WaitForExit();
                return new[] { Answer(lines[0]), Answer(lines[1]), Answer(lines[2]) };
            }
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    static string Answer(string line)
    {
        return line.Substring(line.IndexOf(": ") + 2);
    }

    /// <summary>A 300 x 340 binary PGM of dark and light rings, each half a period wide, around (cx, cy).</summary>
    public static byte[] Rings(int cx, int cy, int period)
    {
        List<byte> file = new List<byte>(Encoding.ASCII.GetBytes("P5\n300 340\n255\n"));
        for (int y = 0; y < 340; y++)
            for (int x = 0; x < 300; x++)
                file.Add((int)(Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)) * 2 / period) % 2 == 0 ? (byte)30 : (byte)220);
        return file.ToArray();
    }
}

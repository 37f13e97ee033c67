/*
 * Drives the CalroNor control against scanners whose finger image and USB device list come from
 * files named by environment variables. Each scanner must open, capture an image of its own size
 * and give an ISO record. A capture with no finger must give that scanner's error, and a failed
 * capture must not leave the earlier template behind. A list with no scanner opens nothing, and a
 * user id that climbs out of the temp folder is refused.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using CalroNor;
using Xunit;

public class CalroNorTests
{
    [Theory]
    [InlineData(Scanner.SecuGen, "Initialization Success", 260, 300)]
    [InlineData(Scanner.Mfs100, "Device Successfully Initialized. . .", 316, 354)]
    [InlineData(Scanner.Nitgen, "Device Open Success!", 248, 292)]
    public void OpensCapturesAndGivesTemplate(string caption, string status, int width, int height)
    {
        // The answers are checked as the open status, a Base64 image and a Base64 template, in
        // that order.
        string[] answers = Scanner.Run(caption, Scanner.Rings(150, 170, 10), "7");

        Assert.Equal(status, answers[0]);
        using (Bitmap image = new Bitmap(new MemoryStream(Convert.FromBase64String(answers[1]))))
        {
            Assert.Equal(width, image.Width);
            Assert.Equal(height, image.Height);
            // Dark at 150,170 and light 7 pixels to its right: the test image's pattern must
            // survive capture and encoding.
            Assert.InRange(image.GetPixel(150, 170).R, 0, 80);
            Assert.InRange(image.GetPixel(157, 170).R, 170, 255);
            // Only the MFS100 row, 316 wide, checks this corner, and it must be almost white.
            if (width > 300) Assert.InRange(image.GetPixel(310, 350).R, 240, 255);
        }
        // ISO/IEC 19794-2 finger minutiae records begin with the ASCII format identifier FMR.
        Assert.StartsWith("FMR", Encoding.ASCII.GetString(Convert.FromBase64String(answers[2])));
    }

    [Theory]
    [InlineData(Scanner.SecuGen, "Capture() Error # 54 :Time out")]
    [InlineData(Scanner.Mfs100, "Get Frame not Successful ret = -1")]
    [InlineData(Scanner.Nitgen, "Problem Occurred")]
    public void CaptureWithoutFingerFails(string caption, string answer)
    {
        Assert.Equal(answer, Scanner.Run(caption, null, "7")[1]);
    }

    [Theory]
    [InlineData(Scanner.SecuGen)]
    [InlineData(Scanner.Mfs100)]
    [InlineData(Scanner.Nitgen)]
    public void FailedCaptureLeavesNoEarlierTemplateAndNextCaptureWorks(string caption)
    {
        // In this process, as a page keeps the control: the stand-ins read these at each call.
        Directory.CreateDirectory("C:\\\\Temp\\\\");
        // One device per line: its DeviceID, a tab, then the caption, which picks the scanner the
        // control sees.
        File.WriteAllText("usb.txt", "USB\\VID_1162&PID_0320\\5&2F7B\t" + caption + "\n");
        Environment.SetEnvironmentVariable("USB_DEVICES", Path.GetFullPath("usb.txt"));
        Environment.SetEnvironmentVariable("FINGER_IMAGE", Path.GetFullPath("finger.pgm"));
        File.WriteAllBytes("finger.pgm", Scanner.Rings(150, 170, 10));
        // One control serves every call, so whatever an earlier call leaves behind is seen by the
        // later ones.
        IAxTest control = new CalroNorCls();
        control.OpenDevice();
        control.CaptureFingerPrint("7");
        string template = control.CaptureTemplate("7");

        // With the finger file gone the next capture fails, and the template asked for after it
        // must differ from the earlier one.
        File.Delete("finger.pgm");
        control.CaptureFingerPrint("7");
        Assert.NotEqual(template, control.CaptureTemplate("7"));

        File.WriteAllBytes("finger.pgm", Scanner.Rings(150, 170, 10));
        // The capture must again return an image, as Base64 JPEG.
        Assert.StartsWith("/9j/", control.CaptureFingerPrint("7"));
        Assert.Equal(template, control.CaptureTemplate("7"));
    }

    [Fact]
    public void NothingOpensWithoutScanner()
    {
        // A hub's caption matches no scanner, so open gives an empty status, capture asks for the
        // device to be opened and the template call fails.
        Assert.Equal(new[] { "", "Please open device", "FingerPrint Capture Failed... " }, Scanner.Run("USB Root Hub", Scanner.Rings(150, 170, 10), "7"));
    }

    [Fact]
    public void UserIdOutsideTempFolderIsRefused()
    {
        // A user id containing "../" must get this text from the template call instead of being
        // used.
        Assert.Equal("Invalid user id", Scanner.Run(Scanner.Mfs100, Scanner.Rings(150, 170, 10), "../7")[2]);
    }
}

/* Stand-in for SecuGen's FDx SDK Pro .NET assembly: one attached scanner, whose finger is read from
   FINGER_IMAGE at each capture; ISO/IEC 19794-2 templates built and matched by Finger. Only the members
   that the page (002) and CalroNorCls (003) call. Error numbers as CalroNorCls.DisplayError lists them. */
using System;

namespace SecuGen.FDxSDKPro.Windows
{
    public enum SGFPMDeviceName { DEV_FDU03 = 4, DEV_AUTO = 255 }

    public enum SGFPMPortAddr { USB_AUTO_DETECT = 255 }

    public enum SGFPMError
    {
        ERROR_NONE = 0,
        ERROR_INVALID_PARAM = 3,
        ERROR_TIME_OUT = 54,
        ERROR_DEVICE_NOT_FOUND = 55,
        ERROR_INVALID_TEMPLATE1 = 103,
        ERROR_INVALID_TEMPLATE2 = 104
    }

    public enum SGFPMSecurityLevel { NORMAL = 5 }

    public enum SGFPMTemplateFormat { ISO19794 }

    public class SGFPMDeviceList
    {
        public SGFPMDeviceName DevName;
        public int DevID;
    }

    public class SGFPMDeviceInfoParam
    {
        public int ImageWidth;
        public int ImageHeight;
    }

    public class SGFingerPrintManager
    {
        const int Width = 260, Height = 300, MaxTemplateSize = 400;
        bool opened;

        public int NumberOfDevice { get; private set; }

        /// <summary>
        /// Ignores the device name and always succeeds, while the SDK's Init loads that device's
        /// driver and can fail.
        /// </summary>
        public int Init(SGFPMDeviceName devName) { return (int)SGFPMError.ERROR_NONE; }

        public int SetTemplateFormat(SGFPMTemplateFormat format) { return (int)SGFPMError.ERROR_NONE; }

        public int GetMaxTemplateSize(ref int size)
        {
            size = MaxTemplateSize;
            return (int)SGFPMError.ERROR_NONE;
        }

        public int EnumerateDevice()
        {
            // Always reports one device, whether or not a scanner is attached, unlike the SDK,
            // which counts the attached ones.
            NumberOfDevice = 1;
            return (int)SGFPMError.ERROR_NONE;
        }

        public int GetEnumDeviceInfo(int index, SGFPMDeviceList info)
        {
            if (index < 0 || index >= NumberOfDevice) return (int)SGFPMError.ERROR_INVALID_PARAM;
            info.DevName = SGFPMDeviceName.DEV_FDU03;
            info.DevID = 0;
            return (int)SGFPMError.ERROR_NONE;
        }

        public int OpenDevice(int devId)
        {
            opened = devId == 0 || devId == (int)SGFPMPortAddr.USB_AUTO_DETECT;
            return (int)(opened ? SGFPMError.ERROR_NONE : SGFPMError.ERROR_DEVICE_NOT_FOUND);
        }

        public int GetDeviceInfo(SGFPMDeviceInfoParam info)
        {
            if (!opened) return (int)SGFPMError.ERROR_DEVICE_NOT_FOUND;
            info.ImageWidth = Width;
            info.ImageHeight = Height;
            return (int)SGFPMError.ERROR_NONE;
        }

        public int GetImage(byte[] buffer)
        {
            if (!opened) return (int)SGFPMError.ERROR_DEVICE_NOT_FOUND;
            if (buffer.Length < Width * Height) return (int)SGFPMError.ERROR_INVALID_PARAM;
            byte[] image = Finger.Read(Width, Height);
            if (image == null) return (int)SGFPMError.ERROR_TIME_OUT;
            image.CopyTo(buffer, 0);
            return (int)SGFPMError.ERROR_NONE;
        }

        /// <summary>Quality is the share, 0 to 100, of the image's blocks that hold ridges.</summary>
        public int GetImageQuality(int width, int height, byte[] image, ref int quality)
        {
            quality = Finger.IsoTemplate(image, width, height)[26];
            return (int)SGFPMError.ERROR_NONE;
        }

        public int CreateTemplate(byte[] image, byte[] template)
        {
            byte[] record = Finger.IsoTemplate(image, Width, Height);
            if (record.Length > template.Length) return (int)SGFPMError.ERROR_INVALID_PARAM;
            record.CopyTo(template, 0);
            return (int)SGFPMError.ERROR_NONE;
        }

        /// <summary>Two records match when at least half (at NORMAL) of the larger one's minutiae pair up.</summary>
        public int MatchIsoTemplate(byte[] template1, int offset1, byte[] template2, int offset2, SGFPMSecurityLevel level, ref bool matched)
        {
            matched = false;
            int[][] minutiae1 = Finger.Minutiae(template1, offset1), minutiae2 = Finger.Minutiae(template2, offset2);
            if (minutiae1 == null) return (int)SGFPMError.ERROR_INVALID_TEMPLATE1;
            if (minutiae2 == null) return (int)SGFPMError.ERROR_INVALID_TEMPLATE2;
            int paired = Finger.Paired(minutiae1, minutiae2);
            matched = paired > 0 && paired * 10 >= (int)level * Math.Max(minutiae1.Length, minutiae2.Length);
            return (int)SGFPMError.ERROR_NONE;
        }
    }
}

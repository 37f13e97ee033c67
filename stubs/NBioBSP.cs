/* Stand-in for NITGEN's NBioBSP .NET SDK: one attached scanner whose finger is read from FINGER_IMAGE
   at each capture, as a 248 x 292 image. Only the members that CalroNorCls (003) calls. */
namespace NITGEN.SDK.NBioBSP
{
    public class NBioAPI
    {
        const int Width = 248, Height = 292;
        bool opened;

        public uint OpenDevice(short deviceId)
        {
            // Only DEVICE_ID.AUTO opens here, while the SDK also opens a scanner by the device ID
            // that enumeration reports.
            opened = deviceId == Type.DEVICE_ID.AUTO;
            return opened ? Error.NONE : Error.DEVICE_NOT_FOUND;
        }

        /// <summary>Fills the audit FIR it is handed with the captured image.</summary>
        public uint Capture(Type.FIR_PURPOSE purpose, out Type.HFIR capturedFIR, int timeout, Type.HFIR auditData, Type.WINDOW_OPTION windowOption)
        {
            // The purpose, timeout and window option are ignored: the image is read once, with no
            // capture window and no wait, whereas the SDK waits up to the timeout for a finger.
            capturedFIR = new Type.HFIR();
            if (!opened) return Error.DEVICE_NOT_FOUND;
            byte[] image = Finger.Read(Width, Height);
            if (image == null) return Error.CAPTURE_TIMEOUT;
            capturedFIR.Image = image;
            if (auditData != null) auditData.Image = image;
            return Error.NONE;
        }

        public class Type
        {
            public class HFIR
            {
                internal byte[] Image;
            }

            public class FIR { }

            public class WINDOW_OPTION
            {
                public WINDOW_OPTION_2 Option2;
            }

            public class WINDOW_OPTION_2 { }

            public enum FIR_PURPOSE { VERIFY = 1 }

            public enum MINCONV_DATA_TYPE { USER, SAGEM_FPI_PK }

            public static class DEVICE_ID
            {
                public const short NONE = 0;
                public const short AUTO = 255;
            }

            public static class TIMEOUT
            {
                public const int DEFAULT = -1;
            }
        }

        public static class Error
        {
            public const uint NONE = 0, INVALID_HANDLE = 1, DEVICE_NOT_FOUND = 2, CAPTURE_TIMEOUT = 3;

            public static string GetErrorDescription(uint code)
            {
                switch (code)
                {
                    case NONE: return "No error";
                    case INVALID_HANDLE: return "Invalid handle";
                    case DEVICE_NOT_FOUND: return "Device not found";
                    case CAPTURE_TIMEOUT: return "Capture timeout";
                    default: return "Unknown error";
                }
            }
        }

        public class Export
        {
            public Export(NBioAPI api) { }

            /// <summary>One finger, one sample: the minutiae record of the captured image.</summary>
            public uint NBioBSPToFDx(Type.HFIR fir, out EXPORT_DATA exportData, Type.MINCONV_DATA_TYPE type)
            {
                // The conversion type is ignored, so USER and SAGEM_FPI_PK both give the same ISO
                // record, where the SDK converts to the format asked for.
                exportData = new EXPORT_DATA();
                if (fir == null || fir.Image == null) return Error.INVALID_HANDLE;
                exportData.FingerNum = exportData.SamplesPerFinger = 1;
                exportData.FingerData = new[] { new FINGER_DATA { Template = new[] { new DATA { Data = Finger.IsoTemplate(fir.Image, Width, Height) } } } };
                return Error.NONE;
            }

            public uint NBioBSPToImage(Type.HFIR auditData, out EXPORT_AUDIT_DATA exportAuditData)
            {
                exportAuditData = new EXPORT_AUDIT_DATA();
                if (auditData == null || auditData.Image == null) return Error.INVALID_HANDLE;
                exportAuditData.ImageWidth = Width;
                exportAuditData.ImageHeight = Height;
                exportAuditData.AuditData = new[] { new AUDIT_DATA { Image = new[] { new DATA { Data = auditData.Image } } } };
                return Error.NONE;
            }

            public class EXPORT_DATA
            {
                public byte FingerNum, SamplesPerFinger;
                public FINGER_DATA[] FingerData;
            }

            public class FINGER_DATA
            {
                public DATA[] Template;
            }

            public class EXPORT_AUDIT_DATA
            {
                public uint ImageWidth, ImageHeight;
                public AUDIT_DATA[] AuditData;
            }

            public class AUDIT_DATA
            {
                public DATA[] Image;
            }

            public class DATA
            {
                public byte[] Data;
            }
        }
    }
}

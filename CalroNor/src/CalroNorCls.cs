/*
 * Drives three kinds of USB fingerprint scanner, SecuGen, MFS100 and NITGEN, through one
 * COM-visible class that offers the same three calls for each. OpenDevice finds attached scanners
 * through WMI and opens each one whose caption matches. It records the vendor in the static
 * device_Id, and later calls branch on that value. CaptureFingerPrint returns the captured image
 * as a Base64 JPEG, and CaptureTemplate returns a Base64 template taken from that same capture, so
 * calls must run in the order open, capture, template. Most scanner state is static and shared by
 * every instance, but the NITGEN handles are instance fields, so NITGEN captures need the instance
 * that opened that device.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Ports;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Management;
using SecuGen.FDxSDKPro.Windows;
using NITGEN.SDK.NBioBSP;
using System.Runtime.InteropServices.ComTypes;
namespace CalroNor
{
    /// <summary>
    /// These attributes register the class with COM under a fixed GUID and ProgId, and AutoDual
    /// exposes its public methods to late-bound callers such as script hosts.
    /// </summary>
    [Guid("0BE4CF2E-BA3A-4e8e-BC38-1E7B03D4FA61")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("CALRONOR OurActiveX")]
    [ComVisible(true)]
    public   class CalroNorCls :  IAxTest
{

        /// <summary>
        /// m_RegMin1 holds the SecuGen template. LoadDevice allocates it at 400 bytes,
        /// CreateTemplate fills it, and CaptureTemplateSecugen encodes all 400 bytes whatever the
        /// template's real length.
        /// </summary>
        [ComVisible(true)]
        static byte[] m_RegMin1 = null;		 // template buffer
        static byte[] m_RegMin2 = null;		 // template buffer
        static byte[] m_VrfMin = null;		 // template buffer
        static byte[] m_StoredTemplate = null; //buffer storing template 1


        static bool m_DeviceOpened = false;	 // false: device is not opened. true: device is opened	
        static bool m_LedOn;		 // true:light is on; false:light is off
        /// <summary>
        /// This SecuGen SDK manager is rebuilt on each LoadDevice call, and every SecuGen method
        /// uses it afterwards.
        /// </summary>
        static SGFingerPrintManager m_FPM = null;
        /// <summary>
        /// The capture size defaults to 260 by 300 in LoadDevice and is replaced by the device's
        /// own size once GetDeviceInfo succeeds. It sizes both the image buffer and the JPEG.
        /// </summary>
        static int m_ImageWidth;
        static int m_ImageHeight;
        static int m_Dpi;
        static SGFPMSecurityLevel m_SecurityLevel;
        /// <summary>
        /// The device list is filled by Enumerate, and OpenDeviceSecugen opens entry 0.
        /// </summary>
        static SGFPMDeviceList[] m_DevList = null;

        /// <summary>
        /// 111864 equals 316 times 354, the size of bitmap b. MFS100 frames are staged here before
        /// they are copied into b.
        /// </summary>
        byte[] rawdata = new byte[111864];
        /// <summary>
        /// When true, an MFS100 frame must pass the quality gate in ImageCallbackMantra before the
        /// scan stops.
        /// </summary>
        bool QualityCheck = true;
        /// <summary>
        /// One 8-bit indexed bitmap is reused for every MFS100 capture of this instance.
        /// </summary>
        Bitmap b = new Bitmap(316,354, PixelFormat.Format8bppIndexed);
        /// <summary>
        /// The vendor selector is "1" for SecuGen, "2" for MFS100 and "3" for NITGEN, and "" until
        /// OpenDevice matches a device. Because it is static, all instances share it.
        /// </summary>
        static string device_Id = "";
        NBioAPI m_NBioAPI;
        NBioAPI.Type.WINDOW_OPTION m_WinOption;
        NBioAPI.Type.HFIR m_hNewFIR;
        NBioAPI.Type.FIR m_biFIR;
        NBioAPI.Export m_Export;
        static short m_OpenedDeviceID = 0;
        /// <summary>
        /// FIRBytes holds the NITGEN template from the last capture, or null when no export
        /// succeeded.
        /// </summary>
        static byte[] FIRBytes = null;
        int gblCount;
        IntPtr ANSITemplate;
        static IntPtr ISOTemplate;
        IntPtr ISOTemplate1;


        /// <summary>
        /// The constructor does nothing, so each SDK is set up only by its open method.
        /// </summary>
        public CalroNorCls()
        {

        }


        /// <summary>
        /// Opens the first enumerated SecuGen device and returns "Initialization Success", "No
        /// Device Found", an SDK error text or an exception message.
        /// </summary>
        public string OpenDeviceSecugen()
        {
            string retValue = "";


            try
            {


                // LoadDevice resets all SecuGen state and enumerates devices, so NumberOfDevice
                // below reflects what is attached at this moment.
                retValue = LoadDevice();

                if (m_FPM.NumberOfDevice == 0)
                {
                    return "No Device Found";
                }

                int devIndx = 0;
                int Result;
                SGFPMDeviceName devName;
                int devID;
                // Because this flag is false, the else branch always runs and picks the device at
                // devIndx 0.
                bool EnumNotSuccessful = false;


                if (EnumNotSuccessful)
                {
                    devName = SGFPMDeviceName.DEV_AUTO;
                    devID = (int)SGFPMPortAddr.USB_AUTO_DETECT;
                }
                else
                {
                    devName = m_DevList[devIndx].DevName;
                    devID = m_DevList[devIndx].DevID;
                }

                // Init must come before OpenDevice. Only OpenDevice's code decides the outcome,
                // because its result replaces Init's.
                Result = m_FPM.Init(devName);
                Result = m_FPM.OpenDevice(devID);
                if (Result == (int)SGFPMError.ERROR_NONE)
                {
                    // This reads the device's real image size into m_ImageWidth and m_ImageHeight
                    // before any capture. Its own status text is replaced by the success message.
                    retValue = GetDeviceInfo();
                    retValue = "Initialization Success";
                }
                else
                {
                    retValue = DisplayError("OpenDevice()", Result);
                }
            }
            catch (Exception ex)
            {
                retValue = ex.Message;
            }


            return retValue;
        }


        //load device
        public string LoadDevice()
        {

            string retValue = "";
            try
            {
                // These settings reset everything from an earlier open before the manager is
                // created and enumeration begins.
                m_SecurityLevel = SGFPMSecurityLevel.NORMAL;
                m_StoredTemplate = null;
                m_ImageWidth = 260;
                m_ImageHeight = 300;
                m_Dpi = 500;
                m_FPM = new SGFingerPrintManager();
                m_LedOn = false;

                // Each template buffer is a fixed 400 bytes. CreateTemplate writes into m_RegMin1,
                // which must exist before CaptureFingerPrintSecuGen clears it.
                m_RegMin1 = new byte[400];
                m_RegMin2 = new byte[400];
                m_VrfMin = new byte[400];

                m_FPM = new SGFingerPrintManager();
                retValue = Enumerate();
            }
            catch (Exception ex)
            {
                retValue = ex.Message;
            }

            return retValue;

        }

        //get device
        public string Enumerate()
        {

            string retValue = "";
            try
            {



                m_FPM.EnumerateDevice();
                m_DevList = new SGFPMDeviceList[m_FPM.NumberOfDevice];
                for (int i = 0; i < m_FPM.NumberOfDevice; i++)
                {
                    m_DevList[i] = new SGFPMDeviceList();

                    m_FPM.GetEnumDeviceInfo(i, m_DevList[i]);


                    retValue = "Success";
                }

            }
            catch (Exception e)
            {
                retValue = e.Message;

            }

            return retValue;
        }

        //get device info
        public string GetDeviceInfo()
        {
            string retValue = "";
            try
            {

                SGFPMDeviceInfoParam pInfo = new SGFPMDeviceInfoParam();
                int Result = m_FPM.GetDeviceInfo(pInfo);
                if (Result == (int)SGFPMError.ERROR_NONE)
                {
                    m_ImageWidth = pInfo.ImageWidth;
                    m_ImageHeight = pInfo.ImageHeight;


                    retValue = "Success";
                }
                else
                {
                    retValue = DisplayError("GetDeviceInfo()", Result);
                }

            }
            catch (Exception ex)
            {

                retValue = ex.Message;
            }

            return retValue;
        }


        /// <summary>
        /// Returns the template that the last SecuGen capture wrote into m_RegMin1, as Base64. The
        /// capture clears the buffer first, so after a failed capture this encodes 400 zero bytes.
        /// It returns "" before any LoadDevice has run.
        /// </summary>
        public string CaptureTemplateSecugen(string EnrollId)
        {
            string ret = "";
            try
            {

                if (m_RegMin1 != null)
                {

                    ret = System.Convert.ToBase64String(m_RegMin1, 0, m_RegMin1.Length);

                }

            }
            catch ( Exception ex)
            {

                ret = "Problem Occurred";
            }
            return ret;

        }

        /// <summary>
        /// Captures one SecuGen image and builds an ISO 19794 template in m_RegMin1. It returns the
        /// image as a Base64 JPEG, or an error text if either step fails.
        /// </summary>
        public string CaptureFingerPrintSecuGen(string EnrollId)
        {

            string base64FingerprintString="";           
            string ret = "";

            try
            {
                int Result;

                // The buffer holds one byte per pixel, so with the default 260 by 300 size it is
                // 78000 bytes.
                byte[] FPImageBuffer = new byte[m_ImageWidth * m_ImageHeight];
                int quality = 0;
                // A failed capture must not leave the last finger's template behind.
                Array.Clear(m_RegMin1, 0, m_RegMin1.Length);
                Result = m_FPM.GetImage(FPImageBuffer);
                m_FPM.GetImageQuality(m_ImageWidth, m_ImageHeight, FPImageBuffer, ref quality);
                if (Result == (int)SGFPMError.ERROR_NONE)
                {
                    base64FingerprintString = DrawImage(FPImageBuffer);
                    // The template format is set on every capture, just before CreateTemplate uses
                    // it.
                    m_FPM.SetTemplateFormat(SGFPMTemplateFormat.ISO19794);
                    Result = m_FPM.CreateTemplate(FPImageBuffer, m_RegMin1);
                    if (Result == (int)SGFPMError.ERROR_NONE)
                    {
                        // On success the caller receives the image, not the template. The template
                        // is read separately through CaptureTemplate.
                        ret = base64FingerprintString;
                    }
                    else
                    {
                        ret = DisplayError("Capture()", Result);
                    }
                }
                else
                {
                    ret = DisplayError("Capture()", Result);
                }
            }
            catch (Exception ex)
            {
                ret = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Turns a row-major 8-bit gray buffer of m_ImageWidth by m_ImageHeight into a Base64 JPEG.
        /// On an exception it returns the exception message in place of Base64.
        /// </summary>
        public string DrawImage(byte[] imgData)
        {
           
            string base64fingerprint = "";
            try
            {
                int gray;

                Bitmap bitmap = new Bitmap(m_ImageWidth, m_ImageHeight);

                for (int j = 0; j < bitmap.Width; j++)
                {
                    for (int i = 0; i < bitmap.Height; i++)
                    {

                        // Row i starts at i times the width. With width 260, the pixel at x 5 and
                        // y 2 is read from index 2*260+5 = 525.
                        gray = imgData[i * m_ImageWidth + j];
                        bitmap.SetPixel(j, i, Color.FromArgb(gray, gray, gray));
                    }
                }


                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Jpeg);
                    var result = stream.ToArray();
                    if (result != null)
                    {

                        base64fingerprint = System.Convert.ToBase64String(result, 0, result.Length);

                    }
                }
                bitmap.Dispose();
            }
            catch (Exception ex)
            {
                base64fingerprint = ex.Message;
            }
            return base64fingerprint;
        }

    
        /// <summary>
        /// Maps a SecuGen error code to text, giving "funcName Error # code :text". For example, 54
        /// from "Capture()" gives "Capture() Error # 54 :Time out". A code with no case leaves the
        /// text empty, so 999 gives "Capture() Error # 999 :".
        /// </summary>
        public string DisplayError(string funcName, int iError)
        {
            string error = "";

            switch (iError)
            {
                case 0:
                    error = "Error none";
                    break;
                case 1:
                    error = "Can not create object";
                    break;
                case 2:
                    error = "Function Failed";
                    break;
                case 3:
                    error = "Invalid Parameter";
                    break;
                case 4:
                    error = "Not used function";
                    break;
                case 5:
                    error = "Can not create object";
                    break;
                case 6:
                    error = "Can not load device driver";
                    break;
                case 7:
                    error = "Can not load sgfpamx.dll";
                    break;
                case 51:
                    error = "Can not load driver kernel file";
                    break;
                case 52:
                    error = "Failed to initialize the device";
                    break;
                case 53:
                    error = "Data transmission is not good";
                    break;
                case 54:
                    error = "Time out";
                    break;
                case 55:
                    error = "Device not found";
                    break;
                case 56:
                    error = "Can not load driver file";
                    break;
                case 57:
                    error = "Wrong Image";
                    break;
                case 58:
                    error = "Lack of USB Bandwith";
                    break;
                case 59:
                    error = "Device is already opened";
                    break;
                case 60:
                    error = "Device serial number error";
                    break;
                case 61:
                    error = "Unsupported device";
                    break;
                case 101:
                    error = "The number of minutiae is too small";
                    break;
                case 102:
                    error = "Template is invalid";
                    break;
                case 103:
                    error = "1st template is invalid";
                    break;
                case 104:
                    error = "2nd template is invalid";
                    break;
                case 105:
                    error = "Minutiae extraction failed";
                    break;
                case 106:
                    error = "Matching failed";
                    break;
            }
            return (funcName + " Error # " + iError + " :" + error);
        }
        
        /// <summary>
        /// Creates a fresh NBioAPI, window options and exporter, and marks no NITGEN device as
        /// open. It returns "" on success or the exception message.
        /// </summary>
        public string Initialize()
        {

            string retValue = "";
            try
            {
                m_NBioAPI = new NBioAPI();
                m_WinOption = new NBioAPI.Type.WINDOW_OPTION();
                m_WinOption.Option2 = new NBioAPI.Type.WINDOW_OPTION_2();

                m_OpenedDeviceID = NBioAPI.Type.DEVICE_ID.NONE;
                
               
                m_Export = new NBioAPI.Export(m_NBioAPI);

            
                m_hNewFIR = null;

                
            }            
            catch (Exception ex)
            {
                retValue = ex.Message;
            }

        

            return retValue;
        }



        /// <summary>
        /// Builds a NITGEN error text. For example, the prefix "Device Open Failed! - " is followed
        /// by the SDK's description and then the code in square brackets.
        /// </summary>
        public string DisplayErrorMsg(String msg, uint ret)
        {
            return (msg + NBioAPI.Error.GetErrorDescription(ret) + " [" + ret.ToString() + "]");
        }


        /// <summary>
        /// Re-creates the NITGEN objects through Initialize and opens the device the SDK detects
        /// automatically. It returns a success text or the failure text.
        /// </summary>
        public string openNitgen()
        {
            string retValue = "";
            uint ret = 0;
            try
            {
                retValue=Initialize();
                short deviceID = NBioAPI.Type.DEVICE_ID.AUTO;
                ret = m_NBioAPI.OpenDevice(deviceID);

                if (ret == NBioAPI.Error.NONE)
                {
                    // The opened ID is recorded only on success, so after a failure it stays NONE,
                    // as Initialize set it.
                    m_OpenedDeviceID = deviceID;

                    retValue = "Device Open Success!";
                }
                else
                {
                    retValue = DisplayErrorMsg("Device Open Failed! - ", ret);
                }
            }
            catch (Exception ex)
            {
                retValue = "Device Open Failed! - " + ex.Message;
            }

            return retValue;
        }

        /// <summary>
        /// Captures one NITGEN finger and stores its exported template in FIRBytes. It returns the
        /// captured image as a Base64 JPEG, or "Problem Occurred" when the image cannot be
        /// exported. With no try block here, exceptions pass to the caller.
        /// </summary>
        public string CaptureFingerPrintNitgen(string EnrollId)
        {
            string base64fingerprint = "";   
            NBioAPI.Type.HFIR NewFIR = new NBioAPI.Type.HFIR();
            NBioAPI.Type.HFIR AuditData = new NBioAPI.Type.HFIR();
            // Start to capture Fingerprint
            
            NBioAPI.Type.FIR_PURPOSE ePurpose = NBioAPI.Type.FIR_PURPOSE.VERIFY;

            // AuditData receives the raw captured image, which NBioBSPToImage converts further
            // down. A failed capture must not leave the last finger's template behind.
            FIRBytes = null;
            m_NBioAPI.Capture(ePurpose, out NewFIR, NBioAPI.Type.TIMEOUT.DEFAULT, AuditData, m_WinOption);

            // The template is converted into the minutiae format named by this SDK constant before
            // it is stored.
            NBioAPI.Type.MINCONV_DATA_TYPE eMinConvType = NBioAPI.Type.MINCONV_DATA_TYPE.SAGEM_FPI_PK;


            NBioAPI.Export.EXPORT_DATA DataExport;

            uint ret = m_Export.NBioBSPToFDx(NewFIR, out DataExport, eMinConvType);


            if (ret == NBioAPI.Error.NONE)
            {
                // Each pass overwrites FIRBytes, so only the last sample of the last finger is
                // kept. If the capture or the export fails, FIRBytes stays null.
                for (int i = 0; i < DataExport.FingerNum; i++)
                {
                    for (int j = 0; j < DataExport.SamplesPerFinger; j++)
                    {
                        FIRBytes = DataExport.FingerData[i].Template[j].Data;
                    }
                }
            }


            NBioAPI.Export.EXPORT_AUDIT_DATA ImageDataExport;

            uint imageRet = m_Export.NBioBSPToImage(AuditData, out ImageDataExport);

            if (imageRet == NBioAPI.Error.NONE)
            {
                int nWidth = (int)ImageDataExport.ImageWidth;
                int nHeight = (int)ImageDataExport.ImageHeight;
                                
                // The image is 8-bit indexed, one byte per pixel, so the copy below moves exactly
                // width times height bytes.
                Bitmap bmp = new Bitmap(nWidth, nHeight, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

                

                // Create image from audit data
                Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                System.Runtime.InteropServices.Marshal.Copy(ImageDataExport.AuditData[0].Image[0].Data, 0, bmpData.Scan0, nWidth * nHeight);
                bmp.UnlockBits(bmpData);

                // Setup gray color palettes
                ColorPalette cp = bmp.Palette;
                // This replaces the bitmap's default palette so that each index i shows as the
                // gray level i before the JPEG is encoded.
                for (int i = 0; i < 256; i++)
                {
                    cp.Entries[i] = Color.FromArgb(i, i, i);
                }

                bmp.Palette = cp;

                using (MemoryStream stream = new MemoryStream())
                {                    
                    bmp.Save(stream, ImageFormat.Jpeg);
                    var result = stream.ToArray();
                    if (result != null)
                    {

                        base64fingerprint = System.Convert.ToBase64String(result, 0, result.Length);

                    }
                }
                bmp.Dispose();
                  


            }
            else
                base64fingerprint = "Problem Occurred";

            return base64fingerprint;

        }

        /// <summary>
        /// Returns FIRBytes from the last NITGEN capture as Base64, or "" when no template was
        /// stored.
        /// </summary>
        public string CaptureTemplateNitgen(string EnrollId)
        {
            string ret = "";
            try
            {

                if (FIRBytes != null)
                {

                    ret = System.Convert.ToBase64String(FIRBytes, 0, FIRBytes.Length);
                    
                }

            }
            catch (Exception ex)
            {
               
                ret = "Problem Occurred";
            }
            return ret;

        }


        /// <summary>
        /// The MFS100 frame's height, width, unmanaged frame buffer and gray palette are set by
        /// InitializeMantra and shared by all instances.
        /// </summary>
        static int ht = 0, wd = 0;
        static IntPtr FinalFrame;
        static ColorPalette pal;
        /// <summary>
        /// This flag ends the frame loop in ImageCallbackMantra. It is set when a frame passes the
        /// quality gate and cleared when a new scan starts.
        /// </summary>
        static bool StopButtonClick = false;
        /// <summary>
        /// These values track the MFS100 scan state. Open moves Nothing or Closed to Opened.
        /// Capture needs Opened or Stopped and moves through Started and Running to Stopped, or
        /// back to Opened on failure.
        /// </summary>
        private enum ScanStatus
        {
            Started,
            Stopped,
            Running,
            Opened,
            Closed,
            Nothing
        }
        static ScanStatus CurrentStatus = ScanStatus.Nothing;
        private delegate void SetTextCallback(string value, int lblno);

        
        /// <summary>
        /// Reads the MFS100 frame size, replaces FinalFrame with a zeroed buffer of ht times wd
        /// bytes, and builds a 256-level gray palette. Any exception is swallowed.
        /// </summary>
        public void InitializeMantra()
        {
            try
            {
                ht = NativeMethods.MFS100GetHeight();
                wd = NativeMethods.MFS100GetWidth();
                // The old buffer is freed before a new one is allocated, because this runs on
                // every OpenDeviceMantra call.
                Marshal.FreeHGlobal(FinalFrame);
                FinalFrame = Marshal.AllocHGlobal(ht * wd);
                for (int i = 0; i < ht * wd; i++)
                {
                    Marshal.WriteByte(FinalFrame, i, 0);
                }

                // A throwaway 8-bit bitmap supplies a ColorPalette object, since this type can
                // only be obtained from a bitmap.
                Bitmap dummy = new Bitmap(wd, ht, PixelFormat.Format8bppIndexed);
                pal = dummy.Palette;
                dummy.Dispose();
                for (int j = 0; j < pal.Entries.Length; j++)
                {
                    pal.Entries[j] = Color.FromArgb(255, j, j, j);
                }
            }
            catch (Exception ex)
            {                
                
            }
        }

        /// <summary>
        /// Sets up the MFS100 buffers and then initializes the device only if it is not already
        /// open. It returns a status text or the SDK's error text.
        /// </summary>
        public string OpenDeviceMantra()
        {
            InitializeMantra();
            string result = "";

            try
            {
                // Every other state counts as already open, so a second call does not initialize
                // the device again. The frame buffer has still been replaced with a zeroed one
                // above.
                if (CurrentStatus == ScanStatus.Closed || CurrentStatus == ScanStatus.Nothing)
                {
                    // A 7-byte unmanaged buffer is passed to Init and freed straight after the
                    // call.
                    IntPtr CopyHashPtr = Marshal.AllocHGlobal(7);
                    int initRetVal = NativeMethods.MFS100Init(CopyHashPtr);
                    Marshal.FreeHGlobal(CopyHashPtr);
                    if (initRetVal == 0)
                    {
                        CurrentStatus = ScanStatus.Opened;
                        result = "Device Successfully Initialized. . .";
                    }
                    else
                    {
                        result = NativeMethods.PrintErrorMsg(initRetVal);
                    }
                }
                else
                {
                    result = "Device Already Initialized. . .";

                }
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
            }
            return result;

        }


        /// <summary>
        /// Returns the MFS100 template for the last captured frame, or an error text.
        /// </summary>
        public string CaptureTemplateMantra(string UserId)
        {
            string result = "";
            try
            {
                result = saveFingerPrintmantra(UserId);
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;

        }


        /// <summary>
        /// Extracts an ISO template from FinalFrame into a temporary file, reads the file back,
        /// deletes it, and returns the bytes as Base64. On an exception it returns the exception
        /// message.
        /// </summary>
        public string saveFingerPrintmantra( string UserId)
        {
            string base64fingerprint = "";
            try
            {

                // The path is normalized here so that the prefix check below compares two fully
                // resolved paths.
                string baseFolder = Path.GetFullPath("C:\\\\Temp\\\\");
                string imageFilePathISO = Path.GetFullPath(Path.Combine(baseFolder, UserId + ".iso"));
                // This rejects a UserId whose resolved file would lie outside the base folder,
                // such as one starting with "..\\", before any file is written.
                if (!imageFilePathISO.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Invalid user id");
                }
                
                // Extracts the template from the frame held in FinalFrame, so a capture must come
                // first. If extraction fails no file is written, and the extraction's error text is
                // returned.
                ISOTemplateMantra(imageFilePathISO);
                byte[] ISOtemplate = SaveBinaryDataMantra(imageFilePathISO);

                if (ISOtemplate != null)
                {
                    

                    base64fingerprint = System.Convert.ToBase64String(ISOtemplate, 0, ISOtemplate.Length);
                    // The temporary file is deleted only after its bytes have been encoded.
                    if (System.IO.File.Exists(imageFilePathISO))
                    {
                        System.IO.File.Delete(imageFilePathISO);
                    }
                }
            }
            catch (Exception ex)
            {
                base64fingerprint=ex.Message;
            }
            
            return base64fingerprint;

        }

        /// <summary>
        /// Starts an MFS100 scan and then loops in ImageCallbackMantra until a frame is accepted.
        /// It needs OpenDeviceMantra to have run first and returns "Please open device" otherwise.
        /// </summary>
        public string CaptureFingerPrintMantra(string UserId)
        {
            string result = "";

            try
            {
                if (CurrentStatus == ScanStatus.Stopped || CurrentStatus == ScanStatus.Opened)
                {
                    int startRetVal = NativeMethods.MFS100StartXcan();
                    if (startRetVal == 0)
                    {
                        // These resets must happen before the loop starts, or the flag left over
                        // from the last capture would end the loop at once.
                        gblCount = 0;
                        CurrentStatus = ScanStatus.Started;
                        StopButtonClick = false;
                        // A capture that gets no frame must not leave the last finger to extract a
                        // template from.
                        Marshal.Copy(new byte[wd * ht], 0, FinalFrame, wd * ht);
                        result = ImageCallbackMantra(UserId);
                    }
                    else
                    {
                        result = "Problem Occurred";
                    }
                }
                else
                {
                    result = "Please open device";
                }
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns a Base64 JPEG of the accepted MFS100 frame, or the GetFrame failure text.
        /// </summary>
        public string ImageCallbackMantra(string EnrollId )
        {
            string result = "";
            bool isRunning = false;
            BitmapData bitmapData;

            int ret = 0;
            try
            {
                // Repeats frame grabs until one passes the quality gate, which sets
                // StopButtonClick. A failed GetFrame stops the scan and returns at once with its
                // code.
                while (!StopButtonClick)
                {
                    if (!isRunning)
                    {
                        isRunning = true;
                        CurrentStatus = ScanStatus.Running;
                       

                        // The frame is written into the shared FinalFrame, which
                        // saveFingerPrintmantra later extracts the template from.
                        ret = NativeMethods.MFS100GetFrame(FinalFrame);                        
                        if (ret != 0 )
                        {
                            result = "Get Frame not Successful ret = " + ret.ToString();
                            NativeMethods.MFS100StopXcan();
                            CurrentStatus = ScanStatus.Opened;
                            isRunning = false;
                            return result;
                        }
                        int quality = 0, ntfiq = 0, nfiq = 0;
                        if (QualityCheck)
                        {
                            NativeMethods.MFS100GetQuality(FinalFrame, ref quality, ref ntfiq, ref nfiq);
                            // This is the acceptance gate. For example, quality 70, ntfiq 100 and
                            // nfiq 2 pass, while nfiq 3 fails, so the loop grabs another frame.
                            if (quality > 60 && ntfiq < 240 && nfiq <= 2)
                            {
                                StopButtonClick = true;

                                // If stopping fails, the state returns to Opened, so no JPEG is
                                // produced for this frame.
                                int stopRetVal = NativeMethods.MFS100StopXcan();
                                if (stopRetVal == 0)
                                {
                                    CurrentStatus = ScanStatus.Stopped;
                                    result = "Fingerprint Captured Successfully. . .";
                                }
                                else
                                {
                                    CurrentStatus = ScanStatus.Opened;
                                }

                                ISOTemplate = Marshal.AllocHGlobal(1566);

                                int iso_template_sizeRef = 0;
                                int ISOTemplateRet = NativeMethods.MFS100ExtractISOTemplate(FinalFrame, ISOTemplate, ref iso_template_sizeRef);
                            // COPY ISO Template Pointer to BYTE Array
                            if (ISOTemplateRet == 0)
                                {
                                    byte[] arrISOTemplate = new byte[iso_template_sizeRef];
                                    Marshal.Copy(ISOTemplate, arrISOTemplate, 0, iso_template_sizeRef);
                                }
                                else
                                {
                                    result = NativeMethods.PrintErrorMsg(ISOTemplateRet);
                                }
                                Marshal.FreeHGlobal(ISOTemplate);
                            }
                        }
                        // COPY FINAL FRAME POINTER TO "rawdata"
                       
                            Marshal.Copy(FinalFrame, rawdata, 0, wd * ht);

                            bitmapData = b.LockBits(new Rectangle(0, 0, wd, ht), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                            Marshal.Copy(rawdata, 0, bitmapData.Scan0, wd * ht);

                            b.UnlockBits(bitmapData);

                            b.Palette = pal;
                            // SetResolution sets the DPI recorded in the image to 316 by 354, the
                            // same numbers as the bitmap's pixel size.
                            b.SetResolution(316f, 354f);

                        

                        //ENABLE IMAGE 
                        if (CurrentStatus == ScanStatus.Stopped)
                        {
                            // The JPEG is produced only when the stop succeeded. Otherwise result
                            // keeps its earlier text.
                            using (MemoryStream stream = new MemoryStream())
                            {
                                    //save bitmap to stream
                                    b.Save(stream, ImageFormat.Jpeg);
                                    
                                    var jpegBytes = stream.ToArray();
                                    if (jpegBytes != null)
                                    {

                                        result = System.Convert.ToBase64String(jpegBytes, 0, jpegBytes.Length);

                                    }
                            }

                        }
                        // Clearing isRunning lets the next pass grab a new frame while
                        // StopButtonClick is still false.
                        isRunning = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }



        /// <summary>
        /// Writes the extracted template to imageFilePath only when extraction returns 0. Otherwise
        /// it throws with the error text.
        /// </summary>
        private void ISOTemplateMantra(string imageFilePath)
        {
            // This scratch buffer of 1566 bytes is freed on both branches below before the method
            // writes the file or throws.
            ISOTemplate = Marshal.AllocHGlobal(1566);

            int iso_template_sizeRef = 0;
            int ISOTemplateRet = NativeMethods.MFS100ExtractISOTemplate(FinalFrame, ISOTemplate, ref iso_template_sizeRef);

            // COPY ISO Template Pointer to BYTE Array
            if (ISOTemplateRet == 0)
            {
                byte[] arrISOTemplate = new byte[iso_template_sizeRef];


                Marshal.Copy(ISOTemplate, arrISOTemplate, 0, iso_template_sizeRef);
                Marshal.FreeHGlobal(ISOTemplate);
                File.WriteAllBytes(imageFilePath, arrISOTemplate);
            } else
            {
                Marshal.FreeHGlobal(ISOTemplate);
                throw new Exception(NativeMethods.PrintErrorMsg(ISOTemplateRet));
            }
        }

        /// <summary>
        /// Reads the whole file at imageFilePath into a byte array. Any I/O exception is rethrown
        /// to the caller.
        /// </summary>
        public byte[] SaveBinaryDataMantra(string imageFilePath)
        {
            byte[] result = null;

            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(imageFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.BufferedStream(stream)))
                    {

                        // The file length is converted to int, so a file of more than
                        // Int32.MaxValue bytes makes Convert throw.
                        result = reader.ReadBytes(Convert.ToInt32(stream.Length));

                    }
                }
            }
            catch
            {
                throw;
            }

            return result;
        }


        /// <summary>
        /// Enumerates USB devices through WMI and opens the first supported scanner path for each
        /// matching caption. "" comes back when nothing matched, and an exception's message when one
        /// is thrown.
        /// </summary>
        public string OpenDevice()
        {
            string result="";
            try
            {
               
                
                ObjectQuery objOQuery = new ObjectQuery("Select * From Win32_USBControllerDevice");
                ManagementObjectSearcher objMOSearcher = new ManagementObjectSearcher(objOQuery);

                ManagementObjectCollection objMOCollection = objMOSearcher.Get();

                foreach (ManagementObject mgtObj in objMOCollection)
                {
                    // Dependent is a WMI object path. With the quotes removed, the text after the
                    // first "=" is the PnP device ID that the next query uses.
                    string dependent = ((string)mgtObj.GetPropertyValue("Dependent"));
                    const string quote = "\"";

                    dependent = dependent.Replace(quote, "");

                    string[] separator = { "=" };

                    var parts = dependent.Split(separator, StringSplitOptions.None);

                    dependent = parts[1];

                    // Single quotes are escaped so that the ID stays inside the WQL string
                    // literal.
                    ObjectQuery objOQuery2 = new ObjectQuery("Select * From Win32_PnPEntity Where DeviceID = '" + dependent.Replace("'", "\\'") + "'");
                    ManagementObjectSearcher objMOSearcher2 = new ManagementObjectSearcher(objOQuery2);

                    ManagementObjectCollection objMOCollection2 = objMOSearcher2.Get();


                    foreach (ManagementObject mgtObj2 in objMOCollection2)
                    {

                        string caption = ((string)mgtObj2.GetPropertyValue("Caption"));

                        // Captions are checked in order for SecuGen, then MFS100, then NITGEN.
                        // Each match opens that device and overwrites device_Id and result, so the
                        // last matching device listed decides both.
                        if (caption.Contains("SecuGen"))
                        {
                            device_Id = "1";
                            result = OpenDeviceSecugen();
                        }
                        else if (caption.Contains("MFS100"))
                        {
                            device_Id = "2";
                            result = OpenDeviceMantra();
                        }
                        else if (caption.Contains("NITGEN"))
                        {
                            device_Id = "3";
                            result = openNitgen();
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                result = ex.Message;
            }



                return result;
        }



        /// <summary>
        /// Routes a capture to the vendor that OpenDevice recorded in device_Id. It returns the
        /// vendor's Base64 JPEG or error text, "Please open device" when no vendor is set, or an
        /// exception message.
        /// </summary>
        public string CaptureFingerPrint(string EnrollId)
        {
            string result = "";
            try
            {
                if (device_Id != "")
                {

                    if (device_Id == "1")
                    {
                        result = CaptureFingerPrintSecuGen(EnrollId);
                    }
                    else if (device_Id == "2")
                    {
                        result = CaptureFingerPrintMantra(EnrollId);
                    }
                    else if (device_Id == "3")
                    {
                        result = CaptureFingerPrintNitgen(EnrollId);

                    }
                    else
                    {
                        result = "Please open device";
                    }

                }
                else
                {
                    result = "Please open device";
                }


            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }


        /// <summary>
        /// Routes a template request to the same vendor. It must follow CaptureFingerPrint, since
        /// each vendor's template comes from its last capture. With no vendor set it returns
        /// "FingerPrint Capture Failed... ".
        /// </summary>
        public string CaptureTemplate(string EnrollId)
        {
            string result = "";
            try
            {

                     

                if (device_Id == "1")
                {
                    result = CaptureTemplateSecugen(EnrollId);
                }
                else if (device_Id == "2")
                {
                    result = CaptureTemplateMantra(EnrollId);
                }
                else if (device_Id == "3")
                {
                    result = CaptureTemplateNitgen(EnrollId);
                }
                else
                {
                    result = "FingerPrint Capture Failed... ";
                }
               

            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }

    }
}

/*
 * Declares the MFS100Dll.dll entry points through P/Invoke and turns the DLL's status codes into
 * text. The DLL is loaded only when one of these methods is first called, so a missing DLL shows
 * up then as a DllNotFoundException, not when the class loads. Frames and templates pass as raw
 * IntPtr, so the caller must supply memory of the needed size.
 */
using System;
using System.Runtime.InteropServices;

namespace CalroNor
{
    /// <summary>
    /// The MFS100 scanner's native DLL. Its calls return 0 on success.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// A bare file name, so the system's usual DLL search order finds it, starting with the
        /// application's folder.
        /// </summary>
        const string Dll = "MFS100Dll.dll";

        [DllImport(Dll)]
        public static extern int MFS100GetHeight();

        [DllImport(Dll)]
        public static extern int MFS100GetWidth();

        [DllImport(Dll)]
        public static extern int MFS100Init(IntPtr hash);

        [DllImport(Dll)]
        public static extern int MFS100StartXcan();

        [DllImport(Dll)]
        public static extern int MFS100GetFrame(IntPtr frame);

        [DllImport(Dll)]
        public static extern int MFS100GetQuality(IntPtr frame, ref int quality, ref int ntfiq, ref int nfiq);

        [DllImport(Dll)]
        public static extern int MFS100StopXcan();

        [DllImport(Dll)]
        public static extern int MFS100ExtractISOTemplate(IntPtr frame, IntPtr isoTemplate, ref int isoTemplateSize);

        /// <summary>
        /// Returns the text rather than printing it; codes other than 0, -1 and -2 fall to the
        /// default, so -5 gives "Unknown error -5".
        /// </summary>
        public static string PrintErrorMsg(int errorCode)
        {
            switch (errorCode)
            {
                case 0:
                    return "Success";
                case -1:
                    return "No finger on the sensor";
                case -2:
                    return "Template extraction failed";
                default:
                    return "Unknown error " + errorCode;
            }
        }
    }
}

using System.Runtime.InteropServices;

namespace CalroNor
{
    /// <summary>
    /// The calls a page's script makes on the ActiveX control.
    /// </summary>
    [Guid("6A3E2F4B-8C1D-4E5A-9B7F-2D0C3A8E1F56")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IAxTest
    {
        string OpenDevice();
        string CaptureFingerPrint(string EnrollId);
        string CaptureTemplate(string EnrollId);
    }
}

/*
 * Defines the result codes, finger and confidence enumerations, and the candidate and
 * template-info records used by the search class, plus native imports for loading modules and
 * allocating memory. The SecuSearch part here holds a module handle, the last error code and a
 * candidate count as instance state. GetLastError only reads the stored code.
 */
using Microsoft.VisualC;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace SecuGen.SecuSearchSDK
{
    /// <summary>
    /// Members without an explicit value continue from the one before, so ERROR_NOT_INIT is 1,
    /// ERROR_SAVE_DB is 102 and ERROR_NO_DATA_FOUND is 107.
    /// </summary>
    public enum SS_Error
    {
        ERROR_NONE,
        ERROR_NOT_INIT,
        ERROR_INVALID_PARAM,
        ERROR_MEM_OVERFLOW = 101,
        ERROR_SAVE_DB,
        ERROR_LOAD_DB,
        ERROR_INVALD_TEMPLATE,
        ERROR_DATA_EXIST,
        ERROR_UNKNOWN_DB,
        ERROR_NO_DATA_FOUND,
        ERROR_OVER_LIMIT = 201,
        ERROR_IDENTIFICATION_FAIL = 202,
        ERROR_LICENSE_LOAD = 501,
        ERROR_LICENSE_KEY,
        ERROR_LICENSE_EXPIRED,
        ERROR_LICENSE_WRITE,
        ERROR_SECUSEARCH_DLL_UNLOADED = 601,
        ERROR_SECUSEARCHAPI_DLL_UNLOADED,
        ERROR_LOAD_SGFPA_DLL = 701,
        ERROR_LOAD_SECUBSPMX_DLL,
        /// <summary>
        /// This block runs from 2001 to 2011, ending at ERROR_LOW_MEM.
        /// </summary>
        ERROR_PLOCK_MEM_INVALID_PARAM = 2001,
        ERROR_PLOCK_MEM_NOT_INIT,
        ERROR_HEAP_CREATE,
        ERROR_HEAP_ALLOC,
        ERROR_HEAP_FREE,
        ERROR_SET_LOCK_PAGE_PRIVILEGE,
        ERROR_ALLOC_PHYS_MEM,
        ERROR_FREE_PHYS_MEM,
        ERROR_MAP_PHYS_MEM,
        ERROR_RESERVE_MEM,
        ERROR_LOW_MEM,
        ERROR_TOO_MANY_FEAT = 2101,
        ERROR_OPEN_FILE,
        ERROR_DATA_NOT_FOUND,
        /// <summary>
        /// This block runs from 3003 to 3009, ending at ERROR_MUST_BE_PROCESSED_DATA.
        /// </summary>
        ERROR_INVALID_TYPE = 3003,
        ERROR_INVALID_FORMAT,
        ERROR_INVALID_DATA_FOUND,
        ERROR_DATA_CONVERSION,
        ERROR_UNKNOWN_VERSION,
        ERROR_ENCRYPTED_DATA_ERROR,
        ERROR_MUST_BE_PROCESSED_DATA
    }

    /// <summary>
    /// UNKNOWN is 0, right-hand fingers are 1 to 5 from thumb to little, and left-hand fingers are
    /// 6 to 10 in the same order.
    /// </summary>
    public enum SS_FingerNumber
    {
        UNKNOWN,
        RIGHT_THUMB, RIGHT_INDEX, RIGHT_MIDDLE, RIGHT_RING, RIGHT_LITTLE,
        LEFT_THUMB, LEFT_INDEX, LEFT_MIDDLE, LEFT_RING, LEFT_LITTLE
    };

    /// <summary>
    /// As a class, instances are passed by reference, unlike the SS_CandList struct with the same
    /// ID, finger and sample fields.
    /// </summary>
    public class SS_IDInfo
    {
        public int ID;
        public byte FingerNumber;
        public byte SampleNumber;

        public SS_IDInfo()
        {
            ID = 0;
            FingerNumber = 0;
            SampleNumber = 0;
        }
    }

    /// <summary>
    /// Values run from 1 to 9, with larger meaning higher confidence, and there is no member for 0.
    /// </summary>
    public enum SS_ConfLevel
    {
        HIGHEST = 9,
        HIGHER = 8,
        HIGH = 7,
        ABOVE_NORMAL = 6,
        NORMAL = 5,
        BELOW_NORMAL = 4,
        LOW = 3,
        LOWER = 2,
        LOWEST = 1
    }

    [MiscellaneousBits(1)]
    public struct SS_CandList
    {
        public int ID;

        public byte FingerNumber;

        public byte SampleNumber;

        /// <summary>
        /// A byte holds every SS_ConfLevel value, since they range from 1 to 9.
        /// </summary>
        public byte ConfidenceLevel;
    };

    [MiscellaneousBits(1)]
    public struct SS_FPInfo
    {
        public byte FingerNumber;

        public byte SampleNumber;
    };

    public class SS_FIRInfo
    {
        public SS_FIRInfo()
        {
            // The array always has 20 entries after construction, independent of FingerCount,
            // which starts at zero.
            FPInfoArray = new SS_FPInfo[20];
            FPInfoArray.Initialize();
        }

        public byte FingerCount;

        public SS_FPInfo[] FPInfoArray;
    }

    public partial class SecuSearch
    {
        IntPtr m_hLib;
        /// <summary>
        /// Starts at 0, which equals SS_Error.ERROR_NONE.
        /// </summary>
        int m_ErrorCode = 0;
        int m_NumCandList = 0;

        /// <summary>
        /// Returns the raw int, which callers can compare with SS_Error values by casting.
        /// </summary>
        public int GetLastError()
        {
            return m_ErrorCode;
        }

        /// <summary>
        /// Finalization is suppressed first so the runtime does not run the finalizer again after
        /// this explicit release.
        /// </summary>
        public void __dtor()
        {
            System.GC.SuppressFinalize(this);
            ReleaseLibrary();
        }
    }
}

/// <summary>
/// LoadLibraryA takes a pointer to a null-terminated ANSI string, so callers need an unsafe context
/// and a fixed or native buffer. With SetLastError false, Marshal.GetLastWin32Error does not report
/// failures from these calls.
/// </summary>
internal class NativeMethods
{
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "LoadLibraryA", ExactSpelling = false, PreserveSig = true, SetLastError = false)]
    public unsafe static extern IntPtr LoadLibraryA(sbyte* lpLibFileName);

    /// <summary>
    /// Returns nonzero on success and zero on failure.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, ExactSpelling = false, PreserveSig = true, SetLastError = false)]
    public static extern int FreeLibrary(IntPtr hLibModule);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto, EntryPoint = "??3@YAXPAX@Z", ExactSpelling = false, PreserveSig = true, SetLastError = false)]
    public unsafe static extern void delete(void* pointer);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto, EntryPoint = "??2@YAPAXI@Z", ExactSpelling = false, PreserveSig = true, SetLastError = false)]
    public unsafe static extern void* @new(uint size);
};

using System;
using System.Runtime.InteropServices;

namespace SecuGen.SecuSearchSDK
{
    public partial class SecuSearch
    {
        /// <summary>
        /// Loads the search engine's library, SecuSearchAPI.dll. When it can't be loaded,
        /// GetLastError returns ERROR_SECUSEARCHAPI_DLL_UNLOADED.
        /// </summary>
        public unsafe SecuSearch()
        {
            IntPtr name = Marshal.StringToHGlobalAnsi("SecuSearchAPI.dll");
            m_hLib = NativeMethods.LoadLibraryA((sbyte*)name);
            Marshal.FreeHGlobal(name);
            if (m_hLib == IntPtr.Zero)
            {
                m_ErrorCode = (int)SS_Error.ERROR_SECUSEARCHAPI_DLL_UNLOADED;
            }
        }

        ~SecuSearch()
        {
            ReleaseLibrary();
        }

        /// <summary>
        /// Releases the engine's library, when it was loaded.
        /// </summary>
        void ReleaseLibrary()
        {
            if (m_hLib != IntPtr.Zero)
            {
                NativeMethods.FreeLibrary(m_hLib);
                m_hLib = IntPtr.Zero;
            }
        }
    }
}

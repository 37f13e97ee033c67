/*
 * Holds serializable search-engine settings; the constructor presets a candidate count of 30 and a
 * 512 MB memory pool, leaving every other field zero or null.
 */
using System;

namespace SecuGen.SecuSearchSDK
{
    [Serializable]
    public class SS_EngineParam
    {
        public string szLicenseFile;
        public int CandidateNumber;
        public int MemPoolSizeMB;
        public int VerificationMode;
        public int researved1;
        public int researved2;
        public int researved3;
        public int researved4;
        public IntPtr researved6;

        public SS_EngineParam()
        {
            CandidateNumber = 30;
            MemPoolSizeMB = 512;
        }
    };
}

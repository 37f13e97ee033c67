/*
 * Constructs a SecuSearch engine and prints its last error, the default engine parameters and the
 * length of a new FIR info's FPInfoArray, then calls __dtor to release the engine.
 */
using System;
using SecuGen.SecuSearchSDK;

namespace SecuSearchExample
{
    class Program
    {
        static void Main()
        {
            SecuSearch search = new SecuSearch();
            Console.WriteLine("GetLastError: " + search.GetLastError());

            SS_EngineParam param = new SS_EngineParam();
            Console.WriteLine("CandidateNumber: " + param.CandidateNumber + ", MemPoolSizeMB: " + param.MemPoolSizeMB);

            SS_FIRInfo info = new SS_FIRInfo();
            Console.WriteLine("FPInfoArray entries: " + info.FPInfoArray.Length);

            search.__dtor();
        }
    }
}

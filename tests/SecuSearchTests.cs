/*
 * Checks that SecuSearch loads SecuSearchAPI.dll from the working directory and reports
 * ERROR_SECUSEARCHAPI_DLL_UNLOADED when that file is absent. It also checks that the library is
 * unloaded again, either by __dtor or by finalization after garbage collection. Whether it is
 * loaded is read from /proc/self/maps, so these tests need Linux.
 */
using System;
using System.IO;
using SecuGen.SecuSearchSDK;
using Xunit;

public class SecuSearchTests
{
    [Fact]
    public void EngineLibraryLoadsAndDtorReleasesIt()
    {
        File.Delete("SecuSearchAPI.dll");
        Assert.Equal((int)SS_Error.ERROR_SECUSEARCHAPI_DLL_UNLOADED, new SecuSearch().GetLastError());

        File.Copy("libkernel32.so", "SecuSearchAPI.dll");
        try
        {
            SecuSearch search = new SecuSearch();
            Assert.Equal(0, search.GetLastError());
            Assert.Contains("SecuSearchAPI.dll", File.ReadAllText("/proc/self/maps"));
            search.__dtor();
            Assert.DoesNotContain("SecuSearchAPI.dll", File.ReadAllText("/proc/self/maps"));
        }
        finally
        {
            File.Delete("SecuSearchAPI.dll");
        }
    }

    [Fact]
    public void GarbageCollectorReleasesEngineLibrary()
    {
        File.Copy("libkernel32.so", "SecuSearchAPI.dll", true);
        try
        {
            // The engine is made inside a lambda so that no local keeps it reachable when
            // GC.Collect runs.
            Func<int> load = () => new SecuSearch().GetLastError();
            Assert.Equal(0, load());
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.DoesNotContain("SecuSearchAPI.dll", File.ReadAllText("/proc/self/maps"));
        }
        finally
        {
            File.Delete("SecuSearchAPI.dll");
        }
    }
}

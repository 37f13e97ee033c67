/* Stand-in for Windows' kernel32.dll: LoadLibraryA and FreeLibrary over dlopen and dlclose. */
#include <dlfcn.h>

void *LoadLibraryA(const char *name)
{
    return dlopen(name, RTLD_NOW);
}

int FreeLibrary(void *handle)
{
    return dlclose(handle) == 0;
}

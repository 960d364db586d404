/* Stand-in for SystemParametersInfo of the Windows desktop's user32.dll, for Mono on Linux:
   built as libuser32.dll.so, it prints the action, the flags and the wallpaper file it was
   given, and reports success. */
#include <stdio.h>

int SystemParametersInfo(int action, int param, const char *value, int flags)
{
    printf("SystemParametersInfo action=%d flags=%d file=%s\n", action, flags, value ? value : "");
    fflush(stdout);
    return 1;
}

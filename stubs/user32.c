/* Stands in for the Windows DLL user32.dll when FlickDock runs under Mono
   (Mono loads it as libuser32.so). Not used on Windows.
   It knows no windows: lookups find nothing, window calls do nothing. */
#include <stddef.h>

void *FindWindow(const void *className, const void *windowName) { return NULL; }
int ShowWindow(void *window, int command) { return 1; }
int ShowWindowAsync(void *window, int command) { return 1; }
int SetForegroundWindow(void *window) { return 1; }
int BringWindowToTop(void *window) { return 1; }
int SetWindowPos(void *window, void *insertAfter, int x, int y, int width, int height, unsigned flags) { return 1; }
int DestroyIcon(void *icon) { return 1; }
int EnumWindows(void *callback, void *state) { return 1; }
int IsWindowVisible(void *window) { return 0; }

unsigned GetWindowThreadProcessId(void *window, unsigned *processId)
{
    if (processId != NULL)
        *processId = 0;
    return 0;
}

/* Stands in for the Windows DLL dwmapi.dll when FlickDock runs under Mono
   (Mono loads it as libdwmapi.so). Not used on Windows.
   There is no compositor, so the accent colour is not available. */

#define DWM_E_COMPOSITIONDISABLED ((int)0x80263001)

int DwmGetColorizationColor(unsigned *colorizationColor, int *opaqueBlend)
{
    return DWM_E_COMPOSITIONDISABLED;
}

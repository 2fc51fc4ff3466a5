/*
 * Moves a window onto the virtual desktop currently in view, using the shell's
 * IVirtualDesktopManager COM object, and returns true only when a move succeeded. The current
 * desktop's id is learned from a hidden probe window created for the call and then destroyed. A
 * missing class, a COM error or a window already on this desktop all yield false.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace QuickStartGadget
{
    internal static class VirtualDesktopFollower
    {
        // CLSID of the documented IVirtualDesktopManager shell component.
        static readonly Guid VirtualDesktopManagerClass=new Guid("AA509086-5CA9-4C25-8F95-589D3C07B48A");
        internal static bool MoveToCurrentDesktop(IntPtr window)
        {
            // A null handle is rejected before any COM work.
            if(window==IntPtr.Zero){return false;}
            IVirtualDesktopManager desktops=null;
            try
            {
                Type type=Type.GetTypeFromCLSID(VirtualDesktopManagerClass);
                if(type==null){return false;}
                desktops=Activator.CreateInstance(type) as IVirtualDesktopManager;
                if(desktops==null){return false;}
                int alreadyThere;
                // A failed HRESULT and a window already on this desktop both return false, so
                // false does not tell "nothing to do" apart from failure.
                if(desktops.IsWindowOnCurrentVirtualDesktop(window,out alreadyThere)!=0||alreadyThere!=0)
                {return false;}
                // A probe window created now lives on the current desktop,
                // so its desktop id is the one to move the window to.
                using(var probe=new VirtualDesktopProbe()){
                    Guid currentDesktop;
                    return desktops.GetWindowDesktopId(probe.Handle,out currentDesktop)==0&&
                        desktops.MoveWindowToDesktop(window,ref currentDesktop)==0;
                }
            }
            catch(COMException){return false;}
            catch(InvalidCastException){return false;}
            finally
            {
                // Releases the COM object on every path, including the early returns.
                if(desktops!=null&&Marshal.IsComObject(desktops)){Marshal.FinalReleaseComObject(desktops);}
            }
        }
        sealed class VirtualDesktopProbe:NativeWindow,IDisposable
        {
            public VirtualDesktopProbe(){
                // The probe is 1x1 and placed far off-screen, so it is never visible.
                var p=new CreateParams{Caption="FlickDock Desktop Probe",X=-32000,Y=-32000,Width=1,Height=1,
                    Style=unchecked((int)0x80000000),ExStyle=0x08000000|0x00000080};
                CreateHandle(p);
            }
            /// <summary>
            /// Destroys the handle only if one exists, so a second Dispose does nothing.
            /// </summary>
            public void Dispose(){if(Handle!=IntPtr.Zero){DestroyHandle();}}
        }
    }
}

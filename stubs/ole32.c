/* Stands in for the Windows DLL ole32.dll when FlickDock runs under Mono
   (Mono loads it as libole32.so through LD_LIBRARY_PATH for COM activation).
   Not used on Windows.
   CoCreateInstance knows one class: the VirtualDesktopManager, for a machine
   with a single virtual desktop that every window is on. */
#include <stddef.h>
#include <string.h>

#define S_OK 0
#define REGDB_E_CLASSNOTREG ((int)0x80040154)

typedef struct {
    unsigned Data1;
    unsigned short Data2, Data3;
    unsigned char Data4[8];
} GUID;

static const GUID VirtualDesktopManagerClass =
    { 0xAA509086, 0x5CA9, 0x4C25, { 0x8F, 0x95, 0x58, 0x9D, 0x3C, 0x07, 0xB4, 0x8A } };

/* Id of the one desktop. */
static const GUID OnlyDesktop =
    { 0x6A1B2C3D, 0x0001, 0x4000, { 0x80, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01 } };

typedef struct Manager Manager;

typedef struct {
    int (*QueryInterface)(Manager *self, const GUID *iid, void **out);
    unsigned (*AddRef)(Manager *self);
    unsigned (*Release)(Manager *self);
    int (*IsWindowOnCurrentVirtualDesktop)(Manager *self, void *window, int *onCurrent);
    int (*GetWindowDesktopId)(Manager *self, void *window, GUID *id);
    int (*MoveWindowToDesktop)(Manager *self, void *window, const GUID *id);
} ManagerVtbl;

struct Manager {
    const ManagerVtbl *vtbl;
    unsigned references;
};

static unsigned AddRef(Manager *self) { return ++self->references; }

static unsigned Release(Manager *self)
{
    if (self->references > 0)
        self->references--;
    return self->references;
}

static int QueryInterface(Manager *self, const GUID *iid, void **out)
{
    *out = self;
    AddRef(self);
    return S_OK;
}

static int IsWindowOnCurrentVirtualDesktop(Manager *self, void *window, int *onCurrent)
{
    *onCurrent = 1;
    return S_OK;
}

static int GetWindowDesktopId(Manager *self, void *window, GUID *id)
{
    *id = OnlyDesktop;
    return S_OK;
}

static int MoveWindowToDesktop(Manager *self, void *window, const GUID *id) { return S_OK; }

static const ManagerVtbl managerVtbl = {
    QueryInterface, AddRef, Release,
    IsWindowOnCurrentVirtualDesktop, GetWindowDesktopId, MoveWindowToDesktop
};

/* One static object; its counter only counts. */
static Manager manager = { &managerVtbl, 0 };

int CoCreateInstance(const GUID *clsid, void *outer, unsigned context, const GUID *iid, void **out)
{
    if (memcmp(clsid, &VirtualDesktopManagerClass, sizeof(GUID)) != 0) {
        *out = NULL;
        return REGDB_E_CLASSNOTREG;
    }
    return QueryInterface(&manager, iid, out);
}

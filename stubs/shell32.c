/* Stands in for the Windows DLL shell32.dll when FlickDock runs under Mono
   (Mono loads it as libshell32.so). Not used on Windows.
   The recycle bin is the desktop's trash folder:
   $XDG_DATA_HOME/Trash, else $HOME/.local/share/Trash. */
#define _XOPEN_SOURCE 500
#include <ftw.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

#define S_OK 0
#define E_FAIL ((int)0x80004005)

typedef struct {
    int cbSize;
    long long i64Size;
    long long i64NumItems;
} SHQUERYRBINFO;

static long long trashSize, trashItems;
static int removeFailed;

static void trash_path(char *buffer, size_t size, const char *sub)
{
    const char *data = getenv("XDG_DATA_HOME");
    const char *home = getenv("HOME");
    if (data != NULL && data[0] != '\0')
        snprintf(buffer, size, "%s/Trash/%s", data, sub);
    else
        snprintf(buffer, size, "%s/.local/share/Trash/%s", home ? home : "", sub);
}

static int add_entry(const char *path, const struct stat *info, int type, struct FTW *walk)
{
    if (walk->level == 1)
        trashItems++;
    if (walk->level >= 1 && type != FTW_D)
        trashSize += info->st_size;
    return 0;
}

static int remove_entry(const char *path, const struct stat *info, int type, struct FTW *walk)
{
    if (walk->level == 0)
        return 0;
    if (remove(path) != 0)
        removeFailed = 1;
    return 0;
}

int SHQueryRecycleBin(const void *rootPath, SHQUERYRBINFO *info)
{
    char path[4096];
    trash_path(path, sizeof path, "files");
    trashSize = 0;
    trashItems = 0;
    nftw(path, add_entry, 16, FTW_PHYS);
    info->i64Size = trashSize;
    info->i64NumItems = trashItems;
    return S_OK;
}

int SHEmptyRecycleBin(void *owner, const void *rootPath, unsigned flags)
{
    char path[4096];
    removeFailed = 0;
    trash_path(path, sizeof path, "files");
    nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    trash_path(path, sizeof path, "info");
    nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    return removeFailed ? E_FAIL : S_OK;
}

/* No shell icons here: the caller draws its own default icon. */
void *SHGetFileInfo(const void *path, unsigned attributes, void *info, unsigned size, unsigned flags)
{
    return NULL;
}

/* Stand-in for the Windows kernel32.dll calls the parts P/Invoke (libkernel32.so; Mono finds it
 * beside the calling assembly for [DllImport("kernel32.dll")] and [DllImport("kernel32")]):
 * GetModuleHandle, LoadLibrary, GetProcAddress and GetModuleFileName over dlopen/dlsym.
 * Module handles are small integers (1, 2, ...), as 010 and 015 keep them in an int.
 * Every call is recorded (see record.h). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <link.h>
#include <strings.h>
#include "record.h"

#define MAX_MODS 64
static void *mods[MAX_MODS];
static int nmods;

/* Handle of a dlopen'ed module: its table index + 1, added when new; 0 for NULL. */
static int handle_of(void *dl)
{
  if (!dl) return 0;
  for (int i = 0; i < nmods; i++)
    if (mods[i] == dl) { dlclose(dl); return i + 1; }
  if (nmods == MAX_MODS) return 0;
  mods[nmods] = dl;
  return ++nmods;
}

static const char *path_of(int h)
{
  struct link_map *lm;
  if (h < 1 || h > nmods || dlinfo(mods[h - 1], RTLD_DI_LINKMAP, &lm) != 0) return NULL;
  return lm->l_name;
}

/* Finds a module already in the process by file name (the core's libraries carry their file
 * name as soname), as Windows does; 0 when it is not loaded. */
EXPORT intptr_t GetModuleHandle(const char *name)
{
  int h = name ? handle_of(dlopen(name, RTLD_LAZY | RTLD_NOLOAD)) : 0;
  rec_t r;
  rec_begin(&r, "GetModuleHandle");
  rec_ks(r.f, "name", name);
  rec_kv(r.f, "handle", "%d", h);
  rec_end(&r);
  return h;
}

EXPORT intptr_t LoadLibrary(const char *path)
{
  void *dl = dlopen(path, RTLD_NOW);
  int h = handle_of(dl);
  rec_t r;
  rec_begin(&r, "LoadLibrary");
  rec_ks(r.f, "path", path);
  rec_kv(r.f, "handle", "%d", h);
  if (!dl) rec_ks(r.f, "error", dlerror());
  rec_end(&r);
  return h;
}

EXPORT void *GetProcAddress(int h, const char *name)
{
  void *p = h >= 1 && h <= nmods ? dlsym(mods[h - 1], name) : NULL;
  rec_t r;
  rec_begin(&r, "GetProcAddress");
  rec_kv(r.f, "handle", "%d", h);
  rec_ks(r.f, "name", name);
  rec_kv(r.f, "found", "%d", p != NULL);
  rec_end(&r);
  return p;
}

/* Copies the module's path (UTF-8) into buf of size characters; returns its length, 0 when the
 * handle is unknown or the path does not fit. Handle 0 is the program itself. */
EXPORT unsigned GetModuleFileName(int h, char *buf, unsigned size)
{
  char self[4096];
  const char *p = path_of(h);
  unsigned n = 0;
  if (h == 0) {
    ssize_t k = readlink("/proc/self/exe", self, sizeof self - 1);
    self[k < 0 ? 0 : k] = 0;
    p = self;
  }
  if (p && strlen(p) < size) { strcpy(buf, p); n = strlen(p); }
  rec_t r;
  rec_begin(&r, "GetModuleFileName");
  rec_kv(r.f, "handle", "%d", h);
  rec_ks(r.f, "path", n ? buf : NULL);
  rec_end(&r);
  return n;
}

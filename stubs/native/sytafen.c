/* Stand-in for the native core's SytaFen.dll (an ELF file under that name; Mono and kernel32's
 * LoadLibrary stand-in load it from beside the calling assembly). Recorded exports (record.h):
 *   PrefsShow(about)   the options (0) or about (1) dialog of the core
 *   CbtHookInit()      the core's window hook
 * and the core's row receiver for DbManager.FetchRow / IGridDataCommand.FetchRow, an
 * IDbManagerFetch COM object (012 Dbm/IDbManager.cs: IUnknown-based, IID D32B363E-...;
 * slot 3 GetColumnType(int col, int *type), slot 4 AllocBuf(int size, void **buf), both HRESULT),
 * reached through two extra exports that the real core does not have:
 *   void *FetchObjNew(const int *colTypes, int count)
 *       creates the object (one reference, the caller's: Release it when done) whose
 *       GetColumnType(i) answers colTypes[i] (a RawStrorage value) for i < count;
 *       AllocBuf(-1) notes a NULL and answers 0, AllocBuf(n) answers a buffer of n bytes.
 *   int FetchObjRecord(void *obj)
 *       records the buffers AllocBuf handed out since the last call, in order, as
 *       "FetchRow count=N buf0=<hex bytes>|NULL buf1=..." and returns N. */
#include "record.h"

EXPORT void PrefsShow(uint8_t about)
{
  rec_t r;
  rec_begin(&r, "PrefsShow");
  rec_kv(r.f, "about", "%u", about);
  rec_end(&r);
}

EXPORT void CbtHookInit(void)
{
  rec_t r;
  rec_begin(&r, "CbtHookInit");
  rec_end(&r);
}

typedef int32_t HRESULT;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
static const GUID IID_IUnknown = {0, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IDbManagerFetch = {0xD32B363E, 0x290A, 0x460A, {0x93, 0xE9, 0x10, 0x58, 0x13, 0xA1, 0xA7, 0x38}};

#define MAX_BUFS 4096
typedef struct Fetch {
  void **vt;
  int refs, count, nbufs;
  int *types;
  int sizes[MAX_BUFS]; /* -1 for NULL */
  uint8_t *bufs[MAX_BUFS];
} Fetch;

static HRESULT F_QueryInterface(Fetch *f, const GUID *iid, void **out)
{
  if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IDbManagerFetch, sizeof(GUID))) {
    *out = NULL;
    return (HRESULT)0x80004002; /* E_NOINTERFACE */
  }
  f->refs++;
  *out = f;
  return 0;
}

static uint32_t F_AddRef(Fetch *f) { return ++f->refs; }

static void forget_bufs(Fetch *f)
{
  for (int i = 0; i < f->nbufs; i++) free(f->bufs[i]);
  f->nbufs = 0;
}

static uint32_t F_Release(Fetch *f)
{
  int n = --f->refs;
  if (n == 0) { forget_bufs(f); free(f->types); free(f); }
  return n;
}

static HRESULT F_GetColumnType(Fetch *f, int col, int *type)
{
  if (col < 0 || col >= f->count) return (HRESULT)0x80070057; /* E_INVALIDARG */
  *type = f->types[col];
  return 0;
}

static HRESULT F_AllocBuf(Fetch *f, int size, void **buf)
{
  *buf = NULL;
  if (f->nbufs == MAX_BUFS) return (HRESULT)0x8007000E; /* E_OUTOFMEMORY */
  f->sizes[f->nbufs] = size;
  f->bufs[f->nbufs] = size < 0 ? NULL : calloc(1, size + 1);
  *buf = f->bufs[f->nbufs++];
  return 0;
}

static void *fetch_vt[] = {F_QueryInterface, F_AddRef, F_Release, F_GetColumnType, F_AllocBuf};

EXPORT void *FetchObjNew(const int *colTypes, int count)
{
  Fetch *f = calloc(1, sizeof(Fetch));
  f->vt = fetch_vt;
  f->refs = 1;
  f->count = count;
  f->types = malloc(sizeof(int) * (count > 0 ? count : 1));
  memcpy(f->types, colTypes, sizeof(int) * (count > 0 ? count : 0));
  return f;
}

EXPORT int FetchObjRecord(Fetch *f)
{
  int n = f->nbufs;
  char key[32];
  rec_t r;
  rec_begin(&r, "FetchRow");
  rec_kv(r.f, "count", "%d", n);
  for (int i = 0; i < n; i++) {
    snprintf(key, sizeof key, "buf%d", i);
    fprintf(r.f, " %s=", key);
    if (f->sizes[i] < 0) fputs("NULL", r.f);
    for (int b = 0; b < f->sizes[i]; b++) fprintf(r.f, "%02x", f->bufs[i][b]);
  }
  rec_end(&r);
  forget_bufs(f);
  return n;
}

/* Stand-in for the native core's SytaFenPrefs.dll (an ELF file under that name; Mono and
 * kernel32's LoadLibrary stand-in load it from beside the calling assembly). Each export the parts
 * call records its call and arguments (see record.h) and answers plainly:
 *   LogErrorW(text UTF-16, msgBox)      recorded; msgBox 0 log, 1 log and message box, 2 balloon
 *   LicenseType()                       1, the standard licence
 *   DocumentManagerEntry(cmd, par)      0; for cmd 0 and 4 par is the document manager's
 *                                       IUnknown*, which is kept (AddRef; the one kept before is
 *                                       released)
 *   SetConnCallback(wnd, ref, offs, n)  0: no connection found (the core's memory scan is not here)
 *   WPFFrameEvent(view, code)           recorded
 *   ExecOECommand(IUnknown*)            queries IOECommand (010) or IGridDataCommand (018), calls
 *                                       their getters and records what they return */
#include "record.h"

typedef int32_t HRESULT;
typedef uint16_t *BSTR; /* Mono's BSTR: UTF-16, 0-terminated; left allocated (stand-in) */
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
typedef struct IUnk { void **vt; } IUnk;
typedef HRESULT (*QI_fn)(IUnk *, const GUID *, IUnk **);
typedef uint32_t (*Ref_fn)(IUnk *);

/* Both interfaces are dual: their own methods start at slot 7, after IUnknown and IDispatch.
 * Managed methods are HRESULT calls with the return value as last [out] argument. */
static const GUID IID_IOECommand = {0xDD09DE39, 0x81DE, 0x4718, {0x85, 0xB8, 0xBF, 0x6D, 0xB4, 0xA9, 0x48, 0x6B}};
static const GUID IID_IGridDataCommand = {0xCF33D127, 0x84EF, 0x4F49, {0x85, 0xCB, 0x5F, 0xA4, 0x67, 0x79, 0xF7, 0x27}};
typedef HRESULT (*int_fn)(IUnk *, int32_t *);
typedef HRESULT (*long_fn)(IUnk *, int64_t *);
typedef HRESULT (*str_fn)(IUnk *, BSTR *);
typedef HRESULT (*str_int_fn)(IUnk *, int32_t, BSTR *);
typedef HRESULT (*str_long_int_fn)(IUnk *, int64_t, int32_t, BSTR *);

static IUnk *docManager;

EXPORT void LogErrorW(const uint16_t *text, int msgBox)
{
  rec_t r;
  rec_begin(&r, "LogErrorW");
  rec_kv(r.f, "msgBox", "%d", msgBox);
  rec_kw(r.f, "text", text);
  rec_end(&r);
}

EXPORT int LicenseType(void)
{
  rec_t r;
  rec_begin(&r, "LicenseType");
  rec_kv(r.f, "answer", "%d", 1);
  rec_end(&r);
  return 1;
}

EXPORT int DocumentManagerEntry(intptr_t cmd, intptr_t par)
{
  rec_t r;
  rec_begin(&r, "DocumentManagerEntry");
  rec_kv(r.f, "cmd", "%ld", (long)cmd);
  rec_kv(r.f, "par", "%ld", (long)par);
  if ((cmd == 0 || cmd == 4) && par) {
    IUnk *m = (IUnk *)par;
    ((Ref_fn)m->vt[1])(m);
    if (docManager) ((Ref_fn)docManager->vt[2])(docManager);
    docManager = m;
    rec_kv(r.f, "kept", "%d", 1);
  }
  rec_end(&r);
  return 0;
}

EXPORT int SetConnCallback(intptr_t wnd, intptr_t ref, int offs, int len)
{
  rec_t r;
  rec_begin(&r, "SetConnCallback");
  rec_kv(r.f, "wnd", "%ld", (long)wnd);
  rec_kv(r.f, "ref", "%ld", (long)ref);
  rec_kv(r.f, "offs", "%d", offs);
  rec_kv(r.f, "len", "%d", len);
  rec_end(&r);
  return 0;
}

EXPORT void WPFFrameEvent(intptr_t view, int code)
{
  rec_t r;
  rec_begin(&r, "WPFFrameEvent");
  rec_kv(r.f, "view", "%ld", (long)view);
  rec_kv(r.f, "code", "%d", code);
  rec_end(&r);
}

/* Writes key=<string returned> or key=!<failed HRESULT>. */
static void rec_bstr(FILE *f, const char *key, HRESULT hr, BSTR s)
{
  if (hr < 0) rec_kv(f, key, "!0x%08x", (unsigned)hr);
  else rec_kw(f, key, s);
}

static void rec_oe(FILE *f, IUnk *c)
{
  int32_t cmd = 0;
  BSTR s = NULL;
  char key[32];
  HRESULT hr = ((int_fn)c->vt[9])(c, &cmd);
  if (hr < 0) rec_kv(f, "command", "!0x%08x", (unsigned)hr);
  else rec_kv(f, "command", "%d", cmd);
  hr = ((str_fn)c->vt[7])(c, &s);
  rec_bstr(f, "connection", hr, s);
  for (int level = 0; level <= 5; level++) { /* server, database, schema, object, column, folder */
    s = NULL;
    hr = ((str_int_fn)c->vt[8])(c, level, &s);
    snprintf(key, sizeof key, "name%d", level);
    rec_bstr(f, key, hr, s);
  }
}

static void rec_grid(FILE *f, IUnk *g)
{
  int32_t cmd = 0, cols = 0;
  int64_t rows = 0;
  BSTR s;
  char key[64];
  HRESULT hr;
  ((int_fn)g->vt[7])(g, &cmd);
  ((int_fn)g->vt[8])(g, &cols);
  ((long_fn)g->vt[9])(g, &rows);
  rec_kv(f, "command", "%d", cmd);
  rec_kv(f, "columns", "%d", cols);
  rec_kv(f, "rows", "%lld", (long long)rows);
  for (int c = 0; c < cols; c++) {
    s = NULL;
    hr = ((str_int_fn)g->vt[10])(g, c, &s);
    snprintf(key, sizeof key, "name%d", c);
    rec_bstr(f, key, hr, s);
    s = NULL;
    hr = ((str_int_fn)g->vt[11])(g, c, &s);
    snprintf(key, sizeof key, "type%d", c);
    rec_bstr(f, key, hr, s);
  }
  for (int64_t row = 0; row < rows; row++)
    for (int c = 0; c < cols; c++) {
      s = NULL;
      hr = ((str_long_int_fn)g->vt[12])(g, row, c, &s);
      snprintf(key, sizeof key, "cell%lld.%d", (long long)row, c);
      rec_bstr(f, key, hr, s);
    }
}

EXPORT void ExecOECommand(IUnk *unk)
{
  IUnk *p = NULL;
  rec_t r;
  rec_begin(&r, "ExecOECommand");
  if (unk && ((QI_fn)unk->vt[0])(unk, &IID_IOECommand, &p) >= 0 && p) {
    fputs(" IOECommand", r.f);
    rec_oe(r.f, p);
  } else if (unk && ((QI_fn)unk->vt[0])(unk, &IID_IGridDataCommand, &p) >= 0 && p) {
    fputs(" IGridDataCommand", r.f);
    rec_grid(r.f, p);
  } else {
    fputs(" unknown", r.f);
    rec_kv(r.f, "ptr", "%ld", (long)(intptr_t)unk);
  }
  if (p) ((Ref_fn)p->vt[2])(p);
  rec_end(&r);
}

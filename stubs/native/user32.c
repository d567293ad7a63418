/* Stand-in for the Windows user32.dll calls the parts P/Invoke (libuser32.so; Mono finds it
 * beside the calling assembly for [DllImport("user32.dll")]): PostMessage and SendMessage are
 * recorded (window, message, wParam, lParam; see record.h) and answer 1 and 0; GetFocus answers
 * 0, as no native window has the focus here. */
#include "record.h"

static void rec_msg(const char *name, intptr_t wnd, unsigned msg, uintptr_t wp, intptr_t lp)
{
  rec_t r;
  rec_begin(&r, name);
  rec_kv(r.f, "wnd", "%ld", (long)wnd);
  rec_kv(r.f, "msg", "%u", msg);
  rec_kv(r.f, "wParam", "%lu", (unsigned long)wp);
  rec_kv(r.f, "lParam", "%ld", (long)lp);
  rec_end(&r);
}

EXPORT int PostMessage(intptr_t wnd, unsigned msg, uintptr_t wp, intptr_t lp)
{
  rec_msg("PostMessage", wnd, msg, wp, lp);
  return 1;
}

EXPORT intptr_t SendMessage(intptr_t wnd, unsigned msg, uintptr_t wp, intptr_t lp)
{
  rec_msg("SendMessage", wnd, msg, wp, lp);
  return 0;
}

EXPORT intptr_t GetFocus(void)
{
  return 0;
}

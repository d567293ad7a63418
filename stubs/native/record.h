/* Stand-in helper shared by the native stand-ins in this folder (not a Windows or core API):
 * writes one record line per call to the file named by the environment variable
 * SYTAFEN_STUB_LOG (read at every call), or to stderr when it is unset.
 * A line is "<Export> key=value ...". Strings are written as "..." in UTF-8 with \\, \", \n, \r
 * and \t escaped, so each record is exactly one line. */
#ifndef SYTAFEN_RECORD_H
#define SYTAFEN_RECORD_H
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <fcntl.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* Appends a quoted, escaped UTF-8 string (or null) to f. */
static inline void rec_str(FILE *f, const char *s)
{
  if (!s) { fputs("null", f); return; }
  fputc('"', f);
  for (; *s; s++) {
    switch (*s) {
    case '\\': fputs("\\\\", f); break;
    case '"': fputs("\\\"", f); break;
    case '\n': fputs("\\n", f); break;
    case '\r': fputs("\\r", f); break;
    case '\t': fputs("\\t", f); break;
    default: fputc(*s, f);
    }
  }
  fputc('"', f);
}

/* UTF-16 (LPWStr/BSTR as Mono passes them) to a malloc'ed UTF-8 string; NULL stays NULL. */
static inline char *utf16_to_utf8(const uint16_t *w)
{
  size_t n = 0, o = 0;
  char *s;
  if (!w) return NULL;
  while (w[n]) n++;
  s = malloc(n * 3 + 1);
  for (size_t i = 0; i < n; i++) {
    uint32_t c = w[i];
    if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
      c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
    if (c < 0x80) s[o++] = c;
    else if (c < 0x800) { s[o++] = 0xC0 | c >> 6; s[o++] = 0x80 | (c & 0x3F); }
    else if (c < 0x10000) { s[o++] = 0xE0 | c >> 12; s[o++] = 0x80 | (c >> 6 & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
    else { s[o++] = 0xF0 | c >> 18; s[o++] = 0x80 | (c >> 12 & 0x3F); s[o++] = 0x80 | (c >> 6 & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
  }
  s[o] = 0;
  return s;
}

/* One record being built: rec_begin, then rec_kv/rec_ks on r.f, then rec_end. */
typedef struct { FILE *f; char *buf; size_t len; } rec_t;

static inline void rec_begin(rec_t *r, const char *export_name)
{
  r->f = open_memstream(&r->buf, &r->len);
  fputs(export_name, r->f);
}

/* Adds " key=" and a formatted value. */
static inline void rec_kv(FILE *f, const char *key, const char *fmt, ...)
{
  va_list ap;
  fprintf(f, " %s=", key);
  va_start(ap, fmt);
  vfprintf(f, fmt, ap);
  va_end(ap);
}

/* Adds " key=" and a quoted string. */
static inline void rec_ks(FILE *f, const char *key, const char *s)
{
  fprintf(f, " %s=", key);
  rec_str(f, s);
}

/* Adds " key=" and a quoted UTF-16 string. */
static inline void rec_kw(FILE *f, const char *key, const uint16_t *w)
{
  char *s = utf16_to_utf8(w);
  rec_ks(f, key, s);
  free(s);
}

/* Ends the line and writes it with one append, so records of parallel calls do not mix. */
static inline void rec_end(rec_t *r)
{
  const char *path = getenv("SYTAFEN_STUB_LOG");
  int fd = 2;
  fputc('\n', r->f);
  fclose(r->f);
  if (path && *path) fd = open(path, O_WRONLY | O_CREAT | O_APPEND, 0644);
  if (fd >= 0) {
    if (write(fd, r->buf, r->len) < 0) { }
    if (fd != 2) close(fd);
  }
  free(r->buf);
}

#endif

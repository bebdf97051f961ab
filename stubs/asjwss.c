/*
 * Stand-in for asjwss.dll, the native copier that 003 QYMLIDLL_USE.copyf falls back to when
 * File.Copy fails on a file held open by another program (a database file in use).
 * Only the called export: gs20101023copy(source, destination, key) copies source over destination
 * with plain reads, which the holder's sharing mode does not stop here. The third argument (a key
 * text) is not examined. Returns 1 when the whole file was copied, 0 otherwise.
 */
#include <stdio.h>

int gs20101023copy(const signed char *source, const signed char *destination, const signed char *key)
{
    char buf[65536];
    size_t n;
    int ok = 1;
    FILE *in = fopen((const char *)source, "rb");
    FILE *out;
    (void)key;
    if (!in) return 0;
    out = fopen((const char *)destination, "wb");
    if (!out) { fclose(in); return 0; }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        if (fwrite(buf, 1, n, out) != n) { ok = 0; break; }
    if (ferror(in)) ok = 0;
    fclose(in);
    if (fclose(out) != 0) ok = 0;
    return ok;
}

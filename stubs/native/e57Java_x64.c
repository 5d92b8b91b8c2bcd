/*
 * Stand-in for e57Java_x64, the native E57 writer called by
 * 002_ArenaCommon/src/file/E57Writer.cs.
 *
 * This is a stand-in and does NOT write real E57 (no ASTM E57 binary/XML): it writes
 * a plain text file with one line per point, "x y z r g b intensity".
 */
#define _GNU_SOURCE
#include <locale.h>
#include <stdint.h>
#include <stdio.h>

static FILE *out;

void closeWriter(void)
{
    if (out)
        fclose(out);
    out = NULL;
}

/* Creates (truncates) the file. The point count and first point are not needed. */
void openWriter(const char *filename, int64_t numPoints, double x, double y, double z)
{
    (void)numPoints;
    (void)x;
    (void)y;
    (void)z;
    closeWriter();
    if (filename)
        out = fopen(filename, "w");
}

/* Appends numPoints lines; colours hold 4 bytes per point: r, g, b, intensity. */
void writeData(int numPoints, const double *coordinates, const uint8_t *colours)
{
    locale_t c_loc, old;
    int i;

    if (!out || !coordinates || !colours || numPoints <= 0)
        return;
    c_loc = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);   /* '.' as the decimal mark */
    old = c_loc ? uselocale(c_loc) : (locale_t)0;
    for (i = 0; i < numPoints; i++) {
        const double *p = coordinates + 3 * i;
        const uint8_t *c = colours + 4 * i;
        fprintf(out, "%.6f %.6f %.6f %d %d %d %d\n", p[0], p[1], p[2], c[0], c[1], c[2], c[3]);
    }
    if (c_loc) {
        uselocale(old);
        freelocale(c_loc);
    }
}

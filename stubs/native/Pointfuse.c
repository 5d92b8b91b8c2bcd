/*
 * Stand-in for Pointfuse, the licensed native meshing library called by
 * 002_ArenaCommon/src/plugin/pointfuse.cs.
 *
 * This is a stand-in: there is never a licence, no mesh is built, and processing
 * only creates an empty output file.
 */
#include <stdint.h>
#include <stdio.h>

int hasValidLicense(void)
{
    return 0;
}

void initPointFuse(const char *cache_file)
{
    (void)cache_file;
}

void addPoints(const double *vertexData, const uint8_t *colourData, int pointCount)
{
    (void)vertexData;
    (void)colourData;
    (void)pointCount;
}

/* Creates the output file, empty. */
void processPoints(const char *output_filename, const char *cache_directory, double resolution)
{
    FILE *f;

    (void)cache_directory;
    (void)resolution;
    if (output_filename && (f = fopen(output_filename, "w")))
        fclose(f);
}

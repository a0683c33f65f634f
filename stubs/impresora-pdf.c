// Stands in for the driver of the shop's printer under Mono: a roll receipt's page (height 0) gets the
// roll's length, and drawing units are hundredths of an inch, as the program's printing expects.
#define _GNU_SOURCE
#include <dlfcn.h>

enum { LARGO_ROLLO = 842 }; // points: the page length the driver gives a roll receipt (297 mm)

int GdipScaleWorldTransform(void *graficos, float x, float y, int orden);

int GdipGetPostScriptGraphicsContext(const char *archivo, int ancho, int alto, double dpix, double dpiy, void **graficos)
{
    int (*real)(const char *, int, int, double, double, void **) = dlsym(RTLD_NEXT, "GdipGetPostScriptGraphicsContext");
    int estado = real(archivo, ancho, alto > 0 ? alto : LARGO_ROLLO, dpix, dpiy, graficos);
    if (estado == 0) GdipScaleWorldTransform(*graficos, 0.72f, 0.72f, 0);
    return estado;
}

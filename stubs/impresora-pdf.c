// Stands in for the driver of the shop's printer under Mono: a roll receipt's page (height 0) gets the
// roll's length, and text is drawn in hundredths of an inch like lines and images, as the program expects.
#define _GNU_SOURCE
#include <dlfcn.h>

enum { LARGO_ROLLO = 842 }; // points: the page length the driver gives a roll receipt (297 mm)

int GdipScaleWorldTransform(void *graficos, float x, float y, int orden);
int GdipSaveGraphics(void *graficos, unsigned int *estado);
int GdipRestoreGraphics(void *graficos, unsigned int estado);

static void *impresora; // the page being printed

int GdipGetPostScriptGraphicsContext(const char *archivo, int ancho, int alto, double dpix, double dpiy, void **graficos)
{
    int (*real)(const char *, int, int, double, double, void **) = dlsym(RTLD_NEXT, "GdipGetPostScriptGraphicsContext");
    int estado = real(archivo, ancho, alto > 0 ? alto : LARGO_ROLLO, dpix, dpiy, graficos);
    if (estado == 0) impresora = *graficos;
    return estado;
}

int GdipDeleteGraphics(void *graficos)
{
    int (*real)(void *) = dlsym(RTLD_NEXT, "GdipDeleteGraphics");
    if (graficos == impresora) impresora = 0;
    return real(graficos);
}

// libgdiplus converts the page unit (hundredths of an inch) to points for lines and images, not for text.
int GdipDrawString(void *graficos, const void *texto, int largo, const void *fuente, const void *area, const void *formato, const void *pincel)
{
    int (*real)(void *, const void *, int, const void *, const void *, const void *, const void *) = dlsym(RTLD_NEXT, "GdipDrawString");
    if (graficos != impresora) return real(graficos, texto, largo, fuente, area, formato, pincel);
    unsigned int guardado;
    GdipSaveGraphics(graficos, &guardado);
    GdipScaleWorldTransform(graficos, 0.72f, 0.72f, 0);
    int estado = real(graficos, texto, largo, fuente, area, formato, pincel);
    GdipRestoreGraphics(graficos, guardado);
    return estado;
}

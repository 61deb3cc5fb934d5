/* Stand-in for FTDI's MPSSE libraries (ftcspi.dll, ftcjtag.dll): the adapters and command
 * sequences that both share. See ftc.h. */
#include <stdlib.h>
#include <string.h>
#include "ftc.h"
#include "chip.h"

/* Looks the adapter up in FTDI_DEVICES; returns 1 when name stands there at location. */
static int listed(const char *name, unsigned location)
{
    const char *list = getenv("FTDI_DEVICES");
    unsigned place = 0;
    size_t n = name ? strlen(name) : 0;
    while (list && *list) {
        const char *end = strchr(list, ';');
        size_t len = end ? (size_t)(end - list) : strlen(list);
        if (len > 0) {
            place++;
            if (len == n && strncmp(list, name, n) == 0 && location == 0x1000 + place)
                return 1;
        }
        list += len + (end ? 1 : 0);
    }
    return 0;
}

unsigned ftc_open(const char *name, unsigned location, void **handle)
{
    ftc_adapter *a;
    *handle = NULL;
    if (!listed(name, location))
        return FTC_DEVICE_NOT_FOUND;
    /* Handles are never freed, so a closed one stays recognisable. */
    a = calloc(1, sizeof *a);
    a->open = 1;
    chip_plug();
    *handle = a;
    return FTC_SUCCESS;
}

ftc_adapter *ftc_find(void *handle)
{
    ftc_adapter *a = handle;
    return a && a->open ? a : NULL;
}

unsigned ftc_close(void *handle)
{
    ftc_adapter *a = ftc_find(handle);
    if (!a)
        return FTC_INVALID_HANDLE;
    ftc_clear(a);
    free(a->seq);
    a->seq = NULL;
    a->cap = 0;
    a->open = 0;
    return FTC_SUCCESS;
}

unsigned ftc_frequency(unsigned divisor)
{
    return 6000000 / (1 + divisor);
}

unsigned ftc_set_clock(void *handle, unsigned divisor, unsigned *hz)
{
    ftc_adapter *a = ftc_find(handle);
    if (!a)
        return FTC_INVALID_HANDLE;
    if (hz)
        *hz = ftc_frequency(divisor);
    return FTC_SUCCESS;
}

unsigned ftc_queue(void *handle, int kind, unsigned skip, unsigned count, const unsigned char *bytes, unsigned len)
{
    ftc_adapter *a = ftc_find(handle);
    ftc_cmd *c;
    if (!a)
        return FTC_INVALID_HANDLE;
    if (a->count == a->cap) {
        a->cap = a->cap ? a->cap * 2 : 64;
        a->seq = realloc(a->seq, a->cap * sizeof *a->seq);
    }
    c = &a->seq[a->count++];
    c->kind = kind;
    c->skip = skip;
    c->count = count;
    c->len = len;
    c->bytes = malloc(len ? len : 1);
    if (len)
        memcpy(c->bytes, bytes, len);
    return FTC_SUCCESS;
}

void ftc_clear(ftc_adapter *a)
{
    unsigned i;
    for (i = 0; i < a->count; i++)
        free(a->seq[i].bytes);
    a->count = 0;
}

unsigned ftc_clear_sequence(void *handle)
{
    ftc_adapter *a = ftc_find(handle);
    if (!a)
        return FTC_INVALID_HANDLE;
    ftc_clear(a);
    return FTC_SUCCESS;
}

unsigned ftc_execute(void *handle, unsigned (*run)(const ftc_cmd *, unsigned char *), unsigned char *read, unsigned *returned)
{
    ftc_adapter *a = ftc_find(handle);
    unsigned i, n = 0;
    *returned = 0;
    if (!a)
        return FTC_INVALID_HANDLE;
    for (i = 0; i < a->count; i++)
        n += run(&a->seq[i], read + n);
    ftc_clear(a);
    *returned = n;
    return FTC_SUCCESS;
}

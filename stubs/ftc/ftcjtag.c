/* Stand-in for FTDI's MPSSE JTAG library ftcjtag.dll (Windows only, served by no registry): the
 * JTAG_* functions that AVRmicroJTAG calls, and no others. Each scan goes through the chip
 * stand-in's TAP (chip.c), the instruction register or the data register, least significant bit
 * first; the TAP state named after a scan changes nothing here. */
#include <string.h>
#include "ftc.h"
#include "chip.h"

enum { INSTRUCTION = 1, READ = 2 };

static unsigned char tdi[0x11000], tdo[0x11000];

static unsigned run(const ftc_cmd *c, unsigned char *read)
{
    unsigned n = (c->count + 7) / 8;
    memset(tdi, 0, n);
    memcpy(tdi, c->bytes, c->len < n ? c->len : n);
    chip_jtag(c->kind & INSTRUCTION, c->count, tdi, tdo);
    if (!(c->kind & READ))
        return 0;
    memcpy(read, tdo, n);
    return n;
}

unsigned JTAG_OpenEx(const char *name, unsigned location, void **handle)
{
    return ftc_open(name, location, handle);
}

unsigned JTAG_Close(void *handle)
{
    return ftc_close(handle);
}

unsigned JTAG_InitDevice(void *handle, unsigned divisor)
{
    return ftc_set_clock(handle, divisor, NULL);
}

unsigned JTAG_GetClock(unsigned divisor, unsigned *hz)
{
    *hz = ftc_frequency(divisor);
    return FTC_SUCCESS;
}

unsigned JTAG_SetClock(void *handle, unsigned divisor, unsigned *hz)
{
    return ftc_set_clock(handle, divisor, hz);
}

unsigned JTAG_ClearDeviceCmdSequence(void *handle)
{
    return ftc_clear_sequence(handle);
}

unsigned JTAG_AddDeviceWriteCmd(void *handle, int instruction, unsigned bits, const unsigned char *data, unsigned bytes, unsigned state)
{
    return ftc_queue(handle, instruction ? INSTRUCTION : 0, 0, bits, data, bytes);
}

unsigned JTAG_AddDeviceReadCmd(void *handle, int instruction, unsigned bits, unsigned state)
{
    return ftc_queue(handle, (instruction ? INSTRUCTION : 0) | READ, 0, bits, NULL, 0);
}

unsigned JTAG_AddDeviceWriteReadCmd(void *handle, int instruction, unsigned bits, const unsigned char *data, unsigned bytes, unsigned state)
{
    return ftc_queue(handle, (instruction ? INSTRUCTION : 0) | READ, 0, bits, data, bytes);
}

unsigned JTAG_ExecuteCmdSequence(void *handle, unsigned char *read, unsigned *returned)
{
    return ftc_execute(handle, run, read, returned);
}

unsigned JTAG_WriteRead(void *handle, int instruction, unsigned bits, const unsigned char *data, unsigned bytes, unsigned char *read, unsigned *returned,
                        unsigned state)
{
    ftc_cmd c;
    *returned = 0;
    if (!ftc_find(handle))
        return FTC_INVALID_HANDLE;
    c.kind = (instruction ? INSTRUCTION : 0) | READ;
    c.count = bits;
    c.len = bytes;
    c.bytes = (unsigned char *)data;
    *returned = run(&c, read);
    return FTC_SUCCESS;
}

unsigned JTAG_SetGPIOs(void *handle, int control_low, void *low, int control_high, void *high)
{
    return ftc_find(handle) ? FTC_SUCCESS : FTC_INVALID_HANDLE;
}

unsigned JTAG_GenerateClockPulses(void *handle, unsigned pulses)
{
    return ftc_find(handle) ? FTC_SUCCESS : FTC_INVALID_HANDLE;
}

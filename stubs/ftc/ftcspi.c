/* Stand-in for FTDI's MPSSE SPI library ftcspi.dll (Windows only, served by no registry): the SPI_*
 * functions that AVRmicroSPI and V850SPI call, and no others. Each transfer goes under chip select
 * to the chip stand-in (chip.c): the control bytes, then the data bytes written or, while the bytes
 * to read come in, zero bytes. The pin and edge settings change nothing here. */
#include <string.h>
#include "ftc.h"
#include "chip.h"

enum { WRITE, READ };

static unsigned char mosi[0x11000], miso[0x11000];

/* Lays one transfer out in mosi: the control bytes, then data_bits of data, or zeros without data. */
static ftc_cmd transfer(int kind, unsigned control_bits, const unsigned char *control, unsigned data_bits, const unsigned char *data)
{
    ftc_cmd c;
    unsigned nc = (control_bits + 7) / 8, nd = (data_bits + 7) / 8;
    memcpy(mosi, control, nc);
    if (data)
        memcpy(mosi + nc, data, nd);
    else
        memset(mosi + nc, 0, nd);
    c.kind = kind;
    c.skip = nc;
    c.count = kind == READ ? nd : 0;
    c.len = nc + nd;
    c.bytes = mosi;
    return c;
}

static unsigned run(const ftc_cmd *c, unsigned char *read)
{
    chip_spi(c->bytes, miso, c->len);
    memcpy(read, miso + c->skip, c->count);
    return c->count;
}

unsigned SPI_OpenEx(const char *name, unsigned location, void **handle)
{
    return ftc_open(name, location, handle);
}

unsigned SPI_Close(void *handle)
{
    return ftc_close(handle);
}

unsigned SPI_InitDevice(void *handle, unsigned divisor)
{
    return ftc_set_clock(handle, divisor, NULL);
}

unsigned SPI_GetClock(unsigned divisor, unsigned *hz)
{
    *hz = ftc_frequency(divisor);
    return FTC_SUCCESS;
}

unsigned SPI_SetClock(void *handle, unsigned divisor, unsigned *hz)
{
    return ftc_set_clock(handle, divisor, hz);
}

unsigned SPI_ClearDeviceCmdSequence(void *handle)
{
    return ftc_clear_sequence(handle);
}

unsigned SPI_AddDeviceReadCmd(void *handle, void *start, int msb, int pos, unsigned control_bits, const unsigned char *control, unsigned control_bytes,
                              int in_msb, int in_pos, unsigned read_bits, void *high)
{
    ftc_cmd c = transfer(READ, control_bits, control, read_bits, NULL);
    return ftc_queue(handle, c.kind, c.skip, c.count, c.bytes, c.len);
}

unsigned SPI_AddDeviceWriteCmd(void *handle, void *start, int msb, int pos, unsigned control_bits, const unsigned char *control, unsigned control_bytes,
                               int write_data, unsigned data_bits, const unsigned char *data, unsigned data_bytes, void *wait, void *high)
{
    ftc_cmd c = transfer(WRITE, control_bits, control, write_data ? data_bits : 0, data);
    return ftc_queue(handle, c.kind, c.skip, c.count, c.bytes, c.len);
}

unsigned SPI_ExecuteDeviceCmdSequence(void *handle, unsigned char *read, unsigned *returned)
{
    return ftc_execute(handle, run, read, returned);
}

unsigned SPI_Write(void *handle, void *start, int msb, int pos, unsigned control_bits, const unsigned char *control, unsigned control_bytes,
                   int write_data, unsigned data_bits, const unsigned char *data, unsigned data_bytes, void *wait, void *high)
{
    ftc_cmd c = transfer(WRITE, control_bits, control, write_data ? data_bits : 0, data);
    if (!ftc_find(handle))
        return FTC_INVALID_HANDLE;
    chip_spi(c.bytes, miso, c.len);
    return FTC_SUCCESS;
}

unsigned SPI_Read(void *handle, void *start, int msb, int pos, unsigned control_bits, const unsigned char *control, unsigned control_bytes,
                  int in_msb, int in_pos, unsigned read_bits, unsigned char *read, unsigned *returned, void *high)
{
    ftc_cmd c = transfer(READ, control_bits, control, read_bits, NULL);
    *returned = 0;
    if (!ftc_find(handle))
        return FTC_INVALID_HANDLE;
    *returned = run(&c, read);
    return FTC_SUCCESS;
}

unsigned SPI_SetGPIOs(void *handle, void *chip_selects, void *pins)
{
    return ftc_find(handle) ? FTC_SUCCESS : FTC_INVALID_HANDLE;
}

/* The four lower pins read low. */
unsigned SPI_GetGPIOs(void *handle, int pins[4])
{
    memset(pins, 0, 4 * sizeof pins[0]);
    return ftc_find(handle) ? FTC_SUCCESS : FTC_INVALID_HANDLE;
}

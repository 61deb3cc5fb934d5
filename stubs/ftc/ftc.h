/* Stand-in for FTDI's MPSSE libraries ftcspi.dll and ftcjtag.dll (Windows only, served by no
 * registry): what the two share. An adapter opens by description and location, as the setting
 * FTDI_DEVICES lists it (entry i at location 0x1000 + i + 1, as the FTD2XX_NET stand-in gives it);
 * its command sequence queues commands, runs them in order on execute, returns the read bytes in
 * order and is empty afterwards. */
#ifndef FTC_H
#define FTC_H

#define FTC_SUCCESS 0
#define FTC_INVALID_HANDLE 1
#define FTC_DEVICE_NOT_FOUND 2

/* One queued command: the bytes it sends; its kind and counts are the library's own to read. */
typedef struct {
    int kind;
    unsigned skip, count;
    unsigned len;
    unsigned char *bytes;
} ftc_cmd;

typedef struct {
    int open;
    ftc_cmd *seq;
    unsigned count, cap;
} ftc_adapter;

unsigned ftc_open(const char *name, unsigned location, void **handle);
ftc_adapter *ftc_find(void *handle); /* NULL unless the handle is open */
unsigned ftc_close(void *handle);
unsigned ftc_frequency(unsigned divisor);
unsigned ftc_set_clock(void *handle, unsigned divisor, unsigned *hz); /* hz may be NULL */
/* Adds a command to the handle's sequence. */
unsigned ftc_queue(void *handle, int kind, unsigned skip, unsigned count, const unsigned char *bytes, unsigned len);
void ftc_clear(ftc_adapter *a);
unsigned ftc_clear_sequence(void *handle);
/* Runs the sequence in order through run, which gives the bytes each command reads; empties it. */
unsigned ftc_execute(void *handle, unsigned (*run)(const ftc_cmd *, unsigned char *), unsigned char *read, unsigned *returned);

#endif

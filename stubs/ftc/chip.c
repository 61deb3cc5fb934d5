/* The chip wired to the adapter: a plain stand-in for the device (see chip.h). It holds flash,
 * EEPROM, fuse, lock and calibration bytes (erased = 0xFF) for the life of the process and answers
 * what LANDARA sends: an AVR the serial programming instructions over SPI and the programming
 * instructions through its JTAG TAP, a V850 the NEC command and data frames over SPI. Work is done
 * at once, so a busy poll finds the chip ready. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "chip.h"

#define FLASH_SIZE 0x40000
#define EEPROM_SIZE 0x1000
#define PAGE_MAX 1024

#define SOH 0x01
#define STX 0x02
#define ETX 0x03
#define NEC_COMMAND_NUMBER_ERROR 4
#define NEC_PARAMETER_ERROR 5
#define NEC_ACK 6
#define NEC_CHECKSUM_ERROR 7
#define NEC_NACK 21
#define NEC_BUSY 255

enum { EXTENDED, HIGH, LOW, LOCK };

/* A page buffer: the bytes loaded and where they go from the address of the page write. */
typedef struct {
    unsigned n;
    unsigned offset[PAGE_MAX];
    unsigned char value[PAGE_MAX];
} page;

static struct {
    int len; /* signature bytes: 3 for an AVR, 7 for a V850, 0 for none */
    unsigned char sig[7];
    unsigned char flash[FLASH_SIZE];
    unsigned char eeprom[EEPROM_SIZE];
    unsigned char fuse[4];
    unsigned char calibration[4];
    page flash_page, eeprom_page;
    unsigned extended; /* SPI: extended address byte */
    /* JTAG: instruction, programming mode (the data of the last 0x23 command), address, data and
     * the value that the last programming command latched for the next scan to shift out. */
    unsigned ir, mode, address, data, latch;
    /* V850: the frame coming in, the frames going out, and the state of the commands. */
    unsigned char rx[260], tx[64];
    unsigned rx_len, tx_len, tx_pos;
    unsigned char status;
    int busy, signature_due, programming;
    unsigned from, to;
} chip;

void chip_plug(void)
{
    const char *s = getenv("TARGET_SIGNATURE");
    unsigned char sig[7];
    unsigned v;
    int len = 0;
    while (s && len < 7 && sscanf(s + 2 * len, "%2x", &v) == 1)
        sig[len++] = (unsigned char)v;
    if (len != 3 && len != 7)
        len = 0;
    if (len == chip.len && memcmp(sig, chip.sig, len) == 0)
        return;
    memset(&chip, 0, sizeof chip);
    chip.len = len;
    memcpy(chip.sig, sig, len);
    memset(chip.flash, 0xFF, FLASH_SIZE);
    memset(chip.eeprom, 0xFF, EEPROM_SIZE);
    memset(chip.fuse, 0xFF, sizeof chip.fuse);
    /* The factory calibration bytes at addresses 0 to 3. */
    memcpy(chip.calibration, "\xA7\xA9\xAB\xAD", 4);
}

static void erase(void)
{
    memset(chip.flash, 0xFF, FLASH_SIZE);
    memset(chip.eeprom, 0xFF, EEPROM_SIZE);
    chip.fuse[LOCK] = 0xFF;
}

static void load(page *p, unsigned offset, unsigned char value)
{
    if (p->n < PAGE_MAX) {
        p->offset[p->n] = offset;
        p->value[p->n++] = value;
    }
}

static void commit(page *p, unsigned char *memory, unsigned size, unsigned base)
{
    unsigned i;
    for (i = 0; i < p->n; i++)
        memory[(base + p->offset[i]) & (size - 1)] = p->value[i];
    p->n = 0;
}

/* One AVR serial programming instruction; returns what the chip shifts out during its fourth byte. */
static unsigned char instruction(const unsigned char *b)
{
    unsigned word = chip.extended << 16 | b[1] << 8 | b[2];
    switch (b[0]) {
    case 0xAC:
        switch (b[1]) {
        case 0x53: return 0x53; /* programming enable: the echo stays out */
        case 0x80: erase(); break;
        case 0xE0: chip.fuse[LOCK] = b[3]; break;
        case 0xA0: chip.fuse[LOW] = b[3]; break;
        case 0xA8: chip.fuse[HIGH] = b[3]; break;
        case 0xA4: chip.fuse[EXTENDED] = b[3]; break;
        }
        break;
    case 0x58: return chip.fuse[b[1] & 0x08 ? HIGH : LOCK];
    case 0x50: return chip.fuse[b[1] & 0x08 ? EXTENDED : LOW];
    case 0x30: return chip.sig[b[2] & 0x03];
    case 0x38: return chip.calibration[b[2] & 0x03];
    case 0x20: return chip.flash[(word * 2) & (FLASH_SIZE - 1)];
    case 0x28: return chip.flash[(word * 2 + 1) & (FLASH_SIZE - 1)];
    case 0x40: load(&chip.flash_page, (b[1] << 8 | b[2]) * 2, b[3]); break;
    case 0x48: load(&chip.flash_page, (b[1] << 8 | b[2]) * 2 + 1, b[3]); break;
    case 0x4C: commit(&chip.flash_page, chip.flash, FLASH_SIZE, word * 2); break;
    case 0x4D: chip.extended = b[2]; break;
    case 0xA0: return chip.eeprom[(b[1] << 8 | b[2]) & (EEPROM_SIZE - 1)];
    case 0xC0: chip.eeprom[(b[1] << 8 | b[2]) & (EEPROM_SIZE - 1)] = b[3]; break;
    case 0xC1: load(&chip.eeprom_page, b[1] << 8 | b[2], b[3]); break;
    case 0xC2: commit(&chip.eeprom_page, chip.eeprom, EEPROM_SIZE, b[1] << 8 | b[2]); break;
    case 0xF0: return 0x00; /* RDY/BSY: ready */
    }
    return b[2];
}

/* Queues a data frame for the host to read: STX, LEN, data, SUM, ETX. */
static void reply(const unsigned char *data, unsigned n)
{
    unsigned char sum = (unsigned char)n;
    unsigned i;
    chip.tx[chip.tx_len++] = STX;
    chip.tx[chip.tx_len++] = (unsigned char)n;
    for (i = 0; i < n; i++) {
        chip.tx[chip.tx_len++] = data[i];
        sum += data[i];
    }
    chip.tx[chip.tx_len++] = (unsigned char)(0 - sum);
    chip.tx[chip.tx_len++] = ETX;
}

/* A whole frame has come in: a command frame (SOH) or a data frame (STX) of the Programming command. */
static void frame(void)
{
    unsigned n = chip.rx[1] ? chip.rx[1] : 256, i;
    unsigned char sum = 0, com = chip.rx[2], status[2];
    for (i = 1; i < n + 3; i++)
        sum += chip.rx[i];
    if (sum != 0) {
        chip.status = NEC_CHECKSUM_ERROR;
        return;
    }
    if (chip.rx[0] == STX) {
        if (!chip.programming || chip.from + n > chip.to + 1) {
            chip.status = chip.programming ? NEC_PARAMETER_ERROR : NEC_NACK;
            return;
        }
        memcpy(chip.flash + chip.from, chip.rx + 2, n);
        chip.from += n;
        chip.programming = chip.rx[n + 3] != ETX;
        chip.status = NEC_ACK;
        return;
    }
    if (com == 0x70) { /* Status: the status frame, then the data that a command left to send */
        status[0] = status[1] = chip.busy ? NEC_BUSY : chip.status;
        if (chip.busy)
            chip.busy--;
        chip.tx_len = chip.tx_pos = 0;
        reply(status, 2);
        if (chip.signature_due)
            reply(chip.sig, 7);
        chip.signature_due = 0;
        return;
    }
    chip.status = NEC_ACK;
    switch (com) {
    case 0x00: /* Reset */
        chip.programming = 0;
        break;
    case 0x20: /* Chip Erase: busy for one Status */
        memset(chip.flash, 0xFF, FLASH_SIZE);
        chip.busy = 1;
        break;
    case 0xC0: /* Silicon Signature */
        chip.signature_due = 1;
        break;
    case 0x40: /* Programming: start and end address, three bytes each */
        chip.from = chip.rx[3] << 16 | chip.rx[4] << 8 | chip.rx[5];
        chip.to = chip.rx[6] << 16 | chip.rx[7] << 8 | chip.rx[8];
        chip.programming = n == 7 && chip.from <= chip.to && chip.to < FLASH_SIZE;
        if (!chip.programming)
            chip.status = NEC_PARAMETER_ERROR;
        break;
    default:
        chip.status = NEC_COMMAND_NUMBER_ERROR;
    }
}

/* One byte each way over CSI: the next byte of the frames queued for the host, 0 when none. */
static unsigned char csi(unsigned char in)
{
    unsigned char out = chip.tx_pos < chip.tx_len ? chip.tx[chip.tx_pos++] : 0x00;
    if (chip.rx_len > 0 || in == SOH || in == STX) {
        chip.rx[chip.rx_len++] = in;
        if (chip.rx_len >= 2 && chip.rx_len == (chip.rx[1] ? chip.rx[1] : 256u) + 4) {
            frame();
            chip.rx_len = 0;
        }
    }
    return out;
}

void chip_spi(const unsigned char *mosi, unsigned char *miso, unsigned n)
{
    unsigned i, k;
    if (chip.len == 7) {
        for (i = 0; i < n; i++)
            miso[i] = csi(mosi[i]);
        return;
    }
    memset(miso, 0xFF, n);
    if (chip.len != 3)
        return;
    /* Four bytes an instruction: the chip echoes the bytes one behind and answers in the fourth. */
    for (i = 0; i < n; i += 4) {
        unsigned char b[4] = { 0, 0, 0, 0 }, out[4];
        for (k = 0; k < 4 && i + k < n; k++)
            b[k] = mosi[i + k];
        out[0] = 0;
        out[1] = b[0];
        out[2] = b[1];
        out[3] = instruction(b);
        for (k = 0; k < 4 && i + k < n; k++)
            miso[i + k] = out[k];
    }
}

/* One 15-bit programming command under PROG_COMMANDS: bits 14 to 8 the command, 7 to 0 the data. */
static void command(unsigned value)
{
    unsigned c = value >> 8, d = value & 0xFF;
    switch (c) {
    case 0x23: chip.mode = d; break;
    case 0x0B: chip.address = (chip.address & 0x00FFFF) | d << 16; break;
    case 0x07: chip.address = (chip.address & 0xFF00FF) | d << 8; break;
    case 0x03: chip.address = (chip.address & 0xFFFF00) | d; break;
    case 0x13: chip.data = d; break;
    case 0x77: /* latch data */
        if (chip.mode == 0x11)
            load(&chip.eeprom_page, chip.address, (unsigned char)chip.data);
        break;
    case 0x31:
        if (chip.mode == 0x80) erase();
        if (chip.mode == 0x11) commit(&chip.eeprom_page, chip.eeprom, EEPROM_SIZE, 0);
        if (chip.mode == 0x40) chip.fuse[LOW] = (unsigned char)chip.data;
        if (chip.mode == 0x20) chip.fuse[LOCK] = (unsigned char)chip.data;
        break;
    case 0x35:
        if (chip.mode == 0x10) commit(&chip.flash_page, chip.flash, FLASH_SIZE, 0);
        if (chip.mode == 0x40) chip.fuse[HIGH] = (unsigned char)chip.data;
        break;
    case 0x39:
        if (chip.mode == 0x40) chip.fuse[EXTENDED] = (unsigned char)chip.data;
        break;
    case 0x32:
        if (chip.mode == 0x04) chip.latch = chip.fuse[LOW];
        if (chip.mode == 0x03) chip.latch = chip.eeprom[chip.address & (EEPROM_SIZE - 1)];
        break;
    case 0x36:
        if (chip.mode == 0x04) chip.latch = chip.fuse[LOCK];
        if (chip.mode == 0x08) chip.latch = chip.calibration[chip.address & 0x03];
        break;
    case 0x3A:
        if (chip.mode == 0x04) chip.latch = chip.fuse[EXTENDED];
        break;
    case 0x3E:
        if (chip.mode == 0x04) chip.latch = chip.fuse[HIGH];
        break;
    }
}

void chip_jtag(int instruction, unsigned bits, const unsigned char *tdi, unsigned char *tdo)
{
    unsigned n = (bits + 7) / 8, i;
    /* IDCODE: version 0, the part number from signature bytes 1 and 2, the maker from byte 0. */
    unsigned long idcode = (unsigned long)chip.sig[1] << 20 | chip.sig[2] << 12 | chip.sig[0] << 1 | 1;
    memset(tdo, chip.len == 3 ? 0x00 : 0xFF, n);
    if (chip.len != 3)
        return;
    if (instruction) {
        tdo[0] = 0x01; /* capture 0001 */
        chip.ir = tdi[0] & 0x0F;
        return;
    }
    switch (chip.ir) {
    case 0x1: /* IDCODE */
        for (i = 0; i < n && i < 4; i++)
            tdo[i] = (unsigned char)(idcode >> (8 * i));
        break;
    case 0x5: /* PROG_COMMANDS */
        tdo[0] = (unsigned char)chip.latch;
        tdo[1] = (unsigned char)(chip.latch >> 8 & 0x7F);
        command(tdi[0] | (tdi[1] & 0x7F) << 8);
        break;
    case 0x6: /* PROG_PAGELOAD: words from the word address on */
        for (i = 0; i < bits / 8; i++)
            load(&chip.flash_page, chip.address * 2 + i, tdi[i]);
        break;
    case 0x7: /* PROG_PAGEREAD: 8 bits, then the bytes from the word address on */
        for (i = 1; i < n; i++)
            tdo[i] = chip.flash[(chip.address * 2 + i - 1) & (FLASH_SIZE - 1)];
        break;
    }
}

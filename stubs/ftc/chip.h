/* The chip wired to the adapter: a plain stand-in for the device, shared by the ftcspi and ftcjtag
 * stand-ins. The setting TARGET_SIGNATURE gives its signature in hex: three bytes for an AVR, seven
 * for a NEC V850; unset, no chip answers and every read gives 0xFF. */
#ifndef CHIP_H
#define CHIP_H

/* Reads TARGET_SIGNATURE; another signature than the one plugged in plugs a new, erased chip. */
void chip_plug(void);
/* One SPI transfer under chip select: n bytes out on MOSI, n bytes back from MISO. */
void chip_spi(const unsigned char *mosi, unsigned char *miso, unsigned n);
/* One scan through the TAP, the instruction register or the data register that it selects: bits
 * in from tdi, the captured bits out to tdo, both least significant bit first. */
void chip_jtag(int instruction, unsigned bits, const unsigned char *tdi, unsigned char *tdo);

#endif

/*
 * STAND-IN for the native WACP stack library (WACP.dll), which cannot be had here. Built into
 * libWACP.so and placed beside the assemblies; Mono resolves [DllImport("WACP.dll")] to it.
 * It exports, with C linkage, only the entry points that Externs.cs binds and the C# code calls.
 * Marshalling as Mono does it: bool is a 4-byte int, strings are 8-bit char*, out-pointers to
 * texts and buffers stay owned by this library.
 *
 * Layouts this stand-in defines (all numbers big-endian):
 *
 * Serialized object (what the stack sends and GetDataHandleExt reads):
 *   u32 class id, u16 version, u16 CRC-16 (CCITT, init 0xFFFF) of the member data,
 *   u32 length of the member data, then the member data: each member in order,
 *   scalars as their bytes, time as u16 year + month, day, hour, minute, second, format,
 *   a static array as its fixed number of elements, a pointer array or text as u16 count +
 *   elements, an object as its whole serialization, a vector as u16 count + serializations.
 *
 * Definition (.bdd holds one, .bdds several one after another):
 *   u32 class id, u16 version, u16 member count, u8 name length, name;
 *   then for each member: u8 type (the WACP_TYPE codes), u16 size (static array length,
 *   1 for a scalar, 0 for a pointer array or vector), u32 class id of an object member (else 0),
 *   u8 name length, name.
 *
 * String table entries:
 *   link entry (.blt one, .blts several): u32 class id, u16 member (0xFFFF names the class
 *   itself), u16 link number;
 *   string entry (.bst one, .bsts several): u8 language, u16 link number, u16 length, text.
 */
#ifndef WACP_STANDIN_H
#define WACP_STANDIN_H
#include <stdint.h>
#include <stddef.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct handle handle;

/* Big-endian numbers, as every layout above holds them. */
static inline uint16_t rd16(const uint8_t *p) { return (uint16_t)(p[0] << 8 | p[1]); }
static inline uint32_t rd32(const uint8_t *p) { return (uint32_t)p[0] << 24 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 8 | p[3]; }
static inline void wr32(uint8_t *p, uint32_t x) { p[0] = x >> 24; p[1] = x >> 16; p[2] = x >> 8; p[3] = x; }

/* wacp_data.c, used by the stack side */
uint8_t *serialize_handle(handle *h, uint32_t *size);
handle *parse_object(const uint8_t *buf);
handle *create_handle(uint32_t classid, uint16_t version);
void close_handle(handle *h);
int set_bytes(handle *h, uint16_t member, const void *data, uint16_t count);
int set_u16(handle *h, uint16_t member, uint16_t value);
extern uint8_t rndz_guid[16];

#endif

/*
 * Stand-in for the native ParserService trace-parser library that 024 (ValvoTix.TraceParser.Net)
 * calls through DllImport. It is not the real parser: it reads a plain framing of its own and
 * fills the same interop structs, so that the managed copying, filtering and formatting run.
 *
 * Trace bytes: little-endian 32-bit words. A packet is a header word, then a timestamp word when
 * bit 7 is set, then (bits 6-0) field words. Header bits: 31-20 signature (0xEEC WiFi, 0xEEA Top),
 * 19-16 initiator, 15-8 event id. A header with another signature is one invalid packet; a packet
 * cut short by the end of the data is invalid and keeps the fields that are there.
 * Dev-trace file: lines "<event id> <packet name> [<field name> ...]" ('#' starts a comment);
 * unnamed events are "EVT_0x<id>", unnamed fields "F<index>". Each field has the subfields "hi"
 * (bits 31-16, shown as hex text) and "lo" (bits 15-0, no display text).
 * NPK file: "NPK" and a zero byte, a 32-bit record count, then records of a 32-bit length and
 * that many bytes; the raw data written out is the records' bytes one after another.
 * Strings the managed side reads as Unicode are UTF-16; text lines are UTF-8.
 */
#define _POSIX_C_SOURCE 200809L
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t wchar16;

typedef struct { uint64_t size; uint8_t *data; } ByteArray;
typedef struct { ByteArray *byte_array; wchar16 *dev_trace, *registers, *strings, *memory_layout; } ParsingContext;
typedef struct { void *list; } PacketsContext;
typedef struct { wchar16 *input_file, *output_file; } NPKContext;

typedef struct { wchar16 *name; uint32_t value; wchar16 *display_value; int32_t display_method; } DebugPacketSubField;
typedef struct { wchar16 *name; uint32_t value; uint64_t sub_field_count; DebugPacketSubField *sub_fields; int32_t is_valid; } DebugPacketField;

#pragma pack(push, 1)
typedef struct { uint32_t signature, initiator, event; int32_t has_timestamp; uint32_t timestamp; int32_t raw_mode; } DebugPacketHeader;
typedef struct { wchar16 *name, *source_name; DebugPacketHeader header; uint64_t field_count; DebugPacketField *fields; int32_t is_valid; } DebugPacket;
typedef struct { uint64_t packet_count; DebugPacket *packets; wchar16 *file_name; } DebugPacketList;
typedef struct { uint64_t count; DebugPacketList *lists; } DebugPacketsList;
typedef struct { uint64_t count; char **strings; wchar16 *file_name; } DebugPacketsText;
typedef struct { uint64_t count; DebugPacketsText *texts; } DebugPacketsTextList;
#pragma pack(pop)

_Static_assert(sizeof(DebugPacketSubField) == 32, "subfield layout");
_Static_assert(sizeof(DebugPacketField) == 40, "field layout");
_Static_assert(sizeof(DebugPacketHeader) == 24, "header layout");
_Static_assert(sizeof(DebugPacket) == 60, "packet layout");
_Static_assert(sizeof(DebugPacketList) == 24 && sizeof(DebugPacketsText) == 24, "list layout");

enum { MAX_FIELDS = 127 };

typedef struct { uint32_t id; char *name; int field_count; char *fields[MAX_FIELDS]; } EventName;
typedef struct { EventName *events; int count; } DevTrace;

typedef struct {
    uint32_t signature, initiator, event, timestamp;
    int has_timestamp, is_valid, foreign, field_count;
    uint32_t fields[MAX_FIELDS];
} Parsed;

static const char *kind_name(int top) { return top ? "TOP" : "WIFI"; }

static char *utf16_to_utf8(const wchar16 *text)
{
    if (!text) return NULL;
    size_t n = 0;
    while (text[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = text[i];
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | c >> 6); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xE0 | c >> 12); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return out;
}

/* Names are ASCII, so widening each byte is enough. */
static wchar16 *to_utf16(const char *text)
{
    size_t n = strlen(text);
    wchar16 *out = malloc((n + 1) * sizeof(wchar16));
    for (size_t i = 0; i <= n; i++) out[i] = (unsigned char)text[i];
    return out;
}

static DevTrace load_dev_trace(const wchar16 *path16)
{
    DevTrace dev = { NULL, 0 };
    char *path = utf16_to_utf8(path16);
    FILE *file = path ? fopen(path, "r") : NULL;
    free(path);
    if (!file) return dev;
    char line[4096];
    while (fgets(line, sizeof line, file)) {
        char *hash = strchr(line, '#');
        if (hash) *hash = 0;
        char *save, *id = strtok_r(line, " \t\r\n", &save), *name = strtok_r(NULL, " \t\r\n", &save);
        if (!id || !name) continue;
        dev.events = realloc(dev.events, (dev.count + 1) * sizeof(EventName));
        EventName *e = &dev.events[dev.count++];
        e->id = (uint32_t)strtoul(id, NULL, 0);
        e->name = strdup(name);
        e->field_count = 0;
        char *field;
        while (e->field_count < MAX_FIELDS && (field = strtok_r(NULL, " \t\r\n", &save))) e->fields[e->field_count++] = strdup(field);
    }
    fclose(file);
    return dev;
}

static void free_dev_trace(DevTrace *dev)
{
    for (int i = 0; i < dev->count; i++) {
        free(dev->events[i].name);
        for (int j = 0; j < dev->events[i].field_count; j++) free(dev->events[i].fields[j]);
    }
    free(dev->events);
}

static const EventName *find_event(const DevTrace *dev, uint32_t id)
{
    for (int i = 0; i < dev->count; i++) if (dev->events[i].id == id) return &dev->events[i];
    return NULL;
}

static void packet_name(const DevTrace *dev, const Parsed *p, char *out, size_t size)
{
    const EventName *e = find_event(dev, p->event);
    if (p->foreign) snprintf(out, size, "INVALID");
    else if (e) snprintf(out, size, "%s", e->name);
    else snprintf(out, size, "EVT_0x%02X", p->event);
}

static void field_name(const DevTrace *dev, const Parsed *p, int index, char *out, size_t size)
{
    const EventName *e = find_event(dev, p->event);
    if (e && index < e->field_count) snprintf(out, size, "%s", e->fields[index]);
    else snprintf(out, size, "F%d", index);
}

static uint32_t read_word(const uint8_t *d) { return d[0] | d[1] << 8 | d[2] << 16 | (uint32_t)d[3] << 24; }

/* Splits the trace bytes into packets; returns the count and sets *out. */
static int parse(const ParsingContext *ctx, int top, Parsed **out)
{
    const ByteArray *bytes = ctx->byte_array;
    uint64_t words = bytes ? bytes->size / 4 : 0, w = 0;
    uint32_t expected = top ? 0xEEA : 0xEEC;
    int count = 0;
    *out = NULL;
    while (w < words) {
        *out = realloc(*out, (count + 1) * sizeof(Parsed));
        Parsed *p = &(*out)[count++];
        memset(p, 0, sizeof *p);
        uint32_t header = read_word(bytes->data + 4 * w++);
        p->signature = header >> 20;
        p->initiator = (header >> 16) & 0xF;
        p->event = (header >> 8) & 0xFF;
        p->foreign = p->signature != expected;
        if (p->foreign) continue;
        p->is_valid = 1;
        p->has_timestamp = (header >> 7) & 1;
        int wanted = header & 0x7F;
        if (p->has_timestamp) {
            if (w < words) p->timestamp = read_word(bytes->data + 4 * w++);
            else p->is_valid = 0;
        }
        while (p->field_count < wanted && w < words) p->fields[p->field_count++] = read_word(bytes->data + 4 * w++);
        if (p->field_count < wanted) p->is_valid = 0;
    }
    return count;
}

static wchar16 *list_name(int top) { return to_utf16(top ? "top_trace" : "wifi_trace"); }

static PacketsContext text_from_yoyo(ParsingContext ctx, int top, int os_systime, float utc_offset)
{
    DevTrace dev = load_dev_trace(ctx.dev_trace);
    Parsed *parsed;
    int count = parse(&ctx, top, &parsed);
    DebugPacketsTextList *list = calloc(1, sizeof *list);
    list->count = 1;
    list->texts = calloc(1, sizeof(DebugPacketsText));
    list->texts->file_name = list_name(top);
    list->texts->count = (uint64_t)count;
    list->texts->strings = calloc(count ? count : 1, sizeof(char *));
    for (int i = 0; i < count; i++) {
        const Parsed *p = &parsed[i];
        size_t size = 256 + (size_t)p->field_count * 160, used = 0;
        char *line = malloc(size), name[128];
        packet_name(&dev, p, name, sizeof name);
        used += snprintf(line + used, size - used, "%d %s_%u %s", i, kind_name(top), p->initiator, name);
        if (p->foreign)
            used += snprintf(line + used, size - used, " 0x%03X", p->signature);
        if (p->has_timestamp && os_systime) {
            double seconds = p->timestamp / 1e6 + utc_offset * 3600.0;
            long whole = (long)seconds;
            long day = ((whole % 86400) + 86400) % 86400;
            used += snprintf(line + used, size - used, " %02ld:%02ld:%02ld.%06ld", day / 3600, day / 60 % 60, day % 60,
                             (long)((seconds - whole) * 1e6 + 0.5) % 1000000);
        } else if (p->has_timestamp) {
            used += snprintf(line + used, size - used, " ts=%u", p->timestamp);
        }
        for (int f = 0; f < p->field_count; f++) {
            char field[128];
            field_name(&dev, p, f, field, sizeof field);
            used += snprintf(line + used, size - used, " %s=0x%08X", field, p->fields[f]);
        }
        list->texts->strings[i] = line;
    }
    free(parsed);
    free_dev_trace(&dev);
    return (PacketsContext){ list };
}

static PacketsContext packets_from_yoyo(ParsingContext ctx, int top)
{
    DevTrace dev = load_dev_trace(ctx.dev_trace);
    Parsed *parsed;
    int count = parse(&ctx, top, &parsed);
    DebugPacketsList *list = calloc(1, sizeof *list);
    list->count = 1;
    list->lists = calloc(1, sizeof(DebugPacketList));
    list->lists->file_name = list_name(top);
    list->lists->packet_count = (uint64_t)count;
    list->lists->packets = calloc(count ? count : 1, sizeof(DebugPacket));
    for (int i = 0; i < count; i++) {
        const Parsed *p = &parsed[i];
        DebugPacket *packet = &list->lists->packets[i];
        char text[128];
        packet_name(&dev, p, text, sizeof text);
        packet->name = to_utf16(text);
        snprintf(text, sizeof text, "%s_%u", kind_name(top), p->initiator);
        packet->source_name = to_utf16(text);
        packet->header = (DebugPacketHeader){ p->signature, p->initiator, p->event, p->has_timestamp, p->timestamp, 0 };
        packet->is_valid = p->is_valid;
        packet->field_count = (uint64_t)p->field_count;
        packet->fields = calloc(p->field_count ? p->field_count : 1, sizeof(DebugPacketField));
        for (int f = 0; f < p->field_count; f++) {
            DebugPacketField *field = &packet->fields[f];
            field_name(&dev, p, f, text, sizeof text);
            field->name = to_utf16(text);
            field->value = p->fields[f];
            field->is_valid = 1;
            field->sub_field_count = 2;
            field->sub_fields = calloc(2, sizeof(DebugPacketSubField));
            field->sub_fields[0] = (DebugPacketSubField){ to_utf16("hi"), p->fields[f] >> 16, NULL, 1 };
            snprintf(text, sizeof text, "0x%04X", p->fields[f] >> 16);
            field->sub_fields[0].display_value = to_utf16(text);
            field->sub_fields[1] = (DebugPacketSubField){ to_utf16("lo"), p->fields[f] & 0xFFFF, NULL, 0 };
        }
    }
    free(parsed);
    free_dev_trace(&dev);
    return (PacketsContext){ list };
}

static void dispose_text(PacketsContext context)
{
    DebugPacketsTextList *list = context.list;
    if (!list) return;
    for (uint64_t i = 0; i < list->count; i++) {
        for (uint64_t j = 0; j < list->texts[i].count; j++) free(list->texts[i].strings[j]);
        free(list->texts[i].strings);
        free(list->texts[i].file_name);
    }
    free(list->texts);
    free(list);
}

static void dispose_packets(PacketsContext context)
{
    DebugPacketsList *list = context.list;
    if (!list) return;
    for (uint64_t i = 0; i < list->count; i++) {
        DebugPacketList *packets = &list->lists[i];
        for (uint64_t j = 0; j < packets->packet_count; j++) {
            DebugPacket *packet = &packets->packets[j];
            for (uint64_t f = 0; f < packet->field_count; f++) {
                for (uint64_t s = 0; s < packet->fields[f].sub_field_count; s++) {
                    free(packet->fields[f].sub_fields[s].name);
                    free(packet->fields[f].sub_fields[s].display_value);
                }
                free(packet->fields[f].sub_fields);
                free(packet->fields[f].name);
            }
            free(packet->fields);
            free(packet->name);
            free(packet->source_name);
        }
        free(packets->packets);
        free(packets->file_name);
    }
    free(list->lists);
    free(list);
}

EXPORT PacketsContext GetWifiDebugPacketsFromYoyo(ParsingContext ctx) { return packets_from_yoyo(ctx, 0); }
EXPORT PacketsContext GetWifiDebugPacketsTextFromYoyo(ParsingContext ctx) { return text_from_yoyo(ctx, 0, 0, 0); }
EXPORT PacketsContext GetWifiDebugPacketsTextFromYoyoWithOsSystime(ParsingContext ctx, float utc_offset) { return text_from_yoyo(ctx, 0, 1, utc_offset); }
EXPORT void DisposeWifiPacketsTextContext(PacketsContext context) { dispose_text(context); }
EXPORT void DisposeWifiPacketsContext(PacketsContext context) { dispose_packets(context); }

EXPORT PacketsContext GetTopDebugPacketsFromYoyo(ParsingContext ctx) { return packets_from_yoyo(ctx, 1); }
EXPORT PacketsContext GetTopDebugPacketsTextFromYoyo(ParsingContext ctx) { return text_from_yoyo(ctx, 1, 0, 0); }
EXPORT void DisposeTopPacketsTextContext(PacketsContext context) { dispose_text(context); }
EXPORT void DisposeTopTopPacketsContext(PacketsContext context) { dispose_packets(context); }

EXPORT int32_t ParseNpkGetRawData(NPKContext ctx)
{
    char *in_path = utf16_to_utf8(ctx.input_file), *out_path = utf16_to_utf8(ctx.output_file);
    FILE *in = in_path ? fopen(in_path, "rb") : NULL, *out = NULL;
    uint8_t head[8];
    int ok = 0;
    if (in && fread(head, 1, 8, in) == 8 && memcmp(head, "NPK", 4) == 0 && (out = out_path ? fopen(out_path, "wb") : NULL)) {
        uint32_t records = read_word(head + 4);
        ok = 1;
        for (uint32_t r = 0; ok && r < records; r++) {
            uint8_t length_bytes[4];
            if (fread(length_bytes, 1, 4, in) != 4) { ok = 0; break; }
            uint32_t length = read_word(length_bytes);
            uint8_t *record = malloc(length ? length : 1);
            ok = fread(record, 1, length, in) == length && fwrite(record, 1, length, out) == length;
            free(record);
        }
    }
    if (in) fclose(in);
    if (out) fclose(out);
    free(in_path);
    free(out_path);
    return ok;
}

/*
 * Stand-in for the Windows Native Wifi library (wlanapi.dll), which cannot be had here.
 * It exports the wlanapi functions that WiFi.Core (025) calls and behaves as a plain adapter
 * described by a text file that the tester writes: the interfaces it lists, the reply of each
 * query/set/method OID, the host-command responses and the initial contents of the memories
 * that the debug OIDs and host commands reach. No answer is fixed here. The file is
 * $WLANAPI_DEVICE_FILE, else ./wlanapi-device.txt; it is read again whenever it changes, which
 * also drops written memory and queued responses. No file means no interface.
 *
 * File lines (numbers and bytes in hex without 0x, "-" is no bytes, '#' starts a comment):
 *   interface <guid> <state> <description...>  a listed adapter (state: WLAN_INTERFACE_STATE)
 *   oid <oid>[@<offset>=<bytes>] <bytes>       reply data of a query or method OID; with @ only
 *                                              when the request data holds <bytes> at <offset>
 *   oid-status <oid> <status>                  driver return code of that OID (0 = success)
 *   hcmd <group> <cmd> <bytes>                 response payload of a host command
 *   hcmd-pending <count>                       polls answered "pending" before each response
 *   mem <space> <address> <bytes>              initial memory; space: csr (direct register OID),
 *                                              indirect (indirect OID, register command),
 *                                              lmac1, lmac2, umac (memory host commands)
 *   query <opcode> <bytes>                     WlanQueryInterface data of an opcode
 *
 * An OID request is an 8-byte header {u32 oid, u16 command (1 query, 2 set, 3 method),
 * u16 reserved}, for private OIDs a 12-byte extended header {u32 length, u16 command,
 * u16 flags, u32 return code}, then the data; the reply repeats the headers with the return
 * code filled in, then the reply data.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define EXPORT __attribute__((visibility("default")))
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_NOT_SUPPORTED 50u
#define ERROR_INSUFFICIENT_BUFFER 122u
#define NDIS_STATUS_NOT_SUPPORTED 0xC00000BBu
#define NDIS_STATUS_INVALID_LENGTH 0xC0010014u

#define OID_DIRECT_ACCESS 0xFF400001u
#define OID_INDIRECT_ACCESS 0xFF400002u
#define OID_HOST_COMMAND 0xFF400007u
#define OID_HOST_COMMAND_RESPONSE 0xFF400008u
#define HOST_COMMAND_BUFFER 2560u
#define DEBUG_GROUP 0x0F
#define MEMORY_COMMAND_MAX_BYTES 80u

typedef uint32_t DWORD;
typedef struct { uint8_t b[16]; } guid_t;

enum { SPACE_CSR, SPACE_INDIRECT, SPACE_LMAC1, SPACE_LMAC2, SPACE_UMAC, SPACE_COUNT };
static const char *space_names[SPACE_COUNT] = { "csr", "indirect", "lmac1", "lmac2", "umac" };

typedef struct { guid_t guid; int32_t state; char description[256]; } iface_t;
typedef struct { uint32_t oid; int has_match; uint32_t offset; uint8_t *match; size_t match_len; uint8_t *reply; size_t reply_len; } oid_t;
typedef struct { uint32_t oid; uint32_t status; } oid_status_t;
typedef struct { uint32_t group, cmd; uint8_t *payload; size_t len; } hcmd_t;
typedef struct { int32_t opcode; uint8_t *data; size_t len; } query_t;
typedef struct { int space; uint32_t base; uint8_t bytes[4096]; } page_t;

#define PUSH(array, count, item) do { (array) = realloc((array), ((count) + 1) * sizeof(*(array))); (array)[(count)++] = (item); } while (0)

static struct {
    iface_t *ifaces; size_t n_ifaces;
    oid_t *oids; size_t n_oids;
    oid_status_t *statuses; size_t n_statuses;
    hcmd_t *hcmds; size_t n_hcmds;
    query_t *queries; size_t n_queries;
    page_t **pages; size_t n_pages;
    unsigned pending_polls;
    int queued; uint8_t q_cmd, q_group; uint8_t *q_payload; size_t q_len; unsigned q_pending; uint16_t seq;
} dev;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char loaded_path[4096];
static struct stat loaded_stat;
static int loaded;
static int client_token;

static uint16_t rd16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t rd32(const uint8_t *p) { return (uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24; }
static void wr16(uint8_t *p, uint16_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static void wr32(uint8_t *p, uint32_t v) { for (int i = 0; i < 4; i++) p[i] = (uint8_t)(v >> (8 * i)); }

static void reset_device(void)
{
    for (size_t i = 0; i < dev.n_oids; i++) { free(dev.oids[i].match); free(dev.oids[i].reply); }
    for (size_t i = 0; i < dev.n_hcmds; i++) free(dev.hcmds[i].payload);
    for (size_t i = 0; i < dev.n_queries; i++) free(dev.queries[i].data);
    for (size_t i = 0; i < dev.n_pages; i++) free(dev.pages[i]);
    free(dev.ifaces); free(dev.oids); free(dev.statuses); free(dev.hcmds); free(dev.queries); free(dev.pages); free(dev.q_payload);
    memset(&dev, 0, sizeof(dev));
}

/* "-" is no bytes; anything else must be an even count of hex digits. */
static int parse_hex(const char *text, uint8_t **bytes, size_t *len)
{
    size_t n = strlen(text);
    *bytes = NULL; *len = 0;
    if (strcmp(text, "-") == 0) return 1;
    if (n == 0 || n % 2) return 0;
    *bytes = malloc(n / 2);
    for (size_t i = 0; i < n / 2; i++) {
        unsigned v;
        if (sscanf(text + 2 * i, "%2x", &v) != 1) { free(*bytes); *bytes = NULL; return 0; }
        (*bytes)[i] = (uint8_t)v;
    }
    *len = n / 2;
    return 1;
}

static int parse_guid(const char *text, guid_t *g)
{
    unsigned d1, d2, d3, d4[8];
    if (sscanf(text, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x", &d1, &d2, &d3, &d4[0], &d4[1], &d4[2], &d4[3], &d4[4], &d4[5], &d4[6], &d4[7]) != 11) return 0;
    wr32(g->b, d1); wr16(g->b + 4, (uint16_t)d2); wr16(g->b + 6, (uint16_t)d3);
    for (int i = 0; i < 8; i++) g->b[8 + i] = (uint8_t)d4[i];
    return 1;
}

static page_t *find_page(int space, uint32_t address, int create)
{
    uint32_t base = address & ~4095u;
    for (size_t i = 0; i < dev.n_pages; i++)
        if (dev.pages[i]->space == space && dev.pages[i]->base == base) return dev.pages[i];
    if (!create) return NULL;
    page_t *page = calloc(1, sizeof(page_t));
    page->space = space; page->base = base;
    PUSH(dev.pages, dev.n_pages, page);
    return page;
}

/* Memory never written reads as zero. */
static void mem_read(int space, uint32_t address, uint8_t *out, size_t n)
{
    for (size_t i = 0; i < n; i++) {
        page_t *page = find_page(space, address + (uint32_t)i, 0);
        out[i] = page ? page->bytes[(address + i) & 4095u] : 0;
    }
}

static void mem_write(int space, uint32_t address, const uint8_t *data, size_t n)
{
    for (size_t i = 0; i < n; i++) find_page(space, address + (uint32_t)i, 1)->bytes[(address + i) & 4095u] = data[i];
}

static void parse_line(char *line)
{
    char keyword[32], first[4096], second[4096];
    int rest = 0;
    char *hash = strchr(line, '#');
    if (hash) *hash = 0;
    if (sscanf(line, "%31s", keyword) != 1) return;
    if (strcmp(keyword, "interface") == 0) {
        iface_t iface = { 0 };
        char guid[64];
        if (sscanf(line, "%*s %63s %d %n", guid, &iface.state, &rest) < 2 || !parse_guid(guid, &iface.guid)) goto bad;
        snprintf(iface.description, sizeof(iface.description), "%s", line + rest);
        iface.description[strcspn(iface.description, "\r\n")] = 0;
        PUSH(dev.ifaces, dev.n_ifaces, iface);
    } else if (strcmp(keyword, "hcmd-pending") == 0) {
        if (sscanf(line, "%*s %u", &dev.pending_polls) != 1) goto bad;
    } else if (strcmp(keyword, "oid-status") == 0) {
        oid_status_t status;
        if (sscanf(line, "%*s %x %x", &status.oid, &status.status) != 2) goto bad;
        PUSH(dev.statuses, dev.n_statuses, status);
    } else {
        /* The remaining kinds end with a byte string, which may be long. */
        char *bytes_text = malloc(strlen(line) + 1);
        int ok = 0;
        if (strcmp(keyword, "oid") == 0 && sscanf(line, "%*s %4095s %s", first, bytes_text) == 2) {
            oid_t oid = { 0 };
            char *at = strchr(first, '@');
            if (at) {
                *at = 0;
                char *equals = strchr(at + 1, '=');
                oid.has_match = equals && sscanf(at + 1, "%x", &oid.offset) == 1 && parse_hex(equals + 1, &oid.match, &oid.match_len);
            }
            ok = sscanf(first, "%x", &oid.oid) == 1 && (!at || oid.has_match) && parse_hex(bytes_text, &oid.reply, &oid.reply_len);
            if (ok) PUSH(dev.oids, dev.n_oids, oid);
        } else if (strcmp(keyword, "hcmd") == 0 && sscanf(line, "%*s %4095s %4095s %s", first, second, bytes_text) == 3) {
            hcmd_t hcmd = { 0 };
            ok = sscanf(first, "%x", &hcmd.group) == 1 && sscanf(second, "%x", &hcmd.cmd) == 1 && parse_hex(bytes_text, &hcmd.payload, &hcmd.len);
            if (ok) PUSH(dev.hcmds, dev.n_hcmds, hcmd);
        } else if (strcmp(keyword, "mem") == 0 && sscanf(line, "%*s %4095s %4095s %s", first, second, bytes_text) == 3) {
            uint32_t address; uint8_t *bytes; size_t len;
            for (int space = 0; space < SPACE_COUNT; space++) {
                if (strcmp(first, space_names[space]) == 0 && sscanf(second, "%x", &address) == 1 && parse_hex(bytes_text, &bytes, &len)) {
                    mem_write(space, address, bytes, len);
                    free(bytes);
                    ok = 1;
                }
            }
        } else if (strcmp(keyword, "query") == 0 && sscanf(line, "%*s %4095s %s", first, bytes_text) == 2) {
            query_t query = { 0 };
            ok = sscanf(first, "%i", &query.opcode) == 1 && parse_hex(bytes_text, &query.data, &query.len);
            if (ok) PUSH(dev.queries, dev.n_queries, query);
        }
        free(bytes_text);
        if (!ok) goto bad;
    }
    return;
bad:
    fprintf(stderr, "wlanapi stand-in: bad device line: %s\n", line);
}

static void refresh(void)
{
    const char *path = getenv("WLANAPI_DEVICE_FILE");
    struct stat st;
    if (!path || !*path) path = "wlanapi-device.txt";
    int exists = stat(path, &st) == 0;
    if (loaded && strcmp(path, loaded_path) == 0 &&
        (exists ? (loaded_stat.st_size == st.st_size && loaded_stat.st_mtim.tv_sec == st.st_mtim.tv_sec && loaded_stat.st_mtim.tv_nsec == st.st_mtim.tv_nsec)
                : loaded_stat.st_size == -1))
        return;
    reset_device();
    loaded = 1;
    snprintf(loaded_path, sizeof(loaded_path), "%s", path);
    if (!exists) { loaded_stat.st_size = -1; return; }
    loaded_stat = st;
    FILE *file = fopen(path, "r");
    if (!file) return;
    char *line = NULL;
    size_t capacity = 0;
    while (getline(&line, &capacity, file) > 0) parse_line(line);
    free(line);
    fclose(file);
}

static iface_t *find_iface(const guid_t *guid)
{
    for (size_t i = 0; guid && i < dev.n_ifaces; i++)
        if (memcmp(dev.ifaces[i].guid.b, guid->b, 16) == 0) return &dev.ifaces[i];
    return NULL;
}

static void queue_response(uint8_t cmd, uint8_t group, const uint8_t *payload, size_t len)
{
    free(dev.q_payload);
    dev.q_payload = malloc(len ? len : 1);
    if (len) memcpy(dev.q_payload, payload, len);
    dev.q_len = len; dev.q_cmd = cmd; dev.q_group = group;
    dev.q_pending = dev.pending_polls; dev.queued = 1;
}

/* Debug memory command {u16 op, u16 lmac, u32 address, u32 dwords, data} -> {u32 status, u32 dwords, data}. */
static void memory_command(uint8_t cmd, const uint8_t *data, size_t len)
{
    uint16_t op = rd16(data), lmac = rd16(data + 2);
    uint32_t address = rd32(data + 4), dwords = rd32(data + 8), bytes = dwords * 4;
    int space = cmd == 1 ? SPACE_UMAC : (lmac == 1 ? SPACE_LMAC2 : SPACE_LMAC1);
    uint8_t response[8 + MEMORY_COMMAND_MAX_BYTES] = { 0 };
    size_t response_len = 8;
    wr32(response + 4, dwords);
    if (bytes > MEMORY_COMMAND_MAX_BYTES || (op == 1 && bytes > len - 12)) {
        wr32(response, 4); /* memory length failure */
    } else if (op == 0) {
        mem_read(space, address, response + 8, bytes);
        response_len += bytes;
    } else {
        mem_write(space, address, data + 12, bytes);
    }
    queue_response(cmd, DEBUG_GROUP, response, response_len);
}

/* Register command {u16 op, u32 length, u16 lmac, u32 block, u32 address, u8 data[4]} -> {u32 status, u32 length, u8 data[4]}. */
static void register_command(uint8_t cmd, const uint8_t *data)
{
    uint16_t op = rd16(data);
    uint32_t length = rd32(data + 2), address = rd32(data + 12);
    uint8_t response[12] = { 0 };
    wr32(response + 4, length);
    if (length != 1) {
        wr32(response, 3); /* length failure */
    } else if (op == 0) {
        mem_read(SPACE_INDIRECT, address, response + 8, 4);
    } else {
        mem_write(SPACE_INDIRECT, address, data + 16, 4);
        memcpy(response + 8, data + 16, 4);
    }
    queue_response(cmd, DEBUG_GROUP, response, sizeof(response));
}

/* Host command {u8 cmd, u8 group, u16 reserved, u32 length, u32 queue, u32 response required, data}. */
static void host_command(const uint8_t *data, size_t len)
{
    uint8_t cmd = data[0], group = data[1];
    uint32_t length = rd32(data + 4);
    const uint8_t *payload = data + 16;
    if (length > len - 16) length = (uint32_t)(len - 16);
    dev.queued = 0;
    for (size_t i = 0; i < dev.n_hcmds; i++) {
        if (dev.hcmds[i].group == group && dev.hcmds[i].cmd == cmd) {
            queue_response(cmd, group, dev.hcmds[i].payload, dev.hcmds[i].len);
            return;
        }
    }
    if (group == DEBUG_GROUP && (cmd == 0 || cmd == 1) && length >= 12) memory_command(cmd, payload, length);
    else if (group == DEBUG_GROUP && cmd == 9 && length >= 20) register_command(cmd, payload);
    /* Any other command gets no response, so the next poll finds the slot free. */
}

/* Poll {u32 status, u32 length, u8 data[2560], u32 queue}: 0 free, 1 full, 2 pending. */
static void host_command_response(const uint8_t *data, size_t len, uint8_t **reply, size_t *reply_len)
{
    uint8_t *out = calloc(1, 12 + HOST_COMMAND_BUFFER);
    wr32(out + 8 + HOST_COMMAND_BUFFER, len >= 12 + HOST_COMMAND_BUFFER ? rd32(data + 8 + HOST_COMMAND_BUFFER) : 9);
    if (dev.queued && dev.q_pending > 0) {
        dev.q_pending--;
        wr32(out, 2);
    } else if (dev.queued) {
        size_t n = dev.q_len < HOST_COMMAND_BUFFER - 4 ? dev.q_len : HOST_COMMAND_BUFFER - 4;
        wr32(out, 1);
        wr32(out + 4, (uint32_t)n);
        out[8] = dev.q_cmd; out[9] = dev.q_group; wr16(out + 10, dev.seq++);
        memcpy(out + 12, dev.q_payload, n);
        dev.queued = 0;
    }
    *reply = out;
    *reply_len = 12 + HOST_COMMAND_BUFFER;
}

/* Returns the driver status of one OID request and its reply data. */
static uint32_t handle_oid(uint32_t oid, uint16_t command, const uint8_t *data, size_t len, uint8_t **reply, size_t *reply_len)
{
    *reply = NULL; *reply_len = 0;
    for (size_t i = 0; i < dev.n_statuses; i++)
        if (dev.statuses[i].oid == oid && dev.statuses[i].status != 0) return dev.statuses[i].status;
    switch (oid) {
    case OID_DIRECT_ACCESS: /* {u32 value, u32 address} */
        if (len < 8) return NDIS_STATUS_INVALID_LENGTH;
        if (command == 2) { mem_write(SPACE_CSR, rd32(data + 4), data, 4); return 0; }
        *reply = malloc(4); *reply_len = 4;
        mem_read(SPACE_CSR, rd32(data + 4), *reply, 4);
        return 0;
    case OID_INDIRECT_ACCESS: { /* {u8 data[n], u32 buffer length, u32 address} */
        if (len < 8) return NDIS_STATUS_INVALID_LENGTH;
        size_t n = len - 8;
        uint32_t buffer_length = rd32(data + n), address = rd32(data + n + 4);
        if (buffer_length > n) return NDIS_STATUS_INVALID_LENGTH;
        if (command == 2) { mem_write(SPACE_INDIRECT, address, data, buffer_length); return 0; }
        *reply = malloc(buffer_length ? buffer_length : 1); *reply_len = buffer_length;
        mem_read(SPACE_INDIRECT, address, *reply, buffer_length);
        return 0;
    }
    case OID_HOST_COMMAND:
        if (command != 2) return NDIS_STATUS_NOT_SUPPORTED;
        if (len < 16) return NDIS_STATUS_INVALID_LENGTH;
        host_command(data, len);
        return 0;
    case OID_HOST_COMMAND_RESPONSE:
        host_command_response(data, len, reply, reply_len);
        return 0;
    }
    for (size_t i = 0; i < dev.n_oids; i++) {
        oid_t *entry = &dev.oids[i];
        if (entry->oid != oid) continue;
        if (entry->has_match && (entry->offset + entry->match_len > len || memcmp(data + entry->offset, entry->match, entry->match_len) != 0)) continue;
        if (command != 2 && entry->reply_len) {
            *reply = malloc(entry->reply_len);
            memcpy(*reply, entry->reply, entry->reply_len);
            *reply_len = entry->reply_len;
        }
        return 0;
    }
    return NDIS_STATUS_NOT_SUPPORTED;
}

/* Same rule as WifiDriverOidExtension.IsWrappedOid: wrapped OIDs have no extended header. */
static int is_wrapped(uint32_t oid)
{
    uint32_t type = oid & 0x00FF0000u, group = oid & 0xFF000000u;
    return type == 0 || type == 0x00100000u || (group == 0xFF000000u && type == 0x00A00000u);
}

EXPORT DWORD WlanOpenHandle(DWORD clientVersion, void *reserved, DWORD *negotiatedVersion, void **clientHandle)
{
    (void)reserved;
    if (!negotiatedVersion || !clientHandle || clientVersion == 0) return ERROR_INVALID_PARAMETER;
    *negotiatedVersion = clientVersion < 2 ? clientVersion : 2;
    *clientHandle = &client_token;
    return 0;
}

EXPORT DWORD WlanCloseHandle(void *clientHandle, void *reserved)
{
    (void)reserved;
    return clientHandle ? 0 : ERROR_INVALID_PARAMETER;
}

EXPORT void WlanFreeMemory(void *memory) { free(memory); }

/* {u32 count, u32 index} then per interface {guid, wchar description[256], u32 state}. */
EXPORT DWORD WlanEnumInterfaces(void *clientHandle, void *reserved, void **interfaceList)
{
    (void)reserved;
    if (!clientHandle || !interfaceList) return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    refresh();
    const size_t entry = 16 + 512 + 4;
    uint8_t *list = calloc(1, 8 + dev.n_ifaces * entry);
    wr32(list, (uint32_t)dev.n_ifaces);
    for (size_t i = 0; i < dev.n_ifaces; i++) {
        uint8_t *item = list + 8 + i * entry;
        memcpy(item, dev.ifaces[i].guid.b, 16);
        for (size_t c = 0; c < 255 && dev.ifaces[i].description[c]; c++) wr16(item + 16 + 2 * c, (uint8_t)dev.ifaces[i].description[c]);
        wr32(item + 16 + 512, (uint32_t)dev.ifaces[i].state);
    }
    pthread_mutex_unlock(&lock);
    *interfaceList = list;
    return 0;
}

EXPORT DWORD WlanIhvControl(void *clientHandle, const guid_t *interfaceGuid, DWORD type, DWORD inSize, void *inBuffer,
                            DWORD outSize, void *outBuffer, DWORD *bytesReturned)
{
    const uint8_t *in = inBuffer;
    uint8_t *out = outBuffer, *reply = NULL;
    size_t reply_len = 0;
    DWORD rc = 0;
    if (bytesReturned) *bytesReturned = 0;
    if (!clientHandle || !in || !out || !bytesReturned || inSize < 8) return ERROR_INVALID_PARAMETER;
    if (type != 1) return ERROR_NOT_SUPPORTED; /* only the driver channel is served */
    pthread_mutex_lock(&lock);
    refresh();
    uint32_t oid = rd32(in);
    int extended = !is_wrapped(oid);
    size_t headers = extended ? 20 : 8;
    if (!find_iface(interfaceGuid) || inSize < headers) { rc = ERROR_INVALID_PARAMETER; goto done; }
    uint32_t status = handle_oid(oid, rd16(in + 4), in + headers, inSize - headers, &reply, &reply_len);
    if (!extended && status) { rc = ERROR_NOT_SUPPORTED; goto done; }
    *bytesReturned = (DWORD)(headers + reply_len);
    if (headers + reply_len > outSize) { rc = ERROR_INSUFFICIENT_BUFFER; goto done; }
    memcpy(out, in, 8);
    if (extended) {
        wr32(out + 8, (uint32_t)(12 + reply_len));
        memcpy(out + 12, in + 12, 4);
        wr32(out + 16, status);
    }
    if (reply_len) memcpy(out + headers, reply, reply_len);
done:
    pthread_mutex_unlock(&lock);
    free(reply);
    return rc;
}

/* The interface state comes from its interface line; other opcodes from query lines. */
EXPORT DWORD WlanQueryInterface(void *clientHandle, const guid_t *interfaceGuid, int32_t opcode, void *reserved,
                                DWORD *dataSize, void **data, int32_t *valueType)
{
    (void)reserved;
    DWORD rc = ERROR_NOT_SUPPORTED;
    if (!clientHandle || !dataSize || !data) return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    refresh();
    iface_t *iface = find_iface(interfaceGuid);
    *data = NULL; *dataSize = 0;
    if (valueType) *valueType = 0;
    if (!iface) rc = ERROR_INVALID_PARAMETER;
    for (size_t i = 0; iface && i < dev.n_queries; i++) {
        if (dev.queries[i].opcode == opcode) {
            *data = malloc(dev.queries[i].len ? dev.queries[i].len : 1);
            memcpy(*data, dev.queries[i].data, dev.queries[i].len);
            *dataSize = (DWORD)dev.queries[i].len;
            rc = 0;
            break;
        }
    }
    if (iface && rc && opcode == 6) {
        *data = malloc(4);
        wr32(*data, (uint32_t)iface->state);
        *dataSize = 4;
        rc = 0;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

/* A set value is what later queries of that opcode return. */
EXPORT DWORD WlanSetInterface(void *clientHandle, const guid_t *interfaceGuid, int32_t opcode, DWORD dataSize, const void *data, void *reserved)
{
    (void)reserved;
    DWORD rc = 0;
    if (!clientHandle || (!data && dataSize)) return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    refresh();
    if (!find_iface(interfaceGuid)) {
        rc = ERROR_INVALID_PARAMETER;
    } else {
        query_t query = { opcode, malloc(dataSize ? dataSize : 1), dataSize };
        memcpy(query.data, data, dataSize);
        size_t i = 0;
        while (i < dev.n_queries && dev.queries[i].opcode != opcode) i++;
        if (i < dev.n_queries) { free(dev.queries[i].data); dev.queries[i] = query; }
        else PUSH(dev.queries, dev.n_queries, query);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

EXPORT DWORD WlanReasonCodeToString(DWORD reasonCode, DWORD bufferSize, char *buffer, void *reserved)
{
    (void)reserved;
    if (!buffer || bufferSize == 0) return ERROR_INVALID_PARAMETER;
    snprintf(buffer, bufferSize, "Reason code %u", reasonCode);
    return 0;
}

EXPORT DWORD WlanRegisterNotification(void *clientHandle, DWORD source, int32_t ignoreDuplicate, void *callback,
                                      void *context, void *reserved, DWORD *previousSource)
{
    (void)source; (void)ignoreDuplicate; (void)callback; (void)context; (void)reserved;
    if (previousSource) *previousSource = 0;
    return clientHandle ? 0 : ERROR_INVALID_PARAMETER;
}

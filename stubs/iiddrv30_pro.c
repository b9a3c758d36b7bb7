/*
 * Stand-in for the RFID reader's native driver IIDDRV30_PRO.DLL and the reader behind it.
 * It is not the maker's driver: it holds only the entry points RFIDClass calls, and keeps
 * the reader, its port and the tags in the field in this process, set by the environment:
 *   IIDDRV_PORT       the port the reader is plugged into (default "COM1:")
 *   IIDDRV_READER_ID  the number the reader answers with; unset means no reader on the port
 *   IIDDRV_TAGS       the UIDs in hex of the tags in the field, separated by commas; each
 *                     identify answers the next one in turn, from the first after c_initialize
 * Results: 0 is success, anything else an error. Data buffers are length-prefixed:
 * Data[0] is the count, then the bytes.
 * Build: gcc -shared -fPIC -o stubs/IIDDRV30_PRO.DLL stubs/iiddrv30_pro.c
 */
#include <stdlib.h>
#include <string.h>

#define MAX_TAGS 16
#define MAX_UID 31
#define BANKS 4
#define BANK_SIZE 65536

enum { OK = 0, ERR_PORT = 1, ERR_NO_READER = 2, ERR_NO_TAG = 3, ERR_RANGE = 4 };

typedef struct {
    int uid_len;
    unsigned char uid[MAX_UID];
    unsigned char memory[BANKS][BANK_SIZE];
} tag_t;

static char port_name[64];
static int port_open, port_handle, next_handle = 1;
static int interface_type = 1356, protocol_type, page;
static unsigned int system_mask = 0xFF;
static int timeout = 1000;
static tag_t tags[MAX_TAGS];
static int tag_count, next_tag;
static tag_t *last_tag;

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value ? value : fallback;
}

static int port_valid(void)
{
    return port_open && strcmp(port_name, setting("IIDDRV_PORT", "COM1:")) == 0;
}

static int reader_ready(void)
{
    return port_valid() && getenv("IIDDRV_READER_ID") != NULL;
}

/* The tag with this UID, made with zeroed memory the first time it is seen. */
static tag_t *tag_for(const unsigned char *uid, int uid_len)
{
    for (int t = 0; t < tag_count; t++)
        if (tags[t].uid_len == uid_len && memcmp(tags[t].uid, uid, uid_len) == 0)
            return &tags[t];
    if (tag_count == MAX_TAGS)
        return NULL;
    tags[tag_count].uid_len = uid_len;
    memcpy(tags[tag_count].uid, uid, uid_len);
    return &tags[tag_count++];
}

/* Parses IIDDRV_TAGS into the tags now in the field; returns how many there are. */
static int field(tag_t **in_field)
{
    const char *p = setting("IIDDRV_TAGS", "");
    int count = 0;
    while (*p && count < MAX_TAGS) {
        unsigned char uid[MAX_UID];
        int len = 0;
        while (*p && *p != ',') {
            char hex[3] = { p[0], p[1], 0 };
            if (!p[1] || p[1] == ',' || len == MAX_UID)
                return count;
            uid[len++] = (unsigned char)strtol(hex, NULL, 16);
            p += 2;
        }
        if (len > 0 && (in_field[count] = tag_for(uid, len)) != NULL)
            count++;
        if (*p == ',')
            p++;
    }
    return count;
}

/* The tag in the field whose UID the given bare identifier starts with. */
static tag_t *tag_in_field(const unsigned char *identifier)
{
    tag_t *in_field[MAX_TAGS];
    int count = field(in_field);
    for (int t = 0; t < count; t++) {
        int b = 0;
        while (b < in_field[t]->uid_len && identifier[b] == in_field[t]->uid[b])
            b++;
        if (b == in_field[t]->uid_len)
            return in_field[t];
    }
    return NULL;
}

/* The memory at from..from+length of the tag, or NULL when it is out of range. */
static unsigned char *memory_at(tag_t *tag, int from, int length)
{
    if (from < 0 || length < 0 || from + length > BANK_SIZE)
        return NULL;
    return tag->memory[interface_type == 868 ? page : 0] + from;
}

unsigned char c_set_port_type(unsigned char type, const char *name)
{
    (void)type;
    strncpy(port_name, name ? name : "", sizeof port_name - 1);
    return OK;
}

unsigned char c_initialize(void)
{
    port_open = 1;
    if (!port_valid()) {
        port_open = 0;
        return ERR_PORT;
    }
    port_handle = next_handle++;
    next_tag = 0;
    return OK;
}

unsigned char c_terminate(void)
{
    port_open = 0;
    return OK;
}

int c_get_handle(void)
{
    return port_open ? port_handle : -1;
}

int c_get_port_state(int actual_port)
{
    return port_valid() && actual_port == port_handle ? port_handle : -1;
}

unsigned char c_get_driver_version(int *ver_main, int *ver_sub)
{
    *ver_main = 1;
    *ver_sub = 0;
    return OK;
}

unsigned char c_read_reader_id(int *reader_id, unsigned char *data)
{
    if (!reader_ready())
        return port_valid() ? ERR_NO_READER : ERR_PORT;
    *reader_id = atoi(getenv("IIDDRV_READER_ID"));
    data[0] = 4;
    memcpy(data + 1, reader_id, 4);
    return OK;
}

unsigned char c_set_interface_type(int frequency)
{
    interface_type = frequency;
    return OK;
}

unsigned char c_set_protocol_type(int protocol)
{
    protocol_type = protocol;
    return OK;
}

unsigned char c_set_transponder_page(int new_page)
{
    if (new_page < 0 || new_page >= BANKS)
        return ERR_RANGE;
    page = new_page;
    return OK;
}

unsigned char c_set_system_mask(unsigned int mask)
{
    system_mask = mask;
    return OK;
}

unsigned int c_get_system_mask(void)
{
    return system_mask;
}

unsigned char c_set_timeout(int new_timeout)
{
    timeout = new_timeout;
    return OK;
}

int c_get_timeout(void)
{
    return timeout;
}

unsigned char c_identify(unsigned char *data)
{
    tag_t *in_field[MAX_TAGS];
    int count;
    if (!reader_ready())
        return port_valid() ? ERR_NO_READER : ERR_PORT;
    count = field(in_field);
    if (count == 0)
        return ERR_NO_TAG;
    last_tag = in_field[next_tag++ % count];
    data[0] = (unsigned char)last_tag->uid_len;
    memcpy(data + 1, last_tag->uid, last_tag->uid_len);
    return OK;
}

unsigned char c_get_transponder_parameters(int *tag_type, int *max_length, int *tag_system,
                                           int *extra, unsigned char *data)
{
    if (!last_tag)
        return ERR_NO_TAG;
    *tag_type = protocol_type;
    *max_length = BANK_SIZE;
    *tag_system = (int)system_mask;
    *extra = interface_type == 868 ? BANKS : 1;
    data[0] = (unsigned char)last_tag->uid_len;
    memcpy(data + 1, last_tag->uid, last_tag->uid_len);
    return OK;
}

/* Finds the memory at from..from+length of the tag in the field with this identifier. */
static unsigned char tag_memory(const unsigned char *identifier, int from, int length, unsigned char **memory)
{
    tag_t *tag;
    if (!reader_ready())
        return port_valid() ? ERR_NO_READER : ERR_PORT;
    if (!(tag = tag_in_field(identifier)))
        return ERR_NO_TAG;
    if (!(*memory = memory_at(tag, from, length)))
        return ERR_RANGE;
    return OK;
}

unsigned char c_readbytes(const unsigned char *identifier, int from, int length, unsigned char *data)
{
    unsigned char *memory;
    unsigned char result = tag_memory(identifier, from, length, &memory);
    if (result != OK)
        return result;
    data[0] = (unsigned char)length;
    memcpy(data + 1, memory, length);
    return OK;
}

unsigned char c_writebytes(const unsigned char *identifier, int from, int length, const unsigned char *data,
                           int locked)
{
    unsigned char *memory;
    unsigned char result = tag_memory(identifier, from, length, &memory);
    (void)locked;
    if (result != OK)
        return result;
    memcpy(memory, data, length);
    return OK;
}

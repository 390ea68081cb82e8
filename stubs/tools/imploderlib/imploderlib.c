/* Stands in for imploderlib.dll, the native Imploder cruncher that Scorpion calls through
 * ImploderBinding.implode_bytes(buffer, size, mode) for CrunchMode.Implode.
 * It crunches the buffer in place into Imploder ("IMP!") data, which the Amiga explode
 * routine unpacks backwards from its end, and returns the crunched length
 * (0 when crunching gains nothing; the caller then keeps the original bytes).
 *
 * Layout: "IMP!", unpacked length, offset E of the table; the crunched stream fills
 * bytes 0..E-1 (its first 12 bytes are kept at E as three longs in reverse order), read from its end; at E+12
 * the first literal run length, E+16 the pad flag (bit 7 clear: a byte of padding at E-1), E+17 the initial
 * bit buffer, E+18 eight distance base words,
 * E+34 twelve distance bit counts; E+46 a checksum long (7 plus the sum of the words before it); E+50 is the end.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define TAIL 46
#define MAX_MATCH 255
#define MAX_LITERALS_LONG 16401
#define HASH_SIZE 65536
#define CHAIN_LIMIT 256

static const uint8_t literal_base[4] = { 6, 10, 10, 18 };
static const uint8_t literal_bits[12] = { 1, 1, 1, 1, 2, 3, 3, 4, 4, 5, 7, 14 };
static const uint8_t distance_bits_max[12] = { 4, 5, 6, 7, 6, 8, 9, 10, 8, 10, 12, 14 };

typedef struct
{
    uint8_t *bytes;
    uint32_t length, capacity;
    uint32_t bit_byte;
    int bits_left;
    int failed;
} stream_t;

typedef struct
{
    uint32_t position, literals;
    uint32_t length, distance;
} token_t;

static void put_byte(stream_t *s, uint8_t value)
{
    if (s->length >= s->capacity)
    {
        s->failed = 1;
        return;
    }
    s->bytes[s->length++] = value;
}

/* A bit, as explode reads it: a new bit byte is taken from the stream when the last one is used up. */
static void put_bit(stream_t *s, int bit)
{
    if (s->bits_left == 0)
    {
        s->bit_byte = s->length;
        put_byte(s, 0);
        if (s->failed) return;
        s->bits_left = 8;
    }
    s->bits_left--;
    if (bit) s->bytes[s->bit_byte] |= (uint8_t)(1 << s->bits_left);
}

static void put_bits(stream_t *s, uint32_t value, int count)
{
    while (count-- > 0) put_bit(s, (value >> count) & 1);
}

static uint32_t max_literals(int selector)
{
    return literal_base[selector] + (1u << literal_bits[selector + 8]) - 1;
}

static uint32_t max_distance(const uint8_t *bits, int selector)
{
    return (1u << bits[selector]) + (1u << bits[selector + 4]) + (1u << bits[selector + 8]) - 1;
}

static void put_literal_length(stream_t *s, int selector, uint32_t literals)
{
    if (literals < 2)
    {
        put_bit(s, 0);
        put_bits(s, literals, literal_bits[selector]);
    }
    else if (literals - 2 < (1u << literal_bits[selector + 4]))
    {
        put_bits(s, 2, 2);
        put_bits(s, literals - 2, literal_bits[selector + 4]);
    }
    else
    {
        put_bits(s, 3, 2);
        put_bits(s, literals - literal_base[selector], literal_bits[selector + 8]);
    }
}

static void put_distance(stream_t *s, const uint8_t *bits, int selector, uint32_t d)
{
    uint32_t base1 = 1u << bits[selector];
    uint32_t base2 = base1 + (1u << bits[selector + 4]);
    if (d < base1)
    {
        put_bit(s, 0);
        put_bits(s, d, bits[selector]);
    }
    else if (d < base2)
    {
        put_bits(s, 2, 2);
        put_bits(s, d - base1, bits[selector + 4]);
    }
    else
    {
        put_bits(s, 3, 2);
        put_bits(s, d - base2, bits[selector + 8]);
    }
}

static void put_long(uint8_t *p, uint32_t value)
{
    p[0] = (uint8_t)(value >> 24);
    p[1] = (uint8_t)(value >> 16);
    p[2] = (uint8_t)(value >> 8);
    p[3] = (uint8_t)value;
}

/* Longest earlier match for position i of the data (read from its end), within the window. */
static void find_match(const uint8_t *data, uint32_t size, uint32_t i, const int32_t *head, const int32_t *chain,
    uint32_t window, uint32_t short_window, uint32_t *best_length, uint32_t *best_distance)
{
    uint32_t limit = size - i < MAX_MATCH ? size - i : MAX_MATCH;
    *best_length = 0;
    *best_distance = 0;
    if (limit < 2) return;
    /* two byte matches only pay off close by */
    for (uint32_t d = 1; d <= short_window && d <= i; d++)
    {
        if (data[i - d] == data[i] && data[i - d + 1] == data[i + 1])
        {
            *best_length = 2;
            *best_distance = d;
            break;
        }
    }
    if (limit < 3) return;
    int steps = CHAIN_LIMIT;
    uint32_t hash = ((data[i] << 8) ^ (data[i + 1] << 4) ^ data[i + 2]) & (HASH_SIZE - 1);
    for (int32_t j = head[hash]; j >= 0 && steps-- > 0; j = chain[j])
    {
        uint32_t d = i - (uint32_t)j;
        if (d > window) break;
        uint32_t length = 0;
        while (length < limit && data[j + length] == data[i + length]) length++;
        if (length > *best_length && (length > 2))
        {
            *best_length = length;
            *best_distance = d;
            if (length == limit) break;
        }
    }
}

static void insert(const uint8_t *data, uint32_t size, uint32_t i, int32_t *head, int32_t *chain)
{
    if (i + 2 >= size) return;
    uint32_t hash = ((data[i] << 8) ^ (data[i + 1] << 4) ^ data[i + 2]) & (HASH_SIZE - 1);
    chain[i] = head[hash];
    head[hash] = (int32_t)i;
}

uint32_t implode_bytes(uint8_t *buffer, uint32_t size, uint8_t mode)
{
    if (buffer == NULL || size < TAIL + 16) return 0;

    /* the distance tables: smaller modes use a smaller window */
    uint8_t bits[12];
    int reduce = mode > 11 ? 0 : (11 - mode) / 3;
    for (int i = 0; i < 12; i++) bits[i] = (uint8_t)(distance_bits_max[i] > reduce + 1 ? distance_bits_max[i] - reduce : 1);
    uint32_t window = max_distance(bits, 3) + 1;

    /* explode rebuilds the data from its end, so the data is parsed reversed */
    uint8_t *data = malloc(size);
    int32_t *head = malloc(HASH_SIZE * sizeof(int32_t));
    int32_t *chain = malloc(size * sizeof(int32_t));
    token_t *tokens = malloc((size / 2 + 2) * sizeof(token_t));
    stream_t s = { malloc(size), 0, size - TAIL, 0, 0, 0 };
    uint32_t result = 0;
    if (!data || !head || !chain || !tokens || !s.bytes) goto done;
    for (uint32_t i = 0; i < size; i++) data[i] = buffer[size - 1 - i];
    for (uint32_t i = 0; i < HASH_SIZE; i++) head[i] = -1;

    /* parse: a literal run, then matches each followed by a literal run */
    uint32_t count = 0, first_literals = 0, i = 0;
    uint32_t *run = &first_literals;
    while (i < size)
    {
        uint32_t length, distance;
        find_match(data, size, i, head, chain, window, max_distance(bits, 0) + 1, &length, &distance);
        if (length >= 2 && !(length == 2 && distance > max_distance(bits, 0) + 1))
        {
            tokens[count].position = i;
            tokens[count].length = length;
            tokens[count].distance = distance;
            tokens[count].literals = 0;
            run = &tokens[count].literals;
            count++;
            for (uint32_t k = 0; k < length; k++) insert(data, size, i + k, head, chain);
            i += length;
        }
        else
        {
            /* a literal run too long to follow a match is broken by a one byte match */
            if (count > 0 && *run == MAX_LITERALS_LONG)
            {
                uint32_t d = 1;
                while (d <= i && d <= window && data[i - d] != data[i]) d++;
                if (d > i || d > window) goto done;
                tokens[count].position = i;
                tokens[count].length = 1;
                tokens[count].distance = d;
                tokens[count].literals = 0;
                run = &tokens[count].literals;
                count++;
            }
            else
                (*run)++;
            insert(data, size, i, head, chain);
            i++;
        }
    }

    /* encode in the order explode reads */
    uint32_t position = 0;
    for (uint32_t k = 0; k < first_literals; k++) put_byte(&s, data[position++]);
    for (uint32_t t = 0; t < count && !s.failed; t++)
    {
        token_t *token = &tokens[t];
        int selector = token->length >= 5 ? 3 : (int)token->length - 2;
        if (token->length < 2 || token->length > 13 || token->literals > max_literals(selector) || token->distance - 1 > max_distance(bits, selector))
            selector = 3;
        if (selector < 3)
            put_bits(&s, (1u << (selector + 1)) - 2, selector + 1);
        else if (token->length < 5 || token->length > 13)
        {
            put_bits(&s, 31, 5);
            put_byte(&s, (uint8_t)token->length);
        }
        else if (token->length == 5)
            put_bits(&s, 14, 4);
        else
        {
            put_bits(&s, 30, 5);
            put_bits(&s, token->length - 6, 3);
        }
        put_literal_length(&s, selector, token->literals);
        put_distance(&s, bits, selector, token->distance - 1);
        position += token->length;
        for (uint32_t k = 0; k < token->literals; k++) put_byte(&s, data[position++]);
    }
    if (s.failed || s.length < 12) goto done;

    /* the stream is read backwards from E (less one byte of padding when its length is odd): E is even */
    uint32_t odd = s.length & 1;
    uint32_t end = s.length + odd;
    if (end < 12 || end + TAIL + 4 >= size) goto done;
    uint8_t tail[TAIL];
    memset(tail, 0, sizeof(tail));
    put_long(tail + 12, first_literals);
    tail[16] = odd ? 0 : 0x80;
    tail[17] = 0x80;
    for (int k = 0; k < 4; k++)
    {
        uint32_t base1 = 1u << bits[k];
        uint32_t base2 = base1 + (1u << bits[k + 4]);
        tail[18 + k * 2] = (uint8_t)(base1 >> 8);
        tail[19 + k * 2] = (uint8_t)base1;
        tail[26 + k * 2] = (uint8_t)(base2 >> 8);
        tail[27 + k * 2] = (uint8_t)base2;
    }
    memcpy(tail + 34, bits, 12);
    buffer[end - 1] = 0;
    for (uint32_t k = 0; k < s.length; k++) buffer[end - odd - 1 - k] = s.bytes[k];
    for (int k = 0; k < 3; k++) memcpy(tail + k * 4, buffer + 8 - k * 4, 4);
    memcpy(buffer + end, tail, TAIL);
    memcpy(buffer, "IMP!", 4);
    put_long(buffer + 4, size);
    put_long(buffer + 8, end);
    uint32_t sum = 7;
    for (uint32_t k = 0; k < end + TAIL; k += 2) sum += (uint32_t)(buffer[k] << 8 | buffer[k + 1]);
    put_long(buffer + end + TAIL, sum);
    result = end + TAIL + 4;

done:
    free(data);
    free(head);
    free(chain);
    free(tokens);
    free(s.bytes);
    return result;
}

/*
 * STAND-IN for the native WACP stack (see wacp.h): data handles, definitions, serialization
 * (binary and XML), string tables and the rendezvous GUID.
 */
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <pthread.h>
#include "wacp.h"

/* ---------------------------------------------------------------- types */

enum {
    T_TXT = 0x08, T_FP = 0x20, T_PTR = 0x40, T_ARR = 0x80,
    T_INT8 = 0x00, T_UINT8 = 0x10, T_UINT16 = 0x11, T_UINT32 = 0x13,
    T_TIME = 0x02, T_OBJ = 0x06, T_ANSI_PTR = 0x48, T_UINT8_PTR = 0x50, T_UINT8_ARR = 0x90,
    T_VECTOR = 0x46
};

static int is_obj(uint8_t t) { return (t & 0x07) == 0x06 && !(t & T_FP); }
static int is_vector(uint8_t t) { return is_obj(t) && (t & (T_PTR | T_ARR)); }
static int is_array(uint8_t t) { return (t & (T_PTR | T_ARR)) && !is_obj(t); }
static int is_text(uint8_t t) { return (t & T_TXT) != 0; }

/* Bytes of one element of a member type. */
static int elem_size(uint8_t t)
{
    switch (t & 0x07) {
    case 0: return 1;
    case 1: return 2;
    case 2: return 8;           /* the 8-byte time record */
    case 3: return 4;
    case 7: return 8;
    default: return sizeof(void *);
    }
}

typedef struct {
    uint8_t type;
    uint16_t size;
    uint32_t objclass;
    char name[64];
} member_def;

typedef struct def {
    uint32_t classid;
    uint16_t version;
    uint16_t count;
    char name[64];
    member_def *m;
    struct def *next;
} def;

typedef struct {
    uint8_t scalar[8];
    uint8_t *data;      /* arrays and texts: count elements (+ a NUL element for texts) */
    uint16_t count;
    handle *obj;        /* object member */
    handle **items;     /* vector: count handles */
} value;

struct handle {
    def *d;
    value *v;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static def *defs;

/* ---------------------------------------------------------------- definitions */

typedef struct { const char *name; uint8_t type; uint16_t size; } builtin_member;
typedef struct { uint32_t classid; uint16_t version; const char *name; builtin_member m[8]; } builtin_def;

#define S 1
static const builtin_def builtins[] = {
    { 0x1D0000, 101, "CRNDZDStd", { {"DeviceGUID", T_UINT8_ARR, 16}, {"DDSVersion", T_UINT16, S}, {"Data", T_UINT8_PTR, 0} } },
    { 0x1E0000, 100, "CConDStd", { {"DeviceGUID", T_UINT8_ARR, 16}, {"SourceID", T_ANSI_PTR, 0}, {"Reserved", T_UINT8_PTR, 0} } },
    { 0x1E0003, 100, "CConDDescriptor", { {"Descriptor", T_UINT16, S}, {"Data", T_UINT8_PTR, 0} } },
    { 0x1E1201, 100, "CConDExtLst", { {"ConnectionList", T_VECTOR, 0} } },
    { 0x720000, 100, "CErrEStd", { {"ErrorCode", T_UINT16, S}, {"Description", T_ANSI_PTR, 0} } },
    { 0x7A0801, 201, "CDataTransferCDesc", { {"InitSeqNumber", T_UINT32, S}, {"TotalDataSize", T_UINT32, S},
        {"DataPacketSize", T_UINT16, S}, {"Role", T_UINT8, S}, {"Identifier", T_UINT32, S},
        {"Descriptor", T_VECTOR, 0}, {"WindowSize", T_UINT16, S} } },
    { 0x7A1200, 200, "CDataTransferDExtStd", { {"SeqNumber", T_UINT32, S}, {"Identifier", T_UINT32, S}, {"Data", T_UINT8_PTR, 0} } },
    { 0x700000, 200, "CFileSysDFil", { {"DateTime", T_TIME, S}, {"StorageMedium", T_UINT16, S},
        {"FileName", T_ANSI_PTR, 0}, {"FileContents", T_UINT8_PTR, 0} } },
    { 0x700001, 201, "CFileSysDFileDesc", { {"DateTime", T_TIME, S}, {"Size", T_UINT32, S},
        {"StorageMedium", T_UINT16, S}, {"FileName", T_ANSI_PTR, 0}, {"Attributes", T_UINT32, S} } },
    { 0x700002, 201, "CFileSysDFileDesc", { {"DateTime", T_TIME, S}, {"Size", T_UINT32, S},
        {"StorageMedium", T_UINT16, S}, {"FileName", T_ANSI_PTR, 0}, {"Attributes", T_UINT32, S} } },
    { 0x701200, 200, "CFileSysDExtStd", { {"PathName", T_ANSI_PTR, 0}, {"Container", T_VECTOR, 0} } },
    { 0x701001, 200, "CFileSysPSelector", { {"PathName", T_ANSI_PTR, 0}, {"StartIndex", T_UINT16, S}, {"EndIndex", T_UINT16, S} } },
};

static void add_def(def *d)
{
    def **p;
    for (p = &defs; *p; p = &(*p)->next)
        if ((*p)->classid == d->classid && (*p)->version == d->version) {
            d->next = (*p)->next;   /* a definition loaded again replaces the old one */
            *p = d;
            return;
        }
    d->next = NULL;
    *p = d;
}

static void load_builtins_once(void)
{
    size_t i;
    int j;
    for (i = 0; i < sizeof builtins / sizeof builtins[0]; i++) {
        def *d = calloc(1, sizeof *d);
        d->classid = builtins[i].classid;
        d->version = builtins[i].version;
        snprintf(d->name, sizeof d->name, "%s", builtins[i].name);
        while (d->count < 8 && builtins[i].m[d->count].name)
            d->count++;
        d->m = calloc(d->count, sizeof *d->m);
        for (j = 0; j < d->count; j++) {
            d->m[j].type = builtins[i].m[j].type;
            d->m[j].size = builtins[i].m[j].size;
            snprintf(d->m[j].name, sizeof d->m[j].name, "%s", builtins[i].m[j].name);
        }
        add_def(d);
    }
}

static void load_builtins(void)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, load_builtins_once);
}

/* Exact version, or the highest one when version is 0xFFFF. */
static def *find_def(uint32_t classid, uint16_t version)
{
    def *d, *best = NULL;
    load_builtins();
    for (d = defs; d; d = d->next)
        if (d->classid == classid) {
            if (d->version == version)
                return d;
            if (version == 0xFFFF && (!best || d->version > best->version))
                best = d;
        }
    return best;
}


/* Reads one definition record; gives its length, or 0 when it does not fit in avail bytes. */
static size_t parse_def(const uint8_t *p, size_t avail)
{
    size_t n = 9, len;
    int j;
    def *d;
    if (avail < n || avail < n + p[8])
        return 0;
    d = calloc(1, sizeof *d);
    d->classid = rd32(p);
    d->version = rd16(p + 4);
    d->count = rd16(p + 6);
    len = p[8] < 63 ? p[8] : 63;
    memcpy(d->name, p + 9, len);
    n += p[8];
    d->m = calloc(d->count ? d->count : 1, sizeof *d->m);
    for (j = 0; j < d->count; j++) {
        if (avail < n + 8 || avail < n + 8 + p[n + 7])
            goto bad;
        d->m[j].type = p[n];
        d->m[j].size = rd16(p + n + 1);
        d->m[j].objclass = rd32(p + n + 3);
        len = p[n + 7] < 63 ? p[n + 7] : 63;
        memcpy(d->m[j].name, p + n + 8, len);
        n += 8 + p[n + 7];
    }
    add_def(d);
    return n;
bad:
    free(d->m);
    free(d);
    return 0;
}

EXPORT int AppendDefinition(const uint8_t *p)
{
    int ok;
    pthread_mutex_lock(&lock);
    load_builtins();
    ok = parse_def(p, (size_t)-1) != 0;
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT int AppendDefinitions(const uint8_t *p, uint32_t size)
{
    size_t pos = 0, n;
    pthread_mutex_lock(&lock);
    load_builtins();
    while (pos < size && (n = parse_def(p + pos, size - pos)) != 0)
        pos += n;
    pthread_mutex_unlock(&lock);
    return pos == size && size > 0;
}

static member_def *member_of(uint32_t classid, uint16_t version, uint16_t member)
{
    def *d = find_def(classid, version);
    return d && member < d->count ? &d->m[member] : NULL;
}

EXPORT uint16_t GetHighestDataVersion(uint32_t classid)
{
    def *d = find_def(classid, 0xFFFF);
    return d ? d->version : 0;
}

EXPORT uint16_t GetMemberCountExtVer(uint32_t classid, uint16_t version)
{
    def *d = find_def(classid, version);
    return d ? d->count : 0;
}

EXPORT uint8_t GetMemberTypeExtVer(uint32_t classid, uint16_t version, uint16_t member)
{
    member_def *m = member_of(classid, version, member);
    return m ? m->type : 0xF8;
}

EXPORT uint16_t GetMemberSizeExtVer(uint32_t classid, uint16_t version, uint16_t member)
{
    member_def *m = member_of(classid, version, member);
    return m ? m->size : 0;
}

EXPORT int GetXMLObjectName(uint32_t classid, const char **name)
{
    def *d = find_def(classid, 0xFFFF);
    *name = d ? d->name : NULL;
    return d != NULL;
}

EXPORT int GetXMLMemberString(uint32_t classid, uint16_t member, const char **name)
{
    member_def *m = member_of(classid, 0xFFFF, member);
    *name = m ? m->name : NULL;
    return m != NULL;
}

/* ---------------------------------------------------------------- data handles */

handle *create_handle(uint32_t classid, uint16_t version)
{
    def *d = find_def(classid, version);
    handle *h;
    int i;
    if (!d)
        return NULL;
    h = calloc(1, sizeof *h);
    h->d = d;
    h->v = calloc(d->count ? d->count : 1, sizeof *h->v);
    for (i = 0; i < d->count; i++) {
        member_def *m = &d->m[i];
        if (is_obj(m->type) && !is_vector(m->type))
            h->v[i].obj = create_handle(m->objclass, 0xFFFF);
        else if ((m->type & T_ARR) && is_array(m->type)) {
            h->v[i].count = m->size;
            h->v[i].data = calloc(m->size + 1, elem_size(m->type));
        }
    }
    return h;
}

void close_handle(handle *h)
{
    int i, j;
    if (!h)
        return;
    for (i = 0; i < h->d->count; i++) {
        free(h->v[i].data);
        close_handle(h->v[i].obj);
        if (h->v[i].items) {
            for (j = 0; j < h->v[i].count; j++)
                close_handle(h->v[i].items[j]);
            free(h->v[i].items);
        }
    }
    free(h->v);
    free(h);
}

/* Copies count elements into an array member; a static array keeps its fixed length. */
static int set_array(handle *h, uint16_t member, const void *src, uint16_t count)
{
    member_def *m = &h->d->m[member];
    value *v = &h->v[member];
    int es = elem_size(m->type);
    if (m->type & T_ARR) {
        if (count > m->size)
            count = m->size;
        memset(v->data, 0, (size_t)(m->size + 1) * es);
        if (count)
            memcpy(v->data, src, (size_t)count * es);
        return 1;
    }
    free(v->data);
    v->data = NULL;
    v->count = count;
    if (count) {
        v->data = calloc(count + 1, es);
        memcpy(v->data, src, (size_t)count * es);
    }
    return 1;
}

int set_bytes(handle *h, uint16_t member, const void *data, uint16_t count)
{
    return h && member < h->d->count && is_array(h->d->m[member].type) ? set_array(h, member, data, count) : 0;
}

int set_u16(handle *h, uint16_t member, uint16_t value)
{
    if (!h || member >= h->d->count || elem_size(h->d->m[member].type) != 2)
        return 0;
    memcpy(h->v[member].scalar, &value, 2);
    return 1;
}

static handle *clone_handle(handle *src)
{
    handle *h;
    int i, j;
    if (!src)
        return NULL;
    h = calloc(1, sizeof *h);
    h->d = src->d;
    h->v = calloc(src->d->count ? src->d->count : 1, sizeof *h->v);
    for (i = 0; i < src->d->count; i++) {
        uint8_t t = src->d->m[i].type;
        value *s = &src->v[i], *v = &h->v[i];
        memcpy(v->scalar, s->scalar, sizeof v->scalar);
        v->count = s->count;
        if (is_vector(t)) {
            v->items = calloc(s->count ? s->count : 1, sizeof *v->items);
            for (j = 0; j < s->count; j++)
                v->items[j] = clone_handle(s->items[j]);
        } else if (is_obj(t))
            v->obj = clone_handle(s->obj);
        else if (s->data) {
            size_t n = (size_t)((t & T_ARR) ? src->d->m[i].size : s->count) + 1;
            v->data = malloc(n * elem_size(t));
            memcpy(v->data, s->data, n * elem_size(t));
        }
    }
    return h;
}

EXPORT void *CreateDataHandleExtVer(uint32_t classid, uint16_t version)
{
    handle *h;
    pthread_mutex_lock(&lock);
    h = create_handle(classid, version);
    pthread_mutex_unlock(&lock);
    return h;
}

EXPORT int CloseDataHandle(handle *h)
{
    close_handle(h);
    return h != NULL;
}

EXPORT uint32_t GetClassID(handle *h) { return h ? h->d->classid : 0; }
EXPORT uint16_t GetDataVersion(handle *h) { return h ? h->d->version : 0; }

EXPORT uint8_t GetMemberType(handle *h, uint16_t member)
{
    return h && member < h->d->count ? h->d->m[member].type : 0xF8;
}

/* Element count of an array or vector, the fixed size of a static array, 1 for a scalar. */
EXPORT uint16_t GetMemberSize(handle *h, uint16_t member)
{
    member_def *m;
    if (!h || member >= h->d->count)
        return 0;
    m = &h->d->m[member];
    if (is_vector(m->type) || (is_array(m->type) && (m->type & T_PTR)))
        return h->v[member].count;
    return m->size;
}

/*
 * Scalars and time: data points at the value. Arrays and texts: data points at a pointer to
 * count elements (count 0 empties the member). An object: data is the handle to copy in.
 * A vector: data points at the handle to append.
 */
EXPORT int SetData(handle *h, uint16_t member, void *data, uint16_t count)
{
    uint8_t t;
    value *v;
    if (!h || member >= h->d->count)
        return 0;
    t = h->d->m[member].type;
    v = &h->v[member];
    if (is_vector(t)) {
        handle **items;
        if (!data || !*(handle **)data)
            return 0;
        items = realloc(v->items, (v->count + 1) * sizeof *items);
        if (!items)
            return 0;
        v->items = items;
        v->items[v->count++] = clone_handle(*(handle **)data);
        return 1;
    }
    if (is_obj(t)) {
        if (!data)
            return 0;
        close_handle(v->obj);
        v->obj = clone_handle((handle *)data);
        return 1;
    }
    if (is_array(t))
        return set_array(h, member, count ? *(void **)data : NULL, count);
    if (!data)
        return 0;
    memcpy(v->scalar, data, elem_size(t));
    return 1;
}

/* Scalars are copied out; arrays, texts and objects give a pointer to this library's copy. */
EXPORT int GetData(handle *h, uint16_t member, void *out, uint32_t size)
{
    uint8_t t;
    value *v;
    (void)size;
    if (!h || member >= h->d->count || !out)
        return 0;
    t = h->d->m[member].type;
    v = &h->v[member];
    if (is_vector(t))
        *(void **)out = v->items;
    else if (is_obj(t))
        *(void **)out = v->obj;
    else if (is_array(t))
        *(void **)out = v->data;
    else
        memcpy(out, v->scalar, elem_size(t));
    return 1;
}

EXPORT int GetDataAt(handle *h, uint16_t member, void **out, uint16_t index)
{
    if (!h || member >= h->d->count || !is_vector(h->d->m[member].type) || index >= h->v[member].count)
        return 0;
    *out = h->v[member].items[index];
    return 1;
}

/* ---------------------------------------------------------------- binary serialization */

typedef struct { uint8_t *p; size_t len, cap; } buf;

static void put(buf *b, const void *src, size_t n)
{
    if (b->len + n > b->cap) {
        b->cap = (b->len + n) * 2 + 64;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->len, src, n);
    b->len += n;
}

static void put_be(buf *b, uint64_t x, int n)
{
    uint8_t tmp[8];
    int i;
    for (i = 0; i < n; i++)
        tmp[i] = (uint8_t)(x >> (8 * (n - 1 - i)));
    put(b, tmp, n);
}

/* One element, host order to big-endian. */
static void put_elem(buf *b, uint8_t t, const uint8_t *e)
{
    int es = elem_size(t);
    if ((t & 0x07) == 2) {          /* time: u16 year, then six bytes */
        uint16_t year;
        memcpy(&year, e, 2);
        put_be(b, year, 2);
        put(b, e + 2, 6);
    } else {
        uint64_t x = 0;
        memcpy(&x, e, es);
        put_be(b, x, es);
    }
}

static uint16_t crc16(const uint8_t *p, size_t n)
{
    uint16_t crc = 0xFFFF;
    int i;
    while (n--) {
        crc ^= (uint16_t)(*p++ << 8);
        for (i = 0; i < 8; i++)
            crc = crc & 0x8000 ? (uint16_t)(crc << 1 ^ 0x1021) : (uint16_t)(crc << 1);
    }
    return crc;
}

static void put_object(buf *b, handle *h);

static void put_members(buf *b, handle *h)
{
    int i, j;
    for (i = 0; i < h->d->count; i++) {
        member_def *m = &h->d->m[i];
        value *v = &h->v[i];
        int es = elem_size(m->type);
        if (is_vector(m->type)) {
            put_be(b, v->count, 2);
            for (j = 0; j < v->count; j++)
                put_object(b, v->items[j]);
        } else if (is_obj(m->type)) {
            if (v->obj)
                put_object(b, v->obj);
            else {
                put_be(b, 0, 4);
                put_be(b, 0, 4);
                put_be(b, 0, 4);
            }
        } else if (is_array(m->type)) {
            uint16_t n = (m->type & T_ARR) ? m->size : v->count;
            if (m->type & T_PTR)
                put_be(b, n, 2);
            for (j = 0; j < n; j++)
                put_elem(b, m->type, v->data + (size_t)j * es);
        } else
            put_elem(b, m->type, v->scalar);
    }
}

static void put_object(buf *b, handle *h)
{
    buf data = { 0 };
    put_members(&data, h);
    put_be(b, h->d->classid, 4);
    put_be(b, h->d->version, 2);
    put_be(b, crc16(data.p, data.len), 2);
    put_be(b, data.len, 4);
    put(b, data.p, data.len);
    free(data.p);
}

uint8_t *serialize_handle(handle *h, uint32_t *size)
{
    buf b = { 0 };
    put_object(&b, h);
    *size = (uint32_t)b.len;
    return b.p;
}

EXPORT int SerializeDataHandle(handle *h, uint8_t **out, uint32_t *size)
{
    if (!h)
        return 0;
    *out = serialize_handle(h, size);
    return 1;
}

EXPORT int DeleteSerializedData(void *p)
{
    free(p);
    return 1;
}

static void get_elem(uint8_t t, const uint8_t *src, uint8_t *e)
{
    int es = elem_size(t), i;
    if ((t & 0x07) == 2) {
        uint16_t year = rd16(src);
        memcpy(e, &year, 2);
        memcpy(e + 2, src + 2, 6);
    } else {
        uint64_t x = 0;
        for (i = 0; i < es; i++)
            x = x << 8 | src[i];
        memcpy(e, &x, es);
    }
}

/* Reads the members of h from p (end at end); gives the bytes read, or 0 on a short buffer. */
static size_t get_members(handle *h, const uint8_t *p, const uint8_t *end)
{
    const uint8_t *start = p;
    int i, j;
    for (i = 0; i < h->d->count; i++) {
        member_def *m = &h->d->m[i];
        value *v = &h->v[i];
        int es = elem_size(m->type);
        if (is_vector(m->type) || is_obj(m->type)) {
            int n = 1;
            if (is_vector(m->type)) {
                if (end - p < 2)
                    return 0;
                n = rd16(p);
                p += 2;
                v->items = calloc(n ? n : 1, sizeof *v->items);
            }
            for (j = 0; j < n; j++) {
                handle *o;
                if (end - p < 12 || (size_t)(end - p) < 12 + rd32(p + 8))
                    return 0;
                o = parse_object(p);
                p += 12 + rd32(p + 8);
                if (is_vector(m->type)) {
                    if (!o)
                        return 0;
                    v->items[v->count++] = o;
                } else {
                    close_handle(v->obj);
                    v->obj = o;
                }
            }
        } else if (is_array(m->type)) {
            uint16_t n = m->size;
            if (m->type & T_PTR) {
                if (end - p < 2)
                    return 0;
                n = rd16(p);
                p += 2;
                v->count = n;
                v->data = calloc(n + 1, es);
            }
            if ((size_t)(end - p) < (size_t)n * es)
                return 0;
            for (j = 0; j < n; j++, p += es)
                get_elem(m->type, p, v->data + (size_t)j * es);
        } else {
            if (end - p < es)
                return 0;
            get_elem(m->type, p, v->scalar);
            p += es;
        }
    }
    return (size_t)(p - start);
}

/* A handle from a serialized object, or NULL when its class is unknown or it is cut short. */
handle *parse_object(const uint8_t *b)
{
    uint32_t len = rd32(b + 8);
    def *d = find_def(rd32(b), rd16(b + 4));
    handle *h;
    if (!d)
        d = find_def(rd32(b), 0xFFFF);
    if (!d)
        return NULL;
    h = create_handle(d->classid, d->version);
    if (get_members(h, b + 12, b + 12 + len) == 0 && d->count) {
        close_handle(h);
        return NULL;
    }
    return h;
}

EXPORT handle *GetDataHandleExt(const uint8_t *p, int highest, int stop)
{
    handle *h;
    (void)highest;
    (void)stop;
    if (!p)
        return NULL;
    pthread_mutex_lock(&lock);
    h = parse_object(p);
    pthread_mutex_unlock(&lock);
    return h;
}

/* ---------------------------------------------------------------- XML serialization (UTF-16) */

typedef struct { uint16_t *p; size_t len, cap; } wbuf;

static void wput(wbuf *w, uint16_t c)
{
    if (w->len + 1 >= w->cap) {
        w->cap = w->cap * 2 + 64;
        w->p = realloc(w->p, w->cap * sizeof *w->p);
    }
    w->p[w->len++] = c;
}

static void wputs(wbuf *w, const char *s)
{
    while (*s)
        wput(w, (uint8_t)*s++);
}

static void wput_char(wbuf *w, uint16_t c)
{
    if (c == '<') wputs(w, "&lt;");
    else if (c == '>') wputs(w, "&gt;");
    else if (c == '&') wputs(w, "&amp;");
    else wput(w, c);
}

static void wput_number(wbuf *w, uint8_t t, const uint8_t *e)
{
    char s[64];
    if ((t & 0x07) == 2)
        snprintf(s, sizeof s, "%04u-%02u-%02uT%02u:%02u:%02u", e[0] | e[1] << 8, e[2], e[3], e[4], e[5], e[6]);
    else if (t & T_FP) {
        double x;
        if (elem_size(t) == 4) { float f; memcpy(&f, e, 4); x = f; } else memcpy(&x, e, 8);
        snprintf(s, sizeof s, "%.17g", x);
    } else {
        int64_t x = 0;
        int es = elem_size(t);
        memcpy(&x, e, es);
        if (!(t & 0x10) && es < 8)      /* signed: extend the sign */
            x = (x << (64 - 8 * es)) >> (64 - 8 * es);
        snprintf(s, sizeof s, (t & 0x10) ? "%llu" : "%lld", (long long)x);
    }
    wputs(w, s);
}

static void wput_object(wbuf *w, handle *h)
{
    int i, j;
    wput(w, '<'); wputs(w, h->d->name); wput(w, '>');
    for (i = 0; i < h->d->count; i++) {
        member_def *m = &h->d->m[i];
        value *v = &h->v[i];
        int es = elem_size(m->type);
        wput(w, '<'); wputs(w, m->name); wput(w, '>');
        if (is_vector(m->type)) {
            for (j = 0; j < v->count; j++)
                wput_object(w, v->items[j]);
        } else if (is_obj(m->type)) {
            if (v->obj)
                wput_object(w, v->obj);
        } else if (is_text(m->type)) {
            const uint8_t *s = is_array(m->type) ? v->data : v->scalar;
            size_t n = is_array(m->type) ? ((m->type & T_ARR) ? m->size : v->count) : 1;
            for (j = 0; s && (size_t)j < n; j++) {
                uint16_t c = es == 2 ? (uint16_t)(s[2 * j] | s[2 * j + 1] << 8) : s[j];
                if (!c)
                    break;
                wput_char(w, c);
            }
        } else if (is_array(m->type)) {
            uint16_t n = (m->type & T_ARR) ? m->size : v->count;
            for (j = 0; j < n; j++) {
                if (j)
                    wput(w, ' ');
                wput_number(w, m->type, v->data + (size_t)j * es);
            }
        } else
            wput_number(w, m->type, v->scalar);
        wputs(w, "</"); wputs(w, m->name); wput(w, '>');
    }
    wputs(w, "</"); wputs(w, h->d->name); wput(w, '>');
}

EXPORT int SerializeXMLDataHandleW(handle *h, uint16_t **out, uint32_t *size)
{
    wbuf w = { 0 };
    if (!h)
        return 0;
    wput_object(&w, h);
    w.p[w.len] = 0;
    *out = w.p;
    *size = (uint32_t)w.len;
    return 1;
}

EXPORT int DeleteSerializedXMLData(void *p)
{
    free(p);
    return 1;
}

/* ---------------------------------------------------------------- string tables */

typedef struct { uint32_t classid; uint16_t member, link; } link_entry;
typedef struct { uint8_t lang; uint16_t link; char *text; } string_entry;

typedef struct {
    link_entry *links;
    size_t nlinks;
    string_entry *strings;
    size_t nstrings;
} string_table;

EXPORT string_table *CreateStringTableHandle(void *strings, void *links)
{
    (void)strings;
    (void)links;
    return calloc(1, sizeof(string_table));
}

EXPORT int CloseStringTableHandle(string_table *t)
{
    size_t i;
    if (!t)
        return 0;
    for (i = 0; i < t->nstrings; i++)
        free(t->strings[i].text);
    free(t->strings);
    free(t->links);
    free(t);
    return 1;
}

static void add_link(string_table *t, uint32_t classid, uint16_t member, uint16_t link)
{
    t->links = realloc(t->links, (t->nlinks + 1) * sizeof *t->links);
    t->links[t->nlinks++] = (link_entry){ classid, member, link };
}

static void add_string(string_table *t, uint8_t lang, uint16_t link, const char *text, size_t len)
{
    string_entry *e;
    t->strings = realloc(t->strings, (t->nstrings + 1) * sizeof *t->strings);
    e = &t->strings[t->nstrings++];
    e->lang = lang;
    e->link = link;
    e->text = calloc(len + 1, 1);
    memcpy(e->text, text, len);
}

static int append_links(string_table *t, const uint8_t *p, size_t size)
{
    size_t pos;
    if (!t || !p || size < 8 || size % 8)
        return 0;
    pthread_mutex_lock(&lock);
    for (pos = 0; pos < size; pos += 8)
        add_link(t, rd32(p + pos), rd16(p + pos + 4), rd16(p + pos + 6));
    pthread_mutex_unlock(&lock);
    return 1;
}

static int append_strings(string_table *t, const uint8_t *p, size_t size, int one)
{
    size_t pos = 0;
    if (!t || !p)
        return 0;
    pthread_mutex_lock(&lock);
    while (pos + 5 <= size && pos + 5 + rd16(p + pos + 3) <= size) {
        add_string(t, p[pos], rd16(p + pos + 1), (const char *)p + pos + 5, rd16(p + pos + 3));
        pos += 5 + rd16(p + pos + 3);
        if (one)
            break;
    }
    pthread_mutex_unlock(&lock);
    return pos > 0 && (one || pos == size);
}

EXPORT int AppendLinkTable(string_table *t, const uint8_t *p) { return append_links(t, p, 8); }
EXPORT int AppendLinkTables(string_table *t, const uint8_t *p, uint32_t size) { return append_links(t, p, size); }
EXPORT int AppendStringTable(string_table *t, const uint8_t *p) { return append_strings(t, p, (size_t)-1, 1); }
EXPORT int AppendStringTables(string_table *t, const uint8_t *p, uint32_t size) { return append_strings(t, p, size, 0); }

/* The language of the table's strings (of the first one loaded); 0 while it has none. */
EXPORT int GetLanguageID(string_table *t, uint8_t *lang)
{
    if (!t)
        return 0;
    *lang = t->nstrings ? t->strings[0].lang : 0;
    return 1;
}

static int lookup(string_table *t, uint32_t classid, uint16_t member, uint8_t lang, const char **out)
{
    size_t i, j;
    *out = NULL;
    if (!t)
        return 0;
    for (i = 0; i < t->nlinks; i++)
        if (t->links[i].classid == classid && t->links[i].member == member)
            for (j = 0; j < t->nstrings; j++)
                if (t->strings[j].link == t->links[i].link && t->strings[j].lang == lang) {
                    *out = t->strings[j].text;
                    return 1;
                }
    return 0;
}

EXPORT int GetObjectName(string_table *t, uint32_t classid, uint8_t lang, const char **out)
{
    return lookup(t, classid, 0xFFFF, lang, out);
}

EXPORT int GetMemberString(string_table *t, uint32_t classid, uint16_t member, uint8_t lang, const char **out)
{
    return lookup(t, classid, member, lang, out);
}

/* The built-in table: the names of the built-in classes and members, in language 0. */
EXPORT string_table *GetStaticStringTableHandle(void)
{
    static string_table *table;
    pthread_mutex_lock(&lock);
    if (!table) {
        uint16_t link = 0;
        size_t i;
        int j;
        table = calloc(1, sizeof *table);
        for (i = 0; i < sizeof builtins / sizeof builtins[0]; i++) {
            add_link(table, builtins[i].classid, 0xFFFF, link);
            add_string(table, 0, link++, builtins[i].name, strlen(builtins[i].name));
            for (j = 0; j < 8 && builtins[i].m[j].name; j++) {
                add_link(table, builtins[i].classid, (uint16_t)j, link);
                add_string(table, 0, link++, builtins[i].m[j].name, strlen(builtins[i].m[j].name));
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return table;
}

/* ---------------------------------------------------------------- rendezvous */

uint8_t rndz_guid[16];

EXPORT void SetRndzGuid(const uint8_t *guid)
{
    if (guid)
        memcpy(rndz_guid, guid, sizeof rndz_guid);
}

/*
 * Stand-in for ole32.dll on Linux (this machine has no COM runtime).
 * GetRunningObjectTable gives one in-process running object table and
 * CreateItemMoniker gives item monikers, both laid out as real COM objects
 * (vtables of IRunningObjectTable and IMoniker, with QueryInterface, AddRef and
 * Release) so that Mono's COM interop can use them as [ComImport] interfaces.
 * The table keys registrations by the moniker's item name: Register, Revoke,
 * IsRunning and GetObject work; every other method answers E_NOTIMPL.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

typedef int32_t HRESULT;
typedef uint32_t ULONG;
typedef uint16_t OLECHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define MK_E_UNAVAILABLE ((HRESULT)0x800401E3)
#define MK_S_MONIKERALREADYREGISTERED ((HRESULT)0x000401E7)

typedef struct IUnknown IUnknown;
typedef struct { HRESULT (*QueryInterface)(IUnknown *, const GUID *, void **); ULONG (*AddRef)(IUnknown *); ULONG (*Release)(IUnknown *); } IUnknownVtbl;
struct IUnknown { const IUnknownVtbl *lpVtbl; };

typedef HRESULT (*Method)();

/* IID_IUnknown 00000000-, IID_IPersist 0000010c-, IID_IPersistStream 00000109-,
   IID_IMoniker 0000000f-, IID_IRunningObjectTable 00000010-0000-0000-C000-000000000046 */
static int is_iid(const GUID *iid, uint32_t d1)
{
    static const uint8_t tail[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
    return iid->d1 == d1 && iid->d2 == 0 && iid->d3 == 0 && memcmp(iid->d4, tail, 8) == 0;
}

static HRESULT not_implemented() { return E_NOTIMPL; }

/* ---- item moniker ---- */

typedef struct { const void *lpVtbl; volatile ULONG refs; OLECHAR *item; } Moniker;

static HRESULT moniker_qi(Moniker *self, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    if (is_iid(iid, 0) || is_iid(iid, 0x10c) || is_iid(iid, 0x109) || is_iid(iid, 0xf))
    {
        __sync_add_and_fetch(&self->refs, 1);
        *out = self;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}

static ULONG moniker_addref(Moniker *self) { return __sync_add_and_fetch(&self->refs, 1); }

static ULONG moniker_release(Moniker *self)
{
    ULONG refs = __sync_sub_and_fetch(&self->refs, 1);
    if (refs == 0) { free(self->item); free(self); }
    return refs;
}

/* IUnknown 3, IPersist 1, IPersistStream 4, IMoniker 15 */
static const Method moniker_vtbl[23] = {
    (Method)moniker_qi, (Method)moniker_addref, (Method)moniker_release,
    not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
    not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
    not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
    not_implemented, not_implemented, not_implemented, not_implemented, not_implemented
};

static size_t olestr_len(const OLECHAR *s) { size_t n = 0; while (s[n]) n++; return n; }

/* Item names compare without regard to (ASCII) case, as item monikers do. */
static int same_item(const OLECHAR *a, const OLECHAR *b)
{
    for (;; a++, b++)
    {
        OLECHAR x = (*a >= 'a' && *a <= 'z') ? *a - 32 : *a;
        OLECHAR y = (*b >= 'a' && *b <= 'z') ? *b - 32 : *b;
        if (x != y) return 0;
        if (x == 0) return 1;
    }
}

static const OLECHAR *item_of(IUnknown *moniker)
{
    if (!moniker || moniker->lpVtbl != (const void *)moniker_vtbl) return NULL;
    return ((Moniker *)moniker)->item;
}

HRESULT CreateItemMoniker(const OLECHAR *delimiter, const OLECHAR *item, IUnknown **moniker)
{
    Moniker *m;
    size_t size;
    (void)delimiter;
    if (!moniker) return E_POINTER;
    *moniker = NULL;
    if (!item) return E_INVALIDARG;
    size = (olestr_len(item) + 1) * sizeof(OLECHAR);
    m = malloc(sizeof(Moniker));
    if (!m) return E_OUTOFMEMORY;
    m->item = malloc(size);
    if (!m->item) { free(m); return E_OUTOFMEMORY; }
    memcpy(m->item, item, size);
    m->lpVtbl = moniker_vtbl;
    m->refs = 1;
    *moniker = (IUnknown *)m;
    return S_OK;
}

/* ---- running object table ---- */

typedef struct Entry { struct Entry *next; uint32_t cookie; OLECHAR *item; IUnknown *object; } Entry;

static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;
static Entry *entries;
static uint32_t last_cookie;

static Entry *find(const OLECHAR *item)
{
    Entry *e;
    for (e = entries; e; e = e->next)
        if (same_item(e->item, item)) return e;
    return NULL;
}

static HRESULT rot_qi(IUnknown *self, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    if (is_iid(iid, 0) || is_iid(iid, 0x10)) { *out = self; return S_OK; }
    *out = NULL;
    return E_NOINTERFACE;
}

/* The table lives as long as the process, so its count is nominal. */
static ULONG rot_addref(IUnknown *self) { (void)self; return 2; }
static ULONG rot_release(IUnknown *self) { (void)self; return 1; }

static HRESULT rot_register(IUnknown *self, uint32_t flags, IUnknown *object, IUnknown *moniker, uint32_t *cookie)
{
    const OLECHAR *item = item_of(moniker);
    Entry *e;
    HRESULT hr;
    size_t size;
    (void)self; (void)flags;
    if (!object || !cookie) return E_INVALIDARG;
    if (!item) return E_INVALIDARG;
    size = (olestr_len(item) + 1) * sizeof(OLECHAR);
    e = malloc(sizeof(Entry));
    if (!e) return E_OUTOFMEMORY;
    e->item = malloc(size);
    if (!e->item) { free(e); return E_OUTOFMEMORY; }
    memcpy(e->item, item, size);
    object->lpVtbl->AddRef(object);
    e->object = object;
    pthread_mutex_lock(&table_lock);
    hr = find(item) ? MK_S_MONIKERALREADYREGISTERED : S_OK;
    e->cookie = ++last_cookie;
    e->next = entries;
    entries = e;
    *cookie = e->cookie;
    pthread_mutex_unlock(&table_lock);
    return hr;
}

static HRESULT rot_revoke(IUnknown *self, uint32_t cookie)
{
    Entry **link;
    Entry *e = NULL;
    (void)self;
    pthread_mutex_lock(&table_lock);
    for (link = &entries; *link; link = &(*link)->next)
        if ((*link)->cookie == cookie) { e = *link; *link = e->next; break; }
    pthread_mutex_unlock(&table_lock);
    if (!e) return E_INVALIDARG;
    e->object->lpVtbl->Release(e->object);
    free(e->item);
    free(e);
    return S_OK;
}

static HRESULT rot_isrunning(IUnknown *self, IUnknown *moniker)
{
    const OLECHAR *item = item_of(moniker);
    HRESULT hr;
    (void)self;
    if (!item) return E_INVALIDARG;
    pthread_mutex_lock(&table_lock);
    hr = find(item) ? S_OK : S_FALSE;
    pthread_mutex_unlock(&table_lock);
    return hr;
}

static HRESULT rot_getobject(IUnknown *self, IUnknown *moniker, IUnknown **object)
{
    const OLECHAR *item = item_of(moniker);
    Entry *e;
    (void)self;
    if (!object) return E_POINTER;
    *object = NULL;
    if (!item) return E_INVALIDARG;
    pthread_mutex_lock(&table_lock);
    e = find(item);
    if (e)
    {
        e->object->lpVtbl->AddRef(e->object);
        *object = e->object;
    }
    pthread_mutex_unlock(&table_lock);
    return e ? S_OK : MK_E_UNAVAILABLE;
}

/* Register, Revoke, IsRunning, GetObject, NoteChangeTime, GetTimeOfLastChange, EnumRunning */
static const Method rot_vtbl[10] = {
    (Method)rot_qi, (Method)rot_addref, (Method)rot_release,
    (Method)rot_register, (Method)rot_revoke, (Method)rot_isrunning, (Method)rot_getobject,
    not_implemented, not_implemented, not_implemented
};

static IUnknown rot = { (const IUnknownVtbl *)rot_vtbl };

HRESULT GetRunningObjectTable(uint32_t reserved, IUnknown **table)
{
    (void)reserved;
    if (!table) return E_POINTER;
    *table = &rot;
    return S_OK;
}

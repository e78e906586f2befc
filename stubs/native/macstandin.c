/* Stand-in for the native side of the macOS frameworks (the host, not available here): CoreFoundation,
 * CFNetwork, SystemConfiguration, Foundation and ApplicationServices, which the program P/Invokes by their
 * /System/Library/Frameworks/... paths. stubs/native/MacFrameworks.cs routes those paths to this library
 * (built by stubs/Stubs.csproj next to the program). The called functions only, in plain C over this machine:
 *  - CFData, CFArray, constant CFStrings, the main CFRunLoop, CFBundle data lookups: small reference-counted
 *    objects (CFRetain/CFRelease leave pointers that are not this library's alone);
 *  - CFHost: forward lookups with getaddrinfo, reverse lookups with getnameinfo (this machine's resolver);
 *    addresses travel as macOS sockaddrs (sa_len, sa_family 2 or 30, port, address), as CFNetwork's do;
 *  - SCDynamicStore: a run-loop source whose thread looks at the interfaces (getifaddrs) each second and calls
 *    the store's callout when they change (an interface up or down, an address added or gone);
 *  - NSUserName, NSFullUserName: the password entry of the process's user.
 * The strings and objects managed code reads (a CFString handle is a GCHandle to its text, an NSObject handle
 * a GCHandle to the object), and the main run loop, are reached through callbacks managed code registers. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <netdb.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>
#include <pwd.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define EXPORT __attribute__((visibility("default")))

typedef long CFIndex;
typedef unsigned long CFTypeID;

/* Booleans cross as 4-byte values: the callers declare `bool`, which .NET passes as a 4-byte BOOL. */
typedef int32_t BOOL32;

/* ---- callbacks into managed code ---- */

typedef struct {
    int32_t (*string_utf8)(void *handle, char *buffer, int32_t capacity); /* UTF-8 bytes of a managed string; -1 if none */
    void *(*cfstring_new)(const char *utf8);    /* a CFString handle holding the text */
    void *(*nsstring_new)(const char *utf8);    /* an NSString handle holding the text */
    void (*handle_free)(void *handle);          /* frees a handle made by the two above */
    /* runs callout(store, keys, info) on the main run loop, then CFReleases keys and store */
    void (*post_main)(void *callout, void *store, void *keys, void *info);
} Managed;

static Managed managed;

EXPORT void MacStandInRegister(const Managed *callbacks)
{
    managed = *callbacks;
}

/* ---- objects ---- */

enum { TYPE_STRING = 7, TYPE_ARRAY = 19, TYPE_DATA = 20, TYPE_BUNDLE = 31, TYPE_RUNLOOP = 43, TYPE_HOST = 44,
       TYPE_STORE = 60, TYPE_SOURCE = 61 };

typedef struct Obj {
    CFTypeID type;
    long refs;                  /* -1: never freed */
    void (*finalize)(struct Obj *);
    struct Obj *next;           /* in the table of live objects */
} Obj;

#define BUCKETS 1024
static Obj *live[BUCKETS];
static pthread_mutex_t live_lock = PTHREAD_MUTEX_INITIALIZER;

static size_t bucket(const void *p) { return ((uintptr_t)p >> 4) % BUCKETS; }

static void *obj_new(CFTypeID type, size_t size, void (*finalize)(Obj *))
{
    Obj *o = calloc(1, size);
    if (!o)
        return NULL;
    o->type = type;
    o->refs = 1;
    o->finalize = finalize;
    pthread_mutex_lock(&live_lock);
    o->next = live[bucket(o)];
    live[bucket(o)] = o;
    pthread_mutex_unlock(&live_lock);
    return o;
}

static Obj *find_locked(const void *p)
{
    for (Obj *o = live[bucket(p)]; o; o = o->next)
        if (o == p)
            return o;
    return NULL;
}

/* This library's object of the type at p (any type when type is 0), or NULL. */
static void *obj_of(const void *p, CFTypeID type)
{
    if (!p)
        return NULL;
    pthread_mutex_lock(&live_lock);
    Obj *o = find_locked(p);
    pthread_mutex_unlock(&live_lock);
    return o && (type == 0 || o->type == type) ? o : NULL;
}

EXPORT const void *CFRetain(const void *p)
{
    pthread_mutex_lock(&live_lock);
    Obj *o = find_locked(p);
    if (o && o->refs > 0)
        o->refs++;
    pthread_mutex_unlock(&live_lock);
    return p;
}

EXPORT void CFRelease(const void *p)
{
    Obj *dead = NULL;
    pthread_mutex_lock(&live_lock);
    Obj *o = find_locked(p);
    if (o && o->refs > 0 && --o->refs == 0) {
        Obj **link = &live[bucket(o)];
        while (*link != o)
            link = &(*link)->next;
        *link = o->next;
        dead = o;
    }
    pthread_mutex_unlock(&live_lock);
    if (dead) {
        if (dead->finalize)
            dead->finalize(dead);
        free(dead);
    }
}

/* ---- strings ---- */

typedef struct { Obj obj; char *text; } Str;

static void str_finalize(Obj *o) { free(((Str *)o)->text); }

static Str *str_new(const char *text)
{
    Str *s = obj_new(TYPE_STRING, sizeof(Str), str_finalize);
    if (s && !(s->text = strdup(text))) {
        CFRelease(s);
        return NULL;
    }
    return s;
}

/* A malloc'd UTF-8 copy of a string: this library's, or a managed CFString/NSString handle. NULL if neither. */
static char *text_of(const void *p)
{
    Str *s = obj_of(p, TYPE_STRING);
    if (s)
        return strdup(s->text);
    if (!p || obj_of(p, 0) || !managed.string_utf8)
        return NULL;
    int32_t capacity = 256;
    for (;;) {
        char *buffer = malloc(capacity);
        if (!buffer)
            return NULL;
        int32_t n = managed.string_utf8((void *)p, buffer, capacity);
        if (n >= 0 && n < capacity)
            return buffer;
        free(buffer);
        if (n < 0)
            return NULL;
        capacity = n + 1;
    }
}

/* Constant strings: one immortal object per text, as CFSTR gives. */
typedef struct Constant { Str *string; struct Constant *next; } Constant;
static Constant *constants;
static pthread_mutex_t constants_lock = PTHREAD_MUTEX_INITIALIZER;

EXPORT const void *__CFStringMakeConstantString(const char *text)
{
    if (!text)
        return NULL;
    pthread_mutex_lock(&constants_lock);
    Constant *c = constants;
    while (c && strcmp(c->string->text, text) != 0)
        c = c->next;
    if (!c && (c = malloc(sizeof *c)) && (c->string = str_new(text))) {
        c->string->obj.refs = -1;
        c->next = constants;
        constants = c;
    }
    Str *s = c ? c->string : NULL;
    pthread_mutex_unlock(&constants_lock);
    return s;
}

/* ---- CFData ---- */

typedef struct { Obj obj; CFIndex length; uint8_t *bytes; int owns; } Data;

static void data_finalize(Obj *o)
{
    Data *d = (Data *)o;
    if (d->owns)
        free(d->bytes);
}

EXPORT CFTypeID CFDataGetTypeID(void) { return TYPE_DATA; }

EXPORT const void *CFDataCreate(const void *allocator, const uint8_t *bytes, CFIndex length)
{
    if (length < 0 || (length > 0 && !bytes))
        return NULL;
    Data *d = obj_new(TYPE_DATA, sizeof(Data), data_finalize);
    if (!d)
        return NULL;
    d->length = length;
    d->owns = 1;
    if (!(d->bytes = malloc(length ? length : 1))) {
        CFRelease(d);
        return NULL;
    }
    if (length)
        memcpy(d->bytes, bytes, length);
    return d;
}

/* The bytes are kept as they are; with the default deallocator (NULL) they are freed with the data. */
EXPORT const void *CFDataCreateWithBytesNoCopy(const void *allocator, uint8_t *bytes, CFIndex length,
                                              const void *deallocator)
{
    if (length < 0 || !bytes)
        return NULL;
    Data *d = obj_new(TYPE_DATA, sizeof(Data), data_finalize);
    if (!d)
        return NULL;
    d->length = length;
    d->bytes = bytes;
    d->owns = deallocator == NULL;
    return d;
}

EXPORT const void *CFDataCreateCopy(const void *allocator, const void *data)
{
    Data *d = obj_of(data, TYPE_DATA);
    return d ? CFDataCreate(allocator, d->bytes, d->length) : NULL;
}

EXPORT CFIndex CFDataGetLength(const void *data)
{
    Data *d = obj_of(data, TYPE_DATA);
    return d ? d->length : 0;
}

EXPORT const uint8_t *CFDataGetBytePtr(const void *data)
{
    Data *d = obj_of(data, TYPE_DATA);
    return d ? d->bytes : NULL;
}

/* ---- CFArray ---- */

typedef struct {
    Obj obj;
    CFIndex count;
    const void **values;
    int retains;                /* values are CFRetained (CFType callbacks) */
    void (*release)(void *);    /* or released this way (managed handles), or neither (NULL callbacks) */
} Arr;

static void arr_finalize(Obj *o)
{
    Arr *a = (Arr *)o;
    for (CFIndex i = 0; i < a->count; i++) {
        if (a->retains)
            CFRelease(a->values[i]);
        else if (a->release)
            a->release((void *)a->values[i]);
    }
    free(a->values);
}

static Arr *arr_new(const void **values, CFIndex count, int retains)
{
    Arr *a = obj_new(TYPE_ARRAY, sizeof(Arr), arr_finalize);
    if (!a)
        return NULL;
    if (!(a->values = calloc(count ? count : 1, sizeof(void *)))) {
        CFRelease(a);
        return NULL;
    }
    a->retains = retains;
    for (; a->count < count; a->count++) {
        a->values[a->count] = values ? values[a->count] : NULL;
        if (retains)
            CFRetain(a->values[a->count]);
    }
    return a;
}

/* Appends a value the array takes over (it is neither retained nor copied). */
static int arr_append(Arr *a, const void *value)
{
    const void **grown = realloc(a->values, (a->count + 1) * sizeof(void *));
    if (!grown)
        return 0;
    a->values = grown;
    a->values[a->count++] = value;
    return 1;
}

EXPORT CFTypeID CFArrayGetTypeID(void) { return TYPE_ARRAY; }

/* Callers pass the count as an int or an nint: its low 32 bits are read. */
EXPORT const void *CFArrayCreate(const void *allocator, const void **values, CFIndex count, const void *callbacks)
{
    count = (int32_t)count;
    return count < 0 ? NULL : arr_new(values, count, callbacks != NULL);
}

EXPORT CFIndex CFArrayGetCount(const void *array)
{
    Arr *a = obj_of(array, TYPE_ARRAY);
    return a ? a->count : 0;
}

EXPORT const void *CFArrayGetValueAtIndex(const void *array, CFIndex index)
{
    Arr *a = obj_of(array, TYPE_ARRAY);
    return a && index >= 0 && index < a->count ? a->values[index] : NULL;
}

/* ---- CFHost ---- */

typedef struct { CFIndex domain; int32_t error; } CFStreamError;

enum { kCFStreamErrorDomainPOSIX = 1, kCFStreamErrorDomainNetDB = 12 };
enum { kCFHostAddresses = 0, kCFHostNames = 1, kCFHostReachability = 2 };
enum { MAC_AF_INET = 2, MAC_AF_INET6 = 30 };

typedef struct {
    Obj obj;
    char *name;
    struct sockaddr_storage address;
    socklen_t address_length;   /* 0 for a host made from a name */
    Arr *addresses;
    Arr *names;
} Host;

static pthread_mutex_t state_lock = PTHREAD_MUTEX_INITIALIZER;

static void host_finalize(Obj *o)
{
    Host *h = (Host *)o;
    free(h->name);
    if (h->addresses)
        CFRelease(h->addresses);
    if (h->names)
        CFRelease(h->names);
}

/* A CFData holding the address as a macOS sockaddr. */
static const void *mac_sockaddr(const struct sockaddr *sa)
{
    uint8_t b[28] = { 0 };
    if (sa->sa_family == AF_INET) {
        const struct sockaddr_in *in = (const void *)sa;
        b[0] = 16;
        b[1] = MAC_AF_INET;
        memcpy(b + 2, &in->sin_port, 2);
        memcpy(b + 4, &in->sin_addr, 4);
        return CFDataCreate(NULL, b, 16);
    }
    if (sa->sa_family == AF_INET6) {
        const struct sockaddr_in6 *in6 = (const void *)sa;
        b[0] = 28;
        b[1] = MAC_AF_INET6;
        memcpy(b + 2, &in6->sin6_port, 2);
        memcpy(b + 4, &in6->sin6_flowinfo, 4);
        memcpy(b + 8, &in6->sin6_addr, 16);
        memcpy(b + 24, &in6->sin6_scope_id, 4);
        return CFDataCreate(NULL, b, 28);
    }
    return NULL;
}

/* This machine's sockaddr for a macOS one; its length, or 0 if it is neither IPv4 nor IPv6. */
static socklen_t native_sockaddr(const uint8_t *b, CFIndex length, struct sockaddr_storage *out)
{
    memset(out, 0, sizeof *out);
    if (length >= 8 && b[1] == MAC_AF_INET) {
        struct sockaddr_in *in = (void *)out;
        in->sin_family = AF_INET;
        memcpy(&in->sin_port, b + 2, 2);
        memcpy(&in->sin_addr, b + 4, 4);
        return sizeof *in;
    }
    if (length >= 24 && b[1] == MAC_AF_INET6) {
        struct sockaddr_in6 *in6 = (void *)out;
        in6->sin6_family = AF_INET6;
        memcpy(&in6->sin6_port, b + 2, 2);
        memcpy(&in6->sin6_flowinfo, b + 4, 4);
        memcpy(&in6->sin6_addr, b + 8, 16);
        if (length >= 28)
            memcpy(&in6->sin6_scope_id, b + 24, 4);
        return sizeof *in6;
    }
    return 0;
}

EXPORT const void *CFHostCreateWithName(const void *allocator, const void *name)
{
    char *text = text_of(name);
    if (!text)
        return NULL;
    Host *h = obj_new(TYPE_HOST, sizeof(Host), host_finalize);
    if (!h) {
        free(text);
        return NULL;
    }
    h->name = text;
    return h;
}

EXPORT const void *CFHostCreateWithAddress(const void *allocator, const void *address)
{
    Data *d = obj_of(address, TYPE_DATA);
    struct sockaddr_storage sa;
    socklen_t length = d ? native_sockaddr(d->bytes, d->length, &sa) : 0;
    if (!length)
        return NULL;
    Host *h = obj_new(TYPE_HOST, sizeof(Host), host_finalize);
    if (!h)
        return NULL;
    h->address = sa;
    h->address_length = length;
    return h;
}

/* The host's addresses: those its name resolves to, or the address it was made with. */
static int resolve_addresses(Host *h, Arr **out)
{
    Arr *a = arr_new(NULL, 0, 1);
    if (!a)
        return EAI_MEMORY;
    if (!h->name) {
        const void *d = mac_sockaddr((struct sockaddr *)&h->address);
        if (!d || !arr_append(a, d)) {
            CFRelease(a);
            return EAI_MEMORY;
        }
        *out = a;
        return 0;
    }
    struct addrinfo hints = { .ai_family = AF_UNSPEC, .ai_socktype = SOCK_STREAM }, *list;
    int rc = getaddrinfo(h->name, NULL, &hints, &list);
    if (rc != 0) {
        CFRelease(a);
        return rc;
    }
    for (struct addrinfo *ai = list; ai; ai = ai->ai_next) {
        const void *d = mac_sockaddr(ai->ai_addr);
        if (!d)
            continue;
        int seen = 0;
        for (CFIndex i = 0; i < a->count && !seen; i++)
            seen = CFDataGetLength(a->values[i]) == CFDataGetLength(d) &&
                   memcmp(CFDataGetBytePtr(a->values[i]), CFDataGetBytePtr(d), CFDataGetLength(d)) == 0;
        if (seen || !arr_append(a, d))
            CFRelease(d);
    }
    freeaddrinfo(list);
    *out = a;
    return 0;
}

/* The host's names: the name its address has, or the canonical name of its name. Managed CFString handles. */
static int resolve_names(Host *h, Arr **out)
{
    char buffer[NI_MAXHOST];
    const char *name = buffer;
    struct addrinfo *list = NULL;
    int rc;
    if (h->name) {
        struct addrinfo hints = { .ai_family = AF_UNSPEC, .ai_socktype = SOCK_STREAM, .ai_flags = AI_CANONNAME };
        if ((rc = getaddrinfo(h->name, NULL, &hints, &list)) != 0)
            return rc;
        name = list->ai_canonname ? list->ai_canonname : h->name;
    } else if ((rc = getnameinfo((struct sockaddr *)&h->address, h->address_length, buffer, sizeof buffer,
                                 NULL, 0, NI_NAMEREQD)) != 0) {
        return rc;
    }
    Arr *a = managed.cfstring_new ? arr_new(NULL, 0, 0) : NULL;
    void *handle = a ? managed.cfstring_new(name) : NULL;
    if (list)
        freeaddrinfo(list);
    if (!handle || !arr_append(a, handle)) {
        if (handle)
            managed.handle_free(handle);
        if (a)
            CFRelease(a);
        return EAI_MEMORY;
    }
    a->release = managed.handle_free;
    *out = a;
    return 0;
}

/* Resolves at once (no client is ever set, so resolution is synchronous, as CFNetwork's is then). */
EXPORT BOOL32 CFHostStartInfoResolution(const void *host, int32_t info, CFStreamError *error)
{
    Host *h = obj_of(host, TYPE_HOST);
    CFStreamError e = { 0, 0 };
    Arr *result = NULL;
    int rc;
    if (!h || (info != kCFHostAddresses && info != kCFHostNames)) {
        e.domain = kCFStreamErrorDomainPOSIX;
        e.error = EINVAL;
    } else if ((rc = info == kCFHostAddresses ? resolve_addresses(h, &result) : resolve_names(h, &result)) != 0) {
        e.domain = rc == EAI_SYSTEM ? kCFStreamErrorDomainPOSIX : kCFStreamErrorDomainNetDB;
        e.error = rc == EAI_SYSTEM ? errno : rc;
    } else {
        pthread_mutex_lock(&state_lock);
        Arr **slot = info == kCFHostAddresses ? &h->addresses : &h->names;
        Arr *old = *slot;
        *slot = result;
        pthread_mutex_unlock(&state_lock);
        if (old)
            CFRelease(old);
    }
    if (error)
        *error = e;
    return e.domain == 0;
}

/* Nothing runs in the background, so there is nothing to cancel. */
EXPORT BOOL32 CFHostCancelInfoResolution(const void *host, int32_t info)
{
    return obj_of(host, TYPE_HOST) != NULL;
}

static const void *host_get(const void *host, int names, BOOL32 *resolved)
{
    Host *h = obj_of(host, TYPE_HOST);
    pthread_mutex_lock(&state_lock);
    Arr *a = h ? (names ? h->names : h->addresses) : NULL;
    pthread_mutex_unlock(&state_lock);
    if (resolved)
        *resolved = a != NULL;
    return a;
}

EXPORT const void *CFHostGetAddressing(const void *host, BOOL32 *resolved) { return host_get(host, 0, resolved); }

EXPORT const void *CFHostGetNames(const void *host, BOOL32 *resolved) { return host_get(host, 1, resolved); }

/* ---- CFRunLoop, CFBundle ---- */

static Obj main_run_loop = { TYPE_RUNLOOP, -1, NULL, NULL };
static Obj any_bundle = { TYPE_BUNDLE, -1, NULL, NULL };
static int statics_listed;

static void list_statics(void)
{
    pthread_mutex_lock(&live_lock);
    if (!statics_listed) {
        Obj *statics[] = { &main_run_loop, &any_bundle };
        for (int i = 0; i < 2; i++) {
            statics[i]->next = live[bucket(statics[i])];
            live[bucket(statics[i])] = statics[i];
        }
        statics_listed = 1;
    }
    pthread_mutex_unlock(&live_lock);
}

EXPORT const void *CFRunLoopGetMain(void)
{
    list_statics();
    return &main_run_loop;
}

/* Every bundle identifier names the one stand-in bundle. */
EXPORT const void *CFBundleGetBundleWithIdentifier(const void *identifier)
{
    list_statics();
    return &any_bundle;
}

/* A data symbol: a slot holding a constant string of the symbol's name (the run loop modes are such strings). */
typedef struct Symbol { char *name; const void *value; struct Symbol *next; } Symbol;
static Symbol *symbols;
static pthread_mutex_t symbols_lock = PTHREAD_MUTEX_INITIALIZER;

EXPORT const void **CFBundleGetDataPointerForName(const void *bundle, const void *name)
{
    char *text = text_of(name);
    if (!text || !obj_of(bundle, TYPE_BUNDLE)) {
        free(text);
        return NULL;
    }
    pthread_mutex_lock(&symbols_lock);
    Symbol *s = symbols;
    while (s && strcmp(s->name, text) != 0)
        s = s->next;
    if (!s && (s = malloc(sizeof *s))) {
        s->name = text;
        s->value = __CFStringMakeConstantString(text);
        s->next = symbols;
        symbols = s;
        text = NULL;
    }
    pthread_mutex_unlock(&symbols_lock);
    free(text);
    return s ? &s->value : NULL;
}

/* ---- SCDynamicStore ---- */

/* The callers pass the context by value (five pointer-sized fields); it is declared so here. */
typedef struct { CFIndex version; void *info; void *retain; void *release; void *copy_description; } StoreContext;

typedef void (*StoreCallout)(const void *store, const void *changed_keys, void *info);

typedef struct {
    Obj obj;
    StoreCallout callout;
    void *info;
    Arr *keys;
    Arr *patterns;
} Store;

typedef struct {
    Obj obj;
    Store *store;
    pthread_mutex_t lock;
    pthread_cond_t wake;
    pthread_t thread;
    int running;
    int stopping;
} Source;

static void store_finalize(Obj *o)
{
    Store *s = (Store *)o;
    if (s->keys)
        CFRelease(s->keys);
    if (s->patterns)
        CFRelease(s->patterns);
}

EXPORT const void *SCDynamicStoreCreate(const void *allocator, const void *name, StoreCallout callout,
                                        StoreContext context)
{
    Store *s = obj_new(TYPE_STORE, sizeof(Store), store_finalize);
    if (!s)
        return NULL;
    s->callout = callout;
    s->info = context.info;
    return s;
}

/* The key of a network service's entity: "<domain>/Network/Service/<service>/<entity>". */
EXPORT const void *SCDynamicStoreKeyCreateNetworkServiceEntity(const void *allocator, const void *domain,
                                                               const void *service, const void *entity)
{
    char *d = text_of(domain), *s = text_of(service), *e = entity ? text_of(entity) : NULL, *key = NULL;
    Str *result = NULL;
    if (d && s && (!entity || e) &&
        asprintf(&key, "%s/Network/Service/%s%s%s", d, s, e ? "/" : "", e ? e : "") >= 0) {
        result = str_new(key);
        free(key);
    }
    free(d);
    free(s);
    free(e);
    return result;
}

/* The store keeps copies of the lists; the changed keys it reports are the keys and patterns it watches. */
EXPORT BOOL32 SCDynamicStoreSetNotificationKeys(const void *store, const void *keys, const void *patterns)
{
    Store *s = obj_of(store, TYPE_STORE);
    Arr *k = obj_of(keys, TYPE_ARRAY), *p = obj_of(patterns, TYPE_ARRAY);
    if (!s || (keys && !k) || (patterns && !p))
        return 0;
    Arr *k2 = k ? arr_new(k->values, k->count, 1) : NULL, *p2 = p ? arr_new(p->values, p->count, 1) : NULL;
    pthread_mutex_lock(&state_lock);
    Arr *old_k = s->keys, *old_p = s->patterns;
    s->keys = k2;
    s->patterns = p2;
    pthread_mutex_unlock(&state_lock);
    if (old_k)
        CFRelease(old_k);
    if (old_p)
        CFRelease(old_p);
    return 1;
}

static void source_finalize(Obj *o)
{
    Source *src = (Source *)o;
    CFRelease(src->store);
    pthread_mutex_destroy(&src->lock);
    pthread_cond_destroy(&src->wake);
}

EXPORT const void *SCDynamicStoreCreateRunLoopSource(const void *allocator, const void *store, int32_t order)
{
    Store *s = obj_of(store, TYPE_STORE);
    Source *src = s ? obj_new(TYPE_SOURCE, sizeof(Source), source_finalize) : NULL;
    if (!src)
        return NULL;
    src->store = (Store *)CFRetain(s);
    pthread_mutex_init(&src->lock, NULL);
    pthread_cond_init(&src->wake, NULL);
    return src;
}

/* A fingerprint of the interfaces: each one's name, up/running flags and addresses (in any order). */
static uint64_t interfaces_state(void)
{
    struct ifaddrs *list;
    uint64_t sum = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (struct ifaddrs *i = list; i; i = i->ifa_next) {
        uint64_t h = 1469598103934665603ULL;
        unsigned flags = i->ifa_flags & (IFF_UP | IFF_RUNNING);
        const uint8_t *parts[3] = { (const uint8_t *)i->ifa_name, (const uint8_t *)&flags, NULL };
        size_t lengths[3] = { strlen(i->ifa_name), sizeof flags, 0 };
        if (i->ifa_addr && i->ifa_addr->sa_family == AF_INET) {
            parts[2] = (const uint8_t *)&((struct sockaddr_in *)i->ifa_addr)->sin_addr;
            lengths[2] = 4;
        } else if (i->ifa_addr && i->ifa_addr->sa_family == AF_INET6) {
            parts[2] = (const uint8_t *)&((struct sockaddr_in6 *)i->ifa_addr)->sin6_addr;
            lengths[2] = 16;
        }
        for (int p = 0; p < 3; p++)
            for (size_t b = 0; b < lengths[p]; b++)
                h = (h ^ parts[p][b]) * 1099511628211ULL;
        sum += h;
    }
    freeifaddrs(list);
    return sum;
}

static void notify(Store *s)
{
    pthread_mutex_lock(&state_lock);
    Arr *watched = s->keys ? s->keys : s->patterns, *both = NULL;
    if (watched && (both = arr_new(watched->values, watched->count, 1)) && s->keys && s->patterns)
        for (CFIndex i = 0; i < s->patterns->count; i++)
            if (arr_append(both, s->patterns->values[i]))
                CFRetain(s->patterns->values[i]);
    pthread_mutex_unlock(&state_lock);
    if (!both || !s->callout) {
        if (both)
            CFRelease(both);
        return;
    }
    CFRetain(s);
    if (managed.post_main) {
        managed.post_main((void *)s->callout, s, both, s->info);
    } else {
        s->callout(s, both, s->info);
        CFRelease(both);
        CFRelease(s);
    }
}

static void *watch(void *arg)
{
    Source *src = arg;
    uint64_t last = interfaces_state();
    pthread_mutex_lock(&src->lock);
    while (!src->stopping) {
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_sec += 1;
        pthread_cond_timedwait(&src->wake, &src->lock, &until);
        if (src->stopping)
            break;
        pthread_mutex_unlock(&src->lock);
        uint64_t now = interfaces_state();
        if (now != last) {
            last = now;
            notify(src->store);
        }
        pthread_mutex_lock(&src->lock);
    }
    pthread_mutex_unlock(&src->lock);
    CFRelease(src);
    return NULL;
}

EXPORT void CFRunLoopAddSource(const void *run_loop, const void *source, const void *mode)
{
    Source *src = obj_of(source, TYPE_SOURCE);
    if (!src || run_loop != &main_run_loop)
        return;
    pthread_mutex_lock(&src->lock);
    if (!src->running) {
        CFRetain(src);
        src->stopping = 0;
        if (pthread_create(&src->thread, NULL, watch, src) == 0)
            src->running = 1;
        else
            CFRelease(src);
    }
    pthread_mutex_unlock(&src->lock);
}

EXPORT void CFRunLoopRemoveSource(const void *run_loop, const void *source, const void *mode)
{
    Source *src = obj_of(source, TYPE_SOURCE);
    if (!src)
        return;
    CFRetain(src);
    pthread_mutex_lock(&src->lock);
    int running = src->running;
    pthread_t thread = src->thread;
    src->running = 0;
    src->stopping = 1;
    pthread_cond_signal(&src->wake);
    pthread_mutex_unlock(&src->lock);
    if (running) {
        if (pthread_equal(thread, pthread_self()))
            pthread_detach(thread);
        else
            pthread_join(thread, NULL);
    }
    CFRelease(src);
}

/* ---- Foundation ---- */

/* The user's login name, or (full) the first field of its GECOS entry when that is set. Made once. */
static void *user_name(int full)
{
    static void *made[2];
    static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
    pthread_mutex_lock(&lock);
    if (!made[full] && managed.nsstring_new) {
        struct passwd entry, *found = NULL;
        char buffer[4096], *name = NULL;
        getpwuid_r(getuid(), &entry, buffer, sizeof buffer, &found);
        if (found && full && found->pw_gecos && found->pw_gecos[0] && found->pw_gecos[0] != ',')
            name = strndup(found->pw_gecos, strcspn(found->pw_gecos, ","));
        else if (found)
            name = strdup(found->pw_name);
        else if (getenv("USER"))
            name = strdup(getenv("USER"));
        if (name)
            made[full] = managed.nsstring_new(name);
        free(name);
    }
    void *result = made[full];
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT void *NSUserName(void) { return user_name(0); }

EXPORT void *NSFullUserName(void) { return user_name(1); }

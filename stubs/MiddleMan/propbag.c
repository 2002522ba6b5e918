/* Stand-in for the proxy engine's native propbag.dll, built by gcc as libpropbag.so.
 * CreatePropertyHolder hands out a COM object (IUnknown + IPropertyBag vtable: Read, Write) that
 * keeps every value written to it, by name, and reads it back. Values are kept as VARIANT copies:
 * scalars as they are, strings (VT_BSTR) copied in the BSTR layout the calling runtime uses off
 * Windows (byte length in the 4 bytes before the UTF-16 text, released with free()). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#if defined(__i386__)
#define STDMETHODCALLTYPE __attribute__((stdcall))
#else
#define STDMETHODCALLTYPE
#endif

typedef int32_t HRESULT;
typedef uint16_t WCHAR;

#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define DISP_E_BADVARTYPE ((HRESULT)0x80020008)

#define VT_BSTR 8

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

typedef struct {
	uint16_t vt, reserved1, reserved2, reserved3;
	union { int64_t llVal; double dblVal; WCHAR *bstrVal; struct { void *pv, *rec; } record; } u;
} VARIANT;

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPropertyBag = { 0x55272A00, 0x42CB, 0x11CE, { 0x81, 0x35, 0x00, 0xAA, 0x00, 0x4B, 0xB8, 0x51 } };

typedef struct Prop { struct Prop *next; WCHAR *name; VARIANT value; } Prop;

struct Bag;
typedef struct {
	HRESULT (STDMETHODCALLTYPE *QueryInterface)(struct Bag *, const GUID *, void **);
	uint32_t (STDMETHODCALLTYPE *AddRef)(struct Bag *);
	uint32_t (STDMETHODCALLTYPE *Release)(struct Bag *);
	HRESULT (STDMETHODCALLTYPE *Read)(struct Bag *, const WCHAR *, VARIANT *, void *);
	HRESULT (STDMETHODCALLTYPE *Write)(struct Bag *, const WCHAR *, VARIANT *);
} BagVtbl;

typedef struct Bag { const BagVtbl *vtbl; uint32_t refs; Prop *props; } Bag;

static size_t wlen(const WCHAR *s) { size_t n = 0; while (s[n]) n++; return n; }

static int wequal(const WCHAR *a, const WCHAR *b)
{
	while (*a && *a == *b) { a++; b++; }
	return *a == *b;
}

/* Only plain values are kept: empty, null, numbers, currency, date, error, bool and strings. */
static int kept_type(uint16_t vt)
{
	return vt <= 7 || vt == VT_BSTR || vt == 10 || vt == 11 || (vt >= 16 && vt <= 23);
}

static WCHAR *bstr_copy(const WCHAR *s)
{
	uint32_t bytes;
	char *mem;
	if (!s) return NULL;
	bytes = ((const uint32_t *)s)[-1];
	mem = malloc(sizeof(uint32_t) + bytes + sizeof(WCHAR));
	if (!mem) return NULL;
	*(uint32_t *)mem = bytes;
	memcpy(mem + sizeof(uint32_t), s, bytes);
	memset(mem + sizeof(uint32_t) + bytes, 0, sizeof(WCHAR));
	return (WCHAR *)(mem + sizeof(uint32_t));
}

static void bstr_free(WCHAR *s)
{
	if (s) free((char *)s - sizeof(uint32_t));
}

static HRESULT variant_copy(VARIANT *to, const VARIANT *from)
{
	*to = *from;
	if (from->vt == VT_BSTR && from->u.bstrVal) {
		to->u.bstrVal = bstr_copy(from->u.bstrVal);
		if (!to->u.bstrVal) { to->vt = 0; return E_OUTOFMEMORY; }
	}
	return S_OK;
}

static Prop *find(Bag *bag, const WCHAR *name)
{
	Prop *p;
	for (p = bag->props; p; p = p->next)
		if (wequal(p->name, name)) return p;
	return NULL;
}

static HRESULT STDMETHODCALLTYPE bag_query_interface(Bag *bag, const GUID *iid, void **out)
{
	if (!out) return E_POINTER;
	if (!memcmp(iid, &IID_IUnknown, sizeof(GUID)) || !memcmp(iid, &IID_IPropertyBag, sizeof(GUID))) {
		*out = bag;
		__sync_add_and_fetch(&bag->refs, 1);
		return S_OK;
	}
	*out = NULL;
	return E_NOINTERFACE;
}

static uint32_t STDMETHODCALLTYPE bag_add_ref(Bag *bag)
{
	return __sync_add_and_fetch(&bag->refs, 1);
}

static uint32_t STDMETHODCALLTYPE bag_release(Bag *bag)
{
	uint32_t refs = __sync_sub_and_fetch(&bag->refs, 1);
	if (refs == 0) {
		while (bag->props) {
			Prop *p = bag->props;
			bag->props = p->next;
			if (p->value.vt == VT_BSTR) bstr_free(p->value.u.bstrVal);
			free(p->name);
			free(p);
		}
		free(bag);
	}
	return refs;
}

static HRESULT STDMETHODCALLTYPE bag_read(Bag *bag, const WCHAR *name, VARIANT *value, void *error_log)
{
	Prop *p;
	(void)error_log;
	if (!name || !value) return E_POINTER;
	p = find(bag, name);
	if (!p) {
		memset(value, 0, sizeof(VARIANT));
		return E_INVALIDARG;
	}
	return variant_copy(value, &p->value);
}

static HRESULT STDMETHODCALLTYPE bag_write(Bag *bag, const WCHAR *name, VARIANT *value)
{
	Prop *p;
	VARIANT copy;
	HRESULT hr;
	if (!name || !value) return E_POINTER;
	if (!kept_type(value->vt)) return DISP_E_BADVARTYPE;
	hr = variant_copy(&copy, value);
	if (hr != S_OK) return hr;
	p = find(bag, name);
	if (p) {
		if (p->value.vt == VT_BSTR) bstr_free(p->value.u.bstrVal);
	} else {
		size_t bytes = (wlen(name) + 1) * sizeof(WCHAR);
		Prop **last = &bag->props;
		p = calloc(1, sizeof(Prop));
		if (p) p->name = malloc(bytes);
		if (!p || !p->name) {
			free(p);
			if (copy.vt == VT_BSTR) bstr_free(copy.u.bstrVal);
			return E_OUTOFMEMORY;
		}
		memcpy(p->name, name, bytes);
		while (*last) last = &(*last)->next;
		*last = p;
	}
	p->value = copy;
	return S_OK;
}

static const BagVtbl bag_vtbl = { bag_query_interface, bag_add_ref, bag_release, bag_read, bag_write };

__attribute__((visibility("default"))) uint32_t CreatePropertyHolder(Bag **out)
{
	Bag *bag;
	if (!out) return (uint32_t)E_POINTER;
	bag = calloc(1, sizeof(Bag));
	*out = bag;
	if (!bag) return (uint32_t)E_OUTOFMEMORY;
	bag->vtbl = &bag_vtbl;
	bag->refs = 1;
	return S_OK;
}

/* Stand-in for the Enterprise Vault content-management COM object (class E4BE20A4-9EF1-4B05-9117-AF43EAB4B295:
 * ContentManagementAPI and its IItem), which ole32.c's CoCreateInstance hands out in Outlook's process.
 * Mono calls it through its vtable: IUnknown, IDispatch's four slots (dual interfaces), then the members in declaration
 * order, each returning an HRESULT; strings come as BSTRs (UTF-16 text after its length in bytes).
 * Delete() acts on the vault's store of archived messages, VAULT_DIR/<SavesetID>.eml (the reporting server stand-in's
 * <data>/ev folder): a hard delete removes the message, a soft delete moves it into VAULT_DIR/deleted/ so it can be
 * restored. An unknown saveset fails with ERROR_FILE_NOT_FOUND's HRESULT. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define S_OK 0
#define E_NOTIMPL ((int)0x80004001)
#define E_NOINTERFACE ((int)0x80004002)
#define E_POINTER ((int)0x80004003)
#define E_FAIL ((int)0x80004005)
#define E_OUTOFMEMORY ((int)0x8007000E)
#define E_INVALIDARG ((int)0x80070057)
#define HRESULT_FILE_NOT_FOUND ((int)0x80070002)
#define DELETION_LEVEL_SOFT_DELETE 0

typedef unsigned short wchar; /* a UTF-16 code unit */

typedef struct Object {
	const void *const *vtbl;
	int refs;
	const unsigned char *iid;
	void (*destroy)(struct Object *self);
} Object;

typedef struct {
	Object object;
	wchar *archive_id, *id;
	int deletion_level;
} Item;

typedef struct {
	Object object;
	Item *item;
} ContentManagement;

static const unsigned char IID_IUnknown[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
static const unsigned char IID_IDispatch[16] = { 0, 0x04, 0x02, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
static const unsigned char IID_IItem[16] = { 0x52, 0xF2, 0x6A, 0xD9, 0x16, 0x82, 0x07, 0x49, 0xAF, 0x6B, 0x7D, 0xBC, 0x93, 0x02, 0x86, 0x94 };
/* The class id, which is also ContentManagementAPI's interface id. */
const unsigned char CLSID_ContentManagementAPI[16] = { 0xA4, 0x20, 0xBE, 0xE4, 0xF1, 0x9E, 0x05, 0x4B, 0x91, 0x17, 0xAF, 0x43, 0xEA, 0xB4, 0xB2, 0x95 };

static unsigned int AddRef(Object *self) { return __sync_add_and_fetch(&self->refs, 1); }

static unsigned int Release(Object *self)
{
	int refs = __sync_sub_and_fetch(&self->refs, 1);
	if (refs == 0)
		self->destroy(self);
	return refs;
}

static int QueryInterface(Object *self, const unsigned char *iid, void **result)
{
	if (memcmp(iid, IID_IUnknown, 16) == 0 || memcmp(iid, IID_IDispatch, 16) == 0 || memcmp(iid, self->iid, 16) == 0) {
		AddRef(self);
		*result = self;
		return S_OK;
	}
	*result = 0;
	return E_NOINTERFACE;
}

static int GetTypeInfoCount(Object *self, unsigned int *count) { *count = 0; return S_OK; }
static int GetTypeInfo(Object *self) { return E_NOTIMPL; }
static int GetIDsOfNames(Object *self) { return E_NOTIMPL; }
static int Invoke(Object *self) { return E_NOTIMPL; }

/* A copy of a BSTR as 0-terminated UTF-16 text. */
static wchar *CopyText(const wchar *bstr)
{
	unsigned int bytes = bstr ? ((const unsigned int *)bstr)[-1] : 0;
	wchar *text = malloc(bytes + sizeof(wchar));
	if (text) {
		memcpy(text, bstr, bytes);
		text[bytes / sizeof(wchar)] = 0;
	}
	return text;
}

/* A BSTR laid out as Mono frees it: the length in bytes, then the text and a 0, in one malloc'd block. */
static int NewBstr(const wchar *text, wchar **result)
{
	unsigned int length = 0, *block;
	if (!result)
		return E_POINTER;
	while (text && text[length])
		length++;
	block = malloc(sizeof(unsigned int) + (length + 1) * sizeof(wchar));
	if (!block)
		return E_OUTOFMEMORY;
	block[0] = length * sizeof(wchar);
	memcpy(block + 1, text, length * sizeof(wchar));
	((wchar *)(block + 1))[length] = 0;
	*result = (wchar *)(block + 1);
	return S_OK;
}

static int SetText(wchar **field, const wchar *bstr)
{
	wchar *text = CopyText(bstr);
	if (!text)
		return E_OUTOFMEMORY;
	free(*field);
	*field = text;
	return S_OK;
}

static int get_ArchiveId(Item *self, wchar **value) { return NewBstr(self->archive_id, value); }
static int put_ArchiveId(Item *self, const wchar *value) { return SetText(&self->archive_id, value); }
static int get_Id(Item *self, wchar **value) { return NewBstr(self->id, value); }
static int put_Id(Item *self, const wchar *value) { return SetText(&self->id, value); }
static int get_DeletionLevel(Item *self, int *value) { *value = self->deletion_level; return S_OK; }
static int put_DeletionLevel(Item *self, int value) { self->deletion_level = value; return S_OK; }

/* Deletes the saveset Id of archive ArchiveId from the vault's store at its DeletionLevel. */
static int Delete(Item *self)
{
	const char *vault = getenv("VAULT_DIR");
	char id[256], from[4096], to[4096];
	size_t i;
	if (!vault || !self->archive_id || !self->archive_id[0] || !self->id || !self->id[0])
		return E_INVALIDARG;
	for (i = 0; self->id[i]; i++) {
		if (i + 1 >= sizeof id || self->id[i] >= 0x80 || self->id[i] == '/')
			return E_INVALIDARG;
		id[i] = (char)self->id[i];
	}
	id[i] = 0;
	snprintf(from, sizeof from, "%s/%s.eml", vault, id);
	if (access(from, F_OK) != 0)
		return HRESULT_FILE_NOT_FOUND;
	if (self->deletion_level != DELETION_LEVEL_SOFT_DELETE)
		return unlink(from) == 0 ? S_OK : E_FAIL;
	snprintf(to, sizeof to, "%s/deleted", vault);
	mkdir(to, 0755);
	snprintf(to, sizeof to, "%s/deleted/%s.eml", vault, id);
	return rename(from, to) == 0 ? S_OK : E_FAIL;
}

static void DestroyItem(Object *self)
{
	free(((Item *)self)->archive_id);
	free(((Item *)self)->id);
	free(self);
}

static const void *const ItemVtbl[] = { (void *)QueryInterface, (void *)AddRef, (void *)Release,
	(void *)GetTypeInfoCount, (void *)GetTypeInfo, (void *)GetIDsOfNames, (void *)Invoke,
	(void *)get_ArchiveId, (void *)put_ArchiveId, (void *)get_Id, (void *)put_Id, (void *)Delete,
	(void *)get_DeletionLevel, (void *)put_DeletionLevel };

static int get_Item(ContentManagement *self, Item **item)
{
	if (!item)
		return E_POINTER;
	AddRef(&self->item->object);
	*item = self->item;
	return S_OK;
}

static void DestroyContentManagement(Object *self)
{
	Release(&((ContentManagement *)self)->item->object);
	free(self);
}

static const void *const ContentManagementVtbl[] = { (void *)QueryInterface, (void *)AddRef, (void *)Release,
	(void *)GetTypeInfoCount, (void *)GetTypeInfo, (void *)GetIDsOfNames, (void *)Invoke, (void *)get_Item };

/* A new content-management object with its item, as the activation of its class gives it. */
int CreateContentManagementAPI(const unsigned char *iid, void **result)
{
	ContentManagement *api = calloc(1, sizeof *api);
	Item *item = calloc(1, sizeof *item);
	int hr;
	if (!api || !item) {
		free(api);
		free(item);
		*result = 0;
		return E_OUTOFMEMORY;
	}
	item->object = (Object){ ItemVtbl, 1, IID_IItem, DestroyItem };
	api->object = (Object){ ContentManagementVtbl, 1, CLSID_ContentManagementAPI, DestroyContentManagement };
	api->item = item;
	hr = QueryInterface(&api->object, iid, result);
	Release(&api->object);
	return hr;
}

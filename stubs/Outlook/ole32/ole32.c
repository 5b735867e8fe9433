/* Stand-in for Windows' COM runtime (ole32.dll's CoCreateInstance) in Outlook's process, built as libole32.so beside Outlook.exe.
 * The one COM server here is the vault's content-management object (vault.c). For any other class a failing activation
 * would be the true answer, but Mono 6.8 aborts the whole process when the activation behind Activator.CreateInstance
 * fails, instead of throwing. So it gives a bare object that implements IUnknown and nothing else: the caller's cast to
 * the server's interface fails (InvalidCastException). */
#include <string.h>

typedef struct { const void *const *vtbl; } Unknown;

static const unsigned char IID_IUnknown[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };

static int QueryInterface(Unknown *self, const unsigned char *iid, void **result)
{
	if (memcmp(iid, IID_IUnknown, 16) == 0) {
		*result = self;
		return 0;
	}
	*result = 0;
	return (int)0x80004002; /* E_NOINTERFACE */
}

static unsigned int AddRef(Unknown *self) { return 1; }

static unsigned int Release(Unknown *self) { return 1; }

static const void *const vtbl[] = { (void *)QueryInterface, (void *)AddRef, (void *)Release };

static Unknown object = { vtbl };

extern const unsigned char CLSID_ContentManagementAPI[16];
int CreateContentManagementAPI(const unsigned char *iid, void **result);

int CoCreateInstance(const void *clsid, void *outer, unsigned int context, const unsigned char *iid, void **result)
{
	if (memcmp(clsid, CLSID_ContentManagementAPI, 16) == 0)
		return CreateContentManagementAPI(iid, result);
	return QueryInterface(&object, iid, result);
}

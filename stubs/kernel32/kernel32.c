/* Stand-in for kernel32.dll's SetDefaultDllDirectories (built as libkernel32.so beside the exe for Mono). */
#include <errno.h>

#define ERROR_INVALID_PARAMETER 87

/* The LOAD_LIBRARY_SEARCH_* flags SetDefaultDllDirectories accepts. */
#define LOAD_LIBRARY_SEARCH_APPLICATION_DIR 0x00000200u
#define LOAD_LIBRARY_SEARCH_USER_DIRS 0x00000400u
#define LOAD_LIBRARY_SEARCH_SYSTEM32 0x00000800u
#define LOAD_LIBRARY_SEARCH_DEFAULT_DIRS 0x00001000u

/* Linux has no DLL search path to restrict: the flags are checked and the call succeeds when they
 * are a valid, non-empty set; otherwise it fails with the Win32 error in errno (read as the last error). */
int SetDefaultDllDirectories(unsigned int flags)
{
	const unsigned int valid = LOAD_LIBRARY_SEARCH_APPLICATION_DIR | LOAD_LIBRARY_SEARCH_USER_DIRS
		| LOAD_LIBRARY_SEARCH_SYSTEM32 | LOAD_LIBRARY_SEARCH_DEFAULT_DIRS;

	if (flags == 0 || (flags & ~valid) != 0) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	return 1;
}

/*
 * Stand-in for the Windows host libraries ole32.dll, shell32.dll and netapi32.dll, which Linux
 * lacks. Built as libole32.so, libshell32.so and libnetapi32.so, it exports the functions that
 * the project calls and forwards each call to the managed stand-in (stubs/HostStub), which sets
 * the targets with HostStubSetHook before the program runs.
 */
#include <stdint.h>

typedef int32_t HRESULT;

#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define ERROR_NOT_SUPPORTED 50

enum {
	HOOK_CO_CREATE_INSTANCE,
	HOOK_SH_CREATE_ITEM_FROM_PARSING_NAME,
	HOOK_SH_BIND_TO_PARENT,
	HOOK_NET_SHARE_GET_INFO,
	HOOK_NET_API_BUFFER_FREE,
	HOOK_COUNT
};

static void *hooks[HOOK_COUNT];

void HostStubSetHook(int32_t hook, void *target)
{
	if (hook >= 0 && hook < HOOK_COUNT)
		hooks[hook] = target;
}

HRESULT CoCreateInstance(const void *rclsid, void *outer, uint32_t context, const void *riid, void **ppv)
{
	if (!hooks[HOOK_CO_CREATE_INSTANCE]) {
		*ppv = 0;
		return REGDB_E_CLASSNOTREG;
	}
	return ((HRESULT (*)(const void *, void *, uint32_t, const void *, void **))hooks[HOOK_CO_CREATE_INSTANCE])(rclsid, outer, context, riid, ppv);
}

HRESULT SHCreateItemFromParsingName(const uint16_t *path, void *bind_context, const void *riid, void **ppv)
{
	if (!hooks[HOOK_SH_CREATE_ITEM_FROM_PARSING_NAME]) {
		*ppv = 0;
		return E_NOTIMPL;
	}
	return ((HRESULT (*)(const uint16_t *, void *, const void *, void **))hooks[HOOK_SH_CREATE_ITEM_FROM_PARSING_NAME])(path, bind_context, riid, ppv);
}

HRESULT SHBindToParent(const void *pidl, const void *riid, void **ppv, const void **ppidl_last)
{
	if (!hooks[HOOK_SH_BIND_TO_PARENT]) {
		*ppv = 0;
		*ppidl_last = 0;
		return E_NOTIMPL;
	}
	return ((HRESULT (*)(const void *, const void *, void **, const void **))hooks[HOOK_SH_BIND_TO_PARENT])(pidl, riid, ppv, ppidl_last);
}

uint32_t NetShareGetInfo(const uint16_t *server, const uint16_t *share, uint32_t level, void **buffer)
{
	if (!hooks[HOOK_NET_SHARE_GET_INFO]) {
		*buffer = 0;
		return ERROR_NOT_SUPPORTED;
	}
	return ((uint32_t (*)(const uint16_t *, const uint16_t *, uint32_t, void **))hooks[HOOK_NET_SHARE_GET_INFO])(server, share, level, buffer);
}

uint32_t NetApiBufferFree(void *buffer)
{
	if (!hooks[HOOK_NET_API_BUFFER_FREE])
		return ERROR_NOT_SUPPORTED;
	return ((uint32_t (*)(void *))hooks[HOOK_NET_API_BUFFER_FREE])(buffer);
}

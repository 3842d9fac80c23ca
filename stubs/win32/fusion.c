/*
 * Stand-in for the Windows fusion.dll (the global assembly cache API) that the installer's
 * FusionUtils.GACInstall calls. CreateAssemblyCache hands out an IAssemblyCache COM object whose
 * InstallAssembly and UninstallAssembly run Mono's gacutil (-i with the manifest file path,
 * -u with the assembly name) and return S_OK when it succeeds, E_FAIL when it does not; the
 * other methods answer E_NOTIMPL. Setting: when FUSION_GAC_ROOT is set, it is passed to gacutil
 * as -root, so the assemblies go to $FUSION_GAC_ROOT/mono/gac instead of the machine's GAC.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <spawn.h>
#include <sys/wait.h>

typedef int32_t HRESULT;
typedef struct { uint32_t Data1; uint16_t Data2; uint16_t Data3; uint8_t Data4[8]; } GUID;

#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)
#define IASSEMBLYCACHE_UNINSTALL_DISPOSITION_UNINSTALLED 1

extern char **environ;

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xc0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IAssemblyCache = { 0xe707dcde, 0xd1cd, 0x11d2, { 0xba, 0xb9, 0x00, 0xc0, 0x4f, 0x8e, 0xce, 0xae } };

typedef struct AssemblyCache AssemblyCache;
typedef struct {
	HRESULT (*QueryInterface)(AssemblyCache *self, const GUID *riid, void **object);
	uint32_t (*AddRef)(AssemblyCache *self);
	uint32_t (*Release)(AssemblyCache *self);
	HRESULT (*UninstallAssembly)(AssemblyCache *self, uint32_t flags, const uint16_t *assemblyName, void *reserved, uint32_t *disposition);
	HRESULT (*QueryAssemblyInfo)(AssemblyCache *self, uint32_t flags, const uint16_t *assemblyName, void *assemblyInfo);
	HRESULT (*CreateAssemblyCacheItem)(AssemblyCache *self, uint32_t flags, void *reserved, void **item, const uint16_t *assemblyName);
	HRESULT (*CreateAssemblyScavenger)(AssemblyCache *self, void **scavenger);
	HRESULT (*InstallAssembly)(AssemblyCache *self, uint32_t flags, const uint16_t *manifestFilePath, void *reserved);
} AssemblyCacheVtbl;
struct AssemblyCache {
	const AssemblyCacheVtbl *vtbl;
	uint32_t references;
};

/* UTF-16 (LPWStr) to a malloc'ed UTF-8 string. */
static char *utf8(const uint16_t *s) {
	size_t n = 0, i;
	char *out, *o;
	while (s[n]) {
		n++;
	}
	o = out = malloc(n * 3 + 1);
	for (i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xd800 && c < 0xdc00 && s[i + 1] >= 0xdc00 && s[i + 1] < 0xe000) {
			c = 0x10000 + ((c - 0xd800) << 10) + (s[++i] - 0xdc00);
		}
		if (c < 0x80) {
			*o++ = (char)c;
		} else if (c < 0x800) {
			*o++ = (char)(0xc0 | c >> 6);
			*o++ = (char)(0x80 | (c & 0x3f));
		} else if (c < 0x10000) {
			*o++ = (char)(0xe0 | c >> 12);
			*o++ = (char)(0x80 | ((c >> 6) & 0x3f));
			*o++ = (char)(0x80 | (c & 0x3f));
		} else {
			*o++ = (char)(0xf0 | c >> 18);
			*o++ = (char)(0x80 | ((c >> 12) & 0x3f));
			*o++ = (char)(0x80 | ((c >> 6) & 0x3f));
			*o++ = (char)(0x80 | (c & 0x3f));
		}
	}
	*o = '\0';
	return out;
}

/* Runs gacutil with the command and its argument, plus -root when FUSION_GAC_ROOT is set. The
 * backslashes of a Windows path argument become slashes. */
static HRESULT gacutil(const char *command, const uint16_t *argument, int isPath) {
	char *arg, *c, *root = getenv("FUSION_GAC_ROOT");
	char *argv[] = { "gacutil", (char *)command, NULL, "-root", root, NULL };
	pid_t pid;
	int status = -1;

	if (argument == NULL) {
		return E_POINTER;
	}
	argv[2] = arg = utf8(argument);
	for (c = arg; isPath && *c; c++) {
		if (*c == '\\') {
			*c = '/';
		}
	}
	if (root == NULL || *root == '\0') {
		argv[3] = NULL;
	}
	if (posix_spawnp(&pid, "gacutil", NULL, NULL, argv, environ) == 0) {
		while (waitpid(pid, &status, 0) < 0 && errno == EINTR) {
		}
	}
	free(arg);
	return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? S_OK : E_FAIL;
}

static HRESULT QueryInterface(AssemblyCache *self, const GUID *riid, void **object) {
	if (memcmp(riid, &IID_IUnknown, sizeof(GUID)) != 0 && memcmp(riid, &IID_IAssemblyCache, sizeof(GUID)) != 0) {
		*object = NULL;
		return E_NOINTERFACE;
	}
	self->vtbl->AddRef(self);
	*object = self;
	return S_OK;
}

static uint32_t AddRef(AssemblyCache *self) {
	return ++self->references;
}

static uint32_t Release(AssemblyCache *self) {
	uint32_t left = --self->references;
	if (left == 0) {
		free(self);
	}
	return left;
}

static HRESULT UninstallAssembly(AssemblyCache *self, uint32_t flags, const uint16_t *assemblyName, void *reserved, uint32_t *disposition) {
	HRESULT hr = gacutil("-u", assemblyName, 0);
	(void)self; (void)flags; (void)reserved;
	if (disposition != NULL) {
		*disposition = hr == S_OK ? IASSEMBLYCACHE_UNINSTALL_DISPOSITION_UNINSTALLED : 0;
	}
	return hr;
}

static HRESULT QueryAssemblyInfo(AssemblyCache *self, uint32_t flags, const uint16_t *assemblyName, void *assemblyInfo) {
	(void)self; (void)flags; (void)assemblyName; (void)assemblyInfo;
	return E_NOTIMPL;
}

static HRESULT CreateAssemblyCacheItem(AssemblyCache *self, uint32_t flags, void *reserved, void **item, const uint16_t *assemblyName) {
	(void)self; (void)flags; (void)reserved; (void)assemblyName;
	*item = NULL;
	return E_NOTIMPL;
}

static HRESULT CreateAssemblyScavenger(AssemblyCache *self, void **scavenger) {
	(void)self;
	*scavenger = NULL;
	return E_NOTIMPL;
}

static HRESULT InstallAssembly(AssemblyCache *self, uint32_t flags, const uint16_t *manifestFilePath, void *reserved) {
	(void)self; (void)flags; (void)reserved;
	return gacutil("-i", manifestFilePath, 1);
}

static const AssemblyCacheVtbl vtbl = {
	QueryInterface, AddRef, Release, UninstallAssembly, QueryAssemblyInfo,
	CreateAssemblyCacheItem, CreateAssemblyScavenger, InstallAssembly
};

HRESULT CreateAssemblyCache(AssemblyCache **assemblyCache, uint32_t reserved) {
	(void)reserved;
	if (assemblyCache == NULL) {
		return E_POINTER;
	}
	*assemblyCache = malloc(sizeof(AssemblyCache));
	(*assemblyCache)->vtbl = &vtbl;
	(*assemblyCache)->references = 1;
	return S_OK;
}

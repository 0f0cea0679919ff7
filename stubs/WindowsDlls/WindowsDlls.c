/* Stand-in for the Windows network and printer DLLs mpr.dll and winspool.drv, used where they are missing
   (Linux, macOS). One shared library, copied beside the program under both DLL names (see WindowsDlls.props).
   It keeps the drive connections, the printer connections and the default printer in memory for the life of
   the process; no server is contacted. Errors are Windows' error codes, set in errno, which the runtime hands
   out as the last Win32 error. Strings are UTF-16 (CharSet.Unicode); each function is exported under its
   plain and its W-suffixed name, as .NET binds the one and Mono the other. */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_BAD_NET_NAME 67
#define ERROR_ALREADY_ASSIGNED 85
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_BAD_DEVICE 1200
#define ERROR_INVALID_PRINTER_NAME 1801
#define ERROR_NOT_CONNECTED 2250
#define RESOURCETYPE_DISK 1
#define MAX_CONNECTIONS 64

typedef uint16_t WCHAR;

typedef struct
{
	int32_t dwScope, dwType, dwDisplayType, dwUsage;
	const WCHAR *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCEW;

typedef struct
{
	WCHAR *name;   /* drive "X:" or printer "\\server\printer" */
	WCHAR *remote; /* share of a drive; NULL for a printer */
} connection;

static connection connections[MAX_CONNECTIONS];
static WCHAR *default_printer;

static size_t wlen(const WCHAR *s)
{
	size_t n = 0;
	while (s[n])
		n++;
	return n;
}

static WCHAR *wdup(const WCHAR *s)
{
	size_t size = (wlen(s) + 1) * sizeof(WCHAR);
	WCHAR *copy = malloc(size);
	return copy ? memcpy(copy, s, size) : NULL;
}

static WCHAR lower(WCHAR c)
{
	return c >= 'A' && c <= 'Z' ? c + 32 : c;
}

/* Windows compares drive, share and printer names without regard to case. */
static int wsame(const WCHAR *a, const WCHAR *b)
{
	while (*a && lower(*a) == lower(*b))
		a++, b++;
	return lower(*a) == lower(*b);
}

/* "\\server\name": two backslashes, a server, a backslash and a name. */
static int is_unc(const WCHAR *s)
{
	size_t i = 2;
	if (!s || s[0] != '\\' || s[1] != '\\')
		return 0;
	while (s[i] && s[i] != '\\')
		i++;
	return i > 2 && s[i] == '\\' && s[i + 1];
}

static int is_drive(const WCHAR *s)
{
	return s && lower(s[0]) >= 'a' && lower(s[0]) <= 'z' && s[1] == ':' && !s[2];
}

/* The connection named so and of the kind asked for (drive or printer), or NULL. */
static connection *find(const WCHAR *name, int drive)
{
	for (int i = 0; i < MAX_CONNECTIONS; i++)
		if (connections[i].name && (connections[i].remote != NULL) == drive && wsame(connections[i].name, name))
			return &connections[i];
	return NULL;
}

static int add(const WCHAR *name, const WCHAR *remote)
{
	for (int i = 0; i < MAX_CONNECTIONS; i++)
		if (!connections[i].name)
		{
			connections[i].name = wdup(name);
			connections[i].remote = remote ? wdup(remote) : NULL;
			return connections[i].name && (!remote || connections[i].remote) ? 0 : ERROR_NOT_ENOUGH_MEMORY;
		}
	return ERROR_NOT_ENOUGH_MEMORY;
}

static void drop(connection *c)
{
	free(c->name);
	free(c->remote);
	c->name = c->remote = NULL;
}

/* WNet functions return the error code and also set it as the last error. */
static int wnet_result(int error)
{
	if (error)
		errno = error;
	return error;
}

/* Printer functions return a BOOL and set the last error on failure. */
static int bool_result(int error)
{
	if (error)
		errno = error;
	return !error;
}

int WNetAddConnection2W(const NETRESOURCEW *resource, const WCHAR *password, const WCHAR *user, uint32_t flags)
{
	(void)password, (void)user, (void)flags;
	if (!resource || resource->dwType != RESOURCETYPE_DISK || !is_drive(resource->lpLocalName))
		return wnet_result(ERROR_BAD_DEVICE);
	if (!is_unc(resource->lpRemoteName))
		return wnet_result(ERROR_BAD_NET_NAME);
	if (find(resource->lpLocalName, 1))
		return wnet_result(ERROR_ALREADY_ASSIGNED);
	return wnet_result(add(resource->lpLocalName, resource->lpRemoteName));
}

int WNetCancelConnection2W(const WCHAR *name, uint32_t flags, int force)
{
	(void)flags, (void)force;
	connection *c = name ? find(name, 1) : NULL;
	if (!c)
		return wnet_result(ERROR_NOT_CONNECTED);
	drop(c);
	return 0;
}

int AddPrinterConnectionW(const WCHAR *name)
{
	if (!is_unc(name))
		return bool_result(ERROR_INVALID_PRINTER_NAME);
	return bool_result(find(name, 0) ? 0 : add(name, NULL));
}

int SetDefaultPrinterW(const WCHAR *name)
{
	connection *c = name ? find(name, 0) : NULL;
	if (!c)
		return bool_result(ERROR_INVALID_PRINTER_NAME);
	default_printer = c->name;
	return 1;
}

int DeletePrinterConnectionW(const WCHAR *name)
{
	connection *c = name ? find(name, 0) : NULL;
	if (!c)
		return bool_result(ERROR_INVALID_PRINTER_NAME);
	if (default_printer == c->name)
		default_printer = NULL;
	drop(c);
	return 1;
}

int WNetAddConnection2(const NETRESOURCEW *, const WCHAR *, const WCHAR *, uint32_t) __attribute__((alias("WNetAddConnection2W")));
int WNetCancelConnection2(const WCHAR *, uint32_t, int) __attribute__((alias("WNetCancelConnection2W")));
int AddPrinterConnection(const WCHAR *) __attribute__((alias("AddPrinterConnectionW")));
int SetDefaultPrinter(const WCHAR *) __attribute__((alias("SetDefaultPrinterW")));
int DeletePrinterConnection(const WCHAR *) __attribute__((alias("DeletePrinterConnectionW")));

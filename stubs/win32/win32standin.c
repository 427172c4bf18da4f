/*
 * A plain stand-in for Windows on Mono: it is NOT Windows and NOT part of the library.
 *
 * Mono lacks these user32, kernel32, comctl32, gdi32 and uxtheme entry points, which the library's
 * DllImports call (Win32Calls, VisualStyleHelper). Each function below does the least that lets the
 * code run under Mono; the map RenbeTra.SmartFieldPackEditor.dll.config beside the library sends the
 * calls here. Nothing is drawn on screen, no key is ever down, hooks never call back and there are no
 * visual styles. On Windows neither this file nor the map is used.
 *
 * Build (done by win32.targets): gcc -shared -fPIC -o libwin32standin.so win32standin.c -l:libgdiplus.so.0
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stddef.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uint32_t UINT;
typedef int32_t HRESULT;
typedef void *HANDLE;
typedef void *HWND;
typedef void *HDC;
typedef void *HRGN;
typedef void *HHOOK;
typedef void *HTHEME;
typedef intptr_t WPARAM;
typedef intptr_t LPARAM;
typedef intptr_t LRESULT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef struct { DWORD cbSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformID; } DLLVERSIONINFO;

#define TRUE 1
#define FALSE 0
#define S_OK ((HRESULT)0)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_HANDLE ((HRESULT)0x80070006)
#define WAIT_TIMEOUT 0x102u

/* libgdiplus (System.Drawing under Mono reads an HDC as a GpGraphics*). */
typedef void GpBitmap;
typedef void GpGraphics;
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, GpBitmap **bitmap);
extern int GdipGetImageGraphicsContext(GpBitmap *image, GpGraphics **graphics);
extern int GdipDeleteGraphics(GpGraphics *graphics);
extern int GdipDisposeImage(GpBitmap *image);
#define PixelFormat32bppARGB 0x0026200A

/* ---- device contexts: a graphics over a small bitmap, drawn into and thrown away ---- */

#define MAX_DCS 64
static struct { GpGraphics *graphics; GpBitmap *bitmap; } dcs[MAX_DCS];

static HDC new_dc(void)
{
	GpBitmap *bitmap = NULL;
	GpGraphics *graphics = NULL;
	int i;
	for (i = 0; i < MAX_DCS && dcs[i].graphics != NULL; i++)
		;
	if (i == MAX_DCS || GdipCreateBitmapFromScan0(1, 1, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return NULL;
	if (GdipGetImageGraphicsContext(bitmap, &graphics) != 0) {
		GdipDisposeImage(bitmap);
		return NULL;
	}
	dcs[i].graphics = graphics;
	dcs[i].bitmap = bitmap;
	return graphics;
}

HDC GetWindowDC(HWND hWnd)
{
	return new_dc();
}

HDC GetDCEx(HWND hWnd, HRGN hrgnClip, DWORD flags)
{
	return new_dc();
}

int ReleaseDC(HWND hWnd, HDC hDC)
{
	int i;
	for (i = 0; i < MAX_DCS && (hDC == NULL || dcs[i].graphics != hDC); i++)
		;
	/* Not a DC of ours, or released already. */
	if (i == MAX_DCS)
		return 0;
	GdipDeleteGraphics(dcs[i].graphics);
	GdipDisposeImage(dcs[i].bitmap);
	dcs[i].graphics = NULL;
	dcs[i].bitmap = NULL;
	return 1;
}

/* ---- windows, keys, messages ---- */

BOOL GetWindowRect(HWND hWnd, RECT *rect)
{
	/* No window geometry is known here: an empty rectangle. */
	rect->left = rect->top = rect->right = rect->bottom = 0;
	return FALSE;
}

BOOL RedrawWindow(HWND hWnd, const RECT *lprcUpdate, HRGN hrgnUpdate, UINT flags)
{
	/* The code invalidates the control itself. */
	return TRUE;
}

short GetKeyState(int nVirtKey)
{
	/* No key is down. */
	return 0;
}

BOOL IsChild(HWND hWndParent, HWND hWnd)
{
	return FALSE;
}

DWORD MsgWaitForMultipleObjects(DWORD nCount, const HANDLE *pHandles, BOOL fWaitAll, DWORD dwMilliseconds, DWORD dwWakeMask)
{
	usleep((dwMilliseconds < 10 ? dwMilliseconds : 10) * 1000);
	return WAIT_TIMEOUT;
}

DWORD GetCurrentThreadId(void)
{
	return (DWORD)syscall(SYS_gettid);
}

DWORD GetWindowThreadProcessId(HWND hWnd, DWORD *lpdwProcessId)
{
	/* Every window belongs to this process and to the calling thread. */
	if (lpdwProcessId != NULL)
		*lpdwProcessId = (DWORD)getpid();
	return GetCurrentThreadId();
}

/* ---- hooks: a handle is handed back, the procedure is never called ---- */

static intptr_t last_hook;

HHOOK SetWindowsHookEx(int idHook, void *lpfn, HANDLE hmod, DWORD dwThreadId)
{
	return (HHOOK)++last_hook;
}

BOOL UnhookWindowsHookEx(HHOOK hhk)
{
	return hhk != NULL;
}

LRESULT CallNextHookEx(HHOOK hhk, int nCode, WPARAM wParam, LPARAM lParam)
{
	return 0;
}

/* ---- comctl32 and gdi32 ---- */

HRESULT DllGetVersion(DLLVERSIONINFO *info)
{
	/* Common controls 5.82: the version without visual styles. */
	if (info == NULL || info->cbSize < sizeof(DLLVERSIONINFO))
		return E_INVALIDARG;
	info->dwMajorVersion = 5;
	info->dwMinorVersion = 82;
	info->dwBuildNumber = 0;
	info->dwPlatformID = 2;
	return S_OK;
}

BOOL GetWindowOrgEx(HDC hdc, POINT *point)
{
	point->x = point->y = 0;
	return TRUE;
}

/* ---- uxtheme: there are no visual styles, so no theme opens ---- */

BOOL IsAppThemed(void) { return FALSE; }
BOOL IsThemeActive(void) { return FALSE; }
DWORD GetThemeAppProperties(void) { return 0; }
HTHEME OpenThemeData(HWND hwnd, const void *pszClassList) { return NULL; }
HRESULT CloseThemeData(HTHEME hTheme) { return hTheme == NULL ? E_HANDLE : S_OK; }
HRESULT SetWindowTheme(HWND hwnd, const void *pszSubAppName, const void *pszSubIdList) { return E_FAIL; }
HRESULT GetCurrentThemeName(void *pszThemeFileName, int cchMaxNameChars, void *pszColorBuff, int cchMaxColorChars, void *pszSizeBuff, int cchMaxSizeChars) { return E_FAIL; }
HRESULT DrawThemeParentBackground(HWND hwnd, HDC hdc, const RECT *prc) { return E_FAIL; }
HRESULT DrawThemeBackground(HTHEME hTheme, HDC hdc, int iPartId, int iStateId, const RECT *pRect, const RECT *pClipRect) { return E_HANDLE; }
HRESULT DrawThemeBackgroundEx(HTHEME hTheme, HDC hdc, int iPartId, int iStateId, const RECT *pRect, const void *pOptions) { return E_HANDLE; }
HRESULT DrawThemeText(HTHEME hTheme, HDC hdc, int iPartId, int iStateId, const void *pszText, int cchText, DWORD dwTextFlags, DWORD dwTextFlags2, const RECT *pRect) { return E_HANDLE; }
HRESULT GetThemeColor(HTHEME hTheme, int iPartId, int iStateId, int iPropId, DWORD *pColor) { return E_HANDLE; }
HRESULT GetThemeMetric(HTHEME hTheme, HDC hdc, int iPartId, int iStateId, int iPropId, int *piVal) { return E_HANDLE; }
HRESULT GetThemeMargins(HTHEME hTheme, HDC hdc, int iPartId, int iStateId, int iPropId, const RECT *prc, int *pMargins) { return E_HANDLE; }
HRESULT GetThemeFilename(HTHEME hTheme, int iPartId, int iStateId, int iPropId, void *pszThemeFileName, int cchMaxBuffChars) { return E_HANDLE; }
HRESULT GetThemeBackgroundContentRect(HTHEME hTheme, HDC hdc, int iPartId, int iStateId, const RECT *pBoundingRect, RECT *pContentRect) { return E_HANDLE; }
HRESULT GetThemePartSize(HTHEME hTheme, HDC hdc, int iPartId, int iStateId, const RECT *prc, int eSize, POINT *psz) { return E_HANDLE; }

/* Stand-in for the Windows user32.dll, built as libuser32.so, which Mono loads for "user32.dll".
   Only the calls the plug-ins make: there is no window device context here, so GetWindowDC gives
   none (the callers then skip their custom border), and ReleaseDC/SendMessage do nothing. */
#include <stdint.h>

void *GetWindowDC(void *hWnd) { (void)hWnd; return 0; }
int ReleaseDC(void *hWnd, void *hDC) { (void)hWnd; (void)hDC; return 0; }
intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{ (void)hWnd; (void)msg; (void)wParam; (void)lParam; return 0; }
intptr_t SendMessageA(void *hWnd, int msg, intptr_t wParam, intptr_t lParam) { return SendMessage(hWnd, msg, wParam, lParam); }
intptr_t SendMessageW(void *hWnd, int msg, intptr_t wParam, intptr_t lParam) { return SendMessage(hWnd, msg, wParam, lParam); }

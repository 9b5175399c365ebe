/* user32/dwmapi/kernel32 替身：非 Windows 下供 Win32API 与 AppCheck 调用。
   窗口函数不改变任何东西并返回成功；_lopen/CloseHandle 真实打开、关闭文件。 */
#include <fcntl.h>
#include <stdint.h>
#include <unistd.h>

int FlashWindow(void *hwnd, int invert) { return 1; }
int ReleaseCapture(void) { return 1; }
int SendMessage(void *hwnd, int msg, int wParam, int lParam) { return 1; }
int SetWindowCompositionAttribute(void *hwnd, void *data) { return 1; }

int DwmExtendFrameIntoClientArea(void *hwnd, void *margins) { return 0; }
int DwmSetWindowAttribute(void *hwnd, int attr, void *value, int size) { return 0; }
int DwmIsCompositionEnabled(int *enabled) { *enabled = 1; return 0; }

/* OF_READ/OF_WRITE/OF_READWRITE 与 O_RDONLY/O_WRONLY/O_RDWR 取值相同；失败返回 -1 (HFILE_ERROR) */
intptr_t _lopen(const char *path, int mode) { return open(path, mode & 3); }
int CloseHandle(intptr_t handle) { return close((int)handle) == 0; }

/* Stand-in for the Windows window manager under Mono: the three user32 calls that rxpoller's
   window makes on Load succeed and change nothing. */
int SystemParametersInfo(unsigned int uiAction, unsigned int uiParam, unsigned int pvParam, unsigned int fWinIni) { return 1; }
int ShowWindowAsync(void *hWnd, int cmdShow) { return 1; }
int SetForegroundWindow(void *hWnd) { return 1; }

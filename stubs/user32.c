/* Stand-in for Windows' user32.dll under Mono, built by stubs/serve into libuser32.so and found
   through LD_LIBRARY_PATH. DownLoading and DownLoadingSuccess drag their borderless window with
   ReleaseCapture and SendMessage(WM_SYSCOMMAND, SC_MOVE + HTCAPTION); here both do nothing. */
int ReleaseCapture(void)
{
    return 1;
}

long SendMessage(void *hwnd, int wMsg, int wParam, int lParam)
{
    return 0;
}

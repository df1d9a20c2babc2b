/* Stand-in for Windows' wininet.dll, built as libwininet.so for Mono: the browser's cookie store.
   There is no browser cookie store here, so no URL has cookies. */
int InternetGetCookieEx(const void *url, const void *cookieName, void *cookieData, unsigned int *size, int flags, void *reserved)
{
    return 0;
}

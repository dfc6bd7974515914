/*
 * Stand-in for Windows' shell32.dll, for running under Mono outside Windows: gcc builds it into
 * libshell32.so beside the exe. It takes the app identity and returns S_OK (0); nothing else.
 */
int SetCurrentProcessExplicitAppUserModelID(const void *appId)
{
    (void)appId;
    return 0;
}

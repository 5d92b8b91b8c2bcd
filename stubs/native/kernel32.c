/*
 * Stand-in for the one Windows kernel32 function the plug-in imports
 * (SetDllDirectory, from 002_ArenaCommon/src/plugin/pointfuse.cs).
 *
 * This is a stand-in: it changes no search path and always reports success.
 */

int SetDllDirectory(const char *lpPathName)
{
    (void)lpPathName;
    return 1;
}

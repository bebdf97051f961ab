/*
 * Stand-in for OPFWR.dll, which can't be had here: GetFileHandle, called through
 * [DllImport("OPFWR.dll")] by PublicServerClass._GetFileHandle (and wrtof.Wrtof). On Windows it
 * opens a file that another process (the database server) holds open, for writing in place.
 * Here it opens the file with open(2), creating it when missing (as the FileMode.OpenOrCreate
 * path it replaces does), and returns the file descriptor, which Mono's
 * FileStream(IntPtr, FileAccess) takes as the handle; -1 on failure.
 * Op_Acess is a Windows access mask: FILE_WRITE_DATA (0x2) asks for writing, FILE_READ_DATA
 * (0x1) for reading. OsCode is not used. Backslashes in the name are turned into '/'.
 * Built into libOPFWR.so beside the assemblies.
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

intptr_t GetFileHandle(const char *FileName, int Op_Acess, int OsCode)
{
    char *path = strdup(FileName);
    char *p;
    int flags = O_RDONLY;
    int fd;
    (void)OsCode;
    if (path == NULL) return -1;
    for (p = path; *p; p++)
        if (*p == '\\') *p = '/';
    if (Op_Acess & 0x2)
        flags = ((Op_Acess & 0x1) ? O_RDWR : O_WRONLY) | O_CREAT;
    fd = open(path, flags, 0644);
    free(path);
    return fd;
}

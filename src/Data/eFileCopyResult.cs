/*
 * Gives the outcome of a file copy: success, disk full or another exception.
 */
namespace RenvaRen.Data
{
    internal enum eFileCopyResult
    {
        Success,
        DiskFull,
        UnknownException,
    }
}

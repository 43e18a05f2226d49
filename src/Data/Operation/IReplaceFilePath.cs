/*
 * Replaces a stored file path, given the old path and the new one.
 */
namespace RenvaRen.Data.Operation
{
    internal interface IReplaceFilePath
    {
        void ReplaceFilePath(string oldPath, string newPath);
    }
}

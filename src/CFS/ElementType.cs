/*
 * Tells whether an element is a directory, a file, or invalid.
 */
using IBardCommon.Paths;

namespace CFS
{
    public enum ElementType
    {
        DirectoryEntry,
        FileEntry,
        Invalid
    }
}

/*
 * Byte-sized directory entry types; Unknown and Unallocated share 0, StorageObject is 1,
 * StreamObject 2 and RootStorageObject 5.
 */
namespace GrapeCity.Documents.Excel.Encryption
{
    internal enum DirectoryEntryType : byte
    {
        Unknown = 0,
        Unallocated = 0,
        StorageObject,
        StreamObject,
        RootStorageObject = 5
    }
}

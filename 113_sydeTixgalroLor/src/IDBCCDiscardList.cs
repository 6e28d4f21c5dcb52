using sydeTix.Constants;

namespace sydeTix.galroLor
{
    /// <summary>
    /// The per-media list of identifiers (DBCC) the media handlers ignore; see DBCCDiscardList.
    /// </summary>
    public interface IDBCCDiscardList
    {
        void Initialize();
        void Save();
        void RemoveDBCCFromCache(EnumMediaType mediatype, string dbcc);
        void AddDBCCToCache(EnumMediaType mediatype, string dbcc);
        bool Contains(EnumMediaType mediatype, string dbcc);
    }
}

namespace Platform.Core.Identity
{
    /// <summary>
    /// Где личность хранится между запусками.
    /// </summary>
    public interface IIdentityStorage
    {
        /// <summary>
        /// False means no saved identity; the out value is then not meant to be used.
        /// </summary>
        bool TryLoad(out PlayerIdentity identity);
        void Save(PlayerIdentity identity);

        /// <summary>Стереть сохранённую личность.</summary>
        void Clear();
    }
}

/*
 * Row pairing an Id, the primary key, with an encrypted key string.
 */
using SQLite;

namespace CalraRen.Chat.Storage
{
    class DraneNexKey
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string EncryptedKey { get; set; }
    }
}

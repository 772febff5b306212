/*
 * One settings entry; Key is the primary key, so InsertOrReplace overwrites by key.
 */
using SQLite;

namespace CalraRen.Chat.Storage
{
    public class Setting
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

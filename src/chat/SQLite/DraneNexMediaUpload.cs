/*
 * A row type with an auto-incremented integer key, an account id and a data string.
 */
namespace chat.SQLite
{
    public class DraneNexMediaUpload
    {
        public string Data { get; set; }
        /// <summary>
        /// Both attributes are qualified with global::, because inside namespace chat.SQLite the
        /// bare name SQLite would resolve to that namespace.
        /// </summary>
        [global::SQLite.PrimaryKey]	[global::SQLite.AutoIncrement]
        public int Id { get; set; }
        public string AccountId { get; set; }
    }
}

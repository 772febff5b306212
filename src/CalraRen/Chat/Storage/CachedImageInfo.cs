/*
 * Stores one SQLite row per image Name with its ETag. Rows can be built from any ICachedImageInfo.
 */
using SQLite;
using CalraRen.Chat.Model;

namespace CalraRen.Chat.Storage
{
    public class CachedImageInfo : ICachedImageInfo
    {
        [PrimaryKey]
        public string Name { get; set; }
        public string ETag { get; set; }

        /// <summary>
        /// sqlite-net needs a parameterless constructor to build rows.
        /// </summary>
        public CachedImageInfo()
        {
        }

        internal CachedImageInfo(ICachedImageInfo info) : this()
        {
            Name = info.Name;
            ETag = info.ETag;
        }
    }
}

/*
 * Keeps a local SQLite copy of the video feed. Every public instance method first awaits
 * InitAsync, which opens a single static connection for the process, creates the table and adds
 * later caption columns. ReplaceCacheAsync turns VideoModel objects into rows and swaps the whole
 * table in one transaction. GetAllAsync and GetByUserAsync read rows back newest cache time first,
 * and ToVideoModel rebuilds a model from a row, restoring defaults for empty or zero fields.
 * UpdateLikeAsync and RemoveAsync change single rows; reads return an empty list on failure and
 * writes swallow errors, but an exception from InitAsync itself is thrown outside those try blocks
 * and reaches the caller.
 */
using System.IO;
using SQLite;
using LORNEZA.Models;

namespace LORNEZA.Services
{
    /// <summary>
    /// Persists the video feed locally with one row per video so a cold start can show
    /// the cached feed before the API responds; the API fetch then replaces the cache.
    /// </summary>
    public class VideoCacheService
    {
        /// <summary>
        /// The table name is repeated in the ALTER statements in MigrateAsync, so renaming it means
        /// changing both.
        /// </summary>
        [Table("cached_videos")]
        public class CachedVideo
        {
            /// <summary>
            /// Id is copied from VideoModel.Id, so UpdateLikeAsync, RemoveAsync and InsertOrReplace
            /// address one row per video; two input videos with the same Id end up as one row.
            /// </summary>
            [PrimaryKey]
            public int Id { get; set; }

            public string VideoUrl { get; set; } = string.Empty;
            public string ThumbnailUrl { get; set; } = string.Empty;
            public string FilePath { get; set; } = string.Empty;
            public string Title { get; set; } = string.Empty;
            public string Caption { get; set; } = string.Empty;

            // Caption styling per video.
            public string CaptionColor { get; set; } = "#FFFFFF";
            /// <summary>
            /// These initial values match the column DEFAULTs in MigrateAsync and the fallbacks in
            /// ToVideoModel; keep all three in step when changing one.
            /// </summary>
            public string CaptionStyle { get; set; } = "plain";
            public double CaptionFontSize { get; set; } = 16;
            public double CaptionPositionX { get; set; } = 0.5;
            public double CaptionPositionY { get; set; } = 0.8;
            public string UploadedBy { get; set; } = string.Empty;

            /// <summary>
            /// Owner id that GetByUserAsync filters on.
            /// </summary>
            public int UsersId { get; set; }
            public string UserFirstName { get; set; } = string.Empty;
            public string UserLastName { get; set; } = string.Empty;
            public string ProfilePicUrl { get; set; } = string.Empty;
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public string UploadedAtString { get; set; } = string.Empty;
            public int LikesCount { get; set; }
            public int CommentsCount { get; set; }
            public bool IsLiked { get; set; }

            // Cache time as DateTime ticks.
            public long CachedAtTicks { get; set; }
        }

        /// <summary>
        /// Static, so every VideoCacheService instance shares one connection and one setup.
        /// </summary>
        private static SQLiteAsyncConnection? _db;
        // Serializes lazy initialization of the shared connection so concurrent
        // callers don't race on it.
        private static readonly SemaphoreSlim _initLock = new SemaphoreSlim(1, 1);

        private async Task InitAsync()
        {
            // Fast path: once setup is done, callers skip the semaphore entirely.
            if (_db is not null) return;
            await _initLock.WaitAsync();
            try
            {
                // Second check for a caller that waited on the semaphore while another finished
                // setup; without it a second connection would be opened.
                if (_db is not null) return;
                string dbPath = Path.Combine(FileSystem.AppDataDirectory, "lorneza_video_cache.db3");
                var db = new SQLiteAsyncConnection(dbPath,
                    SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
                // On a table created just now every caption column already exists, so each ALTER
                // in MigrateAsync throws and is skipped.
                await db.CreateTableAsync<CachedVideo>();
                await MigrateAsync(db);
                // Shared only once set up, so the fast path never meets a missing table, and a
                // failed setup is tried again by the next caller.
                _db = db;
            }
            finally
            {
                _initLock.Release();
            }
        }

        /// <summary>
        /// Add columns introduced after the original schema shipped (caption styling).
        /// SQLite's ALTER TABLE IF NOT EXISTS isn't supported, so we wrap each ADD in its
        /// own try/catch and let duplicate-column errors silently no-op.
        /// </summary>
        private static async Task MigrateAsync(SQLiteAsyncConnection db)
        {
            string[] alters =
            {
                "ALTER TABLE cached_videos ADD COLUMN CaptionColor     TEXT    DEFAULT '#FFFFFF'",
                "ALTER TABLE cached_videos ADD COLUMN CaptionStyle     TEXT    DEFAULT 'plain'",
                "ALTER TABLE cached_videos ADD COLUMN CaptionFontSize  REAL    DEFAULT 16",
                "ALTER TABLE cached_videos ADD COLUMN CaptionPositionX REAL    DEFAULT 0.5",
                "ALTER TABLE cached_videos ADD COLUMN CaptionPositionY REAL    DEFAULT 0.8",
            };
            // Each statement runs on its own, so an existing column does not stop the rest; any
            // other error from an ALTER is swallowed the same way.
            foreach (string sql in alters)
            {
                try { await db.ExecuteAsync(sql); }
                catch { /* column already exists */ }
            }
        }

        /// <summary>
        /// Sorting by CachedAtTicks descending gives back the order of the list last passed to
        /// ReplaceCacheAsync.
        /// </summary>
        public async Task<List<CachedVideo>> GetAllAsync()
        {
            await InitAsync();
            try
            {
                return await _db!.Table<CachedVideo>()
                    .OrderByDescending(v => v.CachedAtTicks)
                    .ToListAsync();
            }
            catch (Exception)
            {
                return new List<CachedVideo>();
            }
        }

        /// <summary>
        /// Same ordering as GetAllAsync, limited to rows whose UsersId matches; an unknown user
        /// gives an empty list.
        /// </summary>
        public async Task<List<CachedVideo>> GetByUserAsync(int userId)
        {
            await InitAsync();
            try
            {
                return await _db!.Table<CachedVideo>()
                    .Where(v => v.UsersId == userId)
                    .OrderByDescending(v => v.CachedAtTicks)
                    .ToListAsync();
            }
            catch (Exception)
            {
                return new List<CachedVideo>();
            }
        }

        /// <summary>
        /// The whole cache is replaced, not merged: an empty input leaves the table empty. Rows are
        /// stamped from one clock reading, e.g. three videos at now = N get N, N-1 and N-2, so the
        /// first video reads back first.
        /// </summary>
        public async Task ReplaceCacheAsync(IEnumerable<VideoModel> videos)
        {
            await InitAsync();
            try
            {
                var rows = new List<CachedVideo>();
                // One tick less for each row, so newest cache time first gives back the list's own
                // order.
                long now = DateTime.UtcNow.Ticks;
                foreach (VideoModel v in videos)
                {
                    rows.Add(new CachedVideo
                    {
                        Id = v.Id,
                        VideoUrl = v.VideoUrl ?? string.Empty,
                        ThumbnailUrl = v.ThumbnailUrl ?? string.Empty,
                        FilePath = v.FilePath ?? string.Empty,
                        Title = v.Title ?? string.Empty,
                        Caption = v.Caption ?? string.Empty,
                        CaptionColor = v.CaptionColor ?? "#FFFFFF",
                        CaptionStyle = v.CaptionStyle ?? "plain",
                        CaptionFontSize = v.CaptionFontSize,
                        CaptionPositionX = v.CaptionPositionX,
                        CaptionPositionY = v.CaptionPositionY,
                        UploadedBy = v.UploadedBy ?? string.Empty,
                        UsersId = v.UsersId,
                        UserFirstName = v.UserFirstName ?? string.Empty,
                        UserLastName = v.UserLastName ?? string.Empty,
                        ProfilePicUrl = GetProfilePicUrl(v),
                        Latitude = v.Latitude,
                        Longitude = v.Longitude,
                        UploadedAtString = v.UploadedAtString ?? string.Empty,
                        LikesCount = v.LikesCount,
                        CommentsCount = v.CommentsCount,
                        IsLiked = v.IsLiked,
                        CachedAtTicks = now - rows.Count,
                    });
                }

                // Delete and inserts share one transaction, so if an insert fails the old cache is
                // kept rather than a half-written one; the exception is then swallowed below.
                await _db!.RunInTransactionAsync(conn =>
                {
                    conn.DeleteAll<CachedVideo>();
                    foreach (CachedVideo row in rows)
                    {
                        // InsertOrReplace instead of Insert lets duplicate Ids in the input
                        // overwrite each other instead of failing the transaction; the later video
                        // wins.
                        conn.InsertOrReplace(row);
                    }
                });
            }
            catch (Exception)
            {
                // Cache is best-effort; don't crash the feed.
            }
        }

        /// <summary>
        /// Only patches a row already cached; CachedAtTicks is left alone, so the video keeps its
        /// place in the feed order.
        /// </summary>
        public async Task UpdateLikeAsync(int videoId, bool isLiked, int likesCount)
        {
            await InitAsync();
            try
            {
                CachedVideo? row = await _db!.Table<CachedVideo>()
                    .Where(v => v.Id == videoId)
                    .FirstOrDefaultAsync();
                // A video not in the cache is not added here; the next ReplaceCacheAsync brings it
                // in.
                if (row is null) return;
                row.IsLiked = isLiked;
                row.LikesCount = likesCount;
                await _db.UpdateAsync(row);
            }
            catch (Exception)
            {
                // Cache is best-effort; don't crash the feed.
            }
        }

        public async Task RemoveAsync(int videoId)
        {
            await InitAsync();
            try
            {
                // Deletes by primary key; an id with no row removes nothing and does not throw.
                await _db!.DeleteAsync<CachedVideo>(videoId);
            }
            catch (Exception)
            {
                // Cache is best-effort; don't crash the feed.
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only paths are all stored as an empty string.
        /// </summary>
        private static string GetProfilePicUrl(VideoModel v)
        {
            return string.IsNullOrWhiteSpace(v.ProfilePicturePath) ? string.Empty : v.ProfilePicturePath!;
        }

        /// <summary>
        /// Static and touches no connection, so it can run without InitAsync. Zero and empty
        /// values, as left by migrated rows, fall back to defaults: a font size of 0 becomes 16,
        /// and a stored position of exactly 0 becomes 0.5 or 0.8. The model starts with IsLoading
        /// true and IsPlaying false.
        /// </summary>
        public static VideoModel ToVideoModel(CachedVideo row)
        {
            var m = new VideoModel
            {
                Id = row.Id,
                VideoUrl = row.VideoUrl,
                ThumbnailUrl = row.ThumbnailUrl,
                FilePath = row.FilePath,
                Title = row.Title,
                Caption = row.Caption,
                CaptionColor = string.IsNullOrWhiteSpace(row.CaptionColor) ? "#FFFFFF" : row.CaptionColor,
                CaptionStyle = string.IsNullOrWhiteSpace(row.CaptionStyle) ? "plain" : row.CaptionStyle,
                CaptionFontSize = row.CaptionFontSize > 0 ? row.CaptionFontSize : 16,
                CaptionPositionX = row.CaptionPositionX > 0 ? row.CaptionPositionX : 0.5,
                CaptionPositionY = row.CaptionPositionY > 0 ? row.CaptionPositionY : 0.8,
                UploadedBy = row.UploadedBy,
                UsersId = row.UsersId,
                UserFirstName = row.UserFirstName,
                UserLastName = row.UserLastName,
                ProfilePicturePath = row.ProfilePicUrl,
                Latitude = row.Latitude,
                Longitude = row.Longitude,
                LikesCount = row.LikesCount,
                CommentsCount = row.CommentsCount,
                IsLiked = row.IsLiked,
                IsPlaying = false,
                HasError = false,
                IsLoading = true,
            };

            // Keep the model's default when no upload time was cached.
            if (!string.IsNullOrWhiteSpace(row.UploadedAtString))
                m.UploadedAtString = row.UploadedAtString;

            // An empty cached path is passed as null rather than as an empty string.
            m.SetProfilePicture(string.IsNullOrWhiteSpace(row.ProfilePicUrl) ? null : row.ProfilePicUrl);

            m.IsLiked = row.IsLiked;
            m.LikeColor = row.IsLiked ? Colors.White : Colors.White;
            // The emoji follows the cached like state: a red heart when liked, a white heart
            // otherwise.
            m.LikeEmoji = row.IsLiked ? "❤️" : "🤍";

            return m;
        }
    }
}

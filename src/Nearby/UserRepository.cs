using System.IO;
using SQLite;

namespace LORNEZA
{
    /// <summary>
    /// The app users known on this device, each with its session token, in local SQLite.
    /// </summary>
    public static class UserRepository
    {
        [Table("app_users")]
        public class AppUser
        {
            [PrimaryKey]
            public int AppUserId { get; set; }

            public string Token { get; set; } = string.Empty;
        }

        private static SQLiteConnection Open()
        {
            var db = new SQLiteConnection(Path.Combine(FileSystem.AppDataDirectory, "lorneza_users.db3"));
            db.CreateTable<AppUser>();
            return db;
        }

        /// <summary>The id of the user with this session token; 0 for an empty or unknown token.</summary>
        public static int GetAppUserId(string? token)
        {
            if (string.IsNullOrEmpty(token)) return 0;
            using var db = Open();
            return db.Table<AppUser>().Where(u => u.Token == token).FirstOrDefault()?.AppUserId ?? 0;
        }

        public static void DeleteUserByAppId(int appUserId)
        {
            using var db = Open();
            db.Delete<AppUser>(appUserId);
        }
    }
}

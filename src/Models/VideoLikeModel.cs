/*
 * Record of one user's like on one video, with the time it was given.
 */
using SQLite;
using System;

namespace LORNEZA.Models
{
    public class VideoLikeModel
    {

        public int Id { get; set; }

        public int VideoId { get; set; }

        public int UserId { get; set; }

        public DateTime LikedAt { get; set; }
    }
}

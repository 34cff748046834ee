/*
 * Plain data holder for one chat: its id, both participant ids, the partner's id and name, and a
 * last-message preview.
 */
using LORNEZA.Data;

namespace LORNEZA.Models
{
    public class ChatSummary
    {
        public int ChatId { get; set; }
        public int User1Id { get; set; }
        public int User2Id { get; set; }
        public int ChatPartnerId { get; set; }
        public string ChatPartnerName { get; set; }
        public string LastMessagePreview { get; set; }
    }
}

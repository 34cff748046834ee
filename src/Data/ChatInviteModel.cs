namespace LORNEZA.Data
{
    /// <summary>
    /// A pending chat invite, as the chat API returns it.
    /// </summary>
    public class ChatInviteModel
    {
        public int Id { get; set; }
        public int FromUserId { get; set; }
        public string FromUserName { get; set; }
    }
}

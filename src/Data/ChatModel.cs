namespace LORNEZA.Data
{
    /// <summary>
    /// A chat between two users, as the chat API returns it.
    /// </summary>
    public class ChatModel
    {
        public int ChatId { get; set; }
    }
}

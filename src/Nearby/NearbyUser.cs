namespace LORNEZA
{
    /// <summary>
    /// One result of the nearby search. Distance is in kilometres, Hours since the user was last
    /// seen, and Status 1 while they are online.
    /// </summary>
    public class NearbyUser
    {
        public int UserId { get; set; }
        public string Name { get; set; } = string.Empty;
        public double Distance { get; set; }
        public double Hours { get; set; }
        public double Status { get; set; }
        public string FormattedDistance { get; set; } = string.Empty;

        /// <summary>The row's presence line: online or not, and hours since last seen.</summary>
        public string Presence => $"{(Status >= 1 ? "Online" : "Offline")} · last seen {Hours:0.#} h ago";
    }
}

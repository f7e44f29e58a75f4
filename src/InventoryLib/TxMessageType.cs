namespace GalleDor.InventoryLib
{
    /// <summary>
    /// A MessagingCenter channel, and the operation a message reports. Px and Lx make the channel
    /// of one trackid and of one location.
    /// </summary>
    public class TxMessageType
    {
        public string Value { get; }

        private TxMessageType(string value)
        {
            Value = value;
        }

        public static TxMessageType All { get; } = new TxMessageType("All");
        public static TxMessageType ClearAll { get; } = new TxMessageType("ClearAll");
        public static TxMessageType Clear { get; } = new TxMessageType("Clear");
        public static TxMessageType Download { get; } = new TxMessageType("Download");
        public static TxMessageType New { get; } = new TxMessageType("New");
        public static TxMessageType Update { get; } = new TxMessageType("Update");
        public static TxMessageType Delete { get; } = new TxMessageType("Delete");

        public static TxMessageType Px(string trackid)
        {
            return new TxMessageType("P" + trackid);
        }

        public static TxMessageType Lx(int locationid)
        {
            return new TxMessageType("L" + locationid);
        }
    }
}

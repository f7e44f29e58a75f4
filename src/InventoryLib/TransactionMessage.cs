namespace GalleDor.InventoryLib
{
    /// <summary>
    /// Sent when stored transactions go away: Delete carries the transaction's Id, Clear and
    /// ClearAll carry -1.
    /// </summary>
    public class TransactionMessage
    {
        public TxMessageType Operation;
        public int TransactionId = -1;
    }
}

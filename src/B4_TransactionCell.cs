namespace GalleDor
{
    /// <summary>
    /// List row for one pending transaction of a track id. It is the row of the all-transactions
    /// list, with the same Delete menu and double tap.
    /// </summary>
    public class B4_TransactionCell : B2_TransactionCell
    {
    }
}

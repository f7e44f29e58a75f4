using Xamarin.Forms;

namespace CpNetApi
{
    /// <summary>
    /// Tells the pages that listen on "ConnectionChange" that the server connection came up (true)
    /// or went down (false).
    /// </summary>
    public class ConnectionMessage
    {
        public void SendConnectMessage(bool isconnected)
        {
            // Subscribers must use sender type ConnectionMessage and a bool argument to receive
            // this.
            MessagingCenter.Send<ConnectionMessage, bool>(this, "ConnectionChange", isconnected);
        }
    }
}

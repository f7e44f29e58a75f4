using Xamarin.Forms;

namespace CpNetApi
{
    public class ConnectionMessage
    {
        public void SendConnectMessage()
        {
        }
    }
}

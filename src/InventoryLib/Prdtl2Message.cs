using System;
using SQLite;
using Xamarin.Essentials;
using GalleDor.InventoryLib;
using CpNetApi;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace GalleDor.InventoryLib
{
	public class Prdtl2Message
	{
		public TxMessageType Operation;
		public string Trackid;
		public int LocationId;

		/// <summary>
		/// One message can reach several channels. Subscribers on more than one of them receive it
		/// once per channel.
		/// </summary>
		public static void SendMyMessage(Prdtl2Message msg)
		{
			// Every message is sent to the All channel
			MessagingCenter.Send<Prdtl2Message>(msg, TxMessageType.All.Value);

			//a Download operation goes out as a ClearAll message, any other
			//operation on its own channel
			if (msg.Operation.Value == TxMessageType.Download.Value)
				MessagingCenter.Send<Prdtl2Message>(msg, TxMessageType.ClearAll.Value);
			else
				MessagingCenter.Send<Prdtl2Message>(msg, msg.Operation.Value);

			// A ClearAll operation is not sent to the plant or location channels.
			if (msg.Operation.Value != TxMessageType.ClearAll.Value)
			{
				if(!String.IsNullOrEmpty(msg.Trackid))
					MessagingCenter.Send<Prdtl2Message>(msg, TxMessageType.Px(msg.Trackid).Value);
				// LocationId values of zero and above are sent to a location channel, so a message
				// meant for no location needs a negative id.
				if (msg.LocationId >= 0)
					MessagingCenter.Send<Prdtl2Message>(msg, TxMessageType.Lx(msg.LocationId).Value);

			}
		}

		public string SentBy = "";
	}
}

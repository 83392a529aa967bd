using UnityEngine;
using System.Xml.Serialization;
using System.Xml;

namespace LandaVel
{
//ServerMessage is an example implementation of an operation.

//When it is processed, it will pop up a form showing a message to the user.
//To send a message to all users of the same game:
//	ServerMessage sm = new ServerMessage();
//	sm.MessageTitle = "title";
//	sm.MessageBody = "body";
//	Net.Submit(sm);

[XmlRoot("ServerMessage")]
	public class ServerMessage : Operation {

		/// <summary>
		/// MT and MB are the attribute names in the serialized XML; renaming them changes what
		/// receivers read.
		/// </summary>
		[XmlAttribute("MT")]
		public string MessageTitle;
		[XmlAttribute("MB")]
		public string MessageBody;

		protected override string TableToSubmitTo {
			get {
				return Net.TableMessages;
			}
		}

		internal override void	Process(){
			UIPopupWindow.NewPopupWindowInfo(MessageTitle,MessageBody);
			// Marking complete after the popup makes IsReadyToDiscard true.
			Status = EStatus.OperationComplete;
		}
	}
}

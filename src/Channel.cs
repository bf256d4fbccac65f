/*
 * Base channel state that InputChannel and OutputChannel extend; the base resetValues does
 * nothing, so each subclass supplies its own reset.
 */
using UnityEngine;

public class Channel {

	public byte chNumber;
	public string chName = JsonController.GetText(TextID.channel_name, "Ch name");
	public string chTitle = JsonController.GetText(TextID.channel_name, "Ch name");
	public bool isChMono;

	#region Public methods
	public virtual void resetValues() { }
	#endregion
}

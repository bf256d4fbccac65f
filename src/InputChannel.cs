/*
 * Input channel state: gain, mute, three delays and three polarity flags. resetValues zeroes these
 * and restores the localized default name.
 */
using UnityEngine;

public class InputChannel : Channel{

	public bool milcClipLED;
	public float inputGain;
	public bool muteOn;
	public float monoDelay;
	public float leftDelay;
	public float rightDelay;
	public bool mono180degOn;
	public bool left180DegOn;
	public bool right180DegOn;

	/// <summary>
	/// milcClipLED and isChMono are not set here, so both keep their previous values across a
	/// reset.
	/// </summary>
	public override void resetValues() { 
		inputGain = 0.0f;
		muteOn = false;
		monoDelay = 0.0f;
		leftDelay = 0.0f;
		rightDelay = 0.0f;
		mono180degOn = false;
		left180DegOn = false;
		right180DegOn = false;
		
		chNumber = 0;
		chName = JsonController.GetText(TextID.channel_name, "Ch name");
		chTitle = JsonController.GetText(TextID.channel_name, "Ch name");
	}

}

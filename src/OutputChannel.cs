/*
 * Output channel state: levels, mutes, delays, crossover, EQ gains and routing. Input summing is a
 * comma-separated string of input indices. IsInputChannelEnabled tests whether an index is in that
 * string, and modifyInputSummingChannels rebuilds the string and sets
 * Persister.instance.memParamChanged. resetValues restores defaults and needs both EQ lists to
 * already hold cMaxNumEQBands entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutputChannel : Channel{

	public int linkTo = -1;
	public float levelLeft;
	public float levelRight;
	public bool muteOnLeft;
	public bool muteOnRight;
	public bool ACR3LevelOn;
	public bool monoOn;
	public bool _180degOn;
	public bool accubassBypassOn;

	public string defaultInputSummingChannels = "";
	public string inputSummingChannels = "";
	/// <summary>
	/// Only whole tokens match: index 1 is found in "1,12" but not in "12". Tokens are not trimmed,
	/// so " 1" does not match.
	/// </summary>
	public static bool IsInputChannelEnabled(int channelIndex, string inputSumming)
	{
		string[] ss = inputSumming.Split(',');
		for (int k = 0; k < ss.Length; k++)
		{
			if (ss[k] == channelIndex.ToString())
			{
				return true;
			}
		}
		return false;
	}
	public void modifyInputSummingChannels(int channelIndex, bool added)
	{
		// The index is removed first and appended only when added is true, so it appears at most
		// once. For example, "1,2,3" becomes "1,3,2" when 2 is added and "1,3," when 2 is removed.
		string[] ss = inputSummingChannels.Split(',');
		string result = "";

		for (int k = 0; k < ss.Length; k++)
		{
			if (ss[k] != channelIndex.ToString())
			{
				result += ss[k] + ",";
			}
		}
		if (added)
		{
			result += channelIndex.ToString();
		}
		inputSummingChannels = result;
		// The flag is set on every call, even when the string ends up unchanged.
		Persister.instance.memParamChanged = true;
	}

	public float accubassThres;
	public float accubassLevel;
	/// <summary>
	/// resetValues later sets xoverLowFreq to 25, not the 20 given by this initializer.
	/// </summary>
	public float monoDelay = 1;
	public float leftDelay = 1;
	public float rightDelay = 1;
	public bool xoverLowSlope12dB;
	public bool xoverHighSlope12dB;
	public float xoverLowFreq = 20;    
	public float xoverHighFreq = 20000;
	public List<float> EQValuesLeft = new List<float>();
	public List<float> EQValuesRight = new List<float>();
	public bool EQBypass;
	/// <summary>
	/// resetValues leaves EQLinkState alone, and also linkTo, levelRight and muteOnRight.
	/// </summary>
	public byte EQLinkState = StaticVars.cEQLinkStateLinked;
	public byte ADSOutputRoutingLeft;
	public byte ADSOutputRoutingRight;

	public override void resetValues() { 
		levelLeft = 0.0f;
		muteOnLeft = false;
		ACR3LevelOn = false;
		monoOn = false;
		_180degOn = false;
		inputSummingChannels = defaultInputSummingChannels;
		accubassThres = 0.0f;
		accubassLevel = 0.0f;
		accubassBypassOn = false;
		monoDelay = 1.0f;
		leftDelay = 1.0f;
		rightDelay = 1.0f;
		xoverLowSlope12dB = false;
		xoverHighSlope12dB = false;
		xoverLowFreq = 25.0f;
		xoverHighFreq = 20000.0f;
		EQBypass = false;
		// Indexing throws ArgumentOutOfRangeException if either EQ list holds fewer than
		// cMaxNumEQBands values.
		for (int i = 0; i < StaticVars.cMaxNumEQBands; i++)
		{
			EQValuesLeft[i] = 0.0f;
			EQValuesRight[i] = 0.0f;
		}
		ADSOutputRoutingLeft = 0;
		ADSOutputRoutingRight = 0;
		
		chNumber = 0;
		chName = JsonController.GetText(TextID.channel_name, "Ch name");
		chTitle = JsonController.GetText(TextID.channel_name, "Ch name");
	}

}

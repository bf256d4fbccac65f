/*
 * Builds one preset memory: link flags, one reset InputChannel per input and one OutputChannel per
 * output. init must run only after Persister.instance.currentDevice holds at least cMaxNumOutputs
 * output channels, because each output copies its summing string from there.
 */
using System.Collections.Generic;
using UnityEngine;

public class Memory {

	public ChLinking chLinking;

	public List<InputChannel> inputChannelMemories = new List<InputChannel>();
	public List<OutputChannel> outputChannelMemories = new List<OutputChannel>();

	public static int cMaxMemoryPresets = 4;

	private enum eMem
	{
		mem1,
		mem2,
		mem3,
		mem4
	};

	public void init(){
		// An existing ChLinking is kept. The channel lists are appended to, so a second init call
		// doubles their length.
		if (chLinking == null)
		{
			chLinking = new ChLinking();
		}

		for (int i = 0; i < StaticVars.cMaxNumInputs; i++) {
			InputChannel ch = new InputChannel();
			ch.resetValues();
			inputChannelMemories.Add(ch);
		}

		for (int i = 0; i < StaticVars.cMaxNumOutputs; i++) 
		{
			OutputChannel ch = new OutputChannel();
			// The EQ lists are filled before resetValues because reset writes to them by index.
			for (int j = 0; j < StaticVars.cMaxNumEQBands; j++) 
			{
				ch.EQValuesLeft.Add(0.0f);
				ch.EQValuesRight.Add(0.0f);
			}
			ch.resetValues();
			// This is assigned after resetValues so the device's summing string replaces the
			// default that the reset restored.
			ch.inputSummingChannels = Persister.instance.currentDevice.outputChannels[i].inputSummingChannels;
			outputChannelMemories.Add(ch);
		} 
	}
}

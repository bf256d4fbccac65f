/*
 * Drives the four memory-preset buttons, their editable names and the sync of the selected preset
 * with the connected hardware. A short press recalls a stored preset into the current device,
 * asking first if there are unsaved changes. A press held over two seconds offers to overwrite
 * that memory with the current settings. Update polls the pointer state, adopts preset changes
 * reported by the hardware and refreshes the name labels on request. The static memories list,
 * currentPreset and currentChLinking are shared by storePreset and recallPreset and by the dialog
 * callbacks, which finish the press sequence started in OnPointerDown.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class MemoriesModifier : MonoBehaviour
{
	public Button memory1Btn; 
	public Button memory2Btn; 
	public Button memory3Btn; 
	public Button memory4Btn; 
	
	public InputField inputField_mem1; 
	public InputField inputField_mem2; 
	public InputField inputField_mem3; 
	public InputField inputField_mem4; 
	
	public Text textMem1; 
	public Text textMem2; 
	public Text textMem3; 
	public Text textMem4; 
	
	/// <summary>
	/// Both dialogs are created from messageBoxPrefab in Start; this one confirms overwriting a
	/// memory after a long press.
	/// </summary>
	private MessageBox overwriteMemMessageBox; 
	/// <summary>
	/// Asks whether to discard unsaved changes before a short press recalls another memory.
	/// </summary>
	private MessageBox paramChangedMessageBox; 
	
	/// <summary>
	/// Index (0 to 3) of the memory button being pressed, or -1 when no press is in progress;
	/// Update keeps calling OnPointerUp while it is set and the mouse is up.
	/// </summary>
	private int cursorIsOnMemBtn = -1; 
	/// <summary>
	/// Holds the pressed index while the discard dialog is open, so that yesBtnParamChangedCallback
	/// knows which memory to recall.
	/// </summary>
	private int cursorWasOnMemBtn = -1; 
	
	/// <summary>
	/// Seconds left during which hardware preset reports are ignored; a negative value means
	/// reports are accepted. It is set to 6 after a local preset change and counts down in Update.
	/// </summary>
	[HideInInspector] public static float ignorePresetFromHWTimeOut = -1.0f;
	public MessageBox messageBoxPrefab; 
	
	[HideInInspector] public static int currentPreset = 0; 
	/// <summary>
	/// Filled lazily in Update, once Persister.instance exists, with Memory.cMaxMemoryPresets
	/// initialised entries; recallPreset does nothing while it is still empty.
	/// </summary>
	[HideInInspector] public static List<Memory> memories = new List<Memory>(); 
	/// <summary>
	/// Set elsewhere to make the next Update copy Persister.instance.memoriesNames into the four
	/// labels.
	/// </summary>
	public static bool mustUpdateMemoriesNamesTextBoxes = false; 
	
	public static ChLinking currentChLinking; 
	private float startTime;
	private float elapsedTime;

	
	// Use this for initialization
	void Start () 
	{	
		currentChLinking = new ChLinking(); 
		
		// Memory 1 starts highlighted to match the initial currentPreset of 0.
		memory1Btn.image.color = StaticVars.UI_GRAY; 
		memory2Btn.image.color = StaticVars.UI_DARK; 
		memory3Btn.image.color = StaticVars.UI_DARK; 
		memory4Btn.image.color = StaticVars.UI_DARK; 
		
		overwriteMemMessageBox = Instantiate (messageBoxPrefab); 
		paramChangedMessageBox = Instantiate (messageBoxPrefab); 
		
		// worldPositionStays is false, so each dialog keeps its prefab layout under the root
		// object.
		overwriteMemMessageBox.gameObject.transform.SetParent(gameObject.transform.root, false);
		paramChangedMessageBox.gameObject.transform.SetParent(gameObject.transform.root, false);
		
		overwriteMemMessageBox.setLeftBtnDelegate( noBtnOverwriteMemCallback ); 
		overwriteMemMessageBox.setRightBtnDelegate( yesBtnOverwriteMemCallback ); 
		
		// The left/right pairing is the reverse of the overwrite dialog's, matching the order in
		// which OnPointerUp passes the yes and no labels to Show.
		paramChangedMessageBox.setRightBtnDelegate( noBtnParamChangedCallback ); 
		paramChangedMessageBox.setLeftBtnDelegate( yesBtnParamChangedCallback ); 
		
		// Each listener captures its fixed memory index, so one handler serves all four fields.
		inputField_mem1.onEndEdit.AddListener( delegate { OnEndEditMemoryInputField(inputField_mem1, 0); } ); 
		inputField_mem2.onEndEdit.AddListener( delegate { OnEndEditMemoryInputField(inputField_mem2, 1); } ); 
		inputField_mem3.onEndEdit.AddListener( delegate { OnEndEditMemoryInputField(inputField_mem3, 2); } ); 
		inputField_mem4.onEndEdit.AddListener( delegate { OnEndEditMemoryInputField(inputField_mem4, 3); } ); 
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Runs only until the list has been filled once, and not before Persister exists.
		if (Persister.instance != null && memories.Count == 0)
		{
			for (int n = 0; n < Memory.cMaxMemoryPresets; n++)
			{
				Memory memory = new Memory(); 
				memory.init(); 
				memories.Add( memory ); 
			}
		}
		
		// Measured from the last OnPointerDown; it keeps growing after release, but it only
		// matters while cursorIsOnMemBtn is set.
		elapsedTime = Time.time - startTime; 
		
		// Long press: Show is called on every frame while the button stays down past two seconds.
		// After such a release OnPointerUp does nothing, so the index stays set until an overwrite
		// dialog button clears it.
		if (elapsedTime > 2.0f && cursorIsOnMemBtn >= 0 && Input.GetMouseButton(0))
		{
			overwriteMemMessageBox.Show (JsonController.GetText(TextID.override_memory , "Are you sure you wish to overwrite memory location ") +  
		                             	(cursorIsOnMemBtn + 1) + "?", 
		                             	JsonController.GetText(TextID.not_override , "No, do not overwrite"), 
		                             	JsonController.GetText(TextID.yes_override , "Yes, overwrite settings") ); 
		}
		else if (!Input.GetMouseButton(0)&& cursorIsOnMemBtn >= 0) 
		{
			OnPointerUp(cursorIsOnMemBtn); 
		}
		
		if (Persister.instance != null)
		{
			if(Persister.instance.hardwareIsAlive && !Persister.instance.sendingLoadedFileToHW)
			{
				// The hardware's preset is adopted only when it differs and no local change is
				// pending. For example, after a local selection sets the timeout to 6, reports are
				// ignored for about six seconds, with deltaTime subtracted each frame until the
				// value drops below zero.
				if(Persister.instance.presetFromHW != MemoriesModifier.currentPreset && MemoriesModifier.ignorePresetFromHWTimeOut < 0.0f)
				{
					
					Debug.Log("Updating preset received from ACR-3!");
					// Marks an update in progress for two seconds so that the recall below is not
					// treated as a user parameter change.
					avoid_memParamChanged_SetTrue(2.0f, true);

					Debug.Log ("New preset received from H/W: " + Persister.instance.presetFromHW.ToString() + 
					           ", current preset was: " + MemoriesModifier.currentPreset.ToString());
					
					// currentPreset takes the hardware value even when it is out of range; only
					// in-range values are recalled and highlighted.
					MemoriesModifier.currentPreset = Persister.instance.presetFromHW;
					
					if(MemoriesModifier.currentPreset < StaticVars.cMaxNumPresets)
					{
						MemoriesModifier.recallPreset(MemoriesModifier.currentPreset);	
						ViewSelectorPanel.mustUpdateSelectedDevice = true;
						updateMemorySelection(MemoriesModifier.currentPreset);
					}
				}	
				else if(ignorePresetFromHWTimeOut >= 0.0f)
				{
					ignorePresetFromHWTimeOut -= Time.deltaTime;
				}
			}
		}
		
		if(MemoriesModifier.mustUpdateMemoriesNamesTextBoxes)
		{
			// A name still equal to the localised default ("Memory" plus its number) clears the
			// input field and shows the label instead, so the default is shown as a label rather
			// than as entered text.
			if(Persister.instance.memoriesNames[0] == (JsonController.GetText(TextID.memory_lowercase , "Memory") + " 1")) 
			{
				inputField_mem1.text = ""; 
				textMem1.gameObject.SetActive(true); 
			}
			if(Persister.instance.memoriesNames[1] == (JsonController.GetText(TextID.memory_lowercase , "Memory")  + " 2") ) 
			{
				inputField_mem2.text = ""; 
				textMem2.gameObject.SetActive(true); 
			}
			if(Persister.instance.memoriesNames[2] == (JsonController.GetText(TextID.memory_lowercase , "Memory")  + " 3") ) 
			{
				inputField_mem3.text = ""; 
				textMem3.gameObject.SetActive(true); 
			}
			if(Persister.instance.memoriesNames[3] == (JsonController.GetText(TextID.memory_lowercase , "Memory")  + " 4") ) 
			{
				inputField_mem4.text = ""; 
				textMem4.gameObject.SetActive(true); 
			}
			
			// The labels always get the stored names, whether default or user-entered.
			textMem1.text = Persister.instance.memoriesNames[0]; 
			textMem2.text = Persister.instance.memoriesNames[1]; 
			textMem3.text = Persister.instance.memoriesNames[2]; 
			textMem4.text = Persister.instance.memoriesNames[3]; 
			
			MemoriesModifier.mustUpdateMemoriesNamesTextBoxes = false; 
		}
	}
	
	/// <summary>
	/// Only acts while the hardware is alive. The shared timeout is raised to forHowLong but never
	/// shortened: with 3.0 pending, a call with 2.0 keeps 3.0 and only replaces showMessage.
	/// </summary>
	public static void avoid_memParamChanged_SetTrue(float forHowLong, bool showMessage = false)
	{
		if(Persister.instance.hardwareIsAlive)
		{
			if(CommManager.updateInProgress.timeout < forHowLong)
			{
				CommManager.updateInProgress.timeout = forHowLong; 
			}
			
			CommManager.updateInProgress.showMessage = showMessage; 
			BaseChannelModifier.updateInProgress = true;
		}
	}
	
	/// <summary>
	/// Hides the label so the input field underneath can be edited; indices outside 0 to 3 are
	/// ignored.
	/// </summary>
	public void clickOnTextBox(int memoryIndex)
	{
		if(memoryIndex == 0)
		{
			textMem1.gameObject.SetActive(false);
			inputField_mem1.ActivateInputField(); 
		}
		else if(memoryIndex == 1)
		{
			textMem2.gameObject.SetActive(false);
			inputField_mem2.ActivateInputField(); 
		}
		else if(memoryIndex == 2)
		{
			textMem3.gameObject.SetActive(false);
			inputField_mem3.ActivateInputField(); 
		}
		else if(memoryIndex == 3)
		{
			textMem4.gameObject.SetActive(false);
			inputField_mem4.ActivateInputField(); 
		}
	}
	
	void OnEndEditMemoryInputField(InputField memInputField, int memoryIndex)
	{
		// An empty entry leaves the stored name unchanged and just shows the label again.
		if(memInputField.text == "")
		{
			if(memoryIndex == 0) 
				textMem1.gameObject.SetActive(true); 
			else if(memoryIndex == 1) 
				textMem2.gameObject.SetActive(true); 
			else if(memoryIndex == 2) 
				textMem3.gameObject.SetActive(true); 
			else if(memoryIndex == 3) 
				textMem4.gameObject.SetActive(true); 
		}
		else
		{
			// A non-empty name is stored, shown, flagged as a global change and sent to the
			// hardware.
			Persister.instance.memoriesNames[memoryIndex] = memInputField.text; 
			
			if(memoryIndex == 0)
				textMem1.text = memInputField.text; 
			else if(memoryIndex == 1)
				textMem2.text = memInputField.text; 
			else if(memoryIndex == 2)
				textMem3.text = memInputField.text; 
			else if(memoryIndex == 3)
				textMem4.text = memInputField.text; 
			
			Persister.instance.globalParamChanged = true; 
			
			sendPresetNameToMCU(memInputField.text, (byte)memoryIndex); 
			
		}
	}
	
	/// <summary>
	/// Called from Update once the mouse is released with a press pending; it does nothing for
	/// presses of two seconds or more.
	/// </summary>
	public void OnPointerUp(int memNumber)
	{
		// Unsaved changes: the index moves to cursorWasOnMemBtn, which stops Update from calling
		// this again, and the discard dialog's buttons finish the recall or cancel it.
		if(elapsedTime < 2.0f && Persister.instance.memParamChanged == true) 
		{
			paramChangedMessageBox.Show (JsonController.GetText(TextID.discard_changes , "Current changes will be discarded.\n\nWould you like to continue?"), 
			                          	JsonController.GetText(TextID.yes_discard , "Yes, discard my settings"), 
			                             JsonController.GetText(TextID.not_discard , "No, do not continue")); 
			
			cursorIsOnMemBtn = -1; 
			cursorWasOnMemBtn = memNumber; 
		}
		else if(elapsedTime < 2.0f)
		{
			
			// Pressing the memory that is already selected only clears the press state.
			if(MemoriesModifier.currentPreset != cursorIsOnMemBtn)
			{
				Debug.Log("Setting ignorePresetFromHWTimeOut...");
				// Makes Update ignore hardware preset reports for six seconds, so a stale report
				// sent before the hardware has switched cannot undo this selection.
				MemoriesModifier.ignorePresetFromHWTimeOut = 6.0f;
				
				updateMemorySelection (cursorIsOnMemBtn); 
				
				MemoriesModifier.recallPreset(cursorIsOnMemBtn);
				
				ViewSelectorPanel.mustUpdateSelectedDevice = true;
				
				
				if(Persister.instance.hardwareIsAlive)
				{
					avoid_memParamChanged_SetTrue(3.0f, true);
					
					// true asks the hardware to recall the preset as well as switch to it.
					sendPresetNumberToHW((byte)cursorIsOnMemBtn, true); 
					Debug.Log("Sending preset nbr: " + MemoriesModifier.currentPreset);
				}
				
				cursorIsOnMemBtn = cursorWasOnMemBtn = -1; 
				// The recalled preset now matches the settings, so nothing is left unsaved.
				Persister.instance.memParamChanged = false; 
			}
			else
			{
				cursorIsOnMemBtn = cursorWasOnMemBtn = -1;
			}
		}
	}
	
	/// <summary>
	/// Starts the timing that Update and OnPointerUp use to tell a short press from a long one.
	/// </summary>
	public virtual void OnPointerDown(int memNumber)
	{
		startTime = Time.time; 
		cursorIsOnMemBtn = memNumber; 
	}
	
	/// <summary>
	/// Highlights the chosen button and darkens the other three. currentPreset is updated even for
	/// an index outside 0 to 3, in which case no colours change.
	/// </summary>
	void updateMemorySelection(int memoryIdx)
	{
		if(memoryIdx == 0)
		{
			memory1Btn.image.color = StaticVars.UI_GRAY; 
			memory2Btn.image.color = StaticVars.UI_DARK; 
			memory3Btn.image.color = StaticVars.UI_DARK; 
			memory4Btn.image.color = StaticVars.UI_DARK; 
		}
		else if(memoryIdx == 1)
		{
			memory1Btn.image.color = StaticVars.UI_DARK; 
			memory2Btn.image.color = StaticVars.UI_GRAY; 
			memory3Btn.image.color = StaticVars.UI_DARK; 
			memory4Btn.image.color = StaticVars.UI_DARK; 
		}
		else if(memoryIdx == 2)
		{
			memory1Btn.image.color = StaticVars.UI_DARK; 
			memory2Btn.image.color = StaticVars.UI_DARK; 
			memory3Btn.image.color = StaticVars.UI_GRAY; 
			memory4Btn.image.color = StaticVars.UI_DARK; 
		}
		else if(memoryIdx == 3)
		{
			memory1Btn.image.color = StaticVars.UI_DARK; 
			memory2Btn.image.color = StaticVars.UI_DARK; 
			memory3Btn.image.color = StaticVars.UI_DARK; 
			memory4Btn.image.color = StaticVars.UI_GRAY; 
		}
		
		MemoriesModifier.currentPreset = memoryIdx; 
	}
	
	/// <summary>
	/// The overwrite is saved locally first, then pushed to the hardware.
	/// </summary>
	void yesBtnOverwriteMemCallback()
	{
		MemoriesModifier.storePreset (cursorIsOnMemBtn); 
		updateMemorySelection(cursorIsOnMemBtn); 
		MemoriesModifier.storePresetInHardware ((byte)cursorIsOnMemBtn); 	
		cursorIsOnMemBtn = -1; 
		Persister.instance.memParamChanged = false; 
	}
	
	/// <summary>
	/// Does nothing when no hardware is connected. The order is: suppress change detection, store
	/// the live parameters into the given memory, write all presets to EEPROM, then select that
	/// preset with false, so the hardware switches without reloading it.
	/// </summary>
	public static void storePresetInHardware(byte memory)
	{
		if(Persister.instance.hardwareIsAlive)
		{
			avoid_memParamChanged_SetTrue(2.5f, true);  
			sendStoreCurrentParamsIntoMemoryToHW(memory);
			sendStoreAllPresetsToHW(); 
			sendPresetNumberToHW(memory, false); 
		}
	}
	
	void noBtnOverwriteMemCallback()
	{
		cursorWasOnMemBtn = cursorIsOnMemBtn = -1; 
	}
	/// <summary>
	/// Completes the short press held in cursorWasOnMemBtn after the user agrees to discard
	/// changes, mirroring the direct path in OnPointerUp.
	/// </summary>
	void yesBtnParamChangedCallback()
	{
		updateMemorySelection(cursorWasOnMemBtn);   
		recallPreset(cursorWasOnMemBtn); 		
		
		if(Persister.instance.hardwareIsAlive)
		{	
			avoid_memParamChanged_SetTrue(3.0f, true); 	
			Debug.Log("Setting ignorePresetFromHWTimeOut...");
			ignorePresetFromHWTimeOut = 6.0f;
			
			sendPresetNumberToHW((byte)cursorWasOnMemBtn, true); 
		}
		
		ViewSelectorPanel.mustUpdateSelectedDevice = true;
		cursorWasOnMemBtn = -1; 
		Persister.instance.memParamChanged = false; 
	}
	void noBtnParamChangedCallback()
	{
		cursorWasOnMemBtn = cursorIsOnMemBtn = -1; 
	}
	
	
	/// <summary>
	/// Copies the current device's settings into memories[presetIdx]. Channels are matched by
	/// enumeration position, so memory channel i receives the device's i-th channel.
	/// </summary>
	public static void storePreset(int presetIdx)
	{ 
		Device device = Persister.instance.currentDevice; 
		
		int i = 0; 
		foreach(InputChannel inputChan in device.inputChannels)
		{
			memories[presetIdx].inputChannelMemories[i].inputGain = inputChan.inputGain;
			memories[presetIdx].inputChannelMemories[i].left180DegOn = inputChan.left180DegOn;
			memories[presetIdx].inputChannelMemories[i].right180DegOn = inputChan.right180DegOn;
			memories[presetIdx].inputChannelMemories[i].mono180degOn = inputChan.mono180degOn;
			memories[presetIdx].inputChannelMemories[i].leftDelay  = inputChan.leftDelay;
			memories[presetIdx].inputChannelMemories[i].rightDelay  = inputChan.rightDelay;
			memories[presetIdx].inputChannelMemories[i].monoDelay  = inputChan.monoDelay;
			memories[presetIdx].inputChannelMemories[i].muteOn  = inputChan.muteOn;
			memories[presetIdx].inputChannelMemories[i].chName = inputChan.chName; 
			
			++i; 
		}
		
		int outIdx = 0;
		foreach(OutputChannel outputChan in device.outputChannels)
		{
			memories[presetIdx].outputChannelMemories[outIdx].levelLeft = outputChan.levelLeft;
			memories[presetIdx].outputChannelMemories[outIdx].levelRight = outputChan.levelRight;
			memories[presetIdx].outputChannelMemories[outIdx].monoOn = outputChan.monoOn;
			memories[presetIdx].outputChannelMemories[outIdx].muteOnLeft = outputChan.muteOnLeft;
			memories[presetIdx].outputChannelMemories[outIdx].muteOnRight = outputChan.muteOnRight;
			memories[presetIdx].outputChannelMemories[outIdx]._180degOn = outputChan._180degOn;
			memories[presetIdx].outputChannelMemories[outIdx].accubassBypassOn = outputChan.accubassBypassOn;
			memories[presetIdx].outputChannelMemories[outIdx].ACR3LevelOn = outputChan.ACR3LevelOn;
			memories[presetIdx].outputChannelMemories[outIdx].inputSummingChannels = outputChan.inputSummingChannels;
			memories[presetIdx].outputChannelMemories[outIdx].accubassLevel = outputChan.accubassLevel;
			memories[presetIdx].outputChannelMemories[outIdx].accubassThres = outputChan.accubassThres;
			memories[presetIdx].outputChannelMemories[outIdx].xoverHighSlope12dB = outputChan.xoverHighSlope12dB;
			memories[presetIdx].outputChannelMemories[outIdx].xoverLowSlope12dB  = outputChan.xoverLowSlope12dB;
			memories[presetIdx].outputChannelMemories[outIdx].leftDelay = outputChan.leftDelay;
			memories[presetIdx].outputChannelMemories[outIdx].rightDelay = outputChan.rightDelay;
			memories[presetIdx].outputChannelMemories[outIdx].monoDelay = outputChan.monoDelay;
			memories[presetIdx].outputChannelMemories[outIdx].EQBypass = outputChan.EQBypass;
			memories[presetIdx].outputChannelMemories[outIdx].EQLinkState = outputChan.EQLinkState;
			
			for(int n = 0; n < StaticVars.cMaxNumEQBands; n++)
			{
				memories[presetIdx].outputChannelMemories[outIdx].EQValuesLeft[n] = outputChan.EQValuesLeft[n]; 
				memories[presetIdx].outputChannelMemories[outIdx].EQValuesRight[n] = outputChan.EQValuesRight[n]; 
			}
			
			memories[presetIdx].outputChannelMemories[outIdx].chName = outputChan.chName; 
			
			// Output routing and crossover frequencies are written into every preset, not only
			// presetIdx, so they are the same across all memories.
			for(int n = 0; n < StaticVars.cMaxNumPresets; n++)
			{
				memories[n].outputChannelMemories[outIdx].ADSOutputRoutingLeft = outputChan.ADSOutputRoutingLeft; 
				memories[n].outputChannelMemories[outIdx].ADSOutputRoutingRight = outputChan.ADSOutputRoutingRight; 
				memories[n].outputChannelMemories[outIdx].xoverHighFreq = outputChan.xoverHighFreq; 
				memories[n].outputChannelMemories[outIdx].xoverLowFreq = outputChan.xoverLowFreq; 
			}	
			
			++outIdx; 
		}
		
		// Channel linking state is saved per preset from the shared currentChLinking.
		memories[presetIdx].chLinking.link12_34 = MemoriesModifier.currentChLinking.link12_34; 
		memories[presetIdx].chLinking.link56_78 = MemoriesModifier.currentChLinking.link56_78; 
		memories[presetIdx].chLinking.link9_10 = MemoriesModifier.currentChLinking.link9_10; 
		memories[presetIdx].chLinking.link34_56 = MemoriesModifier.currentChLinking.link34_56; 		
		memories[presetIdx].chLinking.link7_8 = MemoriesModifier.currentChLinking.link7_8; 
	}
	
	/// <summary>
	/// Reverse of storePreset: writes memories[presetIdx] back into the current device and
	/// currentChLinking. It does nothing until Update has filled the list.
	/// </summary>
	public static void recallPreset(int presetIdx)
	{
		if(memories.Count > 0)
		{	
		
			Device device = Persister.instance.currentDevice; 
			
			int i = 0; 
			foreach(InputChannel inputChan in device.inputChannels)
			{
				inputChan.inputGain = memories[presetIdx].inputChannelMemories[i].inputGain;
				inputChan.muteOn = memories[presetIdx].inputChannelMemories[i].muteOn;
				inputChan.mono180degOn = memories[presetIdx].inputChannelMemories[i].mono180degOn;
				inputChan.left180DegOn = memories[presetIdx].inputChannelMemories[i].left180DegOn;
				inputChan.right180DegOn = memories[presetIdx].inputChannelMemories[i].right180DegOn;
				inputChan.monoDelay = memories[presetIdx].inputChannelMemories[i].monoDelay;
				inputChan.leftDelay = memories[presetIdx].inputChannelMemories[i].leftDelay;
				inputChan.rightDelay = memories[presetIdx].inputChannelMemories[i].rightDelay;
				inputChan.chName = memories[presetIdx].inputChannelMemories[i].chName; 
				++i; 
			}
			
			
			int outIdx = 0;
			foreach(OutputChannel outputChan in device.outputChannels)
			{			
				outputChan.levelLeft = memories[presetIdx].outputChannelMemories[outIdx].levelLeft;
				outputChan.levelRight = memories[presetIdx].outputChannelMemories[outIdx].levelRight;
				outputChan.ACR3LevelOn = memories[presetIdx].outputChannelMemories[outIdx].ACR3LevelOn;
				outputChan.monoOn = memories[presetIdx].outputChannelMemories[outIdx].monoOn;
				outputChan.muteOnLeft = memories[presetIdx].outputChannelMemories[outIdx].muteOnLeft;
				outputChan.muteOnRight = memories[presetIdx].outputChannelMemories[outIdx].muteOnRight;
				outputChan._180degOn = memories[presetIdx].outputChannelMemories[outIdx]._180degOn;
				outputChan.inputSummingChannels = memories[presetIdx].outputChannelMemories[outIdx].inputSummingChannels;
				outputChan.accubassBypassOn = memories[presetIdx].outputChannelMemories[outIdx].accubassBypassOn;
				outputChan.accubassLevel = memories[presetIdx].outputChannelMemories[outIdx].accubassLevel;
				outputChan.accubassThres = memories[presetIdx].outputChannelMemories[outIdx].accubassThres;
				outputChan.xoverHighSlope12dB = memories[presetIdx].outputChannelMemories[outIdx].xoverHighSlope12dB; 
				outputChan.xoverLowSlope12dB = memories[presetIdx].outputChannelMemories[outIdx].xoverLowSlope12dB;
				outputChan.leftDelay = memories[presetIdx].outputChannelMemories[outIdx].leftDelay;
				outputChan.rightDelay = memories[presetIdx].outputChannelMemories[outIdx].rightDelay;
				outputChan.monoDelay = memories[presetIdx].outputChannelMemories[outIdx].monoDelay;
				outputChan.EQBypass = memories[presetIdx].outputChannelMemories[outIdx].EQBypass;
				outputChan.EQLinkState = memories[presetIdx].outputChannelMemories[outIdx].EQLinkState;
				
				for(int n = 0; n < StaticVars.cMaxNumEQBands; n++)
				{
					outputChan.EQValuesLeft[n] = memories[presetIdx].outputChannelMemories[outIdx].EQValuesLeft[n]; 
					outputChan.EQValuesRight[n] = memories[presetIdx].outputChannelMemories[outIdx].EQValuesRight[n]; 
				}	
				outputChan.ADSOutputRoutingLeft = memories[presetIdx].outputChannelMemories[outIdx].ADSOutputRoutingLeft;
				outputChan.ADSOutputRoutingRight = memories[presetIdx].outputChannelMemories[outIdx].ADSOutputRoutingRight; 
				
				// Crossover frequencies are read from memory 0; storePreset writes them into every
				// preset, so all entries hold the same values.
				outputChan.xoverHighFreq = memories[0].outputChannelMemories[outIdx].xoverHighFreq; 
				outputChan.xoverLowFreq = memories[0].outputChannelMemories[outIdx].xoverLowFreq; 
				
				outputChan.chName = memories[presetIdx].outputChannelMemories[outIdx].chName; 
				
				++outIdx; 
			}
			
			
			MemoriesModifier.currentChLinking.link12_34 = memories[presetIdx].chLinking.link12_34; 
			MemoriesModifier.currentChLinking.link56_78 = memories[presetIdx].chLinking.link56_78; 
			MemoriesModifier.currentChLinking.link9_10 = memories[presetIdx].chLinking.link9_10; 
			MemoriesModifier.currentChLinking.link34_56 = memories[presetIdx].chLinking.link34_56;  
			MemoriesModifier.currentChLinking.link7_8 = memories[presetIdx].chLinking.link7_8; 
		}
	}
	
	/// <summary>
	/// Three-byte command: opcode, preset index, then 1 or 0 from Convert.ToByte, telling the
	/// hardware whether to recall the preset.
	/// </summary>
	public static void sendPresetNumberToHW(byte preset, bool mustRecallPreset)
	{
		CommManager.sendDataToHardware(new byte[]{StaticVars.CMD_APP_CHANGE_PRESET,
			preset, 
			Convert.ToByte(mustRecallPreset)}, true); 
	}
	public static void sendRecallPresetToHW()
	{
		CommManager.sendDataToHardware(new byte[]{StaticVars.CMD_APP_RECALL_PRESET_FROM_EEPROM}, true);
	}
	
	
	public static void sendStoreCurrentParamsIntoMemoryToHW(byte memory)
	{
		CommManager.sendDataToHardware(new byte[]{StaticVars.CMD_APP_STORE_CURRENT_PARAMS_INTO_CURRENT_PRESET, memory}, true);
	}
	
	public static void sendStoreAllPresetsToHW()
	{
		CommManager.sendDataToHardware(new byte[]{StaticVars.CMD_APP_STORES_ALL_PRESETS_INTO_EEPROM}, true);
	}
	
	/// <summary>
	/// Fixed 26-byte frame: opcode, memory index, then 24 name bytes. A name longer than 24
	/// characters is cut off, and a shorter one is padded with zeros; for example, "Live" fills
	/// bytes 2 to 5, and bytes 6 to 25 are zero.
	/// </summary>
	public static void sendPresetNameToMCU(string memoryName, byte memoryIdx)
	{	
		byte[] message = new byte[26]; 
		
		message[0] = StaticVars.CMD_APP_SET_MEMORY_NAME;
		message[1] = memoryIdx;
		
		// Encoding.ASCII replaces each character outside ASCII with '?'.
		byte[] nameBytes = System.Text.Encoding.ASCII.GetBytes(memoryName); 
			
		for(int i = 0; i < 24; i++)
			if(i < nameBytes.Length) 
				message[i+2] = nameBytes[i];
			else
				message[i+2] = 0; 
		
		CommManager.sendDataToHardware(message, true); 
	}
}

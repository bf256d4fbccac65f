/*
 * Links one output channel's crossover and delay controls to its outputChannel model and sends
 * each change to the hardware as short byte messages through CommManager. Crossover frequencies
 * run 20 Hz to 20 kHz and map onto slider positions 0 to 1 in three bands: 0–0.3 for 20–100 Hz,
 * 0.3–0.6 for 100–1000 Hz and 0.6–1 for 1–20 kHz. Each call to UpdateChannelAndUI turns slider
 * positions into frequencies and commits a text field's typed value once it loses focus. It finds
 * that moment by comparing focus with the flag saved on the previous call. Delays are kept as a
 * 0–1 fraction. In inches or centimetres the slider runs inverted (slider = 1 − delay); in
 * milliseconds the slider equals the delay. The static BaseChannelModifier.updateInProgress flag
 * stops sends and dirty marks while values are set from code, and the static delayUnit applies to
 * every instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CrossoverOutDelayModifier : OutputChannelModifier
{
	/// <summary>
	/// The slope buttons flip the model's flag on every click, but only mark memory dirty and send
	/// while no update from code is running. Both slope flags always go out together in one
	/// message, so either button resends the other's current state.
	/// </summary>
	protected override void SetHandlers()
	{
		this.lowSlopeBtn.onClick.AddListener(delegate()
		{
			this.outputChannel.xoverLowSlope12dB = !this.outputChannel.xoverLowSlope12dB;
			if (!BaseChannelModifier.updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				CrossoverOutDelayModifier.sendXOverSlopeToDSPs(this.outputChannel.chNumber, this.outputChannel.xoverLowSlope12dB, this.outputChannel.xoverHighSlope12dB);
			}
		});
		this.highSlopeBtn.onClick.AddListener(delegate()
		{
			this.outputChannel.xoverHighSlope12dB = !this.outputChannel.xoverHighSlope12dB;
			if (!BaseChannelModifier.updateInProgress)
			{
				Persister.instance.memParamChanged = true;
				CrossoverOutDelayModifier.sendXOverSlopeToDSPs(this.outputChannel.chNumber, this.outputChannel.xoverLowSlope12dB, this.outputChannel.xoverHighSlope12dB);
			}
		});
		// Slider moves here only set the global dirty flag. The frequency itself is read from the
		// slider position on the next UpdateChannelAndUI call.
		this.crossoverSlider.minSlider.onValueChanged.AddListener(delegate(float arg0)
		{
			Persister.instance.globalParamChanged = true;
		});
		this.crossoverSlider.maxSlider.onValueChanged.AddListener(delegate(float arg0)
		{
			Persister.instance.globalParamChanged = true;
		});
	}

	/// <summary>
	/// Exactly one of the mono and stereo panels ends up active, chosen by isChMono.
	/// </summary>
	protected override void InitUIElements()
	{
		this.mono.SetActive(this.outputChannel.isChMono);
		this.stereo.SetActive(!this.outputChannel.isChMono);
		this.crossoverSlider.Initialize();
	}

	/// <summary>
	/// Work is done in a fixed order. Map sliders to frequencies, then commit or refresh the text
	/// fields, then save the focus flags, then recolour the slope indicators, and last resync the
	/// delay sliders if asked. The focus flags must be saved after the commit checks, or the
	/// focus-loss edge would never be seen.
	/// </summary>
	protected override void UpdateChannelAndUI()
	{
		if (this.outputChannel == null)
		{
			return;
		}
		// Slider-to-frequency mapping is skipped while either frequency field is being edited, so
		// the model is not pulled back to the slider while the user types. Each result is written
		// both to the model and to memory slot 0 for this channel number. For example, a min
		// slider at 0.45 falls in the 0.3–0.6 band and is scaled into 100–1000 Hz. Low and high
		// are not compared with each other here.
		if (!this.lowFreqText.isFocused && !this.highFreqText.isFocused)
		{
			// The band tests are half-open: a position of exactly 0.3 takes the second band and
			// exactly 0.6 the third, where both bands meet at the same frequency.
			if (this.crossoverSlider.minSlider.value < 0.3f)
			{
				float lowFreq = Extensions.ExtensionMethods.ScaleInRange(this.crossoverSlider.minSlider.value, 0f, 0.3f, 20f, 100f);
				this.outputChannel.xoverLowFreq = lowFreq;
				MemoriesModifier.memories[0].outputChannelMemories[this.outputChannel.chNumber].xoverLowFreq = lowFreq;
			}
			else if (this.crossoverSlider.minSlider.value >= 0.3f && this.crossoverSlider.minSlider.value < 0.6f)
			{
				float lowFreq = Extensions.ExtensionMethods.ScaleInRange(this.crossoverSlider.minSlider.value, 0.3f, 0.6f, 100f, 1000f);
				this.outputChannel.xoverLowFreq = lowFreq;
				MemoriesModifier.memories[0].outputChannelMemories[this.outputChannel.chNumber].xoverLowFreq = lowFreq;
			}
			else
			{
				float lowFreq = Extensions.ExtensionMethods.ScaleInRange(this.crossoverSlider.minSlider.value, 0.6f, 1f, 1000f, 20000f);
				this.outputChannel.xoverLowFreq = lowFreq;
				MemoriesModifier.memories[0].outputChannelMemories[this.outputChannel.chNumber].xoverLowFreq = lowFreq;
			}
			if (this.crossoverSlider.maxSlider.value < 0.3f)
			{
				float highFreq = Extensions.ExtensionMethods.ScaleInRange(this.crossoverSlider.maxSlider.value, 0f, 0.3f, 20f, 100f);
				this.outputChannel.xoverHighFreq = highFreq;
				MemoriesModifier.memories[0].outputChannelMemories[this.outputChannel.chNumber].xoverHighFreq = highFreq;
			}
			else if (this.crossoverSlider.maxSlider.value >= 0.3f && this.crossoverSlider.maxSlider.value < 0.6f)
			{
				float highFreq = Extensions.ExtensionMethods.ScaleInRange(this.crossoverSlider.maxSlider.value, 0.3f, 0.6f, 100f, 1000f);
				this.outputChannel.xoverHighFreq = highFreq;
				MemoriesModifier.memories[0].outputChannelMemories[this.outputChannel.chNumber].xoverHighFreq = highFreq;
			}
			else
			{
				float highFreq = Extensions.ExtensionMethods.ScaleInRange(this.crossoverSlider.maxSlider.value, 0.6f, 1f, 1000f, 20000f);
				this.outputChannel.xoverHighFreq = highFreq;
				MemoriesModifier.memories[0].outputChannelMemories[this.outputChannel.chNumber].xoverHighFreq = highFreq;
			}
		}
		// Any text that float.Parse rejects, including a number followed by a unit suffix, ends up
		// in the catch below. The remaining steps in the try are then skipped for this call.
		// Because the focus flags are saved after the try, a failed commit is not retried; the
		// next call refills the field from the slider.
		try
		{
			// A commit fires once, on the first call after the field loses focus. The typed value
			// is clamped first to the current high frequency, then to 20–20000 Hz. For example,
			// 30000 typed with high at 5000 becomes 5000, and 10 becomes 20.
			if (!this.lowFreqText.isFocused && this.lowFreqTextWasFocused)
			{
				float lowFreq = float.Parse(this.lowFreqText.text);
				if (lowFreq > this.outputChannel.xoverHighFreq)
				{
					lowFreq = this.outputChannel.xoverHighFreq;
				}
				if (lowFreq < 20f)
				{
					lowFreq = 20f;
				}
				else if (lowFreq > 20000f)
				{
					lowFreq = 20000f;
				}
				this.outputChannel.xoverLowFreq = lowFreq;
				// The slider is moved back with the inverse band mapping, so on the next call the
				// frequency is re-derived from that slider position and written to memory slot 0.
				if (lowFreq < 100f)
				{
					this.crossoverSlider.minSlider.value = Extensions.ExtensionMethods.ScaleInRange(lowFreq, 20f, 100f, 0f, 0.3f);
				}
				else if (lowFreq >= 100f && lowFreq < 1000f)
				{
					this.crossoverSlider.minSlider.value = Extensions.ExtensionMethods.ScaleInRange(lowFreq, 100f, 1000f, 0.3f, 0.6f);
				}
				else
				{
					this.crossoverSlider.minSlider.value = Extensions.ExtensionMethods.ScaleInRange(lowFreq, 1000f, 20000f, 0.6f, 1f);
				}
				// The "Hz" suffix is short-lived. On the next call the focus flag is already
				// false, so the branch below replaces the text with the formatted slider value.
				this.lowFreqText.text += "Hz";
				this.sendXOverLowFreqToDSPs();
			}
			else if (!this.lowFreqText.isFocused)
			{
				// When the field is neither being edited nor just committed, it mirrors the slider
				// position on every call.
				this.lowFreqText.text = this.GetSliderHertz(this.crossoverSlider.minSlider.value);
			}
			// Mirrors the low-frequency commit, except that the typed value is raised to at least
			// the current low frequency before the 20–20000 Hz clamp.
			if (!this.highFreqText.isFocused && this.highFreqTextWasFocused)
			{
				float highFreq = float.Parse(this.highFreqText.text);
				if (highFreq < this.outputChannel.xoverLowFreq)
				{
					highFreq = this.outputChannel.xoverLowFreq;
				}
				if (highFreq < 20f)
				{
					highFreq = 20f;
				}
				else if (highFreq > 20000f)
				{
					highFreq = 20000f;
				}
				this.outputChannel.xoverHighFreq = highFreq;
				if (highFreq < 100f)
				{
					this.crossoverSlider.maxSlider.value = Extensions.ExtensionMethods.ScaleInRange(highFreq, 20f, 100f, 0f, 0.3f);
				}
				else if (highFreq >= 100f && highFreq < 1000f)
				{
					this.crossoverSlider.maxSlider.value = Extensions.ExtensionMethods.ScaleInRange(highFreq, 100f, 1000f, 0.3f, 0.6f);
				}
				else
				{
					this.crossoverSlider.maxSlider.value = Extensions.ExtensionMethods.ScaleInRange(highFreq, 1000f, 20000f, 0.6f, 1f);
				}
				this.highFreqText.text += "Hz";
				this.sendXOverHighFreqToDSPs();
			}
			else if (!this.highFreqText.isFocused)
			{
				this.highFreqText.text = this.GetSliderHertz(this.crossoverSlider.maxSlider.value);
			}
			// calculateDelayFromText both moves the slider and returns the stored fraction. Mono
			// and left both travel through the same left/mono send.
			if (!this.monoDelayOutputsText.isFocused && this.monoTimeTextWasFocused)
			{
				float delay = this.calculateDelayFromText(ref this.monoDelayOutputsText, ref this.monoDelaySlider);
				this.outputChannel.monoDelay = delay;
				CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(this.outputChannel.chNumber, delay);
			}
			else if (!this.monoDelayOutputsText.isFocused)
			{
				// In distance units the stored fraction is shown inverted through
				// GetDistanceDelay. In milliseconds it is shown directly through GetTimeDelay.
				if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
				{
					this.monoDelayOutputsText.text = this.GetDistanceDelay(this.outputChannel.monoDelay);
				}
				else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
				{
					this.monoDelayOutputsText.text = this.GetTimeDelay(this.outputChannel.monoDelay);
				}
			}
			if (!this.leftDelayOutputsText.isFocused && this.leftTimeTextWasFocused)
			{
				float delay = this.calculateDelayFromText(ref this.leftDelayOutputsText, ref this.leftDelaySlider);
				this.outputChannel.leftDelay = delay;
				CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(this.outputChannel.chNumber, delay);
			}
			else if (!this.leftDelayOutputsText.isFocused)
			{
				if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
				{
					this.leftDelayOutputsText.text = this.GetDistanceDelay(this.outputChannel.leftDelay);
				}
				else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
				{
					this.leftDelayOutputsText.text = this.GetTimeDelay(this.outputChannel.leftDelay);
				}
			}
			if (!this.rightDelayOutputsText.isFocused && this.rightTimeTextWasFocused)
			{
				float delay = this.calculateDelayFromText(ref this.rightDelayOutputsText, ref this.rightDelaySlider);
				this.outputChannel.rightDelay = delay;
				CrossoverOutDelayModifier.sendOutputDelayRightToDSPs(this.outputChannel.chNumber, delay);
			}
			else if (!this.rightDelayOutputsText.isFocused)
			{
				if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
				{
					this.rightDelayOutputsText.text = this.GetDistanceDelay(this.outputChannel.rightDelay);
				}
				else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
				{
					this.rightDelayOutputsText.text = this.GetTimeDelay(this.outputChannel.rightDelay);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
		}
		// Saved after the try so these flags update even when a parse threw. The next call
		// compares against them to find focus-loss edges.
		this.lowFreqTextWasFocused = this.lowFreqText.isFocused;
		this.highFreqTextWasFocused = this.highFreqText.isFocused;
		this.monoTimeTextWasFocused = this.monoDelayOutputsText.isFocused;
		this.leftTimeTextWasFocused = this.leftDelayOutputsText.isFocused;
		this.rightTimeTextWasFocused = this.rightDelayOutputsText.isFocused;
		// In each pair exactly one indicator is blue: the 12 dB image when the flag is set,
		// otherwise the 24 dB image.
		this.low12.color = (this.outputChannel.xoverLowSlope12dB ? StaticVars.UI_BLUE : Color.black);
		this.low24.color = (this.outputChannel.xoverLowSlope12dB ? Color.black : StaticVars.UI_BLUE);
		this.high12.color = (this.outputChannel.xoverHighSlope12dB ? StaticVars.UI_BLUE : Color.black);
		this.high24.color = (this.outputChannel.xoverHighSlope12dB ? Color.black : StaticVars.UI_BLUE);
		// The flag is static, so the first instance whose update runs resyncs its own sliders and
		// clears the flag for all instances.
		if (CrossoverOutDelayModifier.mustUpdateDelaySliders)
		{
			this.updateDelaySliders();
			CrossoverOutDelayModifier.mustUpdateDelaySliders = false;
		}
	}

	/// <summary>
	/// Turns typed text into a 0–1 delay fraction, clamps it to the current unit's maximum, and
	/// sets the slider to match. In distance units delay = 1 − typed/max and the slider gets
	/// typed/max. For example, 182.88 cm against the 731.51996 cap gives slider 0.25 and delay
	/// 0.75. In milliseconds delay = typed/max and the slider gets the same value. A negative entry
	/// means zero distance (delay 1) or zero time (delay 0). If delayUnit matches none of the
	/// branches, −1 is returned.
	/// </summary>
	private float calculateDelayFromText(ref InputField delayOutputsText, ref Slider delaySlider)
	{
		float delay = -1f;
		// A parse failure throws out of this method to the caller's catch, before the slider is
		// touched.
		float typedValue = float.Parse(delayOutputsText.text);
		if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches)
		{
			if (typedValue >= 0f && typedValue <= StaticVars.cMaxDelayInches)
			{
				delay = 1f - float.Parse(delayOutputsText.text) / StaticVars.cMaxDelayInches;
			}
			else if (typedValue < 0f)
			{
				delay = 1f;
			}
			else if (typedValue > StaticVars.cMaxDelayInches)
			{
				delay = 0f;
			}
			delaySlider.value = 1f - delay;
		}
		else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
		{
			if (typedValue >= 0f && typedValue <= 731.51996f)
			{
				delay = 1f - float.Parse(delayOutputsText.text) / 731.51996f;
			}
			else if (typedValue < 0f)
			{
				delay = 1f;
			}
			else if (typedValue > 731.51996f)
			{
				delay = 0f;
			}
			delaySlider.value = 1f - delay;
		}
		else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
		{
			if (typedValue >= 0f && typedValue <= StaticVars.cMaxDelay_mS)
			{
				delay = float.Parse(delayOutputsText.text) / StaticVars.cMaxDelay_mS;
			}
			else if (typedValue < 0f)
			{
				delay = 0f;
			}
			else if (typedValue > StaticVars.cMaxDelay_mS)
			{
				delay = 1f;
			}
			delaySlider.value = delay;
		}
		return delay;
	}

	/// <summary>
	/// Pushes the model's frequencies and delays into the sliders with updateInProgress set, so the
	/// delay update methods do nothing during the reset. If a guard was already set by a caller, it
	/// is left in place rather than cleared, so nested calls do not end the outer update early.
	/// </summary>
	protected override void GetDefaultValues()
	{
		bool updateAlreadyInProgress = false;
		if (BaseChannelModifier.updateInProgress)
		{
			updateAlreadyInProgress = true;
		}
		else
		{
			BaseChannelModifier.updateInProgress = true;
		}
		// Here the first band includes exactly 100 Hz (<=), unlike the < tests elsewhere. At 100
		// both bands give the same position, 0.3.
		if (this.outputChannel.xoverLowFreq <= 100f)
		{
			this.crossoverSlider.minSlider.value = Extensions.ExtensionMethods.ScaleInRange(this.outputChannel.xoverLowFreq, 20f, 100f, 0f, 0.3f);
		}
		else if (this.outputChannel.xoverLowFreq > 100f && this.outputChannel.xoverLowFreq < 1000f)
		{
			this.crossoverSlider.minSlider.value = Extensions.ExtensionMethods.ScaleInRange(this.outputChannel.xoverLowFreq, 100f, 1000f, 0.3f, 0.6f);
		}
		else
		{
			this.crossoverSlider.minSlider.value = Extensions.ExtensionMethods.ScaleInRange(this.outputChannel.xoverLowFreq, 1000f, 20000f, 0.6f, 1f);
		}
		if (this.outputChannel.xoverHighFreq <= 100f)
		{
			this.crossoverSlider.maxSlider.value = Extensions.ExtensionMethods.ScaleInRange(this.outputChannel.xoverHighFreq, 20f, 100f, 0f, 0.3f);
		}
		else if (this.outputChannel.xoverHighFreq > 100f && this.outputChannel.xoverHighFreq < 1000f)
		{
			this.crossoverSlider.maxSlider.value = Extensions.ExtensionMethods.ScaleInRange(this.outputChannel.xoverHighFreq, 100f, 1000f, 0.3f, 0.6f);
		}
		else
		{
			this.crossoverSlider.maxSlider.value = Extensions.ExtensionMethods.ScaleInRange(this.outputChannel.xoverHighFreq, 1000f, 20000f, 0.6f, 1f);
		}
		this.updateDelaySliders();
		if (!updateAlreadyInProgress)
		{
			BaseChannelModifier.updateInProgress = false;
		}
	}

	/// <summary>
	/// Arrow-key nudge of 0.005 of full range per call. In distance units the stored fraction moves
	/// opposite to the key, so Right always raises the slider value in every unit. The value is
	/// clamped to 0–1 and always resent, even when no arrow key is down. Memory is marked dirty
	/// with no updateInProgress check.
	/// </summary>
	public void sliderLeftDelayMove()
	{
		Debug.Log("sliderLeftDelayMove() called!");
		Persister.instance.memParamChanged = true;
		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
		{
			if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
			{
				this.outputChannel.leftDelay -= 0.005f;
			}
			else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
			{
				this.outputChannel.leftDelay += 0.005f;
			}
		}
		else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
		{
			if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
			{
				this.outputChannel.leftDelay += 0.005f;
			}
			else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
			{
				this.outputChannel.leftDelay -= 0.005f;
			}
		}
		if (this.outputChannel.leftDelay < 0f)
		{
			this.outputChannel.leftDelay = 0f;
		}
		else if (this.outputChannel.leftDelay > 1f)
		{
			this.outputChannel.leftDelay = 1f;
		}
		// The slider is set with the same mapping as updateDelaySliders, so the slider and the
		// model stay in step.
		if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
		{
			this.leftDelaySlider.value = 1f - this.outputChannel.leftDelay;
		}
		else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
		{
			this.leftDelaySlider.value = this.outputChannel.leftDelay;
		}
		CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(this.outputChannel.chNumber, this.outputChannel.leftDelay);
	}

	/// <summary>
	/// Same nudge, clamp and inverted-slider logic as the left delay, sent with the right-channel
	/// command.
	/// </summary>
	public void sliderRightDelayMove()
	{
		Debug.Log("sliderRightDelayMove() called!");
		Persister.instance.memParamChanged = true;
		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
		{
			if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
			{
				this.outputChannel.rightDelay -= 0.005f;
			}
			else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
			{
				this.outputChannel.rightDelay += 0.005f;
			}
		}
		else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
		{
			if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
			{
				this.outputChannel.rightDelay += 0.005f;
			}
			else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
			{
				this.outputChannel.rightDelay -= 0.005f;
			}
		}
		if (this.outputChannel.rightDelay < 0f)
		{
			this.outputChannel.rightDelay = 0f;
		}
		else if (this.outputChannel.rightDelay > 1f)
		{
			this.outputChannel.rightDelay = 1f;
		}
		if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
		{
			this.rightDelaySlider.value = 1f - this.outputChannel.rightDelay;
		}
		else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
		{
			this.rightDelaySlider.value = this.outputChannel.rightDelay;
		}
		CrossoverOutDelayModifier.sendOutputDelayRightToDSPs(this.outputChannel.chNumber, this.outputChannel.rightDelay);
	}

	/// <summary>
	/// Same nudge logic as the left delay. The mono delay uses the left/mono send.
	/// </summary>
	public void sliderMonoDelayMove()
	{
		Debug.Log("sliderMonoDelayMove() called!");
		Persister.instance.memParamChanged = true;
		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
		{
			if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
			{
				this.outputChannel.monoDelay -= 0.005f;
			}
			else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
			{
				this.outputChannel.monoDelay += 0.005f;
			}
		}
		else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
		{
			if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
			{
				this.outputChannel.monoDelay += 0.005f;
			}
			else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
			{
				this.outputChannel.monoDelay -= 0.005f;
			}
		}
		if (this.outputChannel.monoDelay < 0f)
		{
			this.outputChannel.monoDelay = 0f;
		}
		else if (this.outputChannel.monoDelay > 1f)
		{
			this.outputChannel.monoDelay = 1f;
		}
		if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
		{
			this.monoDelaySlider.value = 1f - this.outputChannel.monoDelay;
		}
		else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
		{
			this.monoDelaySlider.value = this.outputChannel.monoDelay;
		}
		CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(this.outputChannel.chNumber, this.outputChannel.monoDelay);
	}

	/// <summary>
	/// The step size depends on the current band: 5 Hz below 100, 25 below 1000, 250 below 10000,
	/// and 500 above that. The result is clamped to 20–20000 Hz. For example, Right from 95 gives
	/// 100 and then 125; Left from 100 gives 75, because 100 already sits in the 25 Hz band. Unlike
	/// typed entry, the low frequency is not compared with the high frequency here.
	/// </summary>
	public void sliderXOverLowMove()
	{
		Persister.instance.memParamChanged = true;
		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
		{
			if (this.outputChannel.xoverLowFreq < 100f)
			{
				this.outputChannel.xoverLowFreq += 5f;
			}
			else if (this.outputChannel.xoverLowFreq >= 100f && this.outputChannel.xoverLowFreq < 1000f)
			{
				this.outputChannel.xoverLowFreq += 25f;
			}
			else if (this.outputChannel.xoverLowFreq >= 1000f && this.outputChannel.xoverLowFreq < 10000f)
			{
				this.outputChannel.xoverLowFreq += 250f;
			}
			else if (this.outputChannel.xoverLowFreq >= 10000f)
			{
				this.outputChannel.xoverLowFreq += 500f;
			}
			if (this.outputChannel.xoverLowFreq > 20000f)
			{
				this.outputChannel.xoverLowFreq = 20000f;
			}
		}
		else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
		{
			if (this.outputChannel.xoverLowFreq < 100f)
			{
				this.outputChannel.xoverLowFreq -= 5f;
			}
			else if (this.outputChannel.xoverLowFreq >= 100f && this.outputChannel.xoverLowFreq < 1000f)
			{
				this.outputChannel.xoverLowFreq -= 25f;
			}
			else if (this.outputChannel.xoverLowFreq >= 1000f && this.outputChannel.xoverLowFreq < 10000f)
			{
				this.outputChannel.xoverLowFreq -= 250f;
			}
			else if (this.outputChannel.xoverLowFreq >= 10000f)
			{
				this.outputChannel.xoverLowFreq -= 500f;
			}
			if (this.outputChannel.xoverLowFreq < 20f)
			{
				this.outputChannel.xoverLowFreq = 20f;
			}
		}
		// The slider is moved with the same band mapping used when committing typed text, and then
		// the rounded frequency is sent.
		float xoverLowFreq = this.outputChannel.xoverLowFreq;
		if (xoverLowFreq < 100f)
		{
			this.crossoverSlider.minSlider.value = Extensions.ExtensionMethods.ScaleInRange(xoverLowFreq, 20f, 100f, 0f, 0.3f);
		}
		else if (xoverLowFreq >= 100f && xoverLowFreq < 1000f)
		{
			this.crossoverSlider.minSlider.value = Extensions.ExtensionMethods.ScaleInRange(xoverLowFreq, 100f, 1000f, 0.3f, 0.6f);
		}
		else
		{
			this.crossoverSlider.minSlider.value = Extensions.ExtensionMethods.ScaleInRange(xoverLowFreq, 1000f, 20000f, 0.6f, 1f);
		}
		this.sendXOverLowFreqToDSPs();
	}

	/// <summary>
	/// Same stepping and clamping as the low crossover, applied to the high frequency with no
	/// comparison against the low frequency.
	/// </summary>
	public void sliderXOverHighMove()
	{
		Persister.instance.memParamChanged = true;
		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))
		{
			if (this.outputChannel.xoverHighFreq < 100f)
			{
				this.outputChannel.xoverHighFreq += 5f;
			}
			else if (this.outputChannel.xoverHighFreq >= 100f && this.outputChannel.xoverHighFreq < 1000f)
			{
				this.outputChannel.xoverHighFreq += 25f;
			}
			else if (this.outputChannel.xoverHighFreq >= 1000f && this.outputChannel.xoverHighFreq < 10000f)
			{
				this.outputChannel.xoverHighFreq += 250f;
			}
			else if (this.outputChannel.xoverHighFreq >= 10000f)
			{
				this.outputChannel.xoverHighFreq += 500f;
			}
			if (this.outputChannel.xoverHighFreq > 20000f)
			{
				this.outputChannel.xoverHighFreq = 20000f;
			}
		}
		else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow))
		{
			if (this.outputChannel.xoverHighFreq < 100f)
			{
				this.outputChannel.xoverHighFreq -= 5f;
			}
			else if (this.outputChannel.xoverHighFreq >= 100f && this.outputChannel.xoverHighFreq < 1000f)
			{
				this.outputChannel.xoverHighFreq -= 25f;
			}
			else if (this.outputChannel.xoverHighFreq >= 1000f && this.outputChannel.xoverHighFreq < 10000f)
			{
				this.outputChannel.xoverHighFreq -= 250f;
			}
			else if (this.outputChannel.xoverHighFreq >= 10000f)
			{
				this.outputChannel.xoverHighFreq -= 500f;
			}
			if (this.outputChannel.xoverHighFreq < 20f)
			{
				this.outputChannel.xoverHighFreq = 20f;
			}
		}
		float xoverHighFreq = this.outputChannel.xoverHighFreq;
		if (xoverHighFreq < 100f)
		{
			this.crossoverSlider.maxSlider.value = Extensions.ExtensionMethods.ScaleInRange(xoverHighFreq, 20f, 100f, 0f, 0.3f);
		}
		else if (xoverHighFreq >= 100f && xoverHighFreq < 1000f)
		{
			this.crossoverSlider.maxSlider.value = Extensions.ExtensionMethods.ScaleInRange(xoverHighFreq, 100f, 1000f, 0.3f, 0.6f);
		}
		else
		{
			this.crossoverSlider.maxSlider.value = Extensions.ExtensionMethods.ScaleInRange(xoverHighFreq, 1000f, 20000f, 0.6f, 1f);
		}
		this.sendXOverHighFreqToDSPs();
	}

	/// <summary>
	/// The drag handlers only forward to the private update methods, which hold the
	/// updateInProgress guard.
	/// </summary>
	public void sliderDelayLeftDrag()
	{
		this.updateLeftDelaySlider();
	}

	public void sliderDelayRightDrag()
	{
		this.updateRightDelaySlider();
	}

	public void sliderDelayMonoDrag()
	{
		this.updateMonoDelaySlider();
	}

	/// <summary>
	/// Reverses updateDelaySliders: distance units store 1 − slider, milliseconds store the slider
	/// value. Nothing happens while an update from code is running, so slider values set by
	/// GetDefaultValues are not resent.
	/// </summary>
	private void updateLeftDelaySlider()
	{
		if (!BaseChannelModifier.updateInProgress)
		{
			Persister.instance.memParamChanged = true;
			if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
			{
				this.outputChannel.leftDelay = 1f - this.leftDelaySlider.value;
			}
			else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
			{
				this.outputChannel.leftDelay = this.leftDelaySlider.value;
			}
			CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(this.outputChannel.chNumber, this.outputChannel.leftDelay);
		}
	}

	/// <summary>
	/// Same as the left version, using the right slider and the right-channel send.
	/// </summary>
	private void updateRightDelaySlider()
	{
		if (!BaseChannelModifier.updateInProgress)
		{
			Persister.instance.memParamChanged = true;
			if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
			{
				this.outputChannel.rightDelay = 1f - this.rightDelaySlider.value;
			}
			else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
			{
				this.outputChannel.rightDelay = this.rightDelaySlider.value;
			}
			CrossoverOutDelayModifier.sendOutputDelayRightToDSPs(this.outputChannel.chNumber, this.outputChannel.rightDelay);
		}
	}

	/// <summary>
	/// Same as the left version. The mono delay goes out through the left/mono send.
	/// </summary>
	private void updateMonoDelaySlider()
	{
		if (!BaseChannelModifier.updateInProgress)
		{
			Persister.instance.memParamChanged = true;
			if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
			{
				this.outputChannel.monoDelay = 1f - this.monoDelaySlider.value;
			}
			else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
			{
				this.outputChannel.monoDelay = this.monoDelaySlider.value;
			}
			CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(this.outputChannel.chNumber, this.outputChannel.monoDelay);
		}
	}

	/// <summary>
	/// Writes the model into the sliders. Milliseconds copy the fraction directly; the distance
	/// units invert it.
	/// </summary>
	private void updateDelaySliders()
	{
		if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
		{
			this.monoDelaySlider.value = this.outputChannel.monoDelay;
			this.leftDelaySlider.value = this.outputChannel.leftDelay;
			this.rightDelaySlider.value = this.outputChannel.rightDelay;
			return;
		}
		if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches || CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
		{
			this.monoDelaySlider.value = 1f - this.outputChannel.monoDelay;
			this.leftDelaySlider.value = 1f - this.outputChannel.leftDelay;
			this.rightDelaySlider.value = 1f - this.outputChannel.rightDelay;
		}
	}

	/// <summary>
	/// Formats a slider position as a frequency with one decimal. Up to 0.3 inclusive uses the
	/// first band; positions above 0.6 are divided by 1000 and shown in KHz, so 12000 Hz reads
	/// "12.0KHz". ToString("0.0") uses the current culture's decimal separator, and float.Parse
	/// reads with that same culture.
	/// </summary>
	private string GetSliderHertz(float value)
	{
		float frequency = 0f;
		string unit = "";
		if ((double)value <= 0.3)
		{
			frequency = Extensions.ExtensionMethods.ScaleInRange(value, 0f, 0.3f, 20f, 100f);
			unit = "Hz";
		}
		else if ((double)value > 0.3 && (double)value <= 0.6)
		{
			frequency = Extensions.ExtensionMethods.ScaleInRange(value, 0.3f, 0.6f, 100f, 1000f);
			unit = "Hz";
		}
		else
		{
			frequency = Extensions.ExtensionMethods.ScaleInRange(value, 0.6f, 1f, 1000f, 20000f);
			frequency /= 1000f;
			unit = "KHz";
		}
		return frequency.ToString("0.0") + unit;
	}

	/// <summary>
	/// Always divides by the inch maximum, whatever delayUnit is set.
	/// </summary>
	private float NormalizeDistDelay(float distDelay)
	{
		return distDelay / StaticVars.cMaxDelayInches;
	}

	private float NormalizeTimeDelay(float timeDelay)
	{
		return timeDelay / StaticVars.cMaxDelay_mS;
	}

	/// <summary>
	/// Converts a fraction to milliseconds by scaling by the maximum. Negative values show as 0.0.
	/// For example, 0.25 shows a quarter of cMaxDelay_mS with an "mS" suffix.
	/// </summary>
	private string GetTimeDelay(float value)
	{
		float milliseconds = value * StaticVars.cMaxDelay_mS;
		if (milliseconds < 0f)
		{
			milliseconds = 0f;
		}
		return milliseconds.ToString("0.0") + "mS";
	}

	/// <summary>
	/// Distance is (1 − value) × the unit's cap, so a stored fraction of 0 shows the full distance.
	/// If delayUnit is milliseconds, neither branch runs and the result is "0.0" with no unit.
	/// </summary>
	private string GetDistanceDelay(float value)
	{
		float distance = 0f;
		string unit = "";
		if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches)
		{
			distance = (1f - value) * StaticVars.cMaxDelayInches;
			unit = "in";
		}
		else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
		{
			distance = (1f - value) * 731.51996f;
			unit = "cm";
		}
		if (distance < 0f)
		{
			distance = 0f;
		}
		return distance.ToString("0.0") + unit;
	}

	/// <summary>
	/// The fraction is scaled to a 16-bit count and truncated. For example, 0.5 gives 32767 and 1
	/// gives 65535. The message is 5 bytes: command, a flag byte of 1, channel, then the two delay
	/// bytes.
	/// </summary>
	public static void sendOutputDelayLeftMonoToDSPs(byte chNumber, float delay)
	{
		byte[] delayBytes = new byte[2];
		// BlockCopy keeps the machine's byte order. On little-endian hosts delayBytes[0] is the low
		// byte.
		Buffer.BlockCopy(new ushort[]
		{
			(ushort)(65535.0 * delay)
		}, 0, delayBytes, 0, 2);
		byte[] message = new byte[]
		{
			StaticVars.CMD_APP_DELAY_LEFT,
			Convert.ToByte(true),
			chNumber,
			delayBytes[0],
			delayBytes[1]
		};
		CommManager.sendDataToHardware(message);
	}

	/// <summary>
	/// Same 5-byte layout and host byte order as the left/mono send, with the right-delay command.
	/// </summary>
	public static void sendOutputDelayRightToDSPs(byte chNumber, float delay)
	{
		byte[] delayBytes = new byte[2];
		Buffer.BlockCopy(new ushort[]
		{
			(ushort)(65535.0 * delay)
		}, 0, delayBytes, 0, 2);
		byte[] message = new byte[]
		{
			StaticVars.CMD_APP_DELAY_RIGHT,
			Convert.ToByte(true),
			chNumber,
			delayBytes[0],
			delayBytes[1]
		};
		CommManager.sendDataToHardware(message);
	}

	/// <summary>
	/// Slopes are sent as their dB value, 12 or 24, one byte each. The 4-byte message has no flag
	/// byte, unlike the delay messages.
	/// </summary>
	public static void sendXOverSlopeToDSPs(byte chNumber, bool xoverLowSlope12dB, bool xoverHighSlope12dB)
	{
		byte lowSlope = 24;
		if (xoverLowSlope12dB)
		{
			lowSlope = 12;
		}
		byte highSlope = 24;
		if (xoverHighSlope12dB)
		{
			highSlope = 12;
		}
		byte[] message = new byte[]
		{
			StaticVars.CMD_APP_XOVER_SLOPE,
			chNumber,
			lowSlope,
			highSlope
		};
		CommManager.sendDataToHardware(message);
	}

	/// <summary>
	/// Convert.ToInt32 rounds to the nearest integer and takes the even neighbour on a tie, so 62.5
	/// becomes 62.
	/// </summary>
	public void sendXOverLowFreqToDSPs()
	{
		int lowFreq = Convert.ToInt32(this.outputChannel.xoverLowFreq);
		CrossoverOutDelayModifier.sendXOverLowFreqToDSPs(this.outputChannel.chNumber, lowFreq);
	}

	/// <summary>
	/// The frequency is sent high byte first. For example, 20000 = 0x4E20 goes out as 0x4E, 0x20.
	/// Anything up to 20000 fits in the two bytes.
	/// </summary>
	public static void sendXOverLowFreqToDSPs(byte chNumber, int lowFreq)
	{
		byte lowByte = (byte)(lowFreq & 255);
		byte highByte = (byte)(lowFreq >> 8 & 255);
		byte[] message = new byte[]
		{
			StaticVars.CMD_APP_XOVER_FREQ_LOW,
			chNumber,
			highByte,
			lowByte
		};
		CommManager.sendDataToHardware(message);
	}

	public void sendXOverHighFreqToDSPs()
	{
		int highFreq = Convert.ToInt32(this.outputChannel.xoverHighFreq);
		CrossoverOutDelayModifier.sendXOverHighFreqToDSPs(this.outputChannel.chNumber, highFreq);
	}

	/// <summary>
	/// Same high-byte-first layout as the low frequency, with the high-crossover command.
	/// </summary>
	public static void sendXOverHighFreqToDSPs(byte chNumber, int highFreq)
	{
		byte lowByte = (byte)(highFreq & 255);
		byte highByte = (byte)(highFreq >> 8 & 255);
		byte[] message = new byte[]
		{
			StaticVars.CMD_APP_XOVER_FREQ_HIGH,
			chNumber,
			highByte,
			lowByte
		};
		CommManager.sendDataToHardware(message);
	}

	public GameObject mono;

	public GameObject stereo;

	/// <summary>
	/// Its min handle drives the low crossover frequency and its max handle the high one.
	/// </summary>
	public DualSliderController crossoverSlider;

	public Button lowSlopeBtn;

	public Button highSlopeBtn;

	/// <summary>
	/// These four images are recoloured on every update to show which slope each filter uses.
	/// </summary>
	public Image low12;

	public Image low24;

	public Image high12;

	public Image high24;

	/// <summary>
	/// These sliders equal the stored delay fraction in milliseconds and 1 − fraction in the
	/// distance units.
	/// </summary>
	public Slider monoDelaySlider;

	public Slider leftDelaySlider;

	public Slider rightDelaySlider;

	/// <summary>
	/// Typed values here are committed only when the field loses focus.
	/// </summary>
	public InputField monoDelayOutputsText;

	public InputField leftDelayOutputsText;

	public InputField rightDelayOutputsText;

	public InputField lowFreqText;

	public InputField highFreqText;

	/// <summary>
	/// These flags hold each field's focus state from the previous UpdateChannelAndUI call, for
	/// finding focus-loss edges.
	/// </summary>
	private bool lowFreqTextWasFocused;

	private bool highFreqTextWasFocused;

	private bool monoTimeTextWasFocused;

	private bool leftTimeTextWasFocused;

	private bool rightTimeTextWasFocused;

	/// <summary>
	/// This is shared by every instance. Changing it reverses which way the delay sliders map to
	/// the stored fraction and how the text is formatted.
	/// </summary>
	public static CrossoverOutDelayModifier.DelayUnit delayUnit;

	/// <summary>
	/// Any instance clears this after resyncing its own delay sliders.
	/// </summary>
	public static bool mustUpdateDelaySliders;

	public MessageBox nonNumericValueMessage;

	public enum DelayUnit
	{
		milliseconds,
		inches,
		centimeters
	}
}

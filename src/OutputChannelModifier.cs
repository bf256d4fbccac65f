/*
 * Binds a panel to one output channel: Initialize stores it, then runs the overridable
 * InitUIElements and then GetDefaultValues.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutputChannelModifier : BaseChannelModifier 
{
	protected OutputChannel outputChannel; 
	public void Initialize (OutputChannel channel)
	{
		this.outputChannel = channel; 
		
		InitUIElements(); 
		
		GetDefaultValues();
	}
	protected virtual void InitUIElements()
	{
		Debug.LogError ("Function must be overwritten"); 
	}
}

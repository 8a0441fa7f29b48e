/*
 * Turns on Android immersive mode through a Java bridge class, at Start when OnStart is set, and
 * again whenever Aragog.Instance raises OnFocus.
 */
using UnityEngine;
using Rebar.Util;
using System;

public class ImmersiveMode : MonoBehaviour
{
	public bool OnStart = false;

	private static Action ActiveImmersiveModeEnabler;
	
	private void Start()
	{
		if (OnStart)
		{
			Initialize();
		}
	}
	
	private void DoInitialization()
	{
		if (!OnStart)
		{
			Initialize();
		}
	}
	
	private void Initialize()
	{
		EnableImmersiveMode();
		// The static field acts as a guard, so only the first instance to initialize subscribes to
		// OnFocus.
		if (ActiveImmersiveModeEnabler == null)
		{
			ActiveImmersiveModeEnabler = EnableImmersiveMode;
			Aragog.Instance.OnFocus += EnableImmersiveMode;
		}
	}
	
	private void EnableImmersiveMode()
	{
		using (AndroidJavaClass classExtension = new AndroidJavaClass("com.valdarel.unityjavabridge.ImmersiveMode"))
		{
			classExtension.CallStatic("enableImmersiveMode");
		}
	}
}

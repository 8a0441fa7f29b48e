/*
 * Holds fixed build metadata as constants and static read-only fields, including the bundle scale
 * factors and an empty list of extra bundles, for other code to read.
 */
using System;
using UnityEngine;

public class BuildInfo
{
	public const int BuildNumber = 839;
	public const string BuildName = "google";
	public const string VersionNumber = "1.6.3";
	public const string BundleIdentifier = "com.valdarel.telratra";
	public const bool Beta = false;
	public const string BuildComputer = "Build Server Mac mini";
	public static readonly DateTime BuildDate = new DateTime(636142940906138400L);
	public static readonly bool CorruptData = false;
	/// <summary>
	/// These three scales match the keys of the resizable entries in SceneClassificationInfo's CRC
	/// tables.
	/// </summary>
	public static readonly float[] BundleScales = new float[]
	{
		1f, 
		0.5f, 
		0.25f
	};
	public static readonly string[] ExtraBundles = new string[0];
}

/*
 * Serializable pair of integer counters, Acquired and Used, both zero in a default instance.
 */
using System;

[Serializable]
public struct VirtualGoodBalance
{
	public int Acquired;
	public int Used;
}

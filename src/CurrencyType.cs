/*
 * Lists three currency kinds; Basic is zero, so an unset CurrencyType reads as Basic.
 */
using Rebar;
using UnityEngine;
using UnityEngine.UI;
using Prime31;

public enum CurrencyType
{
	Basic,
	Premium,
	Money
}

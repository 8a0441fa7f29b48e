/*
 * Stages of play from NewGame through Ragdolling; NewGame is zero, so an unset field reads as
 * NewGame.
 */
using UnityEngine;

public enum GamePhase
{
	NewGame,
	Aiming,
	Shooting,
	PeriodOver,
	Ragdolling
}

/// <summary>
/// Declares two enums: award kinds, where None is zero, and award sources, which start at 1, so
/// zero names no source.
/// </summary>
public enum GameServicesAwardType
{
	None,
	Stick,
	Puck,
	Stamina,
	BasicCurrency,
	PremiumCurrency
}

public enum GameServicesAwardSource
{
	Achievement = 1,
	Quest
}

/*
 * Holds the options for entering a tournament: flags for watching a video, paying basic or premium
 * currency, or inviting a friend, plus the two currency fees. Every value is set once in the
 * constructor and is read-only afterwards.
 */
using Rebar;
using Rebar.Sauron;
using Rebar.Util;
using Rebar.Sauron.TeamPlay;

public class TournamentEntryFee
{
	public readonly bool CanEnterByWatchingVideo;
	public readonly bool CanEnterUsingBasicCurrency;
	public readonly SecureValue BasicCurrencyFee;
	public readonly bool CanEnterUsingPremiumCurrency;
	public readonly SecureValue PremiumCurrencyFee;
	public readonly bool CanEnterByInvitingFriend;

	public TournamentEntryFee( bool canEnterByWatchingVideo, bool canEnterUsingBasicCurrency, int basicCurrencyFee, bool canEnterUsingPremiumCurrency, int premiumCurrencyFee, bool canEnterByInvitingFriend )
	{
		CanEnterByWatchingVideo = canEnterByWatchingVideo;
		CanEnterUsingBasicCurrency = canEnterUsingBasicCurrency;
		// The int fee becomes a SecureValue through that type's implicit conversion from int;
		// PremiumCurrencyFee is converted the same way.
		BasicCurrencyFee = basicCurrencyFee;
		CanEnterUsingPremiumCurrency = canEnterUsingPremiumCurrency;
		PremiumCurrencyFee = premiumCurrencyFee;
		CanEnterByInvitingFriend = canEnterByInvitingFriend;
	}
}

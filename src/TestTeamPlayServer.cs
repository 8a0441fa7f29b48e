using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Rebar;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Rebar.Sauron.Util;
using Rebar.Util;
using ICSharpCode.SharpZipLib.GZip;

public class TestTeamPlayServer : TestServer
{
	private const byte DefaultScoreType = (byte) ScoreType.Time;

	public override TestResponse PrepareResponse(string url, byte[] postData, Dictionary<string, string> headers)
	{
		if (url.EndsWith("/checkRegistered") || url.EndsWith("/login"))
		{
			bool login = url.EndsWith("/login");
			return PrepareResponse( postData, ( input, output ) => CheckRegistered( input, output, login ) );
		}
		if (url.EndsWith("/register"))
		{
			return PrepareResponse( postData, Register );
		}
		if (url.EndsWith("/joinTournament"))
		{
			return PrepareResponse( postData, JoinTournament );
		}
		if (url.EndsWith("/getTournaments"))
		{
			return PrepareResponse( postData, GetTournaments );
		}

		return new TestResponse( null, "Error", new Dictionary<string, string>() );
	}

	/// <summary>
	/// Skips a 24-byte prefix and gunzips the rest; anything shorter than 24 bytes throws. The
	/// reply is a gzip stream of framed objects ending with an End frame.
	/// </summary>
	private TestResponse PrepareResponse( byte[] data, Action<ExtendedDataInputStream, ExtendedDataOutputStream> apiCall )
	{
		if ( data.Length < 24 ) throw new Exception( "request too short" );

		using ( ExtendedDataInputStream input = new ExtendedDataInputStream( new GZipInputStream( new MemoryStream( data, 24, data.Length - 24, false ) ) ) )
		using ( MemoryStream result = new MemoryStream() )
		using ( GZipOutputStream compress = new GZipOutputStream( result ) )
		using ( ExtendedDataOutputStream output = new ExtendedDataOutputStream( compress ) )
		{
			apiCall( input, output );

			WriteObject( output, End );
			output.Flush();
			// Finish writes the gzip trailer into result; without it ToArray returns a truncated
			// stream the client cannot decompress.
			compress.Finish();

			return new TestResponse( result.ToArray(), string.Empty, new Dictionary<string, string>() );
		}
	}

	/// <summary>
	/// Frames one object as status byte, int length, then payload. The payload is buffered first
	/// because its length must precede it, e.g. a 12-byte Timestamps body goes out as 2, 12, then
	/// the 12 bytes.
	/// </summary>
	private void WriteObject( ExtendedDataOutputStream actualStream, Func<ExtendedDataOutputStream, byte> writer )
	{
		using ( MemoryStream memoryStream = new MemoryStream() )
		using ( ExtendedDataOutputStream output = new ExtendedDataOutputStream( memoryStream ) )
		{
			byte status = writer( output );
			output.Flush();

			byte[] data = memoryStream.ToArray();

			actualStream.WriteByte( status );
			actualStream.WriteInt( data.Length );
			actualStream.Write( data );
		}
	}

	/// <summary>Registered players by player key; IDs are handed out from 1 on.</summary>
	Dictionary<string, Player> players = new Dictionary<string, Player>();

	/// <summary>
	/// Reads the common request header (test database flag, app ID, required action) and returns
	/// the player key: checkRegistered sends it first, login after the player ID.
	/// </summary>
	private string ReadPlayerKey( ExtendedDataInputStream input, bool afterPlayerID )
	{
		input.ReadByte();
		input.ReadUTF();
		input.ReadUTF();
		if ( afterPlayerID ) input.ReadUnsignedLong();
		return input.ReadUTF();
	}

	private void CheckRegistered( ExtendedDataInputStream input, ExtendedDataOutputStream output, bool login )
	{
		Player registeredPlayer;
		players.TryGetValue( ReadPlayerKey( input, login ), out registeredPlayer );
		// Frame order is fixed: headers (status 2), the player (status 3) when one is set, else the
		// "Player not found" error (status 1), then the schedule (status 4).
		WriteObject( output, Timestamps );

		if ( registeredPlayer != null )
		{
			WriteObject( output, registeredPlayer.Write );
		}
		else
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, "Player not found" ); } );
		}

		// Passes timestamp 0, so registered tournaments past their Up state are never sent by this
		// path.
		WriteObject( output, delegate( ExtendedDataOutputStream s ) { return RecentAndUpcomingTournaments( s, 0 ); } );
	}

	/// <summary>
	/// Creates the player under its key and answers its new ID; a key already known is refused.
	/// </summary>
	private void Register( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		string playerKey = ReadPlayerKey( input, false );
		WriteObject( output, Timestamps );
		if ( players.ContainsKey( playerKey ) )
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, "Player already exists" ); } );
			return;
		}
		Player player = new Player( (ulong) players.Count + 1, playerName: input.ReadUTF() );
		players[playerKey] = player;
		WriteObject( output, player.Write );
	}

	/// <summary>
	/// Puts the player on the clan in a tournament that is still running and answers the schedule.
	/// </summary>
	private void JoinTournament( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		ReadPlayerKey( input, true );
		long tournamentID = input.ReadLong();
		ulong clanID = input.ReadUnsignedLong();
		Tournament tournament = Schedule.Tournaments.Find( t => t.TournamentID == tournamentID );
		WriteObject( output, Timestamps );
		if ( tournament == null || tournament.State >= (int) TournamentState.Up )
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, tournament == null ? "Tournament not found" : "Tournament closed" ); } );
			return;
		}
		if ( tournament.PlayerRegistered )
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, "Player already in tournament" ); } );
			return;
		}
		tournament.PlayerRegistered = true;
		tournament.PlayerClanID = clanID;
		WriteObject( output, delegate( ExtendedDataOutputStream s ) { return RecentAndUpcomingTournaments( s, 0 ); } );
	}

	/// <summary>Answers the schedule as it stands.</summary>
	private void GetTournaments( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		WriteObject( output, Timestamps );
		WriteObject( output, delegate( ExtendedDataOutputStream s ) { return RecentAndUpcomingTournaments( s, 0 ); } );
	}

	/// <summary>
	/// Status 0 with an empty payload ends the reply.
	/// </summary>
	private byte End( ExtendedDataOutputStream output )
	{
		return 0;
	}

	private byte Error( ExtendedDataOutputStream output, string error )
	{
		output.WriteUTF( error );
		return 1;
	}

	private byte Timestamps( ExtendedDataOutputStream output )
	{
		// Required action done, no upgrade warning or message, then the server time in milliseconds since 1970.
		long timestamp = ( long ) ( TimeUtil.ToSecondsSince1970( TimeUtil.BestGuessCurrentDateTime ) * 1000 );
		output.WriteByte( 1 );
		output.WriteByte( 0 );
		output.WriteUTF( string.Empty );
		output.WriteLong( timestamp );
		return 2;
	}

	public class TournamentSchedule
	{
		public ulong TournamentScheduleID;
		public int TournamentType = 1;
		public string TournamentScheduleData;
		public List<Tournament> Tournaments;

		public TournamentSchedule( ulong tournamentScheduleID, params Tournament[] tournaments )
		{
			this.TournamentScheduleID = tournamentScheduleID;
			Tournaments = new List<Tournament>( tournaments );
		}

		/// <summary>
		/// The schedule header, then the tournaments that are sent. A zero ulong closes the
		/// tournament list.
		/// </summary>
		public void Write( ExtendedDataOutputStream s, long timestamp )
		{
			s.WriteUnsignedLong( TournamentScheduleID );
			s.WriteInt( TournamentType );
			s.WriteUTF( TournamentScheduleData ?? string.Empty );
			foreach ( Tournament tournament in Tournaments )
			{
				// Sent when its state is below Up, or when the player registered and the
				// tournament ends after the given millisecond timestamp. A non-positive timestamp
				// disables the second case.
				if ( tournament.State < (int) TournamentState.Up ||
					( timestamp > 0 && timestamp < TimeUtil.ToSecondsSince1970( tournament.EndDate ) * 1000.0 && tournament.PlayerRegistered ) )
				{
					tournament.Write( s );

					// Send only one active tournament
					if ( tournament.State <= (int) TournamentState.Started ) break;
				}
			}

			s.WriteUnsignedLong( 0 );
		}
	}

	public class Tournament
	{
		public long TournamentID;
		public DateTime StartDate, EndDate;
		public byte State;
		public byte ScoreType;
		public long ScoreSeed;
		public string TournamentData;
		
		public bool PlayerRegistered;
		public ulong PlayerClanID;
		public long PlayerCount;
		public long PlayerScore;
		public long ClanScore;

		public int ClanRank, ClanRankChange;
		public int PlayerScoreClanRank, PlayerScoreClanRankChange;
		public int PlayerScoreRank, PlayerScoreRankChange;

		public Tournament( long tournamentID, DateTime startDate, DateTime endDate,
			int state = -1, byte scoreType = DefaultScoreType, long scoreSeed = 0, string tournamentData = null,
			bool playerRegistered = false, ulong playerClanID = 1, long playerCount = 1, long playerScore = 0, long clanScore = 0,
			int clanRank = 1, int clanRankChange = 0, int playerScoreClanRank = 1, int playerScoreClanRankChange = 0,
			int playerScoreRank = 1, int playerScoreRankChange = 0 )
		{
			TournamentID = tournamentID;
			StartDate = startDate;
			EndDate = endDate;

			// A negative state means derive it from local time against the dates: past end gives
			// Finished, past start gives Started, otherwise Initial. This is computed once when
			// the object is built.
			if ( state < 0 )
			{
				if ( endDate < DateTime.Now )
				{
					State = (byte) TournamentState.Finished;
				}
				else if ( startDate < DateTime.Now )
				{
					State = (byte) TournamentState.Started;
				}
				else
				{
					State = (byte) TournamentState.Initial;
				}
			}
			else
			{
				State = (byte) state;
			}

			ScoreType = scoreType;
			ScoreSeed = scoreSeed;
			TournamentData = tournamentData;

			PlayerRegistered = playerRegistered;
			PlayerClanID = playerClanID;
			PlayerCount = playerCount;
			PlayerScore = playerScore;
			ClanScore = clanScore;

			ClanRank = clanRank;
			ClanRankChange = clanRankChange;
			PlayerScoreClanRank = playerScoreClanRank;
			PlayerScoreClanRankChange = playerScoreClanRankChange;
			PlayerScoreRank = playerScoreRank;
			PlayerScoreRankChange = playerScoreRankChange;
		}

		public void Write( ExtendedDataOutputStream s )
		{
			s.WriteLong( TournamentID );
			s.WriteLong( ( long ) ( TimeUtil.ToSecondsSince1970( StartDate ) * 1000 ) );
			s.WriteLong( ( long ) ( TimeUtil.ToSecondsSince1970( EndDate ) * 1000 ) );
			s.WriteInt( int.MaxValue ); // no player limit
			s.WriteByte( State );
			s.WriteByte( ScoreType );
			s.WriteLong( ScoreSeed );
			s.WriteUTF( TournamentData ?? string.Empty );
			s.WriteInt( PlayerRegistered ? 1 : 0 ); // the only player of this server

			// The registered flag decides whether the clan, score and rank fields follow, so
			// readers must branch the same way.
			s.WriteByte( (byte) ( PlayerRegistered ? 1 : 0 ) );

			if ( PlayerRegistered )
			{
				s.WriteUnsignedLong( PlayerClanID );
				s.WriteLong( PlayerCount );
				s.WriteLong( PlayerScore );
				s.WriteLong( ClanScore );
				s.WriteInt( ClanRank );
				s.WriteInt( ClanRankChange );
				s.WriteInt( PlayerScoreClanRank );
				s.WriteInt( PlayerScoreClanRankChange );
				s.WriteInt( PlayerScoreRank );
				s.WriteInt( PlayerScoreRankChange );
				s.WriteByte( 0 ); // no score data
				s.WriteByte( 0 ); // no trophies
			}
		}
	}

	class Player
	{
		public ulong PlayerID;
		public ulong ClanID;
		public long LeagueID;
		public string PlayerName;
		public bool DisplaySocialImage;
		public SocialNetwork SocialNetwork;
		public string SocialNetworkID;
		public string ProfileData;

		public int ClanTrophiesWon;
		public int MVPTrophiesWon;
		public int ClanMVPTrophiesWon;
		public int TournamentsParticipatedIn;

		public Player( ulong playerID, ulong clanID = 0, long leagueID = 0, string playerName = null,
			bool displaySocialImage = false, SocialNetwork socialNetwork = SocialNetwork.Facebook, string socialNetworkID = "123456789",
			string profileData = null, int clanTrophiesWon = 0, int mvpTrophiesWon = 0, int clanMVPTrophiesWon = 0,  int tournamentsParticipatedIn = 0 )
		{
			this.PlayerID = playerID;
			this.ClanID = clanID;
			this.LeagueID = leagueID;
			this.PlayerName = playerName;
			this.DisplaySocialImage = displaySocialImage;
			this.SocialNetwork = socialNetwork;
			this.SocialNetworkID = socialNetworkID;
			this.ProfileData = profileData;
			this.ClanTrophiesWon = clanTrophiesWon;
			this.MVPTrophiesWon = mvpTrophiesWon;
			this.ClanMVPTrophiesWon = clanMVPTrophiesWon;
			this.TournamentsParticipatedIn = tournamentsParticipatedIn;
		}

		public byte Write( ExtendedDataOutputStream output )
		{
			output.WriteUnsignedLong( PlayerID );
			output.WriteUnsignedLong( ClanID );
			output.WriteLong( LeagueID );
			output.WriteUTF( PlayerName ?? string.Empty );
			output.WriteByte( (byte) ( DisplaySocialImage ? 1 : 0 ) );
			output.WriteByte( (byte) SocialNetwork );
			output.WriteUTF( SocialNetworkID );
			output.WriteByte( 1 ); // main network
			output.WriteByte( 0 ); // end of networks
			output.WriteLong( 0 ); // cheater type: none
			output.WriteUTF( ProfileData ?? string.Empty );
			output.WriteLong( ( long ) ( TimeUtil.ToSecondsSince1970( TimeUtil.BestGuessCurrentDateTime ) * 1000 ) ); // online now
			output.WriteInt( ClanTrophiesWon );
			output.WriteInt( MVPTrophiesWon );
			output.WriteInt( ClanMVPTrophiesWon );
			output.WriteInt( TournamentsParticipatedIn );

			return 3;
		}
	}

	/// <summary>
	/// Six back-to-back one-week tournaments; each end date equals the next start date.
	/// </summary>
	public readonly TournamentSchedule Schedule = new TournamentSchedule(
		1, // Tournament Schedule ID
		new Tournament( 1, new DateTime( 2015, 3, 15, 0, 0, 0, DateTimeKind.Utc ), new DateTime( 2015, 3, 22, 0, 0, 0, DateTimeKind.Utc ) ),
		new Tournament( 2, new DateTime( 2015, 3, 22, 0, 0, 0, DateTimeKind.Utc ), new DateTime( 2015, 3, 29, 0, 0, 0, DateTimeKind.Utc ) ),
		new Tournament( 3, new DateTime( 2015, 3, 29, 0, 0, 0, DateTimeKind.Utc ), new DateTime( 2015, 4, 5, 0, 0, 0, DateTimeKind.Utc ) ),
		new Tournament( 4, new DateTime( 2015, 4, 5, 0, 0, 0, DateTimeKind.Utc ), new DateTime( 2015, 4, 12, 0, 0, 0, DateTimeKind.Utc ) ),
		new Tournament( 5, new DateTime( 2015, 4, 12, 0, 0, 0, DateTimeKind.Utc ), new DateTime( 2015, 4, 19, 0, 0, 0, DateTimeKind.Utc ) ),
		new Tournament( 6, new DateTime( 2015, 4, 19, 0, 0, 0, DateTimeKind.Utc ), new DateTime( 2015, 4, 26, 0, 0, 0, DateTimeKind.Utc ) )
	);

	private byte RecentAndUpcomingTournaments( ExtendedDataOutputStream s, long timestamp )
	{
		Schedule.Write( s, timestamp );
		// A second zero ulong follows the one TournamentSchedule.Write already ends with.
		s.WriteUnsignedLong( 0 );

		return 4;
	}
}

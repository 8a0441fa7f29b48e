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
		// Every answer reflects the schedule as it stands now (TimeUtil's best guess, the game's own clock).
		Schedule.Extend( TimeUtil.BestGuessCurrentDateTime );
		if (url.EndsWith("/checkRegistered") || url.EndsWith("/login"))
		{
			bool login = url.EndsWith("/login");
			return PrepareResponse( postData, ( input, output ) => CheckRegistered( input, output, login ) );
		}
		if (url.EndsWith("/refresh"))
		{
			return PrepareResponse( postData, Refresh );
		}
		if (url.EndsWith("/register"))
		{
			return PrepareResponse( postData, Register );
		}
		if (url.EndsWith("/updateProfile"))
		{
			return PrepareResponse( postData, UpdateProfile );
		}
		if (url.EndsWith("/joinTournament"))
		{
			return PrepareResponse( postData, JoinTournament );
		}
		if (url.EndsWith("/getTournaments"))
		{
			return PrepareResponse( postData, GetTournaments );
		}
		if (url.EndsWith("/submitScore"))
		{
			return PrepareResponse( postData, SubmitScore );
		}
		if (url.EndsWith("/getRankings"))
		{
			return PrepareResponse( postData, GetRankings );
		}
		if (url.EndsWith("/getPlayerProfile"))
		{
			return PrepareResponse( postData, GetPlayerProfile );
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

	private Player FindPlayer( ulong playerID )
	{
		foreach ( Player player in players.Values )
		{
			if ( player.PlayerID == playerID ) return player;
		}
		return null;
	}

	/// <summary>
	/// Reads the common request header (test database flag, app ID, required action) and returns
	/// the player key: checkRegistered sends it first, login after the player ID.
	/// </summary>
	private string ReadPlayerKey( ExtendedDataInputStream input, bool afterPlayerID )
	{
		ReadHeader( input );
		if ( afterPlayerID ) input.ReadUnsignedLong();
		return input.ReadUTF();
	}

	private void ReadHeader( ExtendedDataInputStream input )
	{
		input.ReadByte();
		input.ReadUTF();
		input.ReadUTF();
	}

	/// <summary>The player a request names by ID and key; null (after an error frame) when the key is not that player's.</summary>
	private Player ReadPlayer( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		ReadHeader( input );
		ulong playerID = input.ReadUnsignedLong();
		Player player;
		players.TryGetValue( input.ReadUTF(), out player );
		WriteObject( output, Timestamps );
		if ( player == null || player.PlayerID != playerID )
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, player == null ? "Player not found" : "Invalid playerKey" ); } );
			return null;
		}
		return player;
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
			WriteObject( output, s => registeredPlayer.Write( s, 0, Schedule ) );
		}
		else
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, "Player not found" ); } );
		}

		// Passes timestamp 0, so registered tournaments past their Up state are never sent by this
		// path.
		WriteObject( output, delegate( ExtendedDataOutputStream s ) { return RecentAndUpcomingTournaments( s, registeredPlayer ); } );
	}

	/// <summary>Answers the schedule as it stands for the player.</summary>
	private void Refresh( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		ReadHeader( input );
		Player player = FindPlayer( input.ReadUnsignedLong() );
		WriteObject( output, Timestamps );
		WriteObject( output, delegate( ExtendedDataOutputStream s ) { return RecentAndUpcomingTournaments( s, player ); } );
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
		input.ReadLong(); // league
		player.ReadProfile( input );
		players[playerKey] = player;
		WriteObject( output, s => player.Write( s, 0, Schedule ) );
	}

	/// <summary>Takes the player's new name, networks, friends and profile data and answers the profile.</summary>
	private void UpdateProfile( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		Player player = ReadPlayer( input, output );
		if ( player == null ) return;
		player.PlayerName = input.ReadUTF();
		player.ReadProfile( input );
		WriteObject( output, s => player.Write( s, 0, Schedule ) );
	}

	/// <summary>
	/// Puts the player on the clan in a tournament that is still running and answers the schedule.
	/// </summary>
	private void JoinTournament( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		Player player = ReadPlayer( input, output );
		if ( player == null ) return;
		long tournamentID = input.ReadLong();
		ulong clanID = input.ReadUnsignedLong();
		Tournament tournament = Schedule.Tournaments.Find( t => t.TournamentID == tournamentID );
		if ( tournament == null || tournament.State >= (int) TournamentState.Up )
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, tournament == null ? "Tournament not found" : "Tournament closed" ); } );
			return;
		}
		if ( tournament.Entries.Exists( e => e.PlayerID == player.PlayerID ) )
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, "Player already in tournament" ); } );
			return;
		}
		tournament.Entries.Add( new Entry { PlayerID = player.PlayerID, ClanID = clanID } );
		WriteObject( output, delegate( ExtendedDataOutputStream s ) { return RecentAndUpcomingTournaments( s, player ); } );
	}

	/// <summary>
	/// Answers one tournament (any state) when the request names it, else the schedule asked for
	/// as it stands; a schedule this server does not hold has no tournaments.
	/// </summary>
	private void GetTournaments( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		ReadHeader( input );
		Player player = FindPlayer( input.ReadUnsignedLong() );
		ulong scheduleID = (ulong) input.ReadLong();
		long tournamentID = input.ReadLong();
		WriteObject( output, Timestamps );
		if ( tournamentID > 0 )
		{
			Tournament tournament = Schedule.Tournaments.Find( t => t.TournamentID == tournamentID );
			if ( tournament == null )
			{
				WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, "Tournament not found" ); } );
				return;
			}
			WriteObject( output, s => Tournaments( s, Schedule, player, tournament ) );
		}
		else if ( scheduleID != Schedule.TournamentScheduleID )
		{
			WriteObject( output, s => Tournaments( s, new TournamentSchedule( scheduleID ), player ) );
		}
		else
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return RecentAndUpcomingTournaments( s, player ); } );
		}
	}

	/// <summary>
	/// Adds the points to the player's score in a running tournament he has joined and answers the
	/// tournament (in the single-schedule form the client reads here: the tournament alone).
	/// </summary>
	private void SubmitScore( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		Player player = ReadPlayer( input, output );
		if ( player == null ) return;
		long tournamentID = input.ReadLong();
		input.ReadUnsignedLong(); // score type
		long score = input.ReadLong();
		input.ReadInt(); // score key
		if ( input.ReadByte() != 0 ) input.ReadUTF(); // score data
		if ( input.ReadByte() != 0 ) player.ProfileData = input.ReadUTF();
		Tournament tournament = Schedule.Tournaments.Find( t => t.TournamentID == tournamentID );
		Entry entry = tournament == null ? null : tournament.Entries.Find( e => e.PlayerID == player.PlayerID );
		if ( entry == null || tournament.State != (int) TournamentState.Started || score < 0 )
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, tournament == null ? "Tournament not found" : entry == null || score < 0 ? "Score not valid" : "Tournament closed" ); } );
			return;
		}
		entry.Score += score;
		WriteObject( output, delegate( ExtendedDataOutputStream s )
		{
			tournament.Write( s, player.PlayerID );
			return 4;
		} );
	}

	/// <summary>
	/// Answers the tournament asked for (tournament -1: the schedule's recent finished ones, the
	/// newest first) and the rankings of each leaderboard asked for: teams, the league's MVPs, a
	/// team's MVPs and the player's friends (him included).
	/// </summary>
	private void GetRankings( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		ReadHeader( input );
		Player player = FindPlayer( input.ReadUnsignedLong() );
		ulong clanID = input.ReadUnsignedLong();
		input.ReadLong(); // schedule
		long tournamentID = input.ReadLong();
		input.ReadLong(); // league
		LeaderboardType types = (LeaderboardType) input.ReadInt();
		WriteObject( output, Timestamps );

		DateTime now = TimeUtil.BestGuessCurrentDateTime;
		List<Tournament> tournaments = tournamentID > 0
			? Schedule.Tournaments.FindAll( t => t.TournamentID == tournamentID )
			: Schedule.Tournaments.FindAll( t => t.State >= (int) TournamentState.Finished && ( now - t.EndDate ).TotalDays <= 7 );
		tournaments.Reverse();
		if ( tournaments.Count == 0 )
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, tournamentID > 0 ? "Tournament not found" : "Tournaments not found" ); } );
			return;
		}
		WriteObject( output, s => Tournaments( s, Schedule, player, tournaments.ToArray() ) );

		Tournament tournament = tournaments[0];
		if ( ( types & LeaderboardType.ClanRankings ) != 0 )
		{
			WriteObject( output, tournament.WriteClanRankings );
		}
		if ( ( types & LeaderboardType.OverallMVPs ) != 0 )
		{
			WriteObject( output, s => tournament.WriteMVPRankings( s, 6, tournament.Entries, this, true, false ) );
		}
		if ( ( types & LeaderboardType.ClanMVPs ) != 0 )
		{
			ulong clan = clanID != 0 ? clanID : tournament.ClanOf( player == null ? 0 : player.PlayerID );
			WriteObject( output, s => tournament.WriteMVPRankings( s, 7, tournament.Entries.FindAll( e => e.ClanID == clan ), this, clanID == 0, false ) );
		}
		if ( ( types & LeaderboardType.FriendMVPs ) != 0 )
		{
			WriteObject( output, s => tournament.WriteMVPRankings( s, 8, tournament.Entries.FindAll( e => e.PlayerID == ( player == null ? 0 : player.PlayerID ) || ( player != null && player.IsFriend( FindPlayer( e.PlayerID ) ) ) ), this, true, true ) );
		}
	}

	/// <summary>A player's profile, by ID or by a social network's ID, with his team in the tournament asked for.</summary>
	private void GetPlayerProfile( ExtendedDataInputStream input, ExtendedDataOutputStream output )
	{
		ReadHeader( input );
		Player player = FindPlayer( input.ReadUnsignedLong() );
		byte network = input.ReadByte();
		if ( network != 0 )
		{
			string socialNetworkID = input.ReadUTF();
			player = null;
			foreach ( Player p in players.Values )
			{
				if ( p.SocialNetworkIDs.Exists( n => n.Key == network && n.Value == socialNetworkID ) ) player = p;
			}
		}
		input.ReadLong(); // schedule
		long tournamentID = input.ReadLong();
		WriteObject( output, Timestamps );
		if ( player == null )
		{
			WriteObject( output, delegate( ExtendedDataOutputStream s ) { return Error( s, "Player not found" ); } );
			return;
		}
		Tournament tournament = Schedule.Tournaments.Find( t => t.TournamentID == tournamentID );
		WriteObject( output, s => player.Write( s, tournament == null ? 0 : tournament.ClanOf( player.PlayerID ), Schedule ) );
	}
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

	/// <summary>A player in a tournament: the team he joined and the points he has scored for it.</summary>
	public class Entry
	{
		public ulong PlayerID;
		public ulong ClanID;
		public long Score;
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
		/// Brings each tournament's state up to the time given and adds one-week tournaments after
		/// the last, each starting when the one before ends, until the last starts after that time.
		/// </summary>
		public void Extend( DateTime now )
		{
			foreach ( Tournament tournament in Tournaments ) tournament.UpdateState( now );
			while ( Tournaments.Count > 0 && Tournaments[Tournaments.Count - 1].StartDate <= now )
			{
				Tournament last = Tournaments[Tournaments.Count - 1];
				Tournaments.Add( new Tournament( last.TournamentID + 1, last.EndDate, last.EndDate.AddDays( 7 ) ) );
			}
		}

		/// <summary>
		/// The schedule header, then the tournaments that are sent, as the player sees them. A zero
		/// ulong closes the tournament list.
		/// </summary>
		public void Write( ExtendedDataOutputStream s, long timestamp, ulong playerID )
		{
			List<Tournament> sent = new List<Tournament>();
			foreach ( Tournament tournament in Tournaments )
			{
				// Sent when its state is below Up, or when the player registered and the
				// tournament ends after the given millisecond timestamp. A non-positive timestamp
				// disables the second case.
				if ( tournament.State < (int) TournamentState.Up ||
					( timestamp > 0 && timestamp < TimeUtil.ToSecondsSince1970( tournament.EndDate ) * 1000.0 && tournament.Entries.Exists( e => e.PlayerID == playerID ) ) )
				{
					sent.Add( tournament );

					// Send only one active tournament
					if ( tournament.State <= (int) TournamentState.Started ) break;
				}
			}
			Write( s, playerID, sent.ToArray() );
		}

		public void Write( ExtendedDataOutputStream s, ulong playerID, Tournament[] tournaments )
		{
			s.WriteUnsignedLong( TournamentScheduleID );
			s.WriteInt( TournamentType );
			s.WriteUTF( TournamentScheduleData ?? string.Empty );
			foreach ( Tournament tournament in tournaments ) tournament.Write( s, playerID );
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

		/// <summary>The players who joined, each on his team with his points.</summary>
		public List<Entry> Entries = new List<Entry>();
		private bool stateFromDates;

		public Tournament( long tournamentID, DateTime startDate, DateTime endDate,
			int state = -1, byte scoreType = DefaultScoreType, long scoreSeed = 0, string tournamentData = null )
		{
			TournamentID = tournamentID;
			StartDate = startDate;
			EndDate = endDate;

			stateFromDates = state < 0;
			State = (byte) state;
			UpdateState( TimeUtil.BestGuessCurrentDateTime );

			ScoreType = scoreType;
			ScoreSeed = scoreSeed;
			TournamentData = tournamentData;
		}

		/// <summary>
		/// A negative state given at construction means derive it from the time against the dates:
		/// past end gives Finished (this server makes the results at once), past start gives
		/// Started, otherwise Initial.
		/// </summary>
		public void UpdateState( DateTime now )
		{
			if ( !stateFromDates ) return;
			if ( EndDate <= now )
			{
				State = (byte) TournamentState.Finished;
			}
			else if ( StartDate <= now )
			{
				State = (byte) TournamentState.Started;
			}
			else
			{
				State = (byte) TournamentState.Initial;
			}
		}

		public ulong ClanOf( ulong playerID )
		{
			Entry entry = Entries.Find( e => e.PlayerID == playerID );
			return entry == null ? 0 : entry.ClanID;
		}

		/// <summary>Each team that has players here with the sum of their points, the most first (ties: the lower ID first).</summary>
		public List<KeyValuePair<ulong, long>> ClanScores()
		{
			Dictionary<ulong, long> sums = new Dictionary<ulong, long>();
			foreach ( Entry entry in Entries )
			{
				long sum;
				sums.TryGetValue( entry.ClanID, out sum );
				sums[entry.ClanID] = sum + entry.Score;
			}
			List<KeyValuePair<ulong, long>> ranked = new List<KeyValuePair<ulong, long>>( sums );
			ranked.Sort( ( a, b ) => a.Value != b.Value ? b.Value.CompareTo( a.Value ) : a.Key.CompareTo( b.Key ) );
			return ranked;
		}

		/// <summary>The entries, the most points first (ties: the lower player ID first).</summary>
		static List<Entry> Ranked( List<Entry> entries )
		{
			List<Entry> ranked = new List<Entry>( entries );
			ranked.Sort( ( a, b ) => a.Score != b.Score ? b.Score.CompareTo( a.Score ) : a.PlayerID.CompareTo( b.PlayerID ) );
			return ranked;
		}

		int ClanRank( Entry entry ) { return ClanScores().FindIndex( c => c.Key == entry.ClanID ) + 1; }
		int ClanMVPRank( Entry entry ) { return Ranked( Entries.FindAll( e => e.ClanID == entry.ClanID ) ).IndexOf( entry ) + 1; }
		int OverallRank( Entry entry ) { return Ranked( Entries ).IndexOf( entry ) + 1; }

		/// <summary>The trophies of a finished tournament that the entry won: his team first, he first on it, he first of all.</summary>
		public List<TrophyType> Trophies( Entry entry )
		{
			List<TrophyType> trophies = new List<TrophyType>();
			if ( entry == null || State < (int) TournamentState.Finished ) return trophies;
			if ( ClanRank( entry ) == 1 ) trophies.Add( TrophyType.ClanWin );
			if ( ClanMVPRank( entry ) == 1 ) trophies.Add( TrophyType.ClanMVP );
			if ( OverallRank( entry ) == 1 ) trophies.Add( TrophyType.OverallMVP );
			return trophies;
		}

		public void Write( ExtendedDataOutputStream s, ulong playerID )
		{
			Entry entry = Entries.Find( e => e.PlayerID == playerID );
			s.WriteLong( TournamentID );
			s.WriteLong( ( long ) ( TimeUtil.ToSecondsSince1970( StartDate ) * 1000 ) );
			s.WriteLong( ( long ) ( TimeUtil.ToSecondsSince1970( EndDate ) * 1000 ) );
			s.WriteInt( int.MaxValue ); // no player limit
			s.WriteByte( State );
			s.WriteByte( ScoreType );
			s.WriteLong( ScoreSeed );
			s.WriteUTF( TournamentData ?? string.Empty );
			s.WriteInt( Entries.Count );

			// The registered flag decides whether the clan, score and rank fields follow, so
			// readers must branch the same way.
			s.WriteByte( (byte) ( entry != null ? 1 : 0 ) );

			if ( entry != null )
			{
				List<KeyValuePair<ulong, long>> clans = ClanScores();
				s.WriteUnsignedLong( entry.ClanID );
				s.WriteLong( Entries.FindAll( e => e.ClanID == entry.ClanID ).Count );
				s.WriteLong( entry.Score );
				s.WriteLong( clans.Find( c => c.Key == entry.ClanID ).Value );
				s.WriteInt( ClanRank( entry ) );
				s.WriteInt( 0 ); // no rank changes are kept
				s.WriteInt( ClanMVPRank( entry ) );
				s.WriteInt( 0 );
				s.WriteInt( OverallRank( entry ) );
				s.WriteInt( 0 );
				s.WriteByte( 0 ); // no score data
				foreach ( TrophyType trophy in Trophies( entry ) ) s.WriteByte( (byte) trophy );
				s.WriteByte( 0 ); // end of trophies
			}
		}

		/// <summary>Each team's rank, points and rank change, the first first.</summary>
		public byte WriteClanRankings( ExtendedDataOutputStream s )
		{
			List<KeyValuePair<ulong, long>> clans = ClanScores();
			for ( int i = 0; i < clans.Count; i++ )
			{
				s.WriteUnsignedLong( clans[i].Key );
				s.WriteInt( i + 1 );
				s.WriteLong( clans[i].Value );
				s.WriteInt( 0 );
			}
			s.WriteUnsignedLong( 0 );
			return 5;
		}

		/// <summary>
		/// The players of the entries ranked by points, as the rankings of the given type (6 the
		/// league's MVPs, 7 a team's, 8 friends', which also tell each one's team and league rank).
		/// </summary>
		internal byte WriteMVPRankings( ExtendedDataOutputStream s, byte type, List<Entry> entries, TestTeamPlayServer server, bool withClan, bool friends )
		{
			List<Entry> ranked = Ranked( entries );
			for ( int i = 0; i < ranked.Count; i++ )
			{
				Entry entry = ranked[i];
				Player player = server.FindPlayer( entry.PlayerID );
				s.WriteUnsignedLong( entry.PlayerID );
				s.WriteInt( i + 1 );
				s.WriteUTF( player.PlayerName ?? string.Empty );
				if ( withClan ) s.WriteUnsignedLong( entry.ClanID );
				s.WriteByte( (byte) ( player.DisplaySocialImage ? 1 : 0 ) );
				player.WriteSocialNetworks( s );
				s.WriteLong( ( long ) ( TimeUtil.ToSecondsSince1970( TimeUtil.BestGuessCurrentDateTime ) * 1000 ) ); // online now
				s.WriteLong( entry.Score );
				if ( friends )
				{
					s.WriteInt( ClanMVPRank( entry ) );
					s.WriteInt( OverallRank( entry ) );
				}
				s.WriteInt( 0 ); // no rank change
				s.WriteByte( 0 ); // no score data
			}
			s.WriteUnsignedLong( 0 );
			return type;
		}
	}

	class Player
	{
		public ulong PlayerID;
		public long LeagueID;
		public string PlayerName;
		public bool DisplaySocialImage;
		/// <summary>Social network and the player's ID there; the first is his main network.</summary>
		public List<KeyValuePair<byte, string>> SocialNetworkIDs = new List<KeyValuePair<byte, string>>();
		/// <summary>The friends' IDs, each as "network:ID".</summary>
		public HashSet<string> Friends = new HashSet<string>();
		public string ProfileData;

		public Player( ulong playerID, long leagueID = 0, string playerName = null )
		{
			this.PlayerID = playerID;
			this.LeagueID = leagueID;
			this.PlayerName = playerName;
		}

		/// <summary>
		/// Reads what register and updateProfile send after the name: the social image switch, the
		/// networks (the main one first), the friends of each network listed (replacing that
		/// network's), the profile data and the analytics user.
		/// </summary>
		public void ReadProfile( ExtendedDataInputStream input )
		{
			DisplaySocialImage = input.ReadByte() != 0;
			SocialNetworkIDs.Clear();
			for ( byte network = input.ReadByte(); network != 0; network = input.ReadByte() )
			{
				SocialNetworkIDs.Add( new KeyValuePair<byte, string>( network, input.ReadUTF() ) );
			}
			for ( byte network = input.ReadByte(); network != 0; network = input.ReadByte() )
			{
				string prefix = network + ":";
				Friends.RemoveWhere( f => f.StartsWith( prefix, StringComparison.Ordinal ) );
				for ( string friend = input.ReadUTF(); friend.Length > 0; friend = input.ReadUTF() ) Friends.Add( prefix + friend );
			}
			ProfileData = input.ReadUTF();
			input.ReadUnsignedLong();
		}

		public bool IsFriend( Player other )
		{
			return other != null && other.SocialNetworkIDs.Exists( n => Friends.Contains( n.Key + ":" + n.Value ) );
		}

		public void WriteSocialNetworks( ExtendedDataOutputStream output )
		{
			for ( int i = 0; i < SocialNetworkIDs.Count; i++ )
			{
				output.WriteByte( SocialNetworkIDs[i].Key );
				output.WriteUTF( SocialNetworkIDs[i].Value );
				output.WriteByte( i == 0 ? 1 : 0 ); // main network
			}
			output.WriteByte( 0 ); // end of networks
		}

		/// <summary>The profile, with the player's team in a tournament (0: none asked) and the trophies he won in the schedule's tournaments.</summary>
		public byte Write( ExtendedDataOutputStream output, ulong clanID, TournamentSchedule schedule )
		{
			int clanTrophiesWon = 0, mvpTrophiesWon = 0, clanMVPTrophiesWon = 0, tournamentsParticipatedIn = 0;
			foreach ( Tournament tournament in schedule.Tournaments )
			{
				Entry entry = tournament.Entries.Find( e => e.PlayerID == PlayerID );
				if ( entry == null ) continue;
				tournamentsParticipatedIn++;
				foreach ( TrophyType trophy in tournament.Trophies( entry ) )
				{
					if ( trophy == TrophyType.ClanWin ) clanTrophiesWon++;
					else if ( trophy == TrophyType.OverallMVP ) mvpTrophiesWon++;
					else clanMVPTrophiesWon++;
				}
			}

			output.WriteUnsignedLong( PlayerID );
			output.WriteUnsignedLong( clanID );
			output.WriteLong( LeagueID );
			output.WriteUTF( PlayerName ?? string.Empty );
			output.WriteByte( (byte) ( DisplaySocialImage ? 1 : 0 ) );
			WriteSocialNetworks( output );
			output.WriteLong( 0 ); // cheater type: none
			output.WriteUTF( ProfileData ?? string.Empty );
			output.WriteLong( ( long ) ( TimeUtil.ToSecondsSince1970( TimeUtil.BestGuessCurrentDateTime ) * 1000 ) ); // online now
			output.WriteInt( clanTrophiesWon );
			output.WriteInt( mvpTrophiesWon );
			output.WriteInt( clanMVPTrophiesWon );
			output.WriteInt( tournamentsParticipatedIn );

			return 3;
		}
	}

	/// <summary>
	/// Six back-to-back one-week tournaments; each end date equals the next start date. Extend
	/// carries them on, week after week, past the present.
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

	/// <summary>The schedule as the player sees it (none: as anyone does), then the end of the schedules.</summary>
	private byte RecentAndUpcomingTournaments( ExtendedDataOutputStream s, Player player )
	{
		Schedule.Write( s, 0, player == null ? 0 : player.PlayerID );
		// A second zero ulong follows the one TournamentSchedule.Write already ends with.
		s.WriteUnsignedLong( 0 );

		return 4;
	}

	/// <summary>The given tournaments of a schedule as the player sees them, then the end of the schedules.</summary>
	private byte Tournaments( ExtendedDataOutputStream s, TournamentSchedule schedule, Player player, params Tournament[] tournaments )
	{
		schedule.Write( s, player == null ? 0 : player.PlayerID, tournaments );
		s.WriteUnsignedLong( 0 );

		return 4;
	}
}

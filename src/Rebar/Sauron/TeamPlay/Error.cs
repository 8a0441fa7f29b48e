/*
 * Represents a failed request as an ErrorType plus optional detail text or exception. The string
 * constructor turns server messages into a type by testing exact texts and prefixes in a fixed
 * order, and falls back to ServerError. The other constructors take the type directly and leave
 * Detail or Exception null when they are not given it. IsNullOrNoError lets callers treat a
 * missing Error and one of type NoError alike.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    
    public class Error
    {
        /// <summary>
        /// Leaves Detail and Exception null.
        /// </summary>
        public Error(ErrorType type)
        {
            Type = type;
        }
        
        public Error(ErrorType type, string detail)
        {
            Type = type;
            Detail = detail;
        }
        
        /// <summary>
        /// Maps a server message to a type. Some branches need the whole text to match and others
        /// only its start, so a message such as 'Missing attributes: name' still becomes
        /// BadRequest. The first matching branch wins, and any text that none of them knows becomes
        /// ServerError.
        /// </summary>
        public Error(string detail)
        {
            Detail = detail;
            
            
            // Translate the string to the type
            
            if (detail == "Database unavailable")
            {
                Type = ErrorType.DatabaseUnavailable;
            }
            
            else if (detail == "Data was truncated or malformed during processing")
            {
                Type = ErrorType.BadRequest;
            }
            
            else if (detail.StartsWith("Error parsing request:"))
            {
                Type = ErrorType.BadRequest;
            }
            
            else if (detail.StartsWith("Missing/error attributes:"))
            {
                Type = ErrorType.BadRequest;
            }
            
            else if (detail.StartsWith("Missing attributes:"))
            {
                Type = ErrorType.BadRequest;
            }            
            
            else if (detail == "No response set")
            {
                Type = ErrorType.BadRequest;
            }
            
            else if (detail == "Tournaments not found")
            {
                // Three different tournament not-found messages share one type, as do the league
                // messages further down.
                Type = ErrorType.TournamentsNotFound;
            }
            
            else if (detail == "Tournament not found")
            {
                Type = ErrorType.TournamentsNotFound;
            }      
            
            else if (detail == "Tournament not found during lookup")
            {
                Type = ErrorType.TournamentsNotFound;
            }                   
            
            else if (detail.StartsWith("Unexpected error processing request:"))
            {
                Type = ErrorType.BadRequest;
            }
            
            else if (detail == "Invalid playerKey")
            {
                Type = ErrorType.BadRequest;
            }            
            
            else if (detail == "Player not found")
            {
                Type = ErrorType.PlayerNotFound;
            }                        
            
            else if (detail == "Player already exists")
            {
                Type = ErrorType.PlayerAlreadyExists;
            }                                               
            
            else if (detail.StartsWith("Missing player attributes:"))
            {
                Type = ErrorType.BadRequest;
            }
            
            else if (detail == "Team Play unavailable")
            {
                Type = ErrorType.TeamPlayUnavailable;
            }            
            
            else if (detail == "Tournament closed")
            {
                Type = ErrorType.TournamentClosed;
            }             
            
            else if (detail == "Player already in tournament")
            {
                Type = ErrorType.PlayerAlreadyInTournament;
            }                        
            
            else if (detail == "Tournament is full")
            {
                Type = ErrorType.TournamentFull;
            }                                               

            else if (detail == "Score not valid")
            {
                Type = ErrorType.BadRequest;
            }
            
            else if (detail == "Multiple active tournaments")
            {
                Type = ErrorType.BadRequest;
            }            
            
            else if (detail == "No leagues in tournament")
            {
                Type = ErrorType.TournamentsNotFound;
            }
            
            else if (detail.StartsWith("League not found:"))
            {
                Type = ErrorType.TournamentsNotFound;
            }

            else if (detail == "No clanID could be found")
            {
                Type = ErrorType.BadRequest;
            }
            
            else if (detail.StartsWith("Duplicate social network ID"))
            {
                // Prefix match, so any text after these words still yields
                // DuplicateSocialNetworkID.
                Type = ErrorType.DuplicateSocialNetworkID;
            }            
            
            else
            {
                // Any unrecognised text, including a known message in different letter case, lands
                // here; Detail still keeps the raw message.
                Type = ErrorType.ServerError;               
            }
            
            
        }
        
        /// <summary>
        /// Keeps the exception that caused the failure next to its type; Detail stays null.
        /// </summary>
        public Error(ErrorType type, Exception exception)
        {
            Type = type;
            Exception = exception;
        }

        public ErrorType Type { get; private set; }
        
        public Exception Exception {get; private set; }
        
        public string Detail {get; private set; }
        
        /// <summary>
        /// Returns true for a null reference as well as for an Error whose type is NoError, so
        /// callers can test a response's error in one call without a separate null check.
        /// </summary>
        public static bool IsNullOrNoError(Error error)
        {
            return error == null || error.Type == ErrorType.NoError;
        }           
        
        /// <summary>
        /// Formats all three properties; a null Exception or Detail shows as an empty field,
        /// because string.Format writes null arguments as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[Error: Type={0}, Exception={1}, Detail={2}]", 
                Type,          
                Exception,
                Detail);
        }
    }
}

/*
 * Three action kinds SEND, ASKFOR and TURN; SEND is zero and so the default.
 */
namespace Facebook.Unity
{

    public enum OGActionType
    {
        SEND,
        ASKFOR,
        TURN
    }

}

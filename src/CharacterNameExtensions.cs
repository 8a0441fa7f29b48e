using System.Text;
using Rebar;
using Rebar.Ui;

/// Helpers for checking names the player chooses
public static class CharacterNameExtensions {
    /// Strips everything but letters (and spaces, if allowed) from the name, then checks it
    /// against the bad word filter. Shows an error and returns false if the name is rejected.
    public static bool ValidateName(this SwearFilter badWords, ref string value, bool allowSpaces) {
        StringBuilder cleaned = new StringBuilder();
        foreach (char c in value) {
            // Only ASCII letters are kept, so accented letters and digits are dropped.
            if (c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || allowSpaces && c == ' ') {
                cleaned.Append(c);
            }
        }
        value = cleaned.ToString();

        // Spaces are removed before the swear check, so a bad word split up by spaces is still
        // caught.
        if (!badWords.Check(value.Replace(" ", string.Empty))) {
            MessageQueue.SystemMessages.QueueMessage(
                    new DialogMessage("That name is unavailable", "ERROR", "OK"));
            return false;
        }
        return true;
    }
}

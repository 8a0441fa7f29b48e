/*
 * Checks text against a word list loaded lazily from the "swearfilter" text resource, one entry
 * per line, with empty lines dropped.
 */
using UnityEngine;

public class SwearFilter : MonoBehaviour
{
    private string[] badWords;

    private string[] BadWords
    {
        get
        {
            
            if (badWords == null)
            {
                var textAsset = Resources.Load<TextAsset>("swearfilter");
                badWords = textAsset.text.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            }
            return badWords;
        }
    }

    /// <summary>
    /// Returns false if any listed entry appears anywhere in the lowercased text, so a match inside
    /// a longer word also fails; otherwise returns true.
    /// </summary>
    public bool Check(string str)
    {
        str = str.ToLower();
        foreach (var badWord in BadWords)
        {
            if (str.IndexOf(badWord) > -1)
            {
                return false;
            }
        }

        return true;
    }
}

/*
 * String extensions that accept null, rendering it as the text "null", and format values in the
 * invariant culture.
 */
using UnityEngine;
using System;
using System.Globalization;

namespace Rebar.Util {
  public static class StringUtil {
    public static string SafeToString(this object obj) {
      if (obj == null)
        return "null";
      else
        return obj.ToString();
    }

    public static string ToStringInvariant(this object self) {
      if (self == null)
        return "null";
      // IFormattable values use the general "G" format, so 1.5 prints as "1.5" in any culture.
      if (self is IFormattable)
        return ((IFormattable)self).ToString("G", CultureInfo.InvariantCulture);
      else
        return self.ToString();
    }

    public static bool StartsWithVowel(this string value) {
      if (string.IsNullOrEmpty(value)) return false;
      // Only ASCII a, e, i, o and u count; y and accented letters do not.
      char c = Char.ToLowerInvariant(value[0]);
      return c == 'a' || c == 'e' || c == 'i' || c == 'o' || c == 'u';
    }
  }
}

using System.Collections.Generic;

namespace Rebar.Util
{
	/// <summary>
	/// A debug log for one category (for example "Analytics") whose entries go to the server with
	/// the next report for that category, and are then dropped.
	/// </summary>
	public class ConcreteDebug
	{
		private static readonly Dictionary<string, List<ConcreteDebug>> byCategory = new Dictionary<string, List<ConcreteDebug>>();

		private readonly List<string> entries = new List<string>();

		public ConcreteDebug(string category)
		{
			lock (byCategory)
			{
				List<ConcreteDebug> list;
				if (!byCategory.TryGetValue(category, out list))
					byCategory[category] = list = new List<ConcreteDebug>();
				list.Add(this);
			}
		}

		/// <summary>The logs of the category; null when there are none.</summary>
		public static List<ConcreteDebug> GetDebugForCategory(string category)
		{
			lock (byCategory)
			{
				List<ConcreteDebug> list;
				return byCategory.TryGetValue(category, out list) ? new List<ConcreteDebug>(list) : null;
			}
		}

		/// <summary>The entries not yet reported, one per line; they count as reported afterwards.</summary>
		public string GetEntriesToReportToServer()
		{
			lock (entries)
			{
				var text = new System.Text.StringBuilder();
				foreach (string entry in entries)
					text.Append(entry).Append('\n');
				entries.Clear();
				return text.ToString();
			}
		}
	}
}

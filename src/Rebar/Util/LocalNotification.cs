/*
 * Holds one local notification's fire date, repeat interval, title, body, action and user info,
 * with setters that throw once the object is read-only. The internal constructor fills it from a
 * dictionary with millisecond fire dates and a JSON extras string, and ToDictionary and ToJSON
 * write that same shape back; Action is not part of that shape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.iOS;

namespace Rebar.Util
{
	public class LocalNotification
	{
		public LocalNotification()
		{
			InternalInitialization();	
		}
		internal LocalNotification(Dictionary<string, object> notificationDictionary, bool startReadonly)
		{
			// Missing keys fall back to defaults: 0 for fireDate and repeatInterval, empty strings
			// for title and body, and an empty JSON object for extras.
			var fireDateMS = notificationDictionary.Get<long, string, object>("fireDate", 0);
			InternalFireDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime(fireDateMS);
			InternalRepeatInterval = (CalendarUnit)notificationDictionary.Get<int, string, object>("repeatInterval", 0);
			
			InternalTitle = notificationDictionary.Get<string, string, object>("title", string.Empty);
			InternalBody = notificationDictionary.Get<string, string, object>("body", string.Empty);
			
			var str = notificationDictionary.Get<string, string, object>("extras", "{}");
			var jsonObject = JSONObject.Parse(str);
			// If extras fails to parse, UserInfo is left null.
			if (jsonObject != null)
			{
				InternalUserInfo = jsonObject.ToDictionary();
			}
			
			// Values are written through the Internal properties and the flag is set last, so a
			// read-only notification can still be built from a dictionary.
			ReadOnly = startReadonly;
		}
		
		public DateTime FireDate
		{
			set
			{
				ThrowIfReadOnly();
				InternalFireDate = value;
			}
			get { return InternalFireDate; }
		}
		
		public CalendarUnit RepeatInterval
		{
			set
			{
				ThrowIfReadOnly();
				InternalRepeatInterval = value;	
			}
			get { return InternalRepeatInterval; }
		}
		
		public string Title
		{
			set
			{
				ThrowIfReadOnly();
				InternalTitle = value;
			}
			get { return InternalTitle; }
		}
		
		public string Body
		{
			set
			{
				ThrowIfReadOnly();
				InternalBody = value;	
			}
			get { return InternalBody; }
		}
		
		public string Action
		{
			set
			{
				ThrowIfReadOnly();
				InternalAction = value;	
			}
			get { return InternalAction; }
		}
		
		public IDictionary UserInfo
		{
			set
			{
				ThrowIfReadOnly();
				InternalUserInfo = value;
			}
			get { return InternalUserInfo; }
		}
		
		public bool ReadOnly { get; private set; }
		
		/// <summary>
		/// One-way: nothing public clears ReadOnly afterwards.
		/// </summary>
		public void MakeReadOnly()
		{
			ReadOnly = true;
		}
		
		private void ThrowIfReadOnly()
		{
			if (ReadOnly)
			{
				throw new System.InvalidOperationException("Notification is read-only");
			}
		}
		
		public override string ToString()
		{
			return string.Format("[LocalNotification: FireDateLocalTime={0}, RepeatInterval={1}, Title={2}, Body={3}, Action={4}, UserInfo={5}, ReadOnly={6}]",
				FireDate.ToLocalTime(), RepeatInterval, Title, Body, Action, UserInfo, ReadOnly);
		}
		
		#region Internal
		
			private void InternalInitialization()
			{
			}
			
		#endregion
		
		#region Internal - Properties
		
			private DateTime InternalFireDate { get; set; }
		
			private CalendarUnit InternalRepeatInterval { get; set; }
		
			private string InternalTitle { get; set; }
		
			private string InternalBody { get; set; }
		
			private string InternalAction { get; set; }
		
			private IDictionary InternalUserInfo { get; set; }
			
			internal Dictionary<string, object> ToDictionary()
			{
				var dict = new Dictionary<string, object>();
				
				// The cast applies before the multiply, so any fraction of a second is dropped:
				// 12.7 s becomes 12000 ms, not 12700.
				dict["fireDate"] = (long)TimeUtil.ToSecondsSince1970(FireDate)*1000;
				// Stored as the CalendarUnit value, while the constructor reads this key back as
				// an int.
				dict["repeatInterval"] = RepeatInterval;
				dict["title"] = Title;
				dict["body"] = Body;
				dict["extras"] = Prime31.JsonExtensions.toJson(UserInfo);
				
				return dict;
			}
			internal string ToJSON()
			{
				return Prime31.JsonExtensions.toJson((IDictionary)ToDictionary());
			}
		#endregion
	}
}

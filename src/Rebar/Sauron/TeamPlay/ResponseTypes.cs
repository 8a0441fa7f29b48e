/*
 * Defines the result objects handed to session callbacks. A base Response carries headers, a
 * response time, an error and an optional controller name, and generic subclasses add one or two
 * typed values. Headers is an immutable struct of two flags, an action ID and a comparison time.
 */
using System;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay {
	public struct Headers {
		public readonly bool IncludesRequiredResult;
		public readonly bool IncludesRequestResult;
		public readonly string ActionID;
		public readonly DateTime Comparison;

		public Headers(bool includesRequiredResult, bool includesRequestResult, string actionID, DateTime comparison) {
			IncludesRequiredResult = includesRequiredResult;
			IncludesRequestResult = includesRequestResult;
			ActionID = actionID;
			Comparison = comparison;
		}

		public override string ToString() {
			return string.Format("[Headers: IncludesRequiredResult={0}, IncludesRequestResult={1}, ActionID={2}, Comparison={3}]",
				IncludesRequiredResult, IncludesRequestResult, ActionID, Comparison);
		}
	}

	public class Response {
		/// <summary>
		/// Without explicit values, the response is stamped with TimeUtil's best guess at the
		/// current time.
		/// </summary>
		public Response() {
			ResponseTime = TimeUtil.BestGuessCurrentDateTime;
		}
		public Response(Headers headers, DateTime responseTime, Error error) {
			Headers = headers;
			ResponseTime = responseTime;
			Error = error;
		}

		public Headers Headers { get; set; }
		public DateTime ResponseTime { get; set; }
		public Error Error { get; set; }

		/// <summary>
		/// Sets the session controller that created this response. This is optional.
		/// </summary>
		public string SessionControllerName { get; set; }

		public override string ToString() {
			return string.Format("[Response: Error={0}, Headers={1}, SessionControllerName={2}]", Error, Headers, SessionControllerName);
		}
	}

	public class Response<T> : Response {
		public Response() { }
		public Response(T value, Headers headers, DateTime responseTime, Error error)
			: base(headers, responseTime, error) {
			Value = value;
		}

		public T Value { get; set; }
	}

	public class Response<T1, T2> : Response<T1> {
		public Response() { }
		/// <summary>
		/// Used by callbacks that report two objects, such as a player and a clan; Value carries
		/// the first and Value2 the second.
		/// </summary>
		public Response(T1 value1, T2 value2, Headers headers, DateTime responseTime, Error error)
			: base(value1, headers, responseTime, error) {
			Value2 = value2;
		}

		public T2 Value2 { get; set; }
	}
}

using Rebar.Util;

namespace Rebar.Analytics
{
	/// <summary>An action encountered in an analytics log writen by a more advanced analytics log.</summary> 
	/// <remarks>
	/// An action encountered in an analytics log writen by a more advanced analytics log. This class
	/// will be the result of deserialization for classes that this class doesn't know about. 
	/// </remarks> 
	public class UnknownAction : AnalyticsAction
	{
		/// <summary>
		/// Keeps the raw bytes so an action of an unrecognised type can be written back unchanged.
		/// </summary>
		protected override object ReadContent(ExtendedDataInputStream input)
		{
			int segmentLength = input.GetSegmentLengthRemaining();
			if (segmentLength > 0)
			{
				content = new byte[segmentLength];
				input.ReadFully(content, 0, segmentLength);
			}
			return null;
		}
		
		protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
		{
			if (content != null && content.Length > 0)
			{
				output.Write(content);
			}
			return null;
		}
		
		private byte[] content;

		public UnknownAction(byte actionTypeID, AppInstance appInstance) : base(actionTypeID, appInstance)
		{
		}

		public override string ToString()
		{
			return "UnknownAction: " + GetActionTypeID();
		}
		
		/// <summary>
		/// GetHashCode on an array is identity based, so this value differs between a read copy and
		/// a written copy even when their bytes are identical.
		/// </summary>
		protected override long CheckContent(object checkInfo) 
		{
			return content!=null ? (long)content.GetHashCode()/4 : 986;
		}
	}
}

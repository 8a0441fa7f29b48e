using System;

namespace Rebar.Util
{
	/// <summary>Marks an enum field as a set of flags of the given enum type, edited as a bit mask.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class BitMaskAttribute : Attribute
	{
		public BitMaskAttribute(Type propType)
		{
			PropType = propType;
		}

		public Type PropType { get; private set; }
	}
}

using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Rebar.Saving
{
	/// <summary>
	/// Binds the types named in save data as BinaryFormatter would, but only the types a save game
	/// is made of: the game's own serializable classes, primitives, strings, dates and the generic
	/// collections of these. Any other type (a delegate, a type of another library) stops the read
	/// with a SerializationException, as save data may come from the sync server or a recovery
	/// download.
	/// </summary>
	public class SaveDataBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
			if (type == null || !Allowed(type)) {
				throw new SerializationException("Save data may not hold a " + typeName);
			}
			return type;
		}

		private static bool Allowed(Type type)
		{
			if (type.IsArray) {
				return Allowed(type.GetElementType());
			}
			if (type.IsGenericType && !type.IsGenericTypeDefinition) {
				return Allowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(Allowed);
			}
			if (typeof(Delegate).IsAssignableFrom(type)) {
				return false;
			}
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Nullable<>)
				|| type.Assembly == typeof(SaveDataBinder).Assembly || type.Namespace == "System.Collections.Generic";
		}
	}
}

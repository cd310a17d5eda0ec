using System;

namespace MKB2.src.gui
{
	/// <summary>
	/// Attaches a string to an enum value, such as each MkbLanguage's file path.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class StringValueAttribute : Attribute
	{
		public StringValueAttribute(string value)
		{
			Value = value;
		}

		public string Value { get; private set; }

		public static string GetStringValue(Enum value)
		{
			StringValueAttribute[] attributes = (StringValueAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(StringValueAttribute), false);
			return attributes.Length > 0 ? attributes[0].Value : null;
		}
	}
}

/*
 * Wraps a single bool, double or string so XML can hold it as an element with a value attribute.
 * ToString gives the value's text, and null for an unset string.
 */
using System;
using System.Xml.Serialization;

namespace LabBench.Core.XmlTools
{
	public class BooleanValue
	{
		[XmlAttribute("value")]
		public bool Value { get; set; }

		public override string ToString()
		{
			return String.Format("{0}", Value);
		}
	}

	public class NumberValue
	{
		[XmlAttribute("value")]
		public double Value { get; set; }

		public override string ToString()
		{
			return String.Format("{0}", Value);
		}
	}

	public class StringValue
	{
		
		[XmlAttribute("value")]
		public string Value { get; set; }
		
		public override string ToString()
		{
			return Value;
		}
	}
}

/*
 * Holds one identifier that XML serialization reads from and writes to an ID attribute, with no
 * other data or behaviour.
 */
using System.Xml.Serialization;
using LabBench.Interface;


using LabBench.Storage;
using LabBench.Instruments;
using LabBench.Core.Setup;
using LabBench.Export;
using LabBench.Interface.Validation;

using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Utils;

namespace LabBench.Core.Tests.Psychophysics
{
	/// <summary>
	/// Serialized only through its ID attribute.
	/// </summary>
	public class ChannelDependency : IIdentifiable
	{
		/// <summary>
		/// Both accessors are public because XmlSerializer needs them to read and set the value.
		/// </summary>
		[XmlAttribute("ID")]
		public string ID { set; get; }
	}
}

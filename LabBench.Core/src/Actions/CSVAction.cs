/*
 * Writes a one-row CSV export from a list of items, each holding a column name, a value script and
 * a default. Execute builds an optional header row of names, then one row of values, and writes it
 * into Location under the evaluated FileName. For each cell, GetValue tries the value script
 * first, then the default, then "NA". DoValidate reports a missing directory, filename or item
 * list, and then validates each item under the action's Name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using LabBench.Core.Scripting;
using LabBench.Interface.Validation;

namespace LabBench.Core.Actions
{
	/// <summary>
	/// Execute does nothing when Location is not an existing directory, so a missing folder is only
	/// reported through validation.
	/// </summary>
	public class CSVAction : ExperimentAction
	{
		// C# implementation of textengine
		readonly TextEngine _filename = new TextEngine("FileName");

		// Location of csv file
		[XmlAttribute("location")]
		public string Location
		{
			get;
			set;
		}
		
		/// <summary>
		/// A header row is written unless the XML sets this attribute to false.
		/// </summary>
		[XmlAttribute("header")]
		public bool Header
		{
			get;
			set;
		} = true;

		// Filename of the csv file
		[XmlAttribute("filename")]
		public string FileNameScript
		{
			// Setting the expression lets TextEngine decide whether it is dynamic; text starting
			// with "dynamic:" becomes a script.
			get { return _filename.Expression; }
			set { _filename.Expression = value; }
		}

		// Actual filename
		[XmlIgnore]
		public string FileName
		{
			// This is evaluated again on each read, so a dynamic name reflects the test context at
			// the moment of the write.
			get { return _filename.Evaluate(); }
		}

		// Separator between the values
		[XmlAttribute("seperator")]
		public string Seperator
		{
			// Names and values are joined exactly as they are, with this text placed between them.
			get;
			set;
		} = ";";

		// Culture code (for number printing)
		[XmlAttribute("culture")]
		public string CultureCode
		{
			// This is turned into a CultureInfo in Execute; an unknown code throws
			// CultureNotFoundException there.
			get;
			set;
		} = "en";
		
		// Template elements
		[XmlElement("item")]
		public List<CSVElement> Elements { get; } = new List<CSVElement>();

		public override void Execute()
		{
			if (Directory.Exists(Location))
			{
				StringBuilder sb = new StringBuilder();

				// Get culture
				var culture = new CultureInfo(CultureCode);

				// Header - if needed
				if (Header)
				{
					// Header names follow the same order as the values row, so columns line up;
					// items a and b with ";" give "a;b" and then for example "1.5;NA".
					sb.AppendLine(String.Join(Seperator, Elements.Select(e => e.Name)));
				}

				// values
				sb.AppendLine(String.Join(Seperator, Elements.Select(e => e.GetValue(culture))));

				// File.WriteAllText replaces any existing file with the same name.
				File.WriteAllText(Path.Combine(Location, FileName), sb.ToString());
			}
		}

		// Validation
		protected override void DoValidate(ValidationResultCollection result)
		{
			result.Enter("CSV Export");

			if (!Directory.Exists(Location)) result.Error(ErrorGroup.EXPERIMENT, ExperimentError.NoOutputDirectoryForCSVExport, $"Output directory [ {Location} ] for the post session action <export-to-csv> with name [ {Name} ] does not exists");
			if (String.IsNullOrEmpty(FileNameScript)) result.Error(ErrorGroup.EXPERIMENT, ExperimentError.NoFileNameForCSVExport, $"No filename has been given for the post session action <export-to-csv> with name [ {Name} ]");
			if (Elements.Count == 0) result.Error(ErrorGroup.EXPERIMENT, ExperimentError.NoItemsForCSVExport, $"No items are specified for the post session action <export-to-csv> with name [ {Name} ]");

			// Each item receives the action's Name, so its messages can say which export they
			// belong to.
			Elements.ForEach(e => e.Validate(result, Name));

			result.Leave();
		}

		/// <summary>
		/// Class of literatls for CSV
		/// </summary>
		public class CSVElement
		{
			// a private implementation of calculated parameties and text engine
			private readonly CalculatedParameter<object> _value = new CalculatedParameter<object>();
			readonly TextEngine _default = new TextEngine("Default");

			// Name of the element
			[XmlAttribute("name")]
			public string Name { get; set; }

			// Value of the element (i.e. script  statement that must return an object)
			[XmlAttribute("value")]
			public string ValueScript
			{
				get { return _value.Script; }
				set { _value.Script = value; }
			}

			// Default value of the element (i.e. a script statement or a constant)
			[XmlAttribute("default")]
			public string DefaultScript
			{
				get { return _default.Expression; }
				set { _default.Expression = value; }
			}

			// Actual evaluation
			public string GetValue(CultureInfo culture)
			{ 
				// Formatting with the given culture turns 1.5 into "1,5" under "da"; an empty
				// value script yields null, which formats as an empty cell rather than the
				// default.
				try
				{
					var r = _value.Execute("Value");
					return String.Format(culture, "{0}", r);
				}
				catch
				{
					// Any exception from the value script ends up here; the default is only used
					// after such a failure.
					try
					{
						return _default.Evaluate();
					}
					catch
					{
						return "NA";
					}
				}
			}

			// Validator
			public void Validate(ValidationResultCollection result, String owner)
			{
				result.Enter("Export Item");

				// Without a name the other checks are skipped, and Leave runs before the return to
				// keep Enter and Leave paired.
				if (String.IsNullOrEmpty(Name))
				{
					result.Error(ErrorGroup.EXPERIMENT, ExperimentError.NoNameForCSVExportItem, $"No name is specified for item in <export-to-csv> action [ {owner} ]");
					result.Leave();
					return;
				}

				if (String.IsNullOrEmpty(ValueScript)) result.Error(ErrorGroup.EXPERIMENT, ExperimentError.NoValueForCSVExportItem, $"No value is specified for item [ {Name} ] in <export-to-csv> action [ {owner} ]");
				if (String.IsNullOrEmpty(DefaultScript)) result.Error(ErrorGroup.EXPERIMENT, ExperimentError.NoDefaultForCSVExportItem, $"No default value is specified for item [ {Name} ] in <export-to-csv> action [ {owner} ]");

				result.Leave();
			}
		}
	}
}

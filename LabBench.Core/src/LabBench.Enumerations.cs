/*
 * Enumerations shared across the core: update actions, asset encodings and formats, test types and
 * states, and error codes for I/O, experiments, assets, protocols and tests. Each error enum
 * except LabBenchIOErrors starts at 1, so 0 never matches a named error. TestType uses XmlEnum so
 * XML files carry hyphenated names instead of the member names.
 */
using System;
using System.Xml.Serialization;

namespace LabBench.Core
{
	/// <summary>
	/// Update actions
	/// </summary>
	public enum UpdateAction
	{
		STARTED,
		PAUSED,
		PENDING,
		ABORTED,
		ACCEPTED,
		RUNNING,
		ACTIVATED
	}

	/// <summary>
	/// Asset Encoding
	/// </summary>
	public enum AssetEncoding
	{
		TEXT,
		BINARY,
		INVALID
	}

	/// <summary>
	/// Asset format
	/// </summary>
	public enum AssetFormat
	{
		/// <summary>
		/// A "func:" calculated parameter only accepts an asset whose format is SCRIPT.
		/// </summary>
		SCRIPT,
		MARKDOWN,
		TEXT,
		RTF,
		PNG,
		INVALID
	}

	/// <summary>
	/// No start value is given, so NoStimulatorsDefined is 0, unlike the other error enums.
	/// </summary>
	public enum LabBenchIOErrors
	{
		NoStimulatorsDefined
	}

	/// <summary>
	/// Execution error
	/// </summary>
	public enum ExperimentError
	{
		NoExperimentalSetup = 1,
		Exception,
		NoNameForExperimentalAction,
		/// <summary>
		/// CSVAction and its items report these six CSV-export codes during validation.
		/// </summary>
		NoNameForCSVExportItem,
		NoValueForCSVExportItem,
		NoDefaultForCSVExportItem,
		NoOutputDirectoryForCSVExport,
		NoFileNameForCSVExport,
		NoItemsForCSVExport
	}

	/// <summary>
	/// Asset error
	/// </summary>
	public enum AssetError
	{
		IdentifierIsMissing = 1,
		NoFile,
		UnsupportedFileType
	}

	/// <summary>
	/// Protocol error
	/// </summary>
	public enum ProtocolError
	{
		IdentifierIsMissing = 1,
		NameIsMissing,
		DescriptionIsMissing,
		TestIDsAreNotUnique,
		DefinesIdsAreNotUnique,
		NoTestsAreDefined,
		DefineIsNotNamed,
		DefineHasNoValue
	}

	/// <summary>
	/// Test error
	/// </summary>
	public enum TestError
	{
		IdentifierIsMissing = 1,
		NameIsMissing,
		DependencyDoesNotExists,
		NoExpressionInCondition,
		NoHelpInCondition
	}

	/// <summary>
	/// Test types
	/// </summary>
	public enum TestType
	{
		/// <summary>
		/// The XML reader and writer use the quoted strings, so renaming a member keeps files
		/// compatible, while changing a string breaks existing files.
		/// </summary>
		[XmlEnum("meta-survey")]
		META_SURVEY,
		[XmlEnum("psychophysics-threshold-estimation")]
		PSYCHOPHYSICS_THRESHOLD_ESTIMATION,
		[XmlEnum("psychophysics-cold-pressor")]
		PSYCHOPHYSICS_COLD_PRESSOR,
		[XmlEnum("electrophysiology-region-of-interest")]
		ELECTROPHYSIOLOGY_REGION_OF_INTEREST,
		[XmlEnum("electrophysiology-stimulus-response")]
		ELECTROPHYSIOLOGY_STIMULUS_RESPONSE,
		[XmlEnum("algometry-stimulus-response")]
		ALGOMETRY_STIMULUS_RESPONSE,
		[XmlEnum("algometry-conditioned-pain-modulation")]
		ALGOMETRY_CONDITIONED_PAIN_MODULATION,
		[XmlEnum("algometry-temporal-summation")]
		ALGOMETRY_TEMPORAL_SUMMATION,
		[XmlEnum("algometry-static-temporal-summation")]
		ALGOMETRY_STATIC_TEMPORAL_SUMMATION,
		[XmlEnum("algometry-stimulus-rating")]
		ALGOMETRY_STIMULUS_RATING,
		[XmlEnum("algometry-conditioned-pain-rating")]
		ALGOMETRY_CONDITIONED_PAIN_RATING,
		[XmlEnum("algometry-static-temporal-summation-rating")]
		ALGOMETRY_STATIC_TEMPORAL_SUMMATION_RATING,
		[XmlEnum("algometry-arbitrary-temporal-summation")]
		ALGOMETRY_ARBITRARY_TEMPORAL_SUMMATION

	}

	/// <summary>
	/// Test state
	/// </summary>
	public enum TestState
	{
		BLOCKED,
		READY,
		RUNNING,
		PAUSED,
		PENDING,
		COMPLETED,
		EXCLUDED
	}
}

using Garranix.Classes;

namespace Garranix.Tools
{
	/// <summary>
	/// Properties are filled from the arguments by the parser; either may stay null when not given.
	/// </summary>
	public class CommandLine : ICmdLineClass
	{

		/// <summary>
		/// Accepts "file" or its short form "f".
		/// </summary>
		[Argument(new[] {"file", "f"}, HelpText = "Source Filename")]
		public string SourceFile { get; set; }

		[Argument(new[] {"target", "t"}, HelpText = "Target Filename")]
		public string TargetFilename { get; set; }

		/// <summary>
		/// 	Get a brief description to be used as header output for help
		/// </summary>
		/// <returns>
		///     A help brief discription.
		/// </returns>
		public string GetHelpDescription()
		{
			return "Copy file locally";
		}

	}
}

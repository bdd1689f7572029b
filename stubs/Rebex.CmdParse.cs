// Stand-in for the command line parser library Rebex.CmdParse, which cannot be had here.
// Only the members the programs call: the Verb and Option attributes, Parser.Parse and HelpText.
using System.Reflection;

namespace Rebex.CmdParse
{
	/// <summary>Names a verb word; several on one class form a command such as "svc install" (Index gives the word's position).</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class VerbAttribute : Attribute
	{
		public VerbAttribute(string name) { Name = name; }
		public string Name { get; }
		public string HelpText { get; set; }
		public int Index { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class OptionAttribute : Attribute
	{
		public OptionAttribute(string longName) { LongName = longName; }
		public string LongName { get; }
	}
}

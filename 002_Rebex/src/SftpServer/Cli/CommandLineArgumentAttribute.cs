using System;
using Rebex.CmdParse;

namespace Rebex.SftpServer.Cli
{
	/// <summary>An option of a program without verbs, which may be required.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class CommandLineArgumentAttribute : OptionAttribute
	{
		public CommandLineArgumentAttribute(string name) : base(name)
		{
		}
	}
}

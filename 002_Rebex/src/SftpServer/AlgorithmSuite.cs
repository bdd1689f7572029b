using System.Collections.Generic;
using System.Linq;

namespace Rebex.SftpServer
{
	/// <summary>
	/// Algorithm names of one kind, grouped under macros such as "__MODERN". Expanding a list
	/// replaces each macro with its names (recursively) and keeps the other names as they are,
	/// in order and without repeats.
	/// </summary>
	internal sealed class AlgorithmSuite
	{
		private readonly Dictionary<string, string[]> _macros;

		public AlgorithmSuite(Dictionary<string, string[]> macros)
		{
			_macros = macros;
		}

		public string[] Expand(string[] algsOrMacros)
		{
			return algsOrMacros.SelectMany(ExpandOne).Distinct().ToArray();
		}

		private IEnumerable<string> ExpandOne(string algOrMacro)
		{
			return _macros.TryGetValue(algOrMacro, out var names) ? names.SelectMany(ExpandOne) : new[] { algOrMacro };
		}
	}
}

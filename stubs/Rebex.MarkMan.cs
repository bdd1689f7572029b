// Stand-in for the console markdown renderer Rebex.MarkMan, which cannot be had here: a help page
// is shown as plain console text, headings highlighted, emphasis and code marks dropped.
namespace Rebex.MarkMan
{
	public struct CharInfo
	{
		public CharInfo(char character, ConsoleColor color) { Character = character; Color = color; }
		public char Character { get; }
		public ConsoleColor Color { get; }
	}

	public static class ConsoleWriter
	{
		public static void Write(IReadOnlyList<CharInfo[]> lines)
		{
			var original = Console.ForegroundColor;
			foreach (var line in lines)
			{
				foreach (var run in Runs(line))
				{
					Console.ForegroundColor = run.Color;
					Console.Write(run.Text);
				}
				Console.ForegroundColor = original;
				Console.WriteLine();
			}
		}

		private static IEnumerable<(ConsoleColor Color, string Text)> Runs(CharInfo[] line)
		{
			int start = 0;
			for (int i = 1; i <= line.Length; i++)
				if (i == line.Length || line[i].Color != line[start].Color)
				{
					yield return (line[start].Color, new string(line.Skip(start).Take(i - start).Select(c => c.Character).ToArray()));
					start = i;
				}
		}
	}
}

namespace Rebex.MarkMan.Renderers
{
	public static class BufferRenderer
	{
		public static IReadOnlyList<CharInfo[]> RenderDocument(string markdown)
		{
			var lines = new List<CharInfo[]>();
			foreach (var raw in markdown.Replace("\r", "").Split('\n'))
			{
				bool heading = raw.StartsWith("#");
				string text = (heading ? raw.TrimStart('#').Trim() : raw).Replace("**", "").Replace("`", "");
				var color = heading ? ConsoleColor.Yellow : Console.ForegroundColor;
				lines.Add(text.Select(c => new CharInfo(c, color)).ToArray());
			}
			return lines;
		}
	}
}

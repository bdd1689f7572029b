// Stand-in for the command line parser library Rebex.CmdParse, which cannot be had here.
// Only the members the programs call: the Verb, Option and Value attributes, Parser.Parse and
// HelpText. A verb is one or more leading words; options follow as "--name value" or "--flag".
using System.Reflection;
using Rebex.CmdParse.Errors;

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
	public class OptionAttribute : Attribute
	{
		public OptionAttribute(string longName) { LongName = longName; }
		public string LongName { get; }
		public bool Required { get; set; }
	}

	/// <summary>A positional value after the verb words.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class ValueAttribute : Attribute
	{
		public ValueAttribute(int index) { Index = index; }
		public int Index { get; }
		public string MetaName { get; set; }
	}

	public sealed class ParserOptions
	{
		public bool CaseSensitiveOptionLongNames { get; set; } = true;
		public bool AllowDashStrippingOptionLongNames { get; set; }
		public bool ShowWarningWhenNotInCanonicalForm { get; set; }
	}

	/// <summary>The outcome; Instance is null when no verb matched.</summary>
	public abstract class ParseResult
	{
		protected ParseResult(object instance) { Instance = instance; }
		public object Instance { get; }
	}

	public sealed class Parsed : ParseResult
	{
		public Parsed(object instance, IEnumerable<IError> warnings) : base(instance) { Warnings = warnings; }
		public IEnumerable<IError> Warnings { get; }
	}

	public sealed class NotParsed : ParseResult
	{
		public NotParsed(object instance, BindingResult bindingResult) : base(instance) { BindingResult = bindingResult; }
		public BindingResult BindingResult { get; }
	}

	public sealed class BindingResult
	{
		public BindingResult(Type type, IReadOnlyList<IError> errors) { Type = type; Errors = errors; }
		public Type Type { get; }
		public IReadOnlyList<IError> Errors { get; }
	}

	public static class Parser
	{
		public static ParseResult Parse(Type[] verbTypes, string[] args, ParserOptions options)
		{
			// The verb with the most leading words matching the arguments wins; a type without
			// verbs takes any arguments.
			var match = verbTypes
				.Select(t => (Type: t, Words: VerbWords(t)))
				.Where(v => v.Words.Length <= args.Length && v.Words.Select((w, i) => w == args[i]).All(b => b))
				.OrderByDescending(v => v.Words.Length)
				.FirstOrDefault();
			if (match.Type == null)
				return new NotParsed(null, new BindingResult(null, new IError[] { new Error("Unknown verb '" + string.Join(" ", args.Take(1)) + "'.") }));

			var instance = Activator.CreateInstance(match.Type);
			var errors = new List<IError>();
			var warnings = new List<IError>();
			var seen = new HashSet<PropertyInfo>();
			var comparison = options.CaseSensitiveOptionLongNames ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			var properties = match.Type.GetProperties();
			int position = 0;

			for (int i = match.Words.Length; i < args.Length; i++)
			{
				string arg = args[i];
				string name = arg.StartsWith("--") ? arg.Substring(2) : options.AllowDashStrippingOptionLongNames ? arg.TrimStart('-') : null;
				var property = name == null ? null : properties.FirstOrDefault(p => string.Equals(p.GetCustomAttribute<OptionAttribute>()?.LongName, name, comparison));
				if (property == null)
				{
					var value = properties.FirstOrDefault(p => p.GetCustomAttribute<ValueAttribute>()?.Index == position);
					if (value != null && !arg.StartsWith("-"))
					{
						position++;
						Bind(instance, value, arg, errors);
						seen.Add(value);
					}
					else
						errors.Add(new Error("Unknown option '" + arg + "'."));
					continue;
				}

				string canonical = "--" + property.GetCustomAttribute<OptionAttribute>().LongName;
				if (options.ShowWarningWhenNotInCanonicalForm && arg != canonical)
					warnings.Add(new Error("Option '" + arg + "' is not in its canonical form '" + canonical + "'."));
				seen.Add(property);
				if (property.PropertyType == typeof(bool))
					property.SetValue(instance, true);
				else if (i + 1 < args.Length)
					Bind(instance, property, args[++i], errors);
				else
					errors.Add(new Error("Option '" + canonical + "' needs a value."));
			}

			foreach (var required in properties.Where(p => p.GetCustomAttribute<OptionAttribute>()?.Required == true && !seen.Contains(p)))
				errors.Add(new Error("Required option '--" + required.GetCustomAttribute<OptionAttribute>().LongName + "' is missing."));

			return errors.Count == 0
				? new Parsed(instance, warnings)
				: new NotParsed(instance, new BindingResult(match.Type, errors));
		}

		private static void Bind(object instance, PropertyInfo property, string text, List<IError> errors)
		{
			var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
			try
			{
				property.SetValue(instance, type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture));
			}
			catch (Exception e) when (e is FormatException or ArgumentException or OverflowException or InvalidCastException)
			{
				errors.Add(new Error("Invalid value '" + text + "' for '" + (property.GetCustomAttribute<OptionAttribute>() is { } o ? "--" + o.LongName : property.Name) + "'."));
			}
		}

		internal static string[] VerbWords(Type type) =>
			type.GetCustomAttributes<VerbAttribute>(true).OrderBy(v => v.Index).Select(v => v.Name).ToArray();
	}

	public static class HelpText
	{
		/// <summary>The command and its options, e.g. "prog svc install [--su &lt;value&gt;] ...".</summary>
		public static string Usage(Type type, string programName)
		{
			var parts = new List<string> { VerbCommand(type, programName) };
			foreach (var property in type.GetProperties())
			{
				if (property.GetCustomAttribute<ValueAttribute>() is { } value)
					parts.Add("<" + (value.MetaName ?? property.Name) + ">");
				else if (property.GetCustomAttribute<OptionAttribute>() is { } option)
				{
					string text = "--" + option.LongName + (property.PropertyType == typeof(bool) ? "" : " <value>");
					parts.Add(option.Required ? text : "[" + text + "]");
				}
			}
			return string.Join(" ", parts);
		}

		public static string VerbCommand(Type type, string programName) =>
			string.Join(" ", new[] { programName }.Concat(Parser.VerbWords(type)));
	}
}

namespace Rebex.CmdParse.Errors
{
	public interface IError
	{
	}

	internal sealed class Error : IError
	{
		private readonly string _message;
		public Error(string message) { _message = message; }
		public override string ToString() => _message;
	}
}

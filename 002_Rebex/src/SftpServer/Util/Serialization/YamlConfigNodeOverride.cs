using System;
using System.Collections.Generic;
using Serilog;
using YamlDotNet.Core;

namespace Rebex.SftpServer.Util.Serialization
{
	/// <summary>
	/// Takes over keys of a <typeparamref name="T"/> mapping while it is read: <see cref="Override"/>
	/// returns true for a key it consumed, and the actions it defers run on the finished object.
	/// </summary>
	internal abstract class YamlConfigNodeOverride<T>
	{
		private readonly List<Action<T>> _onPerformOverride = new List<Action<T>>();

		public abstract bool Override(object obj, string name, IParser parser, Func<IParser, Type, object> nestedObjectDeserializer);

		protected void Warn(string name, string replacement, string version)
		{
			Log.Warning("Configuration key '{Name:l}' is deprecated since version {Version:l}, use {Replacement:l} instead.", name, version, replacement);
		}

		protected TV ReadObject<TV>(IParser parser, Func<IParser, Type, object> nestedObjectDeserializer)
		{
			return (TV)nestedObjectDeserializer(parser, typeof(TV));
		}

		protected void AddOnPerformOverride(Action<T> action)
		{
			_onPerformOverride.Add(action);
		}

		internal void PerformOverride(T obj)
		{
			foreach (var action in _onPerformOverride)
				action(obj);
		}
	}
}

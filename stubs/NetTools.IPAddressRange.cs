// Stand-in for the IPAddressRange package (NetTools), which is not served here. It takes a single
// address, a CIDR block ("10.0.0.0/8", over System.Net.IPNetwork) or a range "first-last".
using System.Net;

namespace NetTools
{
	public class IPAddressRange
	{
		/// <summary>
		/// Private here; NetTools exposes the bounds as public Begin and End properties.
		/// </summary>
		private readonly IPAddress _begin, _end;
		private readonly IPNetwork? _network;

		private IPAddressRange(IPAddress begin, IPAddress end, IPNetwork? network)
		{
			_begin = begin; _end = end; _network = network;
		}

		public static IPAddressRange Parse(string text)
		{
			if (text == null) throw new ArgumentNullException(nameof(text));
			text = text.Trim();
			// Only a prefix length may follow the slash here; NetTools also accepts a mask like
			// 255.255.255.0.
			if (text.Contains('/'))
				return new IPAddressRange(null, null, IPNetwork.Parse(text));
			int dash = text.IndexOf('-');
			if (dash > 0)
			{
				var begin = IPAddress.Parse(text.Substring(0, dash).Trim());
				var end = IPAddress.Parse(text.Substring(dash + 1).Trim());
				if (begin.AddressFamily != end.AddressFamily || Compare(begin, end) > 0)
					throw new FormatException("Invalid IP address range: " + text);
				return new IPAddressRange(begin, end, null);
			}
			var single = IPAddress.Parse(text);
			return new IPAddressRange(single, single, null);
		}

		public static bool TryParse(string text, out IPAddressRange range)
		{
			try { range = Parse(text); return true; }
			catch (Exception e) when (e is FormatException or ArgumentException) { range = null; return false; }
		}

		public bool Contains(IPAddress address)
		{
			if (address.IsIPv4MappedToIPv6) address = address.MapToIPv4();
			if (_network is IPNetwork network)
				return network.Contains(address);
			return address.AddressFamily == _begin.AddressFamily && Compare(_begin, address) <= 0 && Compare(address, _end) <= 0;
		}

		private static int Compare(IPAddress a, IPAddress b) =>
			a.GetAddressBytes().AsSpan().SequenceCompareTo(b.GetAddressBytes());

		public override string ToString() => _network?.ToString() ?? (_begin.Equals(_end) ? _begin.ToString() : _begin + "-" + _end);
	}
}

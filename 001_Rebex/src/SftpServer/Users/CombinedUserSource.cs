/*
 * Merges the users from two injected sources into one array and writes each configured allow and
 * deny entry to the debug log. The constructor rejects a null for any dependency.
 */
using System.Collections.Immutable;
using Serilog;

namespace Rebex.SftpServer.Users;

public class CombinedUserSource
{
	private readonly analy configuration;
	private readonly ijigw firstUserSource;
	private readonly iztpv secondUserSource;

	public CombinedUserSource(ijigw firstSource, iztpv secondSource, analy config)
	{
		configuration = config ?? throw new ArgumentNullException(nameof(config));
		firstUserSource = firstSource ?? throw new ArgumentNullException(nameof(firstSource));
		secondUserSource = secondSource ?? throw new ArgumentNullException(nameof(secondSource));
	}

	public async Task<sjixu[]> GetUsersAsync()
	{
		// The sources are awaited one after the other, not in parallel, so second-source users
		// come first in the result.
		var secondUsers = await secondUserSource.dpjbi().ConfigureAwait(continueOnCapturedContext: false);
		var firstUsers = await firstUserSource.dpjbi().ConfigureAwait(continueOnCapturedContext: false);
		// Concat keeps duplicates across the sources, and nothing later changes the array.
		var result = secondUsers.Concat(firstUsers).ToArray();
		utdwj[] allowed = configuration.ccigp.Allow;
		foreach (utdwj it in allowed)
		{
			Log.Debug("allow: {@entry}", it.ToString());
		}
		utdwj[] denied = configuration.ccigp.Deny;
		foreach (utdwj entry in denied)
		{
			Log.Debug("deny: {@e}", entry.ToString());
		}
		return result;
	}
}

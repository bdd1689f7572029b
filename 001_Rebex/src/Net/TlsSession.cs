namespace Rebex.Net
{
	using System;
	using System.Collections;
	using Rebex.Security;
	using Rebex.Security.Certificates;
	using Rebex.Net.Servers;

	/// <summary>
	/// Represents a single TLS session.
	/// </summary>
	public class TlsSession
	{
		/// <summary>
		/// Gets session identifier.
		/// </summary>
		internal string SessionId => _id;

		/// <summary>
		/// Returns session identifier.
		/// </summary>
		/// <returns>String representation of this instance.</returns>
		public override string ToString()
		{
			return _id;
		}

		/// <summary>
		/// Obtains the time when the current session was last used.
		/// </summary>
		internal int LastUsed => _lastUsed;

		/// <summary>
		/// Obtains the time when the current session was used for the first time.
		/// </summary>
		internal int FirstUsed => _firstUsed;

		/// <summary>
		/// Notes completion of a secured connection using the current session.
		/// </summary>
		internal void Used()
		{
			// Caps the counter so a long-lived session cannot wrap it to a negative value;
			// CleanSessionPool only distinguishes zero from non-zero.
			if (_useCount < int.MaxValue)
			{
				_useCount++;
			}
			// TickCount is a signed millisecond counter that wraps roughly every 24.9 days; ages
			// are taken as unchecked differences, which stay correct across one wrap.
			_lastUsed = Environment.TickCount;
		}

		/// <summary>
		/// Holds a ticket only for sessions built from a CryptoSessionTicket; the other
		/// constructors leave it as None.
		/// </summary>
		private readonly Option<CryptoSessionTicket> _pskSessionTicket;

		/// <summary>
		/// TLS session identifier.
		/// </summary>
		private string _id;

		/// <summary>
		/// The time when this session was last used (<see cref="Environment.TickCount"/>).
		/// </summary>
		private int _lastUsed;

		/// <summary>
		/// The time when this session was used for the first time (<see cref="Environment.TickCount"/>).
		/// </summary>
		private int _firstUsed;

		/// <summary>
		/// TLS session identifier (raw bytes).
		/// </summary>
		private byte[] _ID;

		/// <summary>
		/// Master secret.
		/// </summary>
		private byte[] _masterSecret;

		/// <summary>
		/// Client's certificate.
		/// </summary>
		private CertificateChain _clientCertificateChain;

		/// <summary>
		/// Server's certificate.
		/// </summary>
		private CertificateChain _serverCertificateChain;

		/// <summary>
		/// Number of uses.
		/// </summary>
		private int _useCount;

		/// <summary>
		/// Session pool.
		/// </summary>
		private static Hashtable _cache = new Hashtable();

		/// <summary>
		/// Time (<see cref="Environment.TickCount"/>) when the last removal of abandoned sessions was performed.
		/// </summary>
		private static int _lastRemoved = Environment.TickCount;

		/// <summary>
		/// Lock object serializing access to session pool in a multi-thread environment.
		/// </summary>
		internal static object SyncRoot => _cache.SyncRoot;

		/// <summary>
		/// Determines whether the specified session is available to the caller.
		/// </summary>
		/// <param name="sessionId">The identifier of the session.</param>
		/// <returns>True if the session exists, false otherwise.</returns>
		internal static bool IsAvailable(string sessionId)
		{
			lock (SyncRoot)
			{
				return _cache.ContainsKey(sessionId);
			}
		}

		/// <summary>
		/// Adds specified TLS session into the session pool.
		/// </summary>
		/// <param name="sessionId">The identifier of the session.</param>
		/// <param name="session">The session to be added.</param>
		/// <exception cref="ArgumentException">If there is an existing session with <c>session</c> identifier.</exception>
		internal static void AddSession(string sessionId, TlsSession session)
		{
			lock (SyncRoot)
			{
				// A reserved placeholder has a null SessionId, so it may be replaced here; only a
				// fully added session causes the exception.
				TlsSession found = _cache[sessionId] as TlsSession;
				if (found != null && found.SessionId != null)
				{
					throw new ArgumentException("This session was already added into session cache.");
				}

				// Add session into session pool.
				_cache[sessionId] = session;
			}
		}

		/// <summary>
		/// Reserves Session ID in session pool to be used later.
		/// </summary>
		/// <param name="sessionId">Session ID to reserve.</param>
		internal static void ReserveSessionID(string sessionId)
		{
			lock (SyncRoot)
			{
				// Hashtable.Add throws ArgumentException if the ID is already present, so a
				// reservation never overwrites an existing entry. The placeholder has a null text
				// ID and master secret.
				_cache.Add(sessionId, new TlsSession(null, null, null, null, null));
			}
		}

		/// <summary>
		/// Gets a session by its specified id from session cache.
		/// </summary>
		/// <param name="sessionId">Session Id.</param>
		/// <returns>The session if it exists and is not just reserved, <c>null</c> otherwise.</returns>
		internal static TlsSession GetSession(string sessionId)
		{
			TlsSession obj;
			lock (SyncRoot)
			{
				obj = _cache[sessionId] as TlsSession;
			}

			if (obj != null)
			{
				// Reserved placeholders and ticket-based sessions carry no master secret; both are
				// reported as absent and are not counted as used.
				if (obj._masterSecret == null)
					return null;

				// A successful lookup counts as reuse, raising UseCount above zero and refreshing
				// LastUsed for the cleanup rules.
				obj.Used();
			}

			return obj;
		}

		/// <summary>
		/// Converts binary session identifier to textual representation.
		/// </summary>
		/// <param name="sessionID">Binary session identifier.</param>
		/// <returns>Requested textual representation.</returns>
		internal static string BinaryToTextSessionID(byte[] sessionID)
		{
			if (sessionID == null || sessionID.Length == 0)
				return null;

			// Padding is removed: 32 bytes give 44 Base64 characters ending in one "=", which is
			// dropped, leaving 43. Null or empty input yields null.
			return Convert.ToBase64String(sessionID, 0, sessionID.Length).TrimEnd('=');
		}

		/// <summary>
		/// Performs session pool cleaning - when at least 60 seconds passed since start or the last cleaning and there are at least 100 sessions in the pool,
		/// never reused sessions idle for over 5 minutes are removed, as well as other sessions idle for over 30 minutes,
		/// older than 24 hours counted from first use, or with an expired PSK ticket.
		/// </summary>
		internal static void CleanSessionPool()
		{
			lock (SyncRoot)
			{
				int now = Environment.TickCount;
				// At most one scan per 60 000 ms, measured with wrap-tolerant subtraction.
				if (now - _lastRemoved < 60000)
					return;

				// Pools with fewer than 100 entries are left alone regardless of session age.
				if (_cache.Count < 100)
					return;
				_lastRemoved = now;

				// IDs are collected first because a Hashtable cannot be changed while its Values
				// are being enumerated.
				ArrayList list = new ArrayList();
				foreach (TlsSession session in _cache.Values)	// scanning for abandoned sessions
				{
					int sinceLastUsed = now - session.LastUsed;
					// Thresholds are in milliseconds: 300 000 is 5 minutes for sessions never
					// resumed, 1 800 000 is 30 minutes idle otherwise, 86 400 000 is 24 hours
					// since first use.
					if (session.UseCount == 0)
					{
						if (sinceLastUsed > 300000)
							list.Add(session.SessionId);
					}
					else if (sinceLastUsed > 1800000)
					{
						list.Add(session.SessionId);
					}
					// removing sessions first used more than 24 hours ago
					else if (now - session.FirstUsed > 86400000)
					{
						list.Add(session.SessionId);
					}
					else
					{
						// Checked last, so ticket expiry only matters for sessions that passed the
						// idle and age limits.
						bool expired = session.PskSessionTicket.Match(ticket => ticket.IsExpired, () => false);
						if (expired)
							list.Add(session.SessionId);
					}
				}

				string[] abandoned = (string[])list.ToArray(typeof(string));
				for (int i = 0; i < abandoned.Length; i++)
				{
					// Reserved placeholders have a null SessionId; they can be listed but are
					// skipped here, so reservations stay in the pool.
					if (abandoned[i] != null)
						_cache.Remove(abandoned[i]);
				}
			}
		}

		/// <summary>
		/// Gets a byte representation of the session identifier.
		/// </summary>
		internal byte[] RawSessionID => _ID;

		/// <summary>
		/// Gets master secret for the session.
		/// </summary>
		internal byte[] MasterSecret => _masterSecret;

		/// <summary>
		/// Gets the client certificate chain.
		/// </summary>
		internal CertificateChain ClientCertificateChain => _clientCertificateChain;

		/// <summary>
		/// Gets the server certificate chain.
		/// </summary>
		internal CertificateChain ServerCertificateChain => _serverCertificateChain;

		/// <summary>
		/// Gets the number of uses.
		/// </summary>
		internal int UseCount => _useCount;

		internal Option<CryptoSessionTicket> PskSessionTicket => _pskSessionTicket;

		internal bool HasPskTicket => this.PskSessionTicket.HasValue;

		/// <summary>
		/// Creates a new TLS session.
		/// </summary>
		/// <param name="sessionID">The binary representation of the session ID.</param>
		/// <param name="masterSecret">The master secret.</param>
		/// <param name="serverCertificateChain">The server certificate chain.</param>
		/// <param name="clientCertificateChain">The client certificate chain.</param>
		internal TlsSession(byte[] sessionID, byte[] masterSecret, CertificateChain serverCertificateChain, CertificateChain clientCertificateChain)
			: this(BinaryToTextSessionID(sessionID), sessionID, masterSecret, serverCertificateChain, clientCertificateChain)
		{
		}

		/// <summary>
		/// Creates a new TLS session.
		/// </summary>
		/// <param name="sessionID">The textual representation of the session ID.</param>
		/// <param name="rawSessionID">The binary representation of the session ID.</param>
		/// <param name="masterSecret">The master secret.</param>
		/// <param name="serverCertificateChain">The server certificate chain.</param>
		/// <param name="clientCertificateChain">The client certificate chain.</param>
		private TlsSession(string sessionID, byte[] rawSessionID, byte[] masterSecret, CertificateChain serverCertificateChain, CertificateChain clientCertificateChain)
		{
			_id = sessionID;
			_ID = rawSessionID;

			// Both timestamps start equal, so a new session ages from its creation until it is
			// first reused.
			_firstUsed = _lastUsed = Environment.TickCount;
			_useCount = 0;

			_masterSecret = masterSecret;
			_clientCertificateChain = clientCertificateChain;
			_serverCertificateChain = serverCertificateChain;

			_pskSessionTicket = Option<CryptoSessionTicket>.None;
		}

		/// <summary>
		/// Ticket-based session: the text ID comes from the ticket, and there is no raw ID, master
		/// secret or certificate chain.
		/// </summary>
		internal TlsSession(CryptoSessionTicket pskSessionTicket)
			: this(pskSessionTicket.SessionId, null, null, null, null)
		{
			if (pskSessionTicket is null)
				throw new ArgumentNullException(nameof(pskSessionTicket));

			// Replaces the None set by the chained constructor; a readonly field may be assigned
			// in each constructor of the chain.
			_pskSessionTicket = (Option<CryptoSessionTicket>)pskSessionTicket;
		}
	}
}

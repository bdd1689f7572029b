namespace Rebex.Net.Servers.Core
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Provides methods for adding, removing, and retrieving users in the <see cref="Server&lt;T&gt;"/> collection.
	/// </summary>
	/// <typeparam name="T">Type of the user class.</typeparam>
	public abstract class UserCollection<T> : ICollection<T> where T : ServerUser
	{
		/// <summary>
		/// Inner users collection.
		/// </summary>
		private readonly IDictionary<string, Rebex.Net.Servers.ServerUser> _users;

		/// <summary>
		/// Creates a new instance of <see cref="UserCollection&lt;T&gt;"/> wrapping the specified dictionary.
		/// </summary>
		/// <param name="users">Dictionary of users.</param>
		internal UserCollection(IDictionary<string, Rebex.Net.Servers.ServerUser> users)
		{
			// The dictionary is wrapped, not copied, so changes through this collection and
			// through other holders of the same dictionary are visible to both.
			_users = users;
		}

		/// <summary>
		/// Converts specified <see cref="ServerUser"/> to its more specific form <typeparamref name="T"/>.
		/// </summary>
		/// <param name="serverUser">The <see cref="ServerUser"/> to convert.</param>
		/// <returns>The <paramref name="serverUser"/> converted to <typeparamref name="T"/>.</returns>
		internal abstract T Convert(Rebex.Net.Servers.ServerUser serverUser);

		/// <summary>
		/// Inserts a new user to the collection.
		/// </summary>
		/// <param name="user">The user to be inserted.</param>
		public void Add(T user)
		{
			if (user == null)
			{
				throw new ArgumentNullException(nameof(user));
			}

			// Checked first so a duplicate name gives InvalidOperationException rather than the
			// dictionary's own exception. Names are the keys, so uniqueness follows the
			// dictionary's comparer.
			if (this._users.ContainsKey(user.Name))
			{
				throw new InvalidOperationException("The user with specified name already exists.");
			}

			// The T instance itself is stored; the indexer and enumerator return it unchanged
			// because it already is a T.
			this._users.Add(user.Name, user);
		}

		/// <summary>
		/// Removes all users from the collection.
		/// </summary>
		public void Clear()
		{
			this._users.Clear();
		}

		/// <summary>
		/// Gets the user with the specified name.
		/// </summary>
		/// <param name="userName">The user name of the user to get.</param>
		public T this[string userName]
		{
			get
			{
				// A missing name yields null rather than an exception.
				if (this._users.TryGetValue(userName, out Rebex.Net.Servers.ServerUser user))
				{
					if (user is T u)
					{
						return u;
					}

					// Convert runs on every read of an entry that is not already a T; no converted
					// result is cached here.
					return this.Convert(user);
				}

				return null;
			}
		}

		/// <summary>
		/// Determines whether a user with specified name is in the collection.
		/// </summary>
		/// <param name="userName">The name of the user to locate in the collection.</param>
		/// <returns><b>True</b> if the user is found in the collection; otherwise, <b>False</b>.</returns>
		public bool Contains(string userName)
		{
			// A null name is treated as absent here, while Remove(string) throws for null.
			if (userName == null)
			{
				return false;
			}

			return this._users.ContainsKey(userName);
		}

		/// <summary>
		/// Determines whether a user is in the collection.
		/// </summary>
		/// <param name="user">The user to locate in the collection.</param>
		/// <returns><b>True</b> if the user is found in the collection; otherwise, <b>False</b>.</returns>
		public bool Contains(T user)
		{
			if (user == null)
			{
				return false;
			}

			if (!this._users.TryGetValue(user.Name, out Rebex.Net.Servers.ServerUser found))
			{
				return false;
			}

			// Equal names are not enough: the stored entry must be the very object returned by
			// GetInnerUser, so a different user object with the same name is not contained.
			if (ReferenceEquals(user.GetInnerUser(), found))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Copies the users as the enumerator gives them, so stored objects that are not a T pass through Convert.
		/// </summary>
		void ICollection<T>.CopyTo(T[] array, int index)
		{
			foreach (T user in this)
				array[index++] = user;
		}

		/// <summary>
		/// Gets the number of users contained in the collection.
		/// </summary>
		public int Count => this._users.Count;

		bool ICollection<T>.IsReadOnly => false;

		/// <summary>
		/// Removes a user with the specified name.
		/// </summary>
		/// <param name="userName">The name of the user to remove from the collection.</param>
		/// <returns><b>True</b> if the user was found in the collection; otherwise, <b>False</b>.</returns>
		public bool Remove(string userName)
		{
			if (userName == null)
				throw new ArgumentNullException(nameof(userName));

			return _users.Remove(userName);
		}

		/// <summary>
		/// Removes the specified user.
		/// </summary>
		/// <param name="user">The user to remove from the collection.</param>
		/// <returns><b>True</b> if the user was found in the collection; otherwise, <b>False</b>.</returns>
		public bool Remove(T user)
		{
			if (user == null)
				throw new ArgumentNullException(nameof(user));
			// Same identity rule as Contains(T): a same-named but different user is left in place
			// and false is returned.
			if (!_users.TryGetValue(user.Name, out ServerUser found))
				return false;

			// Check reference equality.
			if (!ReferenceEquals(user.GetInnerUser(), found))
				return false;

			// Users match, we can remove it.
			_users.Remove(user.Name);
			return true;
		}

		/// <summary>
		/// Returns the enumerator that travels through all users.
		/// </summary>
		/// <returns>The enumerator of the users.</returns>
		public IEnumerator<T> GetEnumerator()
		{
			// Items are converted lazily as Current is read, not when enumeration starts.
			return new ConvertingEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Class wrapping external <see cref="ServerUser"/> enumerator to produce <typeparamref name="T"/> items.
		/// </summary>
		private class ConvertingEnumerator : IEnumerator<T>
		{
			/// <summary>
			/// The collection this enumerator was bound to.
			/// </summary>
			private readonly UserCollection<T> _collection;

			/// <summary>
			/// The underlying enumerator.
			/// </summary>
			private readonly IEnumerator<ServerUser> _inner;

			/// <summary>
			/// Creates <see cref="ConvertingEnumerator"/> for the specified collection.
			/// </summary>
			/// <param name="collection">The collection to enumerate items in.</param>
			public ConvertingEnumerator(UserCollection<T> collection)
			{
				_collection = collection;
				_inner = collection._users.Values.GetEnumerator();
			}

			T IEnumerator<T>.Current
			{
				get
				{
					// Mirrors the indexer: stored T instances pass through, others go through
					// Convert on each access.
					if (_inner.Current is T obj)
					{
						// Already T.
						return obj;
					}

					// Convert.
					return _collection.Convert(_inner.Current);
				}
			}

			void IDisposable.Dispose()
			{
				_inner.Dispose();
			}

			object IEnumerator.Current => ((IEnumerator<T>)this).Current;

			bool IEnumerator.MoveNext()
			{
				return _inner.MoveNext();
			}

			void IEnumerator.Reset()
			{
				_inner.Reset();
			}
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using Rebex.Utils.Generic;

namespace Rebex.Net.Servers.Core
{
	/// <summary>
	/// Represents a collection of users.
	/// </summary>
	public abstract class UserCollection<T> : ICollection<T> where T : ServerUserBase
	{
		/// <summary>
		/// Keyed by user name, so names are unique; values may be any ServerUserBase, not only T.
		/// </summary>
		private readonly IDictionary<string, ServerUserBase> _users;

		/// <summary>
		/// Used when a stored user is not already a T, to present it as one.
		/// </summary>
		internal abstract T Convert(ServerUserBase serverUser);

		internal UserCollection(IDictionary<string, ServerUserBase> users)
		{
			_users = users;
		}

		/// <summary>
		/// Adds the user to the collection.
		/// </summary>
		/// <exception cref="InvalidOperationException">User with the same name is already present in the collection.</exception>
		public void Add(T user)
		{
			if (user == null) throw new ArgumentNullException("user");
			// Duplicate names are refused explicitly instead of relying on the dictionary's own
			// exception.
			if (_users.ContainsKey(user.UserName)) throw new InvalidOperationException("The user with specified name already exists.");
			_users.Add(user.UserName, user);
		}

		/// <summary>
		/// Removes all users from the collection.
		/// </summary>
		public void Clear()
		{
			_users.Clear();
		}

		/// <summary>
		/// Gets a user with specified name.
		/// </summary>
		/// <returns>The user. If the user with specified name is not present, null.</returns>
		public T this[string userName]
		{
			get
			{
				ServerUserBase user;
				// A missing name leaves user null, so the indexer returns null rather than
				// throwing.
				_users.TryGetValue(userName, out user);
				if (user == null) return null;
				var result = user as T;
				// A stored user of type T is returned directly; any other is converted on each
				// read.
				if (result != null) return result;
				result = Convert(user);
				return result;
			}
		}

		/// <summary>
		/// Determines whether the collection contains a user with specified name.
		/// </summary>
		/// <returns>true if specified user name is found in the collection; false, otherwise.</returns>
		public bool Contains(string userName)
		{
			// Null is answered false here, while Remove(string) throws for it.
			if (userName == null) return false;
			return _users.ContainsKey(userName);
		}

		/// <summary>
		/// Determines whether the collection contains specified user.
		/// </summary>
		/// <returns>true if specified user is found in the collection; false, otherwise.</returns>
		public bool Contains(T user)
		{
			if (user == null) return false;
			if (!_users.TryGetValue(user.UserName, out ServerUserBase found)) return false;
			// A same-named user counts only when its internal object is the very one stored, so a
			// different object with the same name is not found.
			return ReferenceEquals(user.GetInternal(), found);
		}

		/// <summary>
		/// Copies the collection to an array.
		/// </summary>
		/// <param name="array">The target array.</param>
		/// <param name="index">The index in the target array at which copying begins.</param>
		void ICollection<T>.CopyTo(T[] array, int index)
		{
			// Copies the users as the enumerator gives them, converted where needed.
			foreach (T user in this)
				array[index++] = user;
		}

		public int Count => _users.Count;

		bool ICollection<T>.IsReadOnly => false;

		/// <summary>
		/// Removes a user with specified name from the collection.
		/// </summary>
		/// <returns>True if removed; false if the user was not found in the collection.</returns>
		public bool Remove(string userName)
		{
			if (userName == null) throw new ArgumentNullException("userName");
			return _users.Remove(userName);
		}

		/// <summary>
		/// Removes the specified user from the collection.
		/// </summary>
		/// <returns>True if removed; false if the user was not found in the collection.</returns>
		public bool Remove(T user)
		{
			if (user == null) throw new ArgumentNullException("user");
			if (!_users.TryGetValue(user.UserName, out ServerUserBase found)) return false;
			// A different object under the same name is left in place and false is returned.
			if (!ReferenceEquals(user.GetInternal(), found)) return false;
			_users.Remove(user.UserName);
			return true;
		}

		/// <summary>
		/// Returns an enumerator that can be used to iterate through the collection.
		/// </summary>
		/// <returns>Enumerator for the collection.</returns>
		public IEnumerator<T> GetEnumerator() => new ConvertingEnumerator(this);

		/// <summary>
		/// Wraps the dictionary's enumerator and converts each user to T when it is read.
		/// </summary>
		private class ConvertingEnumerator : IEnumerator<T>
		{
			private readonly UserCollection<T> _collection;
			private readonly IEnumerator<ServerUserBase> _inner;

			public ConvertingEnumerator(UserCollection<T> collection)
			{
				_collection = collection;
				_inner = _collection._users.Values.GetEnumerator();
			}

			/// <summary>
			/// Converts on each read, so reading Current twice may give two different T objects for
			/// one user.
			/// </summary>
			T IEnumerator<T>.Current => (_inner.Current as T) ?? _collection.Convert(_inner.Current);

			void IDisposable.Dispose() => _inner.Dispose();

			/// <summary>
			/// The non-generic Current gives the same converted user as the typed one.
			/// </summary>
			object IEnumerator.Current => ((IEnumerator<T>)this).Current;

			bool IEnumerator.MoveNext() => _inner.MoveNext();

			void IEnumerator.Reset() => _inner.Reset();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

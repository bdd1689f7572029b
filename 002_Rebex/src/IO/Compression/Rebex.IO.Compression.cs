using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Rebex.IO.Compression
{
	/// <summary>
	/// Provides data for progress related events.
	/// </summary>
	[Serializable()]
	public class ZipProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs
	{
		ArchiveOperation _operation;
		ArchiveOperationStep _step;
		string _archiveItemPath;
		string _externalItemPath;
		long _currentFileLength;
		DateTime? _currentFileLastWriteTime;
		int _filesTotal;
		int _filesProcessed;
		int _filesProcessedSuccessfully;
		long _bytesTotal;
		long _bytesProcessed;
		long _currentFileBytesProcessed;

		/// <summary>
		/// Returns the type of the operation that invoked the event.
		/// </summary>
		public ArchiveOperation Operation
		{
			get
			{
				return _operation;
			}
		}

		/// <summary>
		/// Gets the current operation step.
		/// </summary>
		public ArchiveOperationStep OperationStep
		{
			get
			{
				return _step;
			}
		}

		/// <summary>
		/// Returns the archive path of the item being processed.
		/// </summary>
		public string ArchiveItemPath
		{
			get
			{
				return _archiveItemPath;
			}
		}

		/// <summary>
		/// Returns the path of an item being saved to the archive or extracted from the archive.
		/// </summary>
		public string ExternalItemPath
		{
			get
			{
				return _externalItemPath;
			}
		}

		/// <summary>
		/// Gets the number of bytes of the file processed so far.
		/// The total size is given by the <see cref="CurrentFileLength"/> property.
		/// </summary>
		public long CurrentFileBytesProcessed
		{
			get
			{
				return _currentFileBytesProcessed;
			}
		}

		/// <summary>
		/// Gets the total size of the file being processed.
		/// </summary>
		public long CurrentFileLength
		{
			get
			{
				return _currentFileLength;
			}
		}

		/// <summary>
		/// Gets the last write time of the item in the archive or in the file system, depending on the current operation.
		/// </summary>
		public DateTime? CurrentFileLastWriteTime
		{
			get
			{
				return _currentFileLastWriteTime;
			}
		}

		/// <summary>
		/// Gets the number of items being processed in the current operation.
		/// </summary>
		public int FilesTotal
		{
			get
			{
				return _filesTotal;
			}
		}

		/// <summary>
		/// Gets the number of items processed so far in the current operation.
		/// </summary>
		public int FilesProcessed
		{
			get
			{
				return _filesProcessed;
			}
		}

		/// <summary>
		/// Returns the number of files successfully processed in the current operation.
		/// </summary>
		public int FilesProcessedSuccessfully
		{
			get
			{
				return _filesProcessedSuccessfully;
			}
		}

		/// <summary>
		/// Gets the total number of bytes being processed in the current operation.
		/// </summary>
		public long BytesTotal
		{
			get
			{
				return _bytesTotal;
			}
		}

		/// <summary>
		/// Gets the number of bytes processed so far in the total number of bytes being processed.
		/// </summary>
		public long BytesProcessed
		{
			get
			{
				return _bytesProcessed;
			}
		}

		/// <summary>
		/// <para>Deprecated. Old name of the <see cref="CurrentFileProgressPercentage"/> property.</para>
		/// <para>Gets the progress percentage value indicating the progress of the current operation.</para>
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("The CurrentFileProcessedPercentage property has been deprecated and will be removed. Use CurrentFileProgressPercentage property instead.", true)]
		public int CurrentFileProcessedPercentage
		{
			get
			{
				return CurrentFileProgressPercentage;
			}
		}

		/// <summary>
		/// Returns the progress percentage value indicating the progress of the current operation.
		/// </summary>
		public int CurrentFileProgressPercentage
		{
			get
			{
				return GetProgressPercentage(_operation, _step, _currentFileBytesProcessed, _currentFileLength);
			}
		}

		/// <summary>
		/// <para>Deprecated. Old name of the <see cref="ProgressPercentage"/> property.</para>
		/// <para>Gets the progress percentage value indicating the total progress of the operation.</para>
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("The ProcessedPercentage property has been deprecated and will be removed. Use ProgressPercentage property instead.", true)]
		public int ProcessedPercentage
		{
			get
			{
				return ProgressPercentage;
			}
		}

		/// <summary>
		/// Gets the progress percentage value indicating the total progress of the operation.
		/// </summary>
		public new int ProgressPercentage
		{
			get
			{
				return base.ProgressPercentage;
			}
		}

		/// <summary>
		/// Computes the overall percentage handed to the base ProgressChangedEventArgs. Note that
		/// the parameter order here is total before processed, while the four-argument overload
		/// takes processed before total.
		/// </summary>
		static int GetProgressPercentage(ArchiveOperation operation, ArchiveOperationStep step, int filesTotal,
			int filesProcessed, long bytesTotal, long bytesProcessed)
		{
			// Deleting measures progress by item count even when a byte total is known.
			if (operation == ArchiveOperation.Deleting)
				return GetProgressPercentage(operation, step, filesProcessed, filesTotal);

			// Other operations prefer bytes when a byte total is known, and fall back to item
			// counts when the byte total is zero or negative.
			if (bytesTotal > 0)
				return GetProgressPercentage(operation, step, bytesProcessed, bytesTotal);

			return GetProgressPercentage(operation, step, filesProcessed, filesTotal);
		}

		static int GetProgressPercentage(ArchiveOperation operation, ArchiveOperationStep step, long progress, long totalProgress)
		{
			// While items are being listed, each found entry counts as already complete, so found
			// steps report 100 whatever the counts are.
			if (operation == ArchiveOperation.GettingItems &&
				(step == ArchiveOperationStep.DirectoryFound || step == ArchiveOperationStep.FileFound))
				return 100;

			// if we know a total number, uses it
			if (totalProgress > 0)
			{
				// Integer division truncates, so the value only reaches 100 when progress equals
				// the total. Example: 999 of 1000 bytes gives 99, not 100. The clamp keeps
				// counters that overshoot the total, or go negative, within 0..100.
				int p = (int)((100 * progress) / totalProgress);
				p = Math.Min(100, p);
				return Math.Max(0, p);
			}

			// some steps imply no progress yet
			switch (step)
			{
				case ArchiveOperationStep.FileSearching:
				case ArchiveOperationStep.DirectoryFound:
				case ArchiveOperationStep.FileFound:
				case ArchiveOperationStep.ArchiveOpening:
				case ArchiveOperationStep.ArchiveLoading:
				case ArchiveOperationStep.ArchiveSaving:
				case ArchiveOperationStep.GlobalDataWriting:
					return 0;
			}

			// A zero total on any other step means there was nothing to process, so it counts as
			// finished. A negative total falls through to 0.
			if (totalProgress == 0)
				return 100;

			return 0;
		}

		/// <summary>
		/// Adds the increment to both the overall and the current-file byte counters. It returns
		/// true only when countMaxPercentage is set and the whole-number current-file percentage
		/// actually changed. This lets callers raise an event per percent step instead of per
		/// block. The base ProgressPercentage is fixed at construction and is not updated here.
		/// </summary>
		internal bool SetCurrentFileBytesProcessed(long bytesProcessed, bool countMaxPercentage)
		{
			_bytesProcessed += bytesProcessed;
			if (countMaxPercentage)
			{
				// The percentage has to be read before the current-file counter changes, or the
				// comparison below would always see equal values.
				int lastProcessed = CurrentFileProgressPercentage;
				_currentFileBytesProcessed += bytesProcessed;
				return lastProcessed != CurrentFileProgressPercentage;
			}
			
			_currentFileBytesProcessed += bytesProcessed;
			return false;
		}

		internal ZipProgressChangedEventArgs(ArchiveOperation operation, ArchiveOperationStep step,
			string archiveItemPath, string externalItemPath,
			long currentFileLength, DateTime? currentFileLastWriteTime, long currentFileBytesProcessed,
			int filesTotal, int filesProcessed, int filesProcessedSuccessfully, long bytesTotal, long bytesProcessed)
			: base(GetProgressPercentage(operation, step, filesTotal, filesProcessed, bytesTotal, bytesProcessed), null)
		{
			this._operation = operation;
			this._step = step;
			this._currentFileLength = currentFileLength;
			this._currentFileLastWriteTime = currentFileLastWriteTime;
			this._filesTotal = filesTotal;
			this._filesProcessed = filesProcessed;
			this._filesProcessedSuccessfully = filesProcessedSuccessfully;
			this._externalItemPath = externalItemPath;
			// DateTime.MinValue is treated as "no time known" and is stored as null.
			if (currentFileLastWriteTime == DateTime.MinValue) this._currentFileLastWriteTime = null;
			this._currentFileBytesProcessed = currentFileBytesProcessed;
			this._bytesProcessed = bytesProcessed;
			this._bytesTotal = bytesTotal;

			// Normalizes the archive path to a rooted form. A null path stays null, an empty path
			// or "." becomes the separator alone, and an already rooted path is kept as is.
			// Example: "dir/a.txt" becomes the separator followed by "dir/a.txt".
			this._archiveItemPath = archiveItemPath;
			if (archiveItemPath == null)
				return;
			if (archiveItemPath.Length == 0 || archiveItemPath == ".")
			{
				_archiveItemPath = PathHelper.DirectorySeparator.ToString();
				return;
			}

			// A leading "./" or ".\\" is stripped and not replaced by a separator. Example:
			// "./a.txt" becomes "a.txt", which is not rooted.
			if (archiveItemPath.StartsWith("./", StringComparison.Ordinal) || archiveItemPath.StartsWith(".\\", StringComparison.Ordinal))
			{
				_archiveItemPath = archiveItemPath.Remove(0, 2);
				return;
			}

			if (archiveItemPath[0] == '/')
				return;

			if (archiveItemPath[0] == '\\')
				return;

			_archiveItemPath = PathHelper.DirectorySeparator + archiveItemPath;
		}

		/// <summary>
		/// Copy constructor used by Clone. The percentage is passed in separately because the base
		/// class keeps it read-only.
		/// </summary>
		ZipProgressChangedEventArgs(ZipProgressChangedEventArgs source, int percent)
			: base(percent, null)
		{
			this._operation = source._operation;
			this._step = source._step;
			this._archiveItemPath = source._archiveItemPath;
			this._externalItemPath = source._externalItemPath;
			this._currentFileLength = source._currentFileLength;
			this._currentFileLastWriteTime = source._currentFileLastWriteTime;
			this._filesTotal = source._filesTotal;
			this._filesProcessed = source._filesProcessed;
			this._filesProcessedSuccessfully = source._filesProcessedSuccessfully;
			this._bytesTotal = source._bytesTotal;
			this._bytesProcessed = source._bytesProcessed;
			this._currentFileBytesProcessed = source._currentFileBytesProcessed;
		}

		/// <summary>
		/// Takes a snapshot with the overall percentage recomputed from the current counters.
		/// Listeners get a frozen copy while the original keeps being updated.
		/// </summary>
		internal ZipProgressChangedEventArgs Clone()
		{
			return new ZipProgressChangedEventArgs(this, GetProgressPercentage(_operation, _step, _filesTotal, _filesProcessed, _bytesTotal, _bytesProcessed));
		}

		internal static ZipProgressChangedEventArgs ForDataBlockProcessed(ArchiveOperation operation,
			string archiveItemPath, string externalItemPath, long currentFileLength, DateTime? currentFileLastWriteTime)
		{
			return ForDataBlockProcessed(operation, ArchiveOperationStep.FileDataBlockProcessed, archiveItemPath, externalItemPath, currentFileLength, currentFileLastWriteTime, 0);
		}

		/// <summary>
		/// Builds the args for a single-file operation. The file counts as one of one, and the file
		/// length doubles as the byte total.
		/// </summary>
		internal static ZipProgressChangedEventArgs ForDataBlockProcessed(ArchiveOperation operation, ArchiveOperationStep step,
			string archiveItemPath, string externalItemPath, long currentFileLength, DateTime? currentFileLastWriteTime, long currentFileBytesProcessed)
		{
			// when the operation is not complete, the "successfully processed files" is a 0 or 1,
			// depending on the step (complete => 1, otherwise => 0)
			int fileSuccess = (step == ArchiveOperationStep.FileProcessed) ? 1 : 0;
			// A failed file still counts as done so the item count advances, but it does not count
			// as a success.
			int fileDone = (step == ArchiveOperationStep.FileProcessed || step == ArchiveOperationStep.FileFailed) ? 1 : 0;
			return new ZipProgressChangedEventArgs(operation, step, archiveItemPath, externalItemPath,
				currentFileLength, currentFileLastWriteTime,
				currentFileBytesProcessed, 1, fileDone,
				fileSuccess, currentFileLength, currentFileBytesProcessed);
		}
	}

	/// <summary>
	/// <para>Provides data for shrink related events.</para>
	/// </summary>
	[Serializable()]
	public class ZipShrinkProgressEventArgs : System.ComponentModel.ProgressChangedEventArgs
	{
		ArchiveOperation _operation;
		long _currentItemLength;
		long _currentItemBytesProcessed;
		int _itemsTotal;
		int _itemsProcessed;
		long _bytesTotal;
		long _bytesProcessed;

		/// <summary>
		/// Gets the archive operation being performed.
		/// </summary>
		public ArchiveOperation Operation
		{
			get
			{
				return _operation;
			}
		}

		/// <summary>
		/// Gets the number of items to be shrunk.
		/// </summary>
		public int ItemsTotal
		{
			get
			{
				return _itemsTotal;
			}
		}

		/// <summary>
		/// Gets the number of items already shrunk.
		/// </summary>
		public int ItemsProcessed
		{
			get
			{
				return _itemsProcessed;
			}
		}

		/// <summary>
		/// Gets the percentage of the total information processed.
		/// </summary>
		public new int ProgressPercentage
		{
			get
			{
				return GetProgressPercentage(_bytesProcessed, _bytesTotal);
			}
		}

		/// <summary>
		/// Gets the percentage of the current item information processed.
		/// </summary>
		public int CurrentItemProgressPercentage
		{
			get
			{
				return GetProgressPercentage(_currentItemBytesProcessed, _currentItemLength);
			}
		}

		/// <summary>
		/// Unlike the ZipProgressChangedEventArgs version, this treats an unknown total (zero or
		/// less) as fully done, giving 100.
		/// </summary>
		static int GetProgressPercentage(long progress, long totalProgress)
		{
			if (totalProgress <= 0)
				return 100;

			// if we know a total number, uses it
			int p = (int)((100 * progress) / totalProgress);
			p = Math.Min(100, p);
			return Math.Max(0, p);
		}

		/// <summary>
		/// Starting a new item resets the per-item byte counter so its percentage starts again from
		/// 0.
		/// </summary>
		internal void SetCurrentItemLength(long newLength)
		{
			_currentItemLength = newLength;
			_currentItemBytesProcessed = 0;
		}

		/// <summary>
		/// Adds the increment to both the item and overall byte counters. It returns true only for
		/// current-item bytes, and then only when the item percentage or the overall percentage
		/// changed.
		/// </summary>
		internal bool SetNewBytesProcessed(long incrementBytes, bool currentItemBytes)
		{
			int lastCurrentItemPercent = 0;
			if (currentItemBytes)
				lastCurrentItemPercent = CurrentItemProgressPercentage;
			int lastProgressPercent = currentItemBytes ? ProgressPercentage : 0;

			_currentItemBytesProcessed += incrementBytes;
			_bytesProcessed += incrementBytes;

			if (!currentItemBytes)
				return false;

			if (lastCurrentItemPercent != CurrentItemProgressPercentage)
				return true;

			return lastProgressPercent != ProgressPercentage;
		}

		/// <summary>
		/// Counts a finished item and adds its remaining bytes to both counters. No change flag is
		/// returned.
		/// </summary>
		internal void IncrementItemsProcessed(long processedBytes)
		{
			_itemsProcessed++;
			_currentItemBytesProcessed += processedBytes;
			_bytesProcessed += processedBytes;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipShrinkProgressEventArgs"/> class.
		/// </summary>
		/// <param name="operation">The <see cref="ArchiveOperation"/> this instance refers to.</param>
		/// <param name="itemsTotal">The total number of items to be shrunk in this operation.</param>
		/// <param name="bytesTotal">The total number of bytes in the archive.</param>
		internal ZipShrinkProgressEventArgs(ArchiveOperation operation, int itemsTotal, long bytesTotal)
			: base(0, null)
		{
			this._operation = operation;
			this._itemsTotal = itemsTotal;
			this._bytesTotal = bytesTotal;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipShrinkProgressEventArgs"/> class.
		/// </summary>
		/// <param name="operation">The <see cref="ArchiveOperation"/> this instance refers to.</param>
		/// <param name="currentItemLength">The whole length of the current item.</param>
		/// <param name="currentItemBytesProcessed">The numbers of bytes of the current item processed.</param>
		/// <param name="itemsTotal">The total number of items to be shrunk in this operation.</param>
		/// <param name="itemsProcessed">The number of items already shrunk in this operation.</param>
		/// <param name="bytesTotal">The total number of bytes in the archive.</param>
		/// <param name="bytesProcessed">The total number of bytes in the archive already processed.</param>
		ZipShrinkProgressEventArgs(ArchiveOperation operation, long currentItemLength, long currentItemBytesProcessed, int itemsTotal, int itemsProcessed,
			long bytesTotal, long bytesProcessed)
			: base(GetProgressPercentage(bytesProcessed, bytesTotal), null)
		{
			this._operation = operation;
			this._currentItemLength = currentItemLength;
			this._currentItemBytesProcessed = currentItemBytesProcessed;
			this._itemsTotal = itemsTotal;
			this._itemsProcessed = itemsProcessed;
			this._bytesTotal = bytesTotal;
			this._bytesProcessed = bytesProcessed;
		}

		/// <summary>
		/// Snapshot for listeners, with the overall percentage recomputed from the current byte
		/// counters.
		/// </summary>
		internal ZipShrinkProgressEventArgs Clone()
		{
			return new ZipShrinkProgressEventArgs(_operation, _currentItemLength, _currentItemBytesProcessed, _itemsTotal, _itemsProcessed, _bytesTotal, _bytesProcessed);
		}
	}

	/// <summary>
	/// <para>Provides data for the password required event.</para>
	/// </summary>
	[Serializable()]
	public class ZipPasswordRequiredEventArgs : EventArgs
	{
		ArchivePasswordReason _reason;
		string _archiveItemPath;
		string _externalItemPath;
		string _password;
		ArchivePasswordActions _possibleActions;
		ArchivePasswordActions _action;

		/// <summary>
		/// Gets the reason for the event to fire.
		/// </summary>
		public ArchivePasswordReason Reason
		{
			get
			{
				return _reason;
			}
		}

		/// <summary>
		/// Returns the archive path of the item being accessed.
		/// </summary>
		public string ArchiveItemPath
		{
			get
			{
				return _archiveItemPath;
			}
		}

		/// <summary>
		/// Returns the path of an item being extracted from the archive.
		/// </summary>
		public string ExternalItemPath
		{
			get
			{
				return _externalItemPath;
			}
		}

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
			}
		}

		/// <summary>
		/// Gets the operations that can be used at the particular situation.
		/// </summary>
		public ArchivePasswordActions PossibleActions
		{
			get
			{
				return _possibleActions;
			}
		}

		/// <summary>
		/// Gets or sets the operation to perform.
		/// </summary>
		/// <exception cref="InvalidOperationException"><paramref name="value"/> contains an invalid action for the
		/// current event.</exception>
		public ArchivePasswordActions Action
		{
			get
			{
				return _action;
			}
			set
			{
				// Undefined enum values are rejected first. Then any combination of flags outside
				// PossibleActions throws InvalidOperationException.
				EnumValidator.Check(value, "value");
				if (!IsActionPossible(value))
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
						"The specified action ({0}) cannot be selected in the current state. Use the PossibleActions property or the IsActionPossible method to determine whether an action is possible.", value));
				_action = value;
			}
		}

		/// <summary>
		/// The default action is UsePassword. When jumpOverSkip is set, SkipFile is left out of the
		/// possible actions, so a handler can only supply a password or cancel.
		/// </summary>
		internal ZipPasswordRequiredEventArgs(ArchivePasswordReason reason, string archiveItemPath, string externalItemPath, bool jumpOverSkip)
		{
			_action = ArchivePasswordActions.UsePassword;
			this._reason = reason;
			this._archiveItemPath = archiveItemPath;
			this._externalItemPath = externalItemPath;
			if (!jumpOverSkip)
				_possibleActions = ArchivePasswordActions.UsePassword | ArchivePasswordActions.SkipFile | ArchivePasswordActions.Cancel;
			else
				_possibleActions = ArchivePasswordActions.UsePassword | ArchivePasswordActions.Cancel;
		}

		/// <summary>
		/// Determines whether the specific action is possible (can be used as a <see cref="Action"/> value) in the current state.
		/// </summary>
		/// <param name="action">The action to test.</param>
		/// <returns><c>true</c> if the action is possible; otherwise <c>false</c>.</returns>
		public bool IsActionPossible(ArchivePasswordActions action)
		{
			// This is a subset test over flags. A combination passes only if every bit is allowed,
			// and the empty value always passes.
			return ((action & _possibleActions) == action);
		}
	}

	/// <summary>
	/// Provides data for the completed event of an asynchronous archive operation.
	/// </summary>
	[Serializable()]
	public abstract class ZipOperationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		ArchiveOperationResult _result;

		/// <summary>
		/// Gets the actions performed during operation.
		/// </summary>
		public ArchiveOperationResult Result
		{
			get
			{
				// Reading Result rethrows the operation's exception, or throws for a cancelled
				// operation, following AsyncCompletedEventArgs behavior.
				RaiseExceptionIfNecessary();
				return _result;
			}
		}

		internal ZipOperationCompletedEventArgs(ArchiveOperationResult result, Exception exception, bool cancelled)
			: base(exception, cancelled, null)
		{
			_result = result;
		}
	}

	/// <summary>
	/// Provides data for the add completed event.
	/// </summary>
	[Serializable()]
	public class ZipAddCompletedEventArgs : ZipOperationCompletedEventArgs
	{
		internal ZipAddCompletedEventArgs(ArchiveOperationResult result, Exception exception, bool cancelled)
			: base(result, exception, cancelled)
		{
		}
	}

	/// <summary>
	/// Provides data for the extract completed event.
	/// </summary>
	[Serializable()]
	public class ZipExtractCompletedEventArgs : ZipOperationCompletedEventArgs
	{
		internal ZipExtractCompletedEventArgs(ArchiveOperationResult result, Exception exception, bool cancelled)
			: base(result, exception, cancelled)
		{
		}
	}

	/// <summary>
	/// Provides data for the delete completed event.
	/// </summary>
	[Serializable()]
	public class ZipDeleteCompletedEventArgs : ZipOperationCompletedEventArgs
	{
		internal ZipDeleteCompletedEventArgs(ArchiveOperationResult result, Exception exception, bool cancelled)
			: base(result, exception, cancelled)
		{
		}
	}

	/// <summary>
	/// Provides data for the save completed event.
	/// </summary>
	[Serializable()]
	public class ZipSaveCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		internal ZipSaveCompletedEventArgs(Exception exception, bool cancelled)
			: base(exception, cancelled, null)
		{
		}
	}

	/// <summary>
	/// Provides data for the move completed event.
	/// </summary>
	[Serializable()]
	public class ZipMoveCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		internal ZipMoveCompletedEventArgs(Exception exception, bool cancelled)
			: base(exception, cancelled, null)
		{
		}
	}

	/// <summary>
	/// Provides data for the get items completed event.
	/// </summary>
	[Serializable()]
	public class ZipGetItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private ZipItemCollection _result;

		/// <summary>
		/// Gets the results of the get items operation.
		/// </summary>
		public ZipItemCollection Result
		{
			get
			{
				// As with the other completed args, reading Result throws if the operation failed
				// or was cancelled.
				RaiseExceptionIfNecessary();
				return _result;
			}
		}

		internal ZipGetItemsCompletedEventArgs(ZipItemCollection result, Exception exception, bool cancelled)
			: base(exception, cancelled, null)
		{
			_result = result;
		}
	}

	/// <summary>
	/// <para>An exception that occurs during an archiving operation.</para>
	/// <para>An exception thrown on synchronous operations, or assigned to <see cref="ZipAddCompletedEventArgs"/>,
	/// <see cref="ZipExtractCompletedEventArgs"/> or
	/// <see cref="ZipDeleteCompletedEventArgs"/> on asynchronous operations, is usually this type or
	/// a more specific inheriting one.</para>
	/// </summary>
	[Serializable()]
	public class ZipException : Exception
	{
		/// <summary>
		/// Returns String representation of the current <see cref="Exception"/>. 
		/// </summary>
		/// <returns>String representation of the current <see cref="Exception"/>.</returns>
		/// <remarks>
		/// This method overrides the <see cref="Exception.ToString">Exception.ToString()</see> method
		/// and inserts the ProblemType after the message.
		/// </remarks>
		public override string ToString()
		{
			// Adds the problem type after the "Type: Message" prefix. The trailing period is
			// trimmed from the prefix so the insertion lands before it. If a derived class changes
			// the standard layout, the text is returned unchanged.
			string message = base.ToString();
			string prefix = String.Format(CultureInfo.InvariantCulture, "{0}: {1}", GetType().FullName, Message).TrimEnd('.');
			if (message.StartsWith(prefix))
				return message.Insert(prefix.Length, $" ({ProblemType})");
			else
				return message;
		}
		
		#region Constructors

		static string CheckMessage(string message)
		{
			return CheckMessage(message, ArchiveProblemType.OperationFailure);
		}

		/// <summary>
		/// Returns the message unchanged. The problem type is not used here.
		/// </summary>
		static string CheckMessage(string message, ArchiveProblemType problemType)
		{
			return message;
		}

		/// <summary>
		/// Returns <see cref="ArchiveProblemType">ArchiveProblemType</see>
		/// identifying the exact cause of the archive operation failure.
		/// </summary>
		public ArchiveProblemType ProblemType
		{
			get
			{
				// The problem type lives in Exception.Data so it goes with the exception's data. A
				// missing or wrongly typed entry falls back to OperationFailure.
				object ptObject = Data["ProblemType"];
				if (ptObject is ArchiveProblemType)
					return (ArchiveProblemType)ptObject;
				else
					return ArchiveProblemType.OperationFailure;
			}
		}

		/// <summary>
		/// Returns pathname in the archive causing the exception, or <c>null</c>.
		/// </summary>
		public string ArchiveItemPath
		{
			get
			{
				return (Data["ArchiveItemPath"] as string);
			}
		}

		/// <summary>
		/// Returns pathname in the file system causing the exception, or <c>null</c>.
		/// </summary>
		public string ExternalItemPath
		{
			get
			{
				return (Data["ExternalItemPath"] as string);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"/> class.
		/// </summary>
		public ZipException() : this(null, ArchiveProblemType.OperationFailure) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"/> class.
		/// </summary>
		/// <param name="message">Exception message.</param>
		public ZipException(string message) : this(message, ArchiveProblemType.OperationFailure) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"/> class.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="innerException">Causal exception.</param>
		public ZipException(string message, Exception innerException) : this(message, innerException, ArchiveProblemType.OperationFailure, null, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"/> class.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="innerException">Causal exception.</param>
		/// <param name="problemType">An <see cref="ArchiveProblemType">ArchiveProblemType</see> specifying the exact cause of
		/// the archive operation failure.</param>
		public ZipException(string message, Exception innerException, ArchiveProblemType problemType) : this(message, innerException, problemType, null, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"/> class.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="problemType">An <see cref="ArchiveProblemType">ArchiveProblemType</see> specifying the exact cause of
		/// the archive operation failure.</param>
		public ZipException(string message, ArchiveProblemType problemType) : this(message, null, problemType, null, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"/> class.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="problemType">An <see cref="ArchiveProblemType">ArchiveProblemType</see> specifying the exact cause of
		/// the archive operation failure.</param>
		/// <param name="archiveItemPath">An <see cref="ArchiveItemPath">ArchiveItemPath</see> specifying the regarding path in the archive.</param>
		/// <param name="externalItemPath">An <see cref="ExternalItemPath">ExternalItemPath</see> specifying the regarding path in the file system.</param>
		public ZipException(string message, ArchiveProblemType problemType, string archiveItemPath, string externalItemPath) :
			this(message, null, problemType, archiveItemPath, externalItemPath) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"/> class.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="innerException">Causal exception.</param>
		/// <param name="problemType">An <see cref="ArchiveProblemType">ArchiveProblemType</see> specifying the exact cause of the
		/// problem when handling the archive operation.</param>
		/// <param name="archiveItemPath">An <see cref="ArchiveItemPath">ArchiveItemPath</see> specifying the regarding path in the archive.</param>
		/// <param name="externalItemPath">An <see cref="ExternalItemPath">ExternalItemPath</see> specifying the regarding path in the file system.</param>
		public ZipException(string message, Exception innerException, ArchiveProblemType problemType, string archiveItemPath, string externalItemPath)
			: base(CheckMessage(message, problemType), innerException)
		{
			SetProblemSpecification(problemType, archiveItemPath, externalItemPath);
		}

		/// <summary>
		/// Stores the problem details in Data. The archive path is normalized to platform
		/// separators and rooted, and null leaves the entry unset. Example: with "\\" as the
		/// separator, "dir/a.txt" becomes "\\dir\\a.txt".
		/// </summary>
		void SetProblemSpecification(ArchiveProblemType problemType, string archiveItemPath, string externalItemPath)
		{
			Data["ProblemType"] = problemType;
			Data["ExternalItemPath"] = externalItemPath;
			if (archiveItemPath == null)
				return;
			// Separators are converted before the checks below, which only look for the platform
			// separator.
			if (PathHelper.DirectorySeparator != '/')
				archiveItemPath = archiveItemPath.Replace('/', PathHelper.DirectorySeparator);

			if (archiveItemPath.Length == 0 || archiveItemPath == ".")
			{
				Data["ArchiveItemPath"] = PathHelper.DirectorySeparator.ToString();
				return;
			}

			// A leading "." plus separator is stripped without re-rooting, which matches the
			// progress args.
			if (archiveItemPath.Length > 1 && archiveItemPath[0] == '.' &&
				(archiveItemPath[1] == PathHelper.DirectorySeparator))
			{
				Data["ArchiveItemPath"] = archiveItemPath.Remove(0, 2);
				return;
			}

			if ((archiveItemPath[0] == PathHelper.DirectorySeparator))
			{
				Data["ArchiveItemPath"] = archiveItemPath;
				return;
			}

			Data["ArchiveItemPath"] = PathHelper.DirectorySeparator + archiveItemPath;
		}

		/// <summary>
		/// Wraps another ZipException with the same message and copies its problem type and paths.
		/// The paths are normalized a second time here.
		/// </summary>
		internal ZipException(ZipException innerException)
			: base(innerException.Message, innerException)
		{
			SetProblemSpecification(innerException.ProblemType, innerException.ArchiveItemPath, innerException.ExternalItemPath);
		}
		#endregion

		#region Serialization

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"/> class
		/// when overriden, using <see cref="System.Runtime.Serialization.SerializationInfo" /> and 
		/// <see cref="System.Runtime.Serialization.StreamingContext" />.
		/// </summary>
		/// <param name="info">An object that holds the serialized object data:
		/// The <see cref="System.Runtime.Serialization.SerializationInfo"/> parameter.</param>
		/// <param name="context">Contextual information about the source or destination:
		/// The <see cref="System.Runtime.Serialization.StreamingContext"/> parameter.</param>
		protected ZipException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
	}

	/// <summary>
	/// <para>Represents a read-only collection of the <see cref="ZipItem"/> objects.</para>
	/// </summary>
	public class ZipItemCollection : ArchiveItemCollection, IList<ZipItem>, ICollection<ZipItem>, IEnumerable<ZipItem>, IEnumerable, IList, ICollection
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ZipItemCollection"/> class.
		/// </summary>
		protected internal ZipItemCollection()
		{
		}
		
		/// <summary>
		/// Sets caseSensitive after construction through an object initializer. The constructors do
		/// not take it.
		/// </summary>
		internal static ZipItemCollection Create(bool caseSensitive)
		{
			return new ZipItemCollection() { caseSensitive = caseSensitive };
		}

		internal static ZipItemCollection Create(int capacity, bool caseSensitive)
		{
			return new ZipItemCollection(capacity) { caseSensitive = caseSensitive };
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipItemCollection"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store.</param>
		protected internal ZipItemCollection(int capacity) : base(capacity) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipItemCollection"/> class.
		/// </summary>
		/// <param name="item">The collection whose elements are copied to the new list.</param>
		protected internal ZipItemCollection(ZipItem item) : base(item) { }

		/// <summary>
		/// Sorts the elements in the entire <see cref="ZipItemCollection"/> using the specified comparer.
		/// </summary>
		/// <param name="comparer">An <see cref="IComparer{ZipItem}"/> implementation to use
		/// when comparing items. If <c>null</c>, the default comparer is used.</param>
		public void Sort(IComparer<ZipItem> comparer)
		{
			// A null comparer falls back to the base collection's default ordering. Any other
			// comparer is wrapped to fit the base's sort.
			if (comparer == null)
				base.Sort();
			else
				base.Sort(new ComparerInternalWrapper<ZipItem>(comparer));
		}
		#region Properties and methods

		/// <summary>
		/// Gets the <see cref="ZipItem"/> at the specified path from the collection.
		/// </summary>
		/// <param name="path">The path that locates the item to get.</param>
		public new ZipItem this[string path]
		{
			get
			{
				// An empty collection returns null for any path. The case-sensitivity option is
				// read from the first item's archive, so it needs at least one item.
				if (this.Count == 0)
					return null;
				// Paths are normalized the same way as stored keys, so lookups match no matter
				// which separator or case form the caller uses.
				string normPath = PathNormalizer.Normalize(this[0].Archive.Settings.Options.CaseSensitiveNames, path, false);
				return (ZipItem)GetItem(normPath);
			}
		}

		/// <summary>
		/// Returns a zero-based index of a given element in a <see cref="ZipItemCollection"/>.
		/// </summary>
		public new int IndexOf(ZipItem item)
		{
			return items.IndexOf(item);
		}

		/// <summary>
		/// Gets a <see cref="ZipItem"/> at the specified index in the collection.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>A <see cref="ZipItem"/> at the specified index.</returns>
		public new ZipItem this[int index]
		{
			get
			{
				return (ZipItem)items[index];
			}
		}

		/// <summary>
		/// Checks whether the <see cref="ZipItemCollection"/> contains the given <see cref="ZipItem"/>.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <returns>True if the collection contains the item.</returns>
		public new bool Contains(ZipItem item)
		{
			return items.Contains(item);
		}

		/// <summary>
		/// Copies <see cref="ZipItemCollection"/> object list to the specified
		/// array of <see cref="ZipItem"/> objects, with destination
		/// array indexed starting from <b>arrayIndex</b>.
		/// </summary>
		/// <param name="array">The destination of the elements copied from the current list.</param>
		/// <param name="arrayIndex">A 32-bit integer that represents the index in the
		/// array at which copying begins.</param>
		public new void CopyTo(ZipItem[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="ZipItemCollection"/>.
		/// </summary>
		/// <returns>The enumerator that iterates through <see cref="ZipItemCollection"/>.</returns>
		public new IEnumerator<ZipItem> GetEnumerator()
		{
			return CollectionHelper.Cast<ZipItem>(this).GetEnumerator();
		}

		/// <summary>
		/// The list interfaces are implemented explicitly so that all mutation throws
		/// NotSupportedException and the collection stays read-only to callers.
		/// </summary>
		void IList<ZipItem>.Insert(int index, ZipItem item)
		{
			throw new NotSupportedException("Collection is read-only.");
		}

		void IList<ZipItem>.RemoveAt(int index)
		{
			throw new NotSupportedException("Collection is read-only.");
		}

		ZipItem IList<ZipItem>.this[int index]
		{
			get
			{
				return (ZipItem)items[index];
			}
			set
			{
				throw new NotSupportedException("Collection is read-only.");
			}
		}

		void ICollection<ZipItem>.Add(ZipItem item)
		{
			throw new NotSupportedException("Collection is read-only.");
		}

		void ICollection<ZipItem>.Clear()
		{
			throw new NotSupportedException("Collection is read-only.");
		}

		bool ICollection<ZipItem>.Remove(ZipItem item)
		{
			throw new NotSupportedException("Collection is read-only.");
		}
		#endregion

		/// <summary>
		/// Makes a new collection with the same case sensitivity, filled from the current items.
		/// </summary>
		internal new ZipItemCollection Subset()
		{
			ZipItemCollection newCollection = Create(caseSensitive);
			newCollection.InitFrom(items);
			return newCollection;
		}
	}
}

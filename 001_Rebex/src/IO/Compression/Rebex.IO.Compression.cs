/*
 * Holds the event-argument and exception types that report on archive operations: per-file and
 * overall progress, shrink progress, password prompts, completion of asynchronous operations, and
 * failures. Progress arguments keep running byte and file counters, which internal callers advance
 * with AddBytesProcessed or UpdateBytesProcessed and then snapshot with Copy. Percentages are
 * derived from those counters and clamped to 0–100, with special rules for empty totals and for
 * some operation steps. Item paths handed in are normalized to start with the platform directory
 * separator. ZipException keeps its problem type and paths in the Data dictionary rather than in
 * fields.
 */
namespace Rebex.IO.Compression {
    /// <summary>
    /// Progress snapshot for one archive operation; the overall percentage is computed once at
    /// construction and handed to the base class, while the current-file percentage is recomputed
    /// on every read from the mutable counters.
    /// </summary>
    [global::System.SerializableAttribute()]
    public class ZipProgressChangedEventArgs : global::System.ComponentModel.ProgressChangedEventArgs {
        
        private global::Rebex.IO.Compression.ArchiveOperation _operation;
        
        private global::Rebex.IO.Compression.ArchiveOperationStep _step;
        
        private string _archiveItemPath;
        
        private string _externalItemPath;
        
        /// <summary>
        /// Current file size in bytes; it is the denominator of CurrentFileProgressPercentage, so
        /// zero or a negative value makes that percentage depend on the operation step instead of
        /// on bytes.
        /// </summary>
        private long _currentFileLength;
        
        /// <summary>
        /// Null means no usable time; the constructor also turns DateTime.MinValue into null.
        /// </summary>
        private global::System.Nullable<global::System.DateTime> _currentFileLastWriteTime;
        
        /// <summary>
        /// File counters feed the overall percentage when the operation is Shrink or the byte total
        /// is not positive.
        /// </summary>
        private int _filesTotal;
        
        private int _filesProcessed;
        
        private int _filesProcessedSuccessfully;
        
        /// <summary>
        /// Byte counters feed the overall percentage for every operation except Shrink, but only
        /// while the total is above zero.
        /// </summary>
        private long _bytesTotal;
        
        private long _bytesProcessed;

        /// <summary>
        /// Grows through AddBytesProcessed; the private copy constructor carries it over unchanged.
        /// </summary>
        private long _currentFileBytesProcessed;

        public global::Rebex.IO.Compression.ArchiveOperation Operation {
            get {
                return this._operation;
            }
        }
        
        public global::Rebex.IO.Compression.ArchiveOperationStep OperationStep {
            get {
                return this._step;
            }
        }
        
        public string ArchiveItemPath {
            get {
                return this._archiveItemPath;
            }
        }
        
        public string ExternalItemPath {
            get {
                return this._externalItemPath;
            }
        }
        
        public long CurrentFileBytesProcessed {
            get {
                return this._currentFileBytesProcessed;
            }
        }
        
        public long CurrentFileLength {
            get {
                return this._currentFileLength;
            }
        }
        
        public global::System.Nullable<global::System.DateTime> CurrentFileLastWriteTime {
            get {
                return this._currentFileLastWriteTime;
            }
        }
        
        public int FilesTotal {
            get {
                return this._filesTotal;
            }
        }
        
        public int FilesProcessed {
            get {
                return this._filesProcessed;
            }
        }
        
        public int FilesProcessedSuccessfully {
            get {
                return this._filesProcessedSuccessfully;
            }
        }
        
        public long BytesTotal {
            get {
                return this._bytesTotal;
            }
        }
        
        public long BytesProcessed {
            get {
                return this._bytesProcessed;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.ObsoleteAttribute("The CurrentFileProcessedPercentage property has been deprecated and will be rem" +
            "oved. Use CurrentFileProgressPercentage property instead.", true)]
        public int CurrentFileProcessedPercentage {
            get {
                return this.CurrentFileProgressPercentage;
            }
        }

        /// <summary>
        /// Recomputed on each read from the current-file counters, so it follows AddBytesProcessed
        /// at once, unlike ProgressPercentage.
        /// </summary>
        public int CurrentFileProgressPercentage {
            get {
                return Rebex.IO.Compression.ZipProgressChangedEventArgs.GetProgressPercentage(this._operation, this._step, this._currentFileBytesProcessed, this._currentFileLength);
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.ObsoleteAttribute("The ProcessedPercentage property has been deprecated and will be removed. Use" +
            " ProgressPercentage property instead.", true)]
        public int ProcessedPercentage {
            get {
                return this.ProgressPercentage;
            }
        }
        
        /// <summary>
        /// Hides the base member only to expose the same value; it stays at what the constructor
        /// computed and does not follow AddBytesProcessed until Copy builds a new instance.
        /// </summary>
        public new int ProgressPercentage {
            get {
                return base.ProgressPercentage;
            }
        }

        /// <summary>
        /// Picks the basis for the overall percentage: bytes when the operation is not Shrink and
        /// the byte total is positive, otherwise files processed out of files total, both routed
        /// through the byte-based overload with files in place of bytes.
        /// </summary>
        private static int GetProgressPercentage(global::Rebex.IO.Compression.ArchiveOperation operation, global::Rebex.IO.Compression.ArchiveOperationStep operationStep, int filesTotal, int filesProcessed, long bytesTotal, long bytesProcessed) {
            if (((operation != global::Rebex.IO.Compression.ArchiveOperation.Shrink) 
                        && (bytesTotal > 0))) {
                return Rebex.IO.Compression.ZipProgressChangedEventArgs.GetProgressPercentage(operation, operationStep, bytesProcessed, bytesTotal);
            }
            return Rebex.IO.Compression.ZipProgressChangedEventArgs.GetProgressPercentage(operation, operationStep, filesProcessed, filesTotal);
        }
        
        /// <summary>
        /// Shared percentage rule for bytes, and also for file counts when the caller passes them
        /// instead.
        /// </summary>
        internal static int GetProgressPercentage(Rebex.IO.Compression.ArchiveOperation operation, Rebex.IO.Compression.ArchiveOperationStep operationStep, long bytesProcessed, long bytesTotal) {
            // For Move, the HierarchyRetrieved and FileProcessing steps report 100 whatever the
            // counters say.
            if (((operation == Rebex.IO.Compression.ArchiveOperation.Move) 
                        && ((operationStep == Rebex.IO.Compression.ArchiveOperationStep.HierarchyRetrieved) 
                            || (operationStep == Rebex.IO.Compression.ArchiveOperationStep.FileProcessing)))) {
                return 100;
            }
            if ((bytesTotal > 0)) {
                // Integer division truncates, then the result is clamped to 0–100; 250 of 1000
                // bytes gives 25, and 1200 of 1000 gives 120, clamped to 100.
                int percentage = ((int)((100 * bytesProcessed) / bytesTotal));
                percentage = global::System.Math.Min(100, percentage);
                percentage = global::System.Math.Max(0, percentage);
                return percentage;
            }
            // With no positive total, the listed in-progress steps report 0, so an empty total is
            // not shown as finished while work is still going on.
            switch (operationStep) {
                case Rebex.IO.Compression.ArchiveOperationStep.HierarchyRetrieving:
                case Rebex.IO.Compression.ArchiveOperationStep.HierarchyRetrieved:
                case Rebex.IO.Compression.ArchiveOperationStep.FileProcessing:
                case Rebex.IO.Compression.ArchiveOperationStep.InvalidatingOriginalFiles:
                case Rebex.IO.Compression.ArchiveOperationStep.FinalizingOperation:
                case Rebex.IO.Compression.ArchiveOperationStep.BusyWaiting:
                case Rebex.IO.Compression.ArchiveOperationStep.RetryingOperation:
                    return 0;
            }
            // Any other step with a total of exactly zero counts as complete (100); a negative
            // total falls through to 0.
            if ((bytesTotal == 0)) {
                return 100;
            }
            return 0;
        }
        
        /// <summary>
        /// Adds value to both the overall and current-file byte counts and tells the caller whether
        /// the whole-number current-file percentage changed, which the caller can use to raise an
        /// event only on visible change.
        /// </summary>
        internal bool AddBytesProcessed(long value, bool checkFileProgress) {
            this._bytesProcessed = (this._bytesProcessed + value);
            // Without the check, no percentage is computed and the result is always false.
            if ((checkFileProgress == false)) {
                this._currentFileBytesProcessed = (this._currentFileBytesProcessed + value);
                return false;
            }
            // The old percentage has to be read before the counter moves; for a 1000-byte file
            // going from 5 to 10 bytes it goes from 0 to 1, so the call returns true.
            int oldFileProgressPercentage = this.CurrentFileProgressPercentage;
            this._currentFileBytesProcessed = (this._currentFileBytesProcessed + value);
            return (oldFileProgressPercentage != this.CurrentFileProgressPercentage);
        }
        
        /// <summary>
        /// The base percentage is computed from the constructor arguments before any field is set,
        /// using the file-and-byte rule.
        /// </summary>
        internal ZipProgressChangedEventArgs(Rebex.IO.Compression.ArchiveOperation operation, Rebex.IO.Compression.ArchiveOperationStep operationStep, string archiveItemPath, string externalItemPath, long currentFileLength, global::System.Nullable<global::System.DateTime> currentFileLastWriteTime, long currentFileBytesProcessed, int filesTotal, int filesProcessed, int filesProcessedSuccessfully, long bytesTotal, long bytesProcessed) : 
                base(global::Rebex.IO.Compression.ZipProgressChangedEventArgs.GetProgressPercentage(operation, operationStep, filesTotal, filesProcessed, bytesTotal, bytesProcessed), null) {
            this._operation = operation;
            this._step = operationStep;
            this._archiveItemPath = archiveItemPath;
            this._externalItemPath = externalItemPath;
            this._currentFileLength = currentFileLength;
            this._currentFileLastWriteTime = currentFileLastWriteTime;
            this._currentFileBytesProcessed = currentFileBytesProcessed;
            this._filesTotal = filesTotal;
            this._filesProcessed = filesProcessed;
            this._filesProcessedSuccessfully = filesProcessedSuccessfully;
            this._bytesTotal = bytesTotal;
            this._bytesProcessed = bytesProcessed;
            // DateTime.MinValue is treated as no time and stored as null.
            global::System.DateTime minimumDateTimeUtc = global::System.DateTime.MinValue;
            if ((currentFileLastWriteTime.HasValue 
                        && (currentFileLastWriteTime.GetValueOrDefault() == minimumDateTimeUtc))) {
                this._currentFileLastWriteTime = default(global::System.Nullable<global::System.DateTime>);
            }
            // A null item path is stored as null and skips all normalization below.
            if ((archiveItemPath == null)) {
                return;
            }
            // An empty path or "." refers to the archive root and becomes a single directory
            // separator.
            if (((archiveItemPath.Length == 0) || (archiveItemPath == "."))) {
                this._archiveItemPath = global::System.IO.Path.DirectorySeparatorChar.ToString();
                return;
            }
            // A leading "./" or ".\" is removed and the rest is kept as is, with no separator
            // added in front; "./a.txt" becomes "a.txt".
            if (((((archiveItemPath.Length > 1) 
                            && (archiveItemPath[0] == '.')) 
                            && (archiveItemPath[1] == '/')) 
                            || (((archiveItemPath.Length > 1) 
                                && (archiveItemPath[0] == '.')) 
                                && (archiveItemPath[1] == '\\')))) {
                this._archiveItemPath = archiveItemPath.Remove(0, 2);
                return;
            }
            // Paths that already start with '/' or '\' are kept unchanged, whichever separator the
            // platform uses.
            if (archiveItemPath[0] == '/') {
                return;
            }
            if (archiveItemPath[0] == '\\') {
                return;
            }
            // Any other relative path gets the platform separator in front, with no slash
            // conversion; "dir/a.txt" becomes "\dir/a.txt" on Windows and "/dir/a.txt" elsewhere.
            this._archiveItemPath = (global::System.IO.Path.DirectorySeparatorChar.ToString() + archiveItemPath);
        }
        
        /// <summary>
        /// Copies every field as is without re-running path or time normalization, since the source
        /// constructor already did it; only the base percentage comes from the caller.
        /// </summary>
        private ZipProgressChangedEventArgs(Rebex.IO.Compression.ZipProgressChangedEventArgs source, int percentage) : 
                base(percentage, null) {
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
        /// Snapshot whose overall percentage is recomputed from the counters as they are now, so
        /// bytes added through AddBytesProcessed show up in ProgressPercentage of the copy.
        /// </summary>
        internal Rebex.IO.Compression.ZipProgressChangedEventArgs Copy() {
            return new Rebex.IO.Compression.ZipProgressChangedEventArgs(this, Rebex.IO.Compression.ZipProgressChangedEventArgs.GetProgressPercentage(this._operation, this._step, this._filesTotal, this._filesProcessed, this._bytesTotal, this._bytesProcessed));
        }
        
        /// <summary>
        /// Starts the data-block progress for one file with zero bytes processed.
        /// </summary>
        internal static Rebex.IO.Compression.ZipProgressChangedEventArgs CreateFileDataBlockProcessed(Rebex.IO.Compression.ArchiveOperation operation, string archiveItemPath, string externalItemPath, long currentFileLength, global::System.Nullable<global::System.DateTime> currentFileLastWriteTime) {
            return Rebex.IO.Compression.ZipProgressChangedEventArgs.CreateProgressInfo(operation, Rebex.IO.Compression.ArchiveOperationStep.FileDataBlockProcessed, archiveItemPath, externalItemPath, currentFileLength, currentFileLastWriteTime, 0);
        }
        
        internal static Rebex.IO.Compression.ZipProgressChangedEventArgs CreateProgressInfo(Rebex.IO.Compression.ArchiveOperation operation, Rebex.IO.Compression.ArchiveOperationStep operationStep, string archiveItemPath, string externalItemPath, long currentFileLength, global::System.Nullable<global::System.DateTime> currentFileLastWriteTime, long currentFileBytesProcessed) {
            // Builds a single-file event: one file in total, counted as processed when the step is
            // FileProcessed or SkippedExistingFile, and as successful only for FileProcessed.
            int processedFiles = (((operationStep == Rebex.IO.Compression.ArchiveOperationStep.FileProcessed) 
                        || (operationStep == Rebex.IO.Compression.ArchiveOperationStep.SkippedExistingFile)) 
                        ? 1 : 0);
            int processedFilesSuccessfully = ((operationStep == Rebex.IO.Compression.ArchiveOperationStep.FileProcessed) 
                        ? 1 : 0);
            // The file length and its processed bytes double as the byte totals, so outside Shrink
            // the overall percentage equals the file percentage at creation.
            return new Rebex.IO.Compression.ZipProgressChangedEventArgs(operation, operationStep, archiveItemPath, externalItemPath, currentFileLength, currentFileLastWriteTime, currentFileBytesProcessed, 1, processedFiles, processedFilesSuccessfully, currentFileLength, currentFileBytesProcessed);
        }
    }
    
    /// <summary>
    /// Progress for a shrink run; unlike ZipProgressChangedEventArgs, both percentages here are
    /// recomputed from the counters on every read.
    /// </summary>
    [global::System.SerializableAttribute()]
    public class ZipShrinkProgressEventArgs : global::System.ComponentModel.ProgressChangedEventArgs {
        
        private global::Rebex.IO.Compression.ArchiveOperation _operation;
        
        private long _currentItemLength;
        
        private long _currentItemBytesProcessed;
        
        private int _itemsTotal;
        
        private int _itemsProcessed;
        
        private long _bytesTotal;
        
        private long _bytesProcessed;

        public global::Rebex.IO.Compression.ArchiveOperation Operation {
            get {
                return this._operation;
            }
        }
        
        public int ItemsTotal {
            get {
                return this._itemsTotal;
            }
        }
        
        public int ItemsProcessed {
            get {
                return this._itemsProcessed;
            }
        }
        
        /// <summary>
        /// Hides the base value, which the internal constructor sets to 0, with a live byte-based
        /// figure.
        /// </summary>
        public new int ProgressPercentage {
            get {
                return Rebex.IO.Compression.ZipShrinkProgressEventArgs.GetProgressPercentage(this._bytesProcessed, this._bytesTotal);
            }
        }
        
        public int CurrentItemProgressPercentage {
            get {
                return Rebex.IO.Compression.ZipShrinkProgressEventArgs.GetProgressPercentage(this._currentItemBytesProcessed, this._currentItemLength);
            }
        }
        
        /// <summary>
        /// A total of zero or less reports 100; otherwise truncating division clamped to 0–100, so
        /// 1 of 3 bytes gives 33.
        /// </summary>
        private static int GetProgressPercentage(long bytesProcessed, long bytesTotal) {
            if ((bytesTotal <= 0)) {
                return 100;
            }
            int percentage = ((int)((100 * bytesProcessed) / bytesTotal));
            percentage = global::System.Math.Min(100, percentage);
            percentage = global::System.Math.Max(0, percentage);
            return percentage;
        }
        
        /// <summary>
        /// Must be called before bytes of a new item are counted, because it resets the per-item
        /// counter that CurrentItemProgressPercentage divides.
        /// </summary>
        internal void StartNewItem(long itemSize) {
            this._currentItemLength = itemSize;
            this._currentItemBytesProcessed = 0;
        }
        
        /// <summary>
        /// Adds the bytes to both the item and overall counters; with checkProgress it returns true
        /// when either whole-number percentage changed, and otherwise always returns false.
        /// </summary>
        internal bool UpdateBytesProcessed(long numberOfBytesProcessed, bool checkProgress) {
            // Old percentages are taken only when they will be compared, so a call without the
            // check skips both divisions.
            int oldCurrentItemProgressPercentage = (checkProgress ? this.CurrentItemProgressPercentage : 0);
            int oldProgressPercentage = (checkProgress ? this.ProgressPercentage : 0);
            this._currentItemBytesProcessed = (this._currentItemBytesProcessed + numberOfBytesProcessed);
            this._bytesProcessed = (this._bytesProcessed + numberOfBytesProcessed);
            if ((checkProgress == false)) {
                return false;
            }
            // A changed item percentage already gives true, so the overall percentage is compared
            // only when the item one stayed the same.
            if ((oldCurrentItemProgressPercentage == this.CurrentItemProgressPercentage)) {
                return (oldProgressPercentage != this.ProgressPercentage);
            }
            return true;
        }
        
        /// <summary>
        /// Counts the item as processed and adds the given length to both byte counters; what was
        /// already counted through UpdateBytesProcessed is not subtracted, so the caller decides
        /// how much to pass.
        /// </summary>
        internal void UpdateFinished(long currentItemLength) {
            this._itemsProcessed = (this._itemsProcessed + 1);
            this._currentItemBytesProcessed = (this._currentItemBytesProcessed + currentItemLength);
            this._bytesProcessed = (this._bytesProcessed + currentItemLength);
        }
        
        /// <summary>
        /// Starts all counters and the base percentage at zero for a run with known item and byte
        /// totals.
        /// </summary>
        internal ZipShrinkProgressEventArgs(Rebex.IO.Compression.ArchiveOperation operation, int itemsTotal, long bytesTotal) : 
                base(0, null) {
            this._operation = operation;
            this._itemsTotal = itemsTotal;
            this._bytesTotal = bytesTotal;
        }
        
        /// <summary>
        /// Used only by Copy; the base percentage is computed from the byte counters so that code
        /// reading the base ProgressPercentage sees the same value.
        /// </summary>
        private ZipShrinkProgressEventArgs(Rebex.IO.Compression.ArchiveOperation operation, long currentItemLength, long currentItemBytesProcessed, int itemsTotal, int itemsProcessed, long bytesTotal, long bytesProcessed) : 
                base(global::Rebex.IO.Compression.ZipShrinkProgressEventArgs.GetProgressPercentage(bytesProcessed, bytesTotal), null) {
            this._operation = operation;
            this._currentItemLength = currentItemLength;
            this._currentItemBytesProcessed = currentItemBytesProcessed;
            this._itemsTotal = itemsTotal;
            this._itemsProcessed = itemsProcessed;
            this._bytesTotal = bytesTotal;
            this._bytesProcessed = bytesProcessed;
        }
        
        /// <summary>
        /// Snapshot of the current counters, separate from the instance that later updates keep
        /// changing.
        /// </summary>
        internal Rebex.IO.Compression.ZipShrinkProgressEventArgs Copy() {
            return new Rebex.IO.Compression.ZipShrinkProgressEventArgs(this._operation, this._currentItemLength, this._currentItemBytesProcessed, this._itemsTotal, this._itemsProcessed, this._bytesTotal, this._bytesProcessed);
        }
    }
    
    /// <summary>
    /// Asks the handler for a password for an archive item and carries back the password and the
    /// chosen action.
    /// </summary>
    [global::System.SerializableAttribute()]
    public class ZipPasswordRequiredEventArgs : global::System.EventArgs {
        
        private global::Rebex.IO.Compression.ArchivePasswordReason _reason;
        
        private string _archiveItemPath;
        
        private string _externalItemPath;
        
        private string _password;
        
        private global::Rebex.IO.Compression.ArchivePasswordActions _possibleActions;
        
        private global::Rebex.IO.Compression.ArchivePasswordActions _action;

        public global::Rebex.IO.Compression.ArchivePasswordReason Reason {
            get {
                return this._reason;
            }
        }
        
        public string ArchiveItemPath {
            get {
                return this._archiveItemPath;
            }
        }
        
        public string ExternalItemPath {
            get {
                return this._externalItemPath;
            }
        }
        
        /// <summary>
        /// Set by the handler; this class does no validation on it.
        /// </summary>
        public string Password {
            get {
                return this._password;
            }
            set {
                this._password = value;
            }
        }
        
        public global::Rebex.IO.Compression.ArchivePasswordActions PossibleActions {
            get {
                return this._possibleActions;
            }
        }
        
        /// <summary>
        /// The setter rejects values that are not defined in the enum and then values outside
        /// PossibleActions, each with its own exception.
        /// </summary>
        public global::Rebex.IO.Compression.ArchivePasswordActions Action {
            get {
                return this._action;
            }
            set {
                global::Rebex.ArgumentValidator.EnumDefined(value, "value");
                if ((this.IsActionPossible(value) == false)) {
                    throw new global::System.InvalidOperationException(global::Rebex.Resources.Format("The specified action ({0}) cannot be selected in the current state. Use the P" +
                                "ossibleActions property or the IsActionPossible method to determine whether an" +
                                " action is possible.", value));
                }
                this._action = value;
            }
        }
        
        /// <summary>
        /// The default action is UsePassword; once any password has been tried, SkipFile is no
        /// longer offered, leaving UsePassword and Cancel.
        /// </summary>
        internal ZipPasswordRequiredEventArgs(Rebex.IO.Compression.ArchivePasswordReason reason, string archiveItemPath, string externalItemPath, bool anyPasswordTried) {
            this._reason = reason;
            this._archiveItemPath = archiveItemPath;
            this._externalItemPath = externalItemPath;
            this._action = Rebex.IO.Compression.ArchivePasswordActions.UsePassword;
            if (anyPasswordTried) {
                this._possibleActions = (Rebex.IO.Compression.ArchivePasswordActions.UsePassword | Rebex.IO.Compression.ArchivePasswordActions.Cancel);
                return;
            }
            this._possibleActions = (Rebex.IO.Compression.ArchivePasswordActions.UsePassword | Rebex.IO.Compression.ArchivePasswordActions.SkipFile | Rebex.IO.Compression.ArchivePasswordActions.Cancel);
        }
        
        /// <summary>
        /// Bitwise subset check: every flag set in action must also be set in PossibleActions, so a
        /// combination passes only when each of its flags is allowed.
        /// </summary>
        public bool IsActionPossible(Rebex.IO.Compression.ArchivePasswordActions action) {
            return ((action & this._possibleActions) == action);
        }
    }
    
    /// <summary>
    /// Base for completion arguments that carry an operation result; reading Result goes through
    /// the standard error and cancellation check of AsyncCompletedEventArgs.
    /// </summary>
    [global::System.SerializableAttribute()]
    public abstract class ZipOperationCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private global::Rebex.IO.Compression.ArchiveOperationResult _result;

        public global::Rebex.IO.Compression.ArchiveOperationResult Result {
            get {
                // Throws before the result is returned if the operation failed (wrapping Error) or
                // was canceled, so a handler cannot read a result after a failure or cancellation.
                base.RaiseExceptionIfNecessary();
                return this._result;
            }
        }
        
        internal ZipOperationCompletedEventArgs(global::Rebex.IO.Compression.ArchiveOperationResult result, global::System.Exception exception, bool canceled) : 
                base(exception, canceled, null) {
            this._result = result;
        }
    }
    
    [global::System.SerializableAttribute()]
    public class ZipAddCompletedEventArgs : global::Rebex.IO.Compression.ZipOperationCompletedEventArgs {
        
        internal ZipAddCompletedEventArgs(global::Rebex.IO.Compression.ArchiveOperationResult result, global::System.Exception exception, bool canceled) : 
                base(result, exception, canceled) {
        }
    }
    
    [global::System.SerializableAttribute()]
    public class ZipExtractCompletedEventArgs : global::Rebex.IO.Compression.ZipOperationCompletedEventArgs {
        
        internal ZipExtractCompletedEventArgs(global::Rebex.IO.Compression.ArchiveOperationResult result, global::System.Exception exception, bool canceled) : 
                base(result, exception, canceled) {
        }
    }
    
    [global::System.SerializableAttribute()]
    public class ZipDeleteCompletedEventArgs : global::Rebex.IO.Compression.ZipOperationCompletedEventArgs {

        internal ZipDeleteCompletedEventArgs(global::Rebex.IO.Compression.ArchiveOperationResult result, global::System.Exception exception, bool canceled) : 
                base(result, exception, canceled) {
        }
    }
    
    /// <summary>
    /// Completion arguments with no result value, only the error and cancellation state from the
    /// base class.
    /// </summary>
    [global::System.SerializableAttribute()]
    public class ZipSaveCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        internal ZipSaveCompletedEventArgs(global::System.Exception exception, bool canceled) : 
                base(exception, canceled, null) {
        }
    }
    
    /// <summary>
    /// Like the save completion arguments: only error and cancellation state, no result.
    /// </summary>
    [global::System.SerializableAttribute()]
    public class ZipMoveCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        internal ZipMoveCompletedEventArgs(global::System.Exception exception, bool canceled) : 
                base(exception, canceled, null) {
        }
    }
    
    /// <summary>
    /// Completion of an item listing; Result, like the other completion results, is guarded by the
    /// base error and cancellation check.
    /// </summary>
    [global::System.SerializableAttribute()]
    public class ZipGetItemsCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private global::Rebex.IO.Compression.ZipItemCollection _result;

        public global::Rebex.IO.Compression.ZipItemCollection Result {
            get {
                base.RaiseExceptionIfNecessary();
                return this._result;
            }
        }
        
        internal ZipGetItemsCompletedEventArgs(global::Rebex.IO.Compression.ZipItemCollection result, global::System.Exception exception, bool canceled) : 
                base(exception, canceled, null) {
            this._result = result;
        }
    }
    
    /// <summary>
    /// Archive failure whose problem type and item paths are kept in Exception.Data, so they travel
    /// with the data dictionary and not in fields of their own.
    /// </summary>
    [global::System.SerializableAttribute()]
    public class ZipException : global::System.Exception {

        /// <summary>
        /// Puts the problem type in parentheses right after the type name and message at the start
        /// of the standard text, before any trailing period; if the text does not start with that
        /// header, it is returned unchanged.
        /// </summary>
        public override string ToString() {
            string result = base.ToString();
            string header = global::Rebex.Resources.Format("{0}: {1}", new object[] {
                        this.GetType().FullName,
                        this.Message}).TrimEnd('.');
            if (result.StartsWith(header)) {
                return result.Insert(header.Length, global::Rebex.Resources.Format(" ({0})", new object[] {
                                    this.ProblemType}));
            }
            return result;
        }

        /// <summary>
        /// The message passes through unchanged; the problem type does not alter the text.
        /// </summary>
        private static string FormatMessage(string message) {
            return Rebex.IO.Compression.ZipException.FormatMessage(message, Rebex.IO.Compression.ArchiveProblemType.OperationFailure);
        }
        
        private static string FormatMessage(string message, Rebex.IO.Compression.ArchiveProblemType problemType) {
            return message;
        }
        
        /// <summary>
        /// Reads the stored value; if it is missing or not an ArchiveProblemType, OperationFailure
        /// is returned.
        /// </summary>
        public Rebex.IO.Compression.ArchiveProblemType ProblemType {
            get {
                object value = this.Data["ProblemType"];
                // The nullable-enum cast yields null both for a missing entry and for a value of
                // another type.
                if (((value as Rebex.IO.Compression.ArchiveProblemType?) != null)) {
                    return ((Rebex.IO.Compression.ArchiveProblemType)(value));
                }
                return Rebex.IO.Compression.ArchiveProblemType.OperationFailure;
            }
        }
        
        /// <summary>
        /// Null when no archive path was stored, since a null path is never put into Data.
        /// </summary>
        public string ArchiveItemPath {
            get {
                return (this.Data["ArchiveItemPath"] as string);
            }
        }
        
        public string ExternalItemPath {
            get {
                return (this.Data["ExternalItemPath"] as string);
            }
        }

        /// <summary>
        /// Each shorter constructor chains to the full one, with OperationFailure as the default
        /// problem type and null paths unless given.
        /// </summary>
        public ZipException() : 
                this(null, Rebex.IO.Compression.ArchiveProblemType.OperationFailure) {
        }
        
        public ZipException(string message) : 
                this(message, Rebex.IO.Compression.ArchiveProblemType.OperationFailure) {
        }
        
        public ZipException(string message, global::System.Exception innerException) : 
                this(message, innerException, Rebex.IO.Compression.ArchiveProblemType.OperationFailure, null, null) {
        }
        
        public ZipException(string message, global::System.Exception innerException, Rebex.IO.Compression.ArchiveProblemType problemType) : 
                this(message, innerException, problemType, null, null) {
        }
        
        public ZipException(string message, Rebex.IO.Compression.ArchiveProblemType problemType) : 
                this(message, null, problemType, null, null) {
        }
        
        public ZipException(string message, Rebex.IO.Compression.ArchiveProblemType problemType, string archiveItemPath, string externalItemPath) : 
                this(message, null, problemType, archiveItemPath, externalItemPath) {
        }
        
        public ZipException(string message, global::System.Exception innerException, Rebex.IO.Compression.ArchiveProblemType problemType, string archiveItemPath, string externalItemPath) : 
                base(Rebex.IO.Compression.ZipException.FormatMessage(message, problemType), innerException) {
            this.StoreProperties(problemType, archiveItemPath, externalItemPath);
        }
        
        /// <summary>
        /// Problem type and external path are stored first so the early returns in the archive-path
        /// branch below cannot skip them; the external path is stored without changes, null
        /// included.
        /// </summary>
        private void StoreProperties(Rebex.IO.Compression.ArchiveProblemType problemType, string archiveItemPath, string externalItemPath) {
            this.Data["ProblemType"] = problemType;
            this.Data["ExternalItemPath"] = externalItemPath;
            if ((archiveItemPath != null)) {
                // On platforms whose separator is not '/', forward slashes are converted first, so
                // the checks below need test only the platform separator.
                if ((global::System.IO.Path.DirectorySeparatorChar != '/')) {
                    archiveItemPath = archiveItemPath.Replace('/', global::System.IO.Path.DirectorySeparatorChar);
                }
                // Empty or "." means the archive root and is stored as a single separator.
                if (((archiveItemPath.Length == 0) || (archiveItemPath == "."))) {
                    this.Data["ArchiveItemPath"] = global::System.IO.Path.DirectorySeparatorChar.ToString();
                    return;
                }
                // A leading "." plus separator is removed and the rest stored without a separator
                // in front.
                if ((((archiveItemPath.Length > 1) 
                            && (archiveItemPath[0] == '.')) 
                            && (archiveItemPath[1] == global::System.IO.Path.DirectorySeparatorChar))) {
                    this.Data["ArchiveItemPath"] = archiveItemPath.Remove(0, 2);
                    return;
                }
                // Already rooted paths are stored as they are, which keeps a path that was
                // normalized before unchanged.
                if ((archiveItemPath[0] == global::System.IO.Path.DirectorySeparatorChar)) {
                    this.Data["ArchiveItemPath"] = archiveItemPath;
                    return;
                }
                // Any other path is rooted; on Windows "docs/a.txt" becomes "docs\a.txt" and is
                // stored as "\docs\a.txt".
                this.Data["ArchiveItemPath"] = (global::System.IO.Path.DirectorySeparatorChar.ToString() + archiveItemPath);
            }
        }
        
        /// <summary>
        /// Wraps another ZipException as the inner exception, keeping its message and storing its
        /// problem type and paths again through the same normalization.
        /// </summary>
        internal ZipException(Rebex.IO.Compression.ZipException exception) : 
                base(exception.Message, exception) {
            this.StoreProperties(exception.ProblemType, exception.ArchiveItemPath, exception.ExternalItemPath);
        }
        
        /// <summary>
        /// Only the base constructor runs, since the problem type and paths are restored with the
        /// Data dictionary.
        /// </summary>
        protected ZipException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                base(info, context) {
        }
    }
}

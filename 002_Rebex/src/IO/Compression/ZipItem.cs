using System;
using System.IO;

namespace Rebex.IO.Compression
{
    /// <summary>
    /// Represents ZIP item allowing reading and manipulating ZIP archive.
    /// </summary>
    public class ZipItem : ArchiveItem
    {

        #region Fields

        private ZipFileHeader _fileHeader;

        #endregion

        #region Internal members

        internal ZipFileHeader FileHeader => _fileHeader;

        /// <summary>
        /// The header is the item's only state; every property reads through it, so a replaced
        /// header changes the item in place.
        /// </summary>
        internal ZipItem(ZipFileHeader header)
        {
            _fileHeader = header;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Throws unless the header reports the item extractable; the path is passed only so the
        /// exception can carry it.
        /// </summary>
        internal void EnsureCanExtract(string tryBackupPath)
        {
            if (FileHeader.IsExtractable(false))
                return;

            // A PKWARE-encryption header gets its own message; any other unsupported method or
            // encryption falls back to the general one.
            var special = FileHeader.IsPkWareEncrypted ? "This file uses PKWARE's proprietary encryption algorithm." : "Compression method or encryption method is not supported.";
            throw new ZipException("File cannot be extracted: " + special,
                ArchiveProblemType.UnsupportedFeature, Path, tryBackupPath);
        }

        /// <summary>
        /// Swaps a virtual header for a real one describing the same entry, keeping this item
        /// object valid for callers who already hold it.
        /// </summary>
        internal void ReplaceHeader(ZipFileHeader newFileHeader)
        {
            // Only a virtual item may be replaced; an existing one is refused.
            if (_fileHeader.IsStored) throw new ZipException("Cannot perform operation. Item already exist.", ArchiveProblemType.InternalError);
            // The replacement must itself be a real header, or the item would stay virtual.
            if (!newFileHeader.IsStored) throw new ZipException("Cannot perform operation. Item is virtual.", ArchiveProblemType.InternalError);
            // Both headers must point to the same underlying object, so a swap never moves the
            // item to a different entry.
            if (!ReferenceEquals(_fileHeader.Node, newFileHeader.Node))
                throw new ZipException("Cannot perform operation. Items are not equivalent.", ArchiveProblemType.InternalError);
            _fileHeader = newFileHeader;
        }

        /// <summary>
        /// Virtual items have nothing to update, so changes to them are not propagated.
        /// </summary>
        private void NotifyChanged()
        {
            if (_fileHeader.IsStored) return;
            _fileHeader.MakePathValid();
            // The archive is told about the change only when its own flag asks for it.
            if (_fileHeader.Archive.Engine.IsWritable) _fileHeader.Archive.InternalFileStream.WriteState(ZipFlags.StateBits);
        }

        /// <summary>
        /// Runs the same checks for every property setter so each one fails with the property named
        /// in the message.
        /// </summary>
        private void EnsureCanModify(string propertyName)
        {
            // Disposal is checked first, so a disposed archive reports that rather than a mode or
            // state error.
            if (_fileHeader.Archive.Engine.IsDisposed) throw new System.ObjectDisposedException("ZipArchive", "ZipArchive object was already disposed.");
            if (_fileHeader.Archive.Engine.IsReadOnly) throw new System.InvalidOperationException(WString.Format("Cannot set the {0} property because the ZIP archive is not open for writing.", propertyName));
            if (_fileHeader.IsDeleted) throw new System.InvalidOperationException(WString.Format("Cannot set the {0} property because the item is deleted.", propertyName));
            if (_fileHeader.IsRootDirectory) throw new System.InvalidOperationException(WString.Format("Cannot set the {0} property of the root directory.", propertyName));
        }

        #endregion

        #region ArchiveItem members

        /// <summary>
        /// Gets a value specifying whether the item is a root directory of the archive.
        /// </summary>
        /// <value>
        /// A <b>Boolean</b> value specifying whether the item is a root directory.
        /// </value>
        public override bool IsRootDirectory => _fileHeader.IsRootDirectory;

        /// <summary>
        /// Gets a value indicating whether the item is deleted.
        /// </summary>
        /// <value>
        /// A <b>Boolean</b> value specifying whether the item is deleted.
        /// </value>
        public override bool IsDeleted => _fileHeader.IsDeleted;

        /// <summary>
        /// Gets a value indicating whether the item's content is encrypted.
        /// </summary>
        /// <value>
        /// A <b>Boolean</b> value specifying whether the item's content is encrypted.
        /// </value>
        public override bool IsEncrypted => _fileHeader.IsEncrypted;

        /// <summary>
        /// Gets value specifying what algorithm was used to encrypt the item.
        /// </summary>
        public override EncryptionAlgorithm EncryptionAlgorithm => _fileHeader.EncryptionAlgorithm;

        /// <summary>
        /// Gets an item type.
        /// </summary>
        /// <value>
        /// An <see cref="ArchiveItemType"/> enumeration specifying what type of the item is this.
        /// </value>
        public override ArchiveItemType ItemType => _fileHeader.ItemType;

        /// <summary>
        /// Gets a value indicating whether the item is a regular file and not a directory.
        /// </summary>
        /// <value>
        /// True if the item is a file (not a directory).
        /// </value>
        public override bool IsFile => _fileHeader.ItemType == ArchiveItemType.File;

        /// <summary>
        /// Gets a value indicating whether the item is a directory.
        /// </summary>
        /// <value>
        /// True if the item is a directory.
        /// </value>
        public override bool IsDirectory => _fileHeader.ItemType == ArchiveItemType.Directory;

        /// <summary>
		/// Gets a value indicating whether the item is a link (symbolic link or hard link).
		/// </summary>
		/// <value>
		/// True if the item is a link.
		/// </value>
		public override bool IsLink => _fileHeader.ItemType == ArchiveItemType.Link;

        /// <summary>
        /// Gets the path this link is targeting.
        /// </summary>
        /// <value>
        /// The path this link is targeting.
        /// </value>
        public virtual string LinkTarget => _fileHeader.LinkTarget;

        /// <summary>
        /// Gets UNIX permissions of this file or directory.
        /// </summary>
        public virtual int? UnixPermissions => _fileHeader.UnixMode;

        /// <summary>
        /// Gets UNIX UID (IDs of owner) of this item.
        /// </summary>
        public virtual long? UnixOwnerId => _fileHeader.UnixOwnerId;

        /// <summary>
        /// Gets UNIX GID (IDs of group) of this item.
        /// </summary>
        public virtual long? UnixGroupId => _fileHeader.UnixGroupId;

        /// <summary>
        /// Gets a value indicating whether the item is a directory containing no items.
        /// </summary>
        /// <value>
        /// True if the item is a directory containing no items.
        /// </value>
        public override bool IsEmptyDirectory =>
            _fileHeader.Node is VirtualTree.VirtualDirectory a
            && a.FilesCount == 0;

        /// <summary>
        /// Gets the name of the item without the path.
        /// </summary>
        /// <value>
        /// The file name of the item.
        /// </value>
        public override string Name => _fileHeader.Name;

        /// <summary>
        /// Gets the full relative path of the item.
        /// </summary>
        /// <value>
        /// The full relative path of the item.
        /// </value>
        public override string Path => _fileHeader.Path;

        /// <summary>
        /// Kept apart from Path; this is the form the archive uses internally.
        /// </summary>
        internal override string InternalPath => _fileHeader.InternalPath;

        /// <summary>
        /// Gets the size of the original, uncompressed file in bytes.
        /// </summary>
        /// <value>
        /// The size of the original uncompressed file in bytes.
        /// </value>
        public override long Length => _fileHeader.Size;

        /// <summary>
        /// Gets the size of the compressed file in bytes.
        /// </summary>
        /// <value>
        /// The size of the compressed file in bytes. 
        /// </value>
        public override long CompressedLength => _fileHeader.CompressedSize;

        /// <summary>
        /// Gets a value of the <see cref="CompressionMethod"/> enumerated type that corresponds to the compression method used to store the item in the archive.
        /// </summary>
        /// <value>
        /// <see cref="CompressionMethod"/> object specifying the compression method used to store the item in the archive.
        /// </value>
        public override CompressionMethod CompressionMethod => _fileHeader.CompressionMethod;

        /// <summary>
        /// Gets the CRC-32 hash of the original uncompressed data in the item.
        /// </summary>
        /// <value>
        /// The CRC-32 hash of the original uncompressed data in the item. 
        /// </value>
        public override long Crc32 => _fileHeader.Crc32;

        /// <summary>
        /// Gets a value indicating whether the item can be extracted.
        /// </summary>
        /// <value>
        /// <b>Boolean</b> value indicating whether the item can be extracted.
        /// </value>
        public override bool CanExtract => _fileHeader.IsExtractable(false);

        /// <summary>
        /// Gets or sets a value indicating when the item was last written to.
        /// </summary>
        /// <value>
        /// A <i>Nullable</i> object representing date and time when this item was last modified,
        /// or <i>null</i> if the value is unknown.
        /// </value>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// Cannot set the property because the ZIP archive is not open for writing,
        /// or item was deleted, or item is a root directory.
        /// </exception>
        public override System.Nullable<System.DateTime> LastWriteTime
        {
            // DateTime.MinValue is the stored marker for an unknown time, so it reads back as
            // null.
            get => _fileHeader.LastWriteTime == System.DateTime.MinValue ? (System.Nullable<System.DateTime>)null : _fileHeader.LastWriteTime;
            set
            {
                // Marks an operation as pending; a concurrent one makes this call throw, and the
                // finally block always ends it.
                _fileHeader.Archive.Engine.LockForChange(WString.Format("Cannot set the {0} property because another operation is pending.", "LastWriteTime"));
                try
                {
                    EnsureCanModify("LastWriteTime");
                    // Null is stored as DateTime.MinValue, mirroring the getter, so setting null
                    // and reading it back gives null.
                    _fileHeader.LastWriteTime = value != null
                        ? value.GetValueOrDefault()
                        : System.DateTime.MinValue;
                    // Runs only after the value is stored and the checks above have passed.
                    NotifyChanged();
                }
                finally { _fileHeader.Archive.Engine.Unlock(); }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating when the item was last read from.
        /// </summary>
        /// <value>
        /// A <i>Nullable</i> object representing date and time when this item was last accessed,
        /// or <i>null</i> if the value is unknown.
        /// </value>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// Cannot set the property because the ZIP archive is not open for writing,
        /// or item was deleted, or item is a root directory.
        /// </exception>
        public override System.Nullable<System.DateTime> LastAccessTime
        {
            // Unlike LastWriteTime, this nullable value is stored as is, with no MinValue marker.
            get => _fileHeader.LastAccessTime;
            set
            {
                _fileHeader.Archive.Engine.LockForChange(WString.Format("Cannot set the {0} property because another operation is pending.", "LastAccessTime"));
                try
                {
                    EnsureCanModify("LastAccessTime");
                    _fileHeader.LastAccessTime = value;
                    NotifyChanged();
                }
                finally { _fileHeader.Archive.Engine.Unlock(); }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating when the item was created.
        /// </summary>
        /// <value>
        /// A <i>Nullable</i> object representing date and time when this item was created,
        /// or <i>null</i> if the value is unknown.
        /// </value>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// Cannot set the property because the ZIP archive is not open for writing,
        /// or item was deleted, or item is a root directory.
        /// </exception>
        public override System.Nullable<System.DateTime> CreationTime
        {
            get => _fileHeader.CreationTime;
            set
            {
                _fileHeader.Archive.Engine.LockForChange(WString.Format("Cannot set the {0} property because another operation is pending.", "CreationTime"));
                try
                {
                    EnsureCanModify("CreationTime");
                    _fileHeader.CreationTime = value;
                    NotifyChanged();
                }
                finally { _fileHeader.Archive.Engine.Unlock(); }
            }
        }


        /// <summary>
        /// Gets or sets a value representing the comment of the item.
        /// </summary>
        /// <value>
        /// A<b>string</b> containing the comment of the item, or <i>null</i> if the value is unknown.
        /// </value>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// Cannot set the property because the ZIP archive is not open for writing,
        /// or item was deleted, or item is a root directory.
        /// </exception>
        public override string Comment
        {
            get => _fileHeader.Comment;
            set
            {
                _fileHeader.Archive.Engine.LockForChange(WString.Format("Cannot set the {0} property because another operation is pending.", "Comment"));
                try
                {
                    EnsureCanModify("Comment");
                    _fileHeader.Comment = value;
                    NotifyChanged();
                }
                finally { _fileHeader.Archive.Engine.Unlock(); }
            }
        }

        /// <summary>
        /// Extracts the item to the specified output stream.
        /// </summary>
        /// <param name="outputStream">The output stream to write the extracted file to.</param>
        /// <returns>
        /// <see cref="ArchiveOperationResult"/> object specifying what was the operation result.
        /// </returns>
        /// <exception cref="ZipException">Various kinds of ZIP-related problems. Check exception's ProblemType.</exception>
        /// <exception cref="ArgumentNullException">
        /// The outputStream is <c>null</c>.
        /// </exception>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// Specified output stream is not opened for writing,
        /// or the item is a directory,
        /// or the item is not a file,
        /// or item was deleted.
        /// </exception>
        public override ArchiveOperationResult ExtractToStream(System.IO.Stream outputStream)
        {
            // The stream checks come before the disposal check, so a bad stream is reported even
            // on a disposed archive.
            if (outputStream == null) throw new System.ArgumentNullException("outputStream", "Stream cannot be null.");
            if (!outputStream.CanWrite) throw new System.InvalidOperationException("Output stream is not opened for writing.");
            if (_fileHeader.Archive.Engine.IsDisposed) throw new System.ObjectDisposedException("ZipArchive", "ZipArchive object was already disposed.");
            // Directories are refused first with their own message before the more general
            // not-a-file check.
            if (IsDirectory) throw new System.InvalidOperationException(WString.Format("Cannot extract directory to a stream ('{0}'). Use the ZipArchive.Extract method instead.", Path));
            if (!IsFile) throw new System.InvalidOperationException(WString.Format("Cannot extract item other than file to a stream ('{0}').", Path));
            if (_fileHeader.IsDeleted) throw new System.InvalidOperationException("Item is already deleted.");
            // Support for the format is checked before the operation is started, so an unsupported
            // item never begins a pending operation.
            EnsureCanExtract(null);
            // The pending marker is ended in the finally block even if extraction throws.
            _fileHeader.Archive.Engine.Lock();
            try
            {
                return _fileHeader.Archive.Engine.InternalExtract(this, outputStream);
            }
            finally { _fileHeader.Archive.Engine.Unlock(); }
        }

        /// <summary>
        /// Extracts the item to a byte array.
        /// </summary>
        /// <returns>
        /// Byte array.
        /// </returns>
        /// <exception cref="ZipException">Various kinds of ZIP-related problems. Check exception's ProblemType.</exception>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the item is a directory,
        /// or the item is not a file,
        /// or item was deleted,
        /// or the file is too large.
        /// </exception>
        public override byte[] ExtractToArray()
        {
            if (_fileHeader.Archive.Engine.IsDisposed) throw new System.ObjectDisposedException("ZipArchive", "ZipArchive object was already disposed.");
            if (IsDirectory) throw new System.InvalidOperationException(WString.Format("Cannot extract directory to a byte array ('{0}'). Use the ZipArchive.Extract method instead.", Path));
            if (!IsFile) throw new System.InvalidOperationException(WString.Format("Cannot extract item other than file to a byte array ('{0}').", Path));
            if (_fileHeader.IsDeleted) throw new System.InvalidOperationException("Item is already deleted.");
            // A MemoryStream holds at most int.MaxValue bytes, so larger files are refused before
            // any data is read.
            if (_fileHeader.Size > int.MaxValue) throw new System.InvalidOperationException("File is too large.");
            EnsureCanExtract(null);
            // Presized to the recorded length to avoid regrowth; Math.Max keeps the capacity from
            // going negative.
            var ms = new System.IO.MemoryStream(System.Math.Max(0, (int)_fileHeader.Size));
            try
            {
                _fileHeader.Archive.Engine.Lock();
                try
                {
                    _fileHeader.Archive.Engine.InternalExtract(this, ms);
                    // The internal buffer is returned without copying only when it is exactly
                    // filled; otherwise ToArray trims it to the written length.
                    if (ms.GetBuffer().Length != ms.Length) return ms.ToArray();
                    return ms.GetBuffer();
                }
                finally { _fileHeader.Archive.Engine.Unlock(); }
            }
            finally { ms?.Dispose(); }
        }

        /// <summary>
        /// Extracts the item to the specified local file.
        /// </summary>
        /// <param name="targetFilePath">The name of the local file to write the extracted file to.</param>
        /// <returns>
        /// <see cref="ArchiveOperationResult"/> object specifying what was the operation result.
        /// </returns>
        public override ArchiveOperationResult Extract(string targetFilePath)
        {
            // Uses the default action for existing files.
            return Extract(targetFilePath, DefaultActionOnExistingFiles.Overwrite);
        }

        /// <summary>
        /// Extracts the item to the specified local file, using specified method to handle existing local files.
        /// </summary>
        /// <param name="targetFilePath">The name of the local file to write the extracted file to.</param>
        /// <param name="defaultActionOnExistingFiles">Specifies the default action to be taken when a local file already exists.</param>
        /// <returns>
        /// <see cref="ArchiveOperationResult"/> object specifying what was the operation result.
        /// </returns>
        /// <exception cref="ZipException">Various kinds of ZIP-related problems. Check exception's ProblemType.</exception>
        /// <exception cref="ArgumentNullException">
        /// The targetFilePath is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The targetFilePath is empty string.
        /// </exception>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the item is a directory,
        /// or the item is not a file,
        /// or item was deleted.
        /// </exception>
        public ArchiveOperationResult Extract(string targetFilePath, DefaultActionOnExistingFiles defaultActionOnExistingFiles)
        {
            if (targetFilePath == null) throw new ArgumentNullException("targetFilePath", "Path cannot be null.");
            // A path of only whitespace counts as empty.
            if (targetFilePath.Trim().Length == 0) throw new ArgumentException("Path cannot be empty.", "targetFilePath");
            Sure.ValidEnum(defaultActionOnExistingFiles, "defaultActionOnExistingFiles");
            if (_fileHeader.Archive.Engine.IsDisposed) throw new System.ObjectDisposedException("ZipArchive", "ZipArchive object was already disposed.");
            if (IsDirectory) throw new System.InvalidOperationException(WString.Format("Cannot extract directory to a file ('{0}'). Use the ZipArchive.Extract method instead.", Path));
            if (!IsFile) throw new System.InvalidOperationException(WString.Format("Cannot extract item other than file to a file ('{0}').", Path));
            if (_fileHeader.IsDeleted) throw new InvalidOperationException("Item is already deleted.");
            // The path is normalized before the extractability check so any error carries the path
            // that will actually be used.
            targetFilePath = PathUtil.NormalizePath(targetFilePath);
            EnsureCanExtract(targetFilePath);
            _fileHeader.Archive.Engine.Lock();
            try
            {
                // Passed by reference, so the extraction may change the target path it finally
                // writes to.
                return _fileHeader.Archive.Engine.InternalExtractToFile(this, ref targetFilePath, defaultActionOnExistingFiles);
            }
            finally { _fileHeader.Archive.Engine.Unlock(); }
        }

        /// <summary>
        /// Extracts the item to the specified local directory.
        /// </summary>
        /// <param name="targetDirectoryPath">The name of local file or directory to write the extracted archive to.</param>
        /// <param name="mode">Specifies how the item is extracted.</param>
        /// <param name="defaultActionOnExistingFiles">Specifies the default action to be taken when a local file already exists.</param>
        /// <returns>
        /// <see cref="ArchiveOperationResult"/> object specifying what was the operation result.
        /// </returns>
        /// <exception cref="ZipException">Various kinds of ZIP-related problems. Check exception's ProblemType.</exception>
        /// <exception cref="ArgumentNullException">
        /// The targetDirectoryPath is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The targetDirectoryPath is empty string.
        /// </exception>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// The item was deleted.
        /// </exception>
        public override ArchiveOperationResult Extract(string targetDirectoryPath, TraversalMode mode, DefaultActionOnExistingFiles defaultActionOnExistingFiles)
        {
            // Unlike the single-file overload, directories and other item types are accepted here.
            if (targetDirectoryPath == null) throw new ArgumentNullException("targetDirectoryPath", "Path cannot be null.");
            if (targetDirectoryPath.Trim().Length == 0) throw new ArgumentException("Path cannot be empty.", "targetDirectoryPath");
            EnumCheck.ValidFlags(mode, "mode");
            Sure.ValidEnum(defaultActionOnExistingFiles, "defaultActionOnExistingFiles");
            if (_fileHeader.Archive.Engine.IsDisposed) throw new System.ObjectDisposedException("ZipArchive", "ZipArchive object was already disposed.");
            if (_fileHeader.IsDeleted) throw new InvalidOperationException("Item is already deleted.");
            targetDirectoryPath = PathUtil.NormalizePath(targetDirectoryPath);
            EnsureCanExtract(targetDirectoryPath);
            _fileHeader.Archive.Engine.Lock();
            try
            {
                return _fileHeader.Archive.Engine.InternalExtractToDirectory(this, targetDirectoryPath, mode, defaultActionOnExistingFiles);
            }
            finally { _fileHeader.Archive.Engine.Unlock(); }
        }

        /// <summary>
        /// Deletes the item from the archive.
        /// </summary>
        /// <param name="mode">Specifies how the item is processed.</param>
        /// <param name="action">Action to be taken for the item.</param>
        /// <returns>
        /// <see cref="ArchiveOperationResult"/> object specifying what was the operation result.
        /// </returns>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// Cannot delete items because the ZIP archive is not open for writing,
        /// or the item was deleted.
        /// </exception>
        public override ArchiveOperationResult Delete(TraversalMode mode, DeleteProgressEventHandler action)
        {
            EnumCheck.ValidFlags(mode, "mode");
            Sure.NotNull(action, "action");
            if (_fileHeader.Archive.Engine.IsDisposed) throw new System.ObjectDisposedException("ZipArchive", "ZipArchive object was already disposed.");
            // Deletion needs an archive open for writing, checked after disposal.
            if (_fileHeader.Archive.Engine.IsReadOnly) throw new System.InvalidOperationException("Cannot delete items because the ZIP archive is not open for writing.");
            if (_fileHeader.IsDeleted) throw new System.InvalidOperationException("Item is already deleted.");
            _fileHeader.Archive.Engine.Lock();
            try
            {
                return _fileHeader.Archive.Engine.InternalDelete(this, mode, action);
            }
            finally { _fileHeader.Archive.Engine.Unlock(); }
        }

        /// <summary>
        /// Renames the item in the archive.
        /// </summary>
        /// <param name="newName">The new name of the item.</param>
        /// <exception cref="ArgumentNullException">
        /// The <i>newName</i> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The <i>newName</i> is empty string or contains invalid characters.
        /// </exception>
        /// <exception cref="ObjectDisposedException">This archive object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// Cannot move or rename items because the ZIP archive is not open for writing,
        /// or item was deleted, or item is a root directory.
        /// </exception>
        /// <seealso cref="Path"/>
        public override void Rename(string newName)
        {
            if (newName == null) throw new System.ArgumentNullException("newName", "Name cannot be null.");
            if (newName.Length == 0) throw new System.ArgumentException("Name cannot be empty.", "newName");
            // Rejects any character in the archive's invalid-name set before state checks, so a
            // bad name is reported first.
            if (newName.IndexOfAny(_fileHeader.Archive.Engine.Options.InvalidFileNameChars) >= 0) throw new System.ArgumentException("Name contains invalid character.", "newName");
            if (_fileHeader.Archive.Engine.IsDisposed) throw new System.ObjectDisposedException("ZipArchive", "ZipArchive object was already disposed.");
            if (_fileHeader.Archive.Engine.IsReadOnly) throw new System.InvalidOperationException("Cannot move or rename items because the ZIP archive is not open for writing.");
            if (_fileHeader.IsDeleted) throw new System.InvalidOperationException("Item is already deleted.");
            if (_fileHeader.IsRootDirectory) throw new System.InvalidOperationException("Cannot rename root directory.");
            _fileHeader.Archive.Engine.Lock();
            try
            {
                // The new path is built from the item's current parent location and the new name,
                // so the item stays in its folder.
                _fileHeader.Archive.InternalMoveOrCopy(this, ZipPath.Combine(_fileHeader.ParentDirectoryPath, newName));
            }
            finally { _fileHeader.Archive.Engine.Unlock(); }
        }

        /// <summary>
        /// Gets a stream that represents the item's data (after decompression).
        /// </summary>
        /// <param name="password">The password to decrypt the stream (if it is encrypted). It can be <c>null</c> if the item isn't encrypted.</param>
        /// <returns>
        /// <see cref="Stream"/> object representing the item's data (after decompression).
        /// </returns>
        /// <exception cref="ZipException">Various kinds of ZIP-related problems. Check exception's ProblemType.</exception>
        /// <exception cref="ObjectDisposedException">The object was disposed.</exception>
        /// <exception cref="InvalidOperationException">
        /// The item is a directory,
        /// or the item is not a file,
        /// or item was deleted.
        /// </exception>
        public override System.IO.Stream OpenStream(string password)
        {
            if (_fileHeader.Archive.Engine.IsDisposed) throw new System.ObjectDisposedException("ZipArchive", "ZipArchive object was already disposed.");
            if (IsDirectory) throw new System.InvalidOperationException("Cannot open stream from a directory item.");
            if (!IsFile) throw new System.InvalidOperationException("Cannot open stream from an item other than file.");
            if (_fileHeader.IsDeleted) throw new System.InvalidOperationException("Item is already deleted.");
            EnsureCanExtract(null);
            // Tracks whether the stream was handed out; the pending operation stays open while the
            // caller holds the stream.
            var isSuccessful = false;
            // Started differently from the other operations because it must outlive this call,
            // until the returned stream ends it.
            _fileHeader.Archive.Engine.LockForStream(true);
            try
            {
                System.IO.Stream dataStream = null;
                if (IsEncrypted)
                {
                    // A missing password falls back first to the archive's stored one, then to
                    // asking through the archive.
                    if (password == null) password = _fileHeader.Archive.Engine.DefaultPassword;
                    if (password == null) password = _fileHeader.Archive.Engine.InternalRaisePasswordNeededEvent(null, Path, null, true);
                    // The archive's retry setting bounds how many further passwords are requested
                    // after a failure.
                    int tries = _fileHeader.Archive.Engine.Options.ObscuredPasswordExchangeAllowance;
                    while (dataStream == null)
                    {
                        try
                        {
                            dataStream = _fileHeader.Archive.Engine.InternalGetInputStream(this, null, password, true, false, out _);
                        }
                        catch (ZipException e)
                        {
                            // With no retries left, the last failure is rethrown as is.
                            if (tries <= 0) throw;
                            // Only errors that a wrong password can cause lead to a new prompt;
                            // any other ZIP error is rethrown at once.
                            if (e.ProblemType != ArchiveProblemType.IncorrectPasswordOrCorruptedData
                                && e.ProblemType != ArchiveProblemType.CorruptedArchive
                                && e.ProblemType != ArchiveProblemType.CrcCheckFailed)
                                throw;
                            password = _fileHeader.Archive.Engine.InternalRaisePasswordNeededEvent(e, Path, null, true);
                            tries--;
                        }
                    }
                }
                else
                    dataStream = _fileHeader.Archive.Engine.InternalGetInputStream(this, null, password, true, false, out _);
                // Set only after a stream is obtained; any failure before this ends the pending
                // operation in the finally block.
                isSuccessful = true;
                return dataStream;
            }
            finally { if (!isSuccessful) _fileHeader.Archive.Engine.Unlock(); }
        }

        #endregion
    }
}

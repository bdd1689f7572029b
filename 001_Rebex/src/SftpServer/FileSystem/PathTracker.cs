/*
 * Keeps an in-memory, case-insensitive index of file and directory paths, guarded by one
 * reader-writer lock. Public members take the read or write lock and then call private overloads
 * that work on the sorted sets directly. Removing or renaming a directory also removes or moves
 * every entry under its prefix, so the index stays consistent with a tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Serilog;

namespace Rebex.SftpServer.FileSystem;

public class PathTracker
{
    /// <summary>
    /// Ordinal ignore-case comparison makes paths that differ only in letter case a single entry.
    /// </summary>
    private readonly SortedSet<string> files = new(StringComparer.OrdinalIgnoreCase);
    private readonly SortedSet<string> directories = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// NoRecursion means code running inside InWriteLock or InReadLock must not take this lock again. The
    /// private helpers below touch the sets directly for that reason.
    /// </summary>
    private readonly ReaderWriterLockSlim syncLock = new(LockRecursionPolicy.NoRecursion);

    /// <summary>
    /// Trailing slashes are trimmed before lookup, so "x/" and "x" find the same directory;
    /// ContainsFile does no trimming.
    /// </summary>
    public bool ContainsDirectory(string path)
    {
        return syncLock.InReadLock(() => directories.Contains(m.ae(2126) + TrimTrailingSlash(path)));
    }

    public bool ContainsFile(string path)
    {
        return syncLock.InReadLock(() => files.Contains(m.ae(2126) + path));
    }

    public void AddFile(nnpof path)
    {
        syncLock.InWriteLock(() =>
        {
            // A duplicate add leaves the set unchanged and only logs a different message.
            if (files.Add(path.cdssy))
                Log.Debug(m.ae(15227), path.cdssy);
            else
                Log.Debug(m.ae(15191), path.cdssy);
        });
    }

    public void AddDirectory(nnpof path)
    {
        syncLock.InWriteLock(() =>
        {
            if (directories.Add(path.cdssy))
                Log.Debug(m.ae(15268), path.cdssy);
            else
                Log.Debug(m.ae(15357), path.cdssy);
        });
    }

    public void RemoveFile(nnpof path)
    {
        syncLock.InWriteLock(() => RemoveFile(path.cdssy));
    }

    public void RemoveDirectory(nnpof path)
    {
        syncLock.InWriteLock(() => RemoveDirectory(path.cdssy));
    }

    /// <summary>
    /// Removes the subtree depth-first. Each child directory found is removed by a recursive call,
    /// which takes it out of the set, and the search repeats until none is left. Then the files
    /// under the prefix are removed, and last the directory itself, which is logged only if it was
    /// present.
    /// </summary>
    private void RemoveDirectory(string path)
    {
        while (true)
        {
            var childDirectory = directories.FirstOrDefault(directory => directory.StartsWith(path + m.ae(6681)));
            if (childDirectory != null)
            {
                RemoveDirectory(childDirectory);
                continue;
            }

            // ToArray copies the matches first because RemoveFile changes the set being
            // enumerated.
            foreach (var file in files.Where(candidate => candidate.StartsWith(path + m.ae(6681))).ToArray())
                RemoveFile(file);

            if (!directories.Remove(path))
                break;
            Log.Debug(m.ae(14508), path);
            break;
        }
    }

    private void RemoveFile(string path)
    {
        if (!files.Remove(path))
            return;

        Log.Debug(m.ae(14469), path);
    }

    private void RenameDirectory(string oldPath, string newPath)
    {
        // The old entry is removed first, so the recursive calls cannot find it again. Each child
        // leaves the set through its own call, which is what ends the loop.
        var removed = directories.Remove(oldPath);
        while (true)
        {
            var childDirectory = directories.FirstOrDefault(directory => directory.StartsWith(oldPath + m.ae(6681)));
            if (childDirectory != null)
            {
                // The new child name is newPath, the separator, then the child's text after
                // oldPath plus one character. For an oldPath of length 2 and a child of length 6,
                // Substring(3, 3) keeps the child's last three characters.
                RenameDirectory(childDirectory, newPath + m.ae(6681) + childDirectory.Substring(oldPath.Length + 1, childDirectory.Length - (oldPath.Length + 1)));
                continue;
            }

            foreach (var file in files.Where(candidate => candidate.StartsWith(oldPath + m.ae(6681))).ToArray())
                RenameFile(file, newPath + m.ae(6681) + file.Substring(oldPath.Length + 1, file.Length - (oldPath.Length + 1)));

            // The new directory is added only when the old one was tracked, but its children are
            // moved either way.
            if (!removed)
                return;

            directories.Add(newPath);
            break;
        }
    }

    public void RenameDirectory(nnpof oldPath, nnpof newPath)
    {
        syncLock.InWriteLock(() => RenameDirectory(oldPath.cdssy, newPath.cdssy));
    }

    private void RenameFile(string oldPath, string newPath)
    {
        // An untracked old path is ignored. If newPath is already tracked, the old entry is still
        // dropped and only the existing one remains.
        if (!files.Remove(oldPath))
            return;

        if (files.Add(newPath))
            Log.Debug(m.ae(14561), oldPath, newPath);
        else
            Log.Debug(m.ae(15152), newPath);
    }

    private static string TrimTrailingSlash(string path)
    {
        return path.TrimEnd('/');
    }

    public void RenameFile(nnpof oldPath, nnpof newPath)
    {
        syncLock.InWriteLock(() => RenameFile(oldPath.cdssy, newPath.cdssy));
    }
}

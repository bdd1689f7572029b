/*
 * Connects a PathTracker to a kgori source so that the tracker's index follows the source's
 * events. The constructor registers four handlers on the source, and each handler branches on the
 * item's rjydb kind to call the matching file or directory method on the tracker. Dispose
 * unregisters the same handlers once.
 */
using System;
using System.Threading;

namespace Rebex.SftpServer.FileSystem;

public class PathTrackerSubscription : IDisposable
{
    private kgori source;
    private readonly PathTracker tracker;

    public PathTrackerSubscription(kgori source, PathTracker tracker)
    {
        // Both arguments are checked before any handler is registered, so a null argument leaves
        // the source untouched.
        this.source = source ?? throw new ArgumentNullException(m.ae(15303));
        this.tracker = tracker ?? throw new ArgumentNullException(m.ae(14908));
        source.wecpm(OnItemAdded);
        source.gxqlk(OnItemRemoved);
        source.ilsyn(OnItemRenamed);
        source.ngekm(OnItemMoved);
    }

    public void Dispose()
    {
        // Swapping the field to null atomically means only the first Dispose call, even across
        // threads, unregisters; later calls see null and return.
        var current = Interlocked.Exchange(ref source, null);
        if (current == null)
            return;
        current.lrlen(OnItemAdded);
        current.wzsqr(OnItemRemoved);
        current.hlnoh(OnItemRenamed);
        current.kmbsh(OnItemMoved);
    }

    /// <summary>
    /// Kinds other than File and Directory throw NotSupportedException from inside the event
    /// handler.
    /// </summary>
    private void OnItemAdded(object sender, okliw args)
    {
        switch (args.sgdtg.rjydb)
        {
            case tjsla.File:
                tracker.AddFile(args.sgdtg.avvei);
                return;
            case tjsla.Directory:
                tracker.AddDirectory(args.sgdtg.avvei);
                return;
            default:
                throw CreateNotSupportedException(args.sgdtg);
        }
    }

    private void OnItemRemoved(object sender, okliw args)
    {
        switch (args.sgdtg.rjydb)
        {
            case tjsla.File:
                tracker.RemoveFile(args.sgdtg.avvei);
                return;
            case tjsla.Directory:
                tracker.RemoveDirectory(args.sgdtg.avvei);
                return;
            default:
                throw CreateNotSupportedException(args.sgdtg);
        }
    }

    /// <summary>
    /// The kind comes from the new item mexyv; fogyt gives the old path and mexyv the new one.
    /// </summary>
    private void OnItemRenamed(object sender, vfsbi args)
    {
        switch (args.mexyv.rjydb)
        {
            case tjsla.File:
                tracker.RenameFile(args.fogyt.avvei, args.mexyv.avvei);
                break;
            case tjsla.Directory:
                tracker.RenameDirectory(args.fogyt.avvei, args.mexyv.avvei);
                break;
            default:
                throw CreateNotSupportedException(args.mexyv);
        }
    }

    /// <summary>
    /// A move is recorded as a rename from cejid's path to sgdtg's path, so the tracker handles
    /// both the same way.
    /// </summary>
    private void OnItemMoved(object sender, soyoi args)
    {
        switch (args.sgdtg.rjydb)
        {
            case tjsla.File:
                tracker.RenameFile(args.cejid.avvei, args.sgdtg.avvei);
                break;
            case tjsla.Directory:
                tracker.RenameDirectory(args.cejid.avvei, args.sgdtg.avvei);
                break;
            default:
                throw CreateNotSupportedException(args.sgdtg);
        }
    }

    private static NotSupportedException CreateNotSupportedException(ggbcd item)
    {
        return new(
            m.ae(14900) + item.rjydb + m.ae(14891));
    }
}

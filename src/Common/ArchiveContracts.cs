using System;

namespace Belveza.ECM.Migration.Common
{
    /// <summary>
    /// Settings of an archive explorer; each archive system derives its own.
    /// </summary>
    public abstract class ArchiveExplorerConfigBase
    {
    }

    /// <summary>
    /// An archive as an explorer hands it out.
    /// </summary>
    public abstract class ArchiveBase
    {
    }

    public interface IArchiveExplorer
    {
        ArchiveExplorerConfigBase Config { get; }
        ArchiveBase GetArc(String arcName);
        String[] GetArcNames();
        String[] GetArcNames(bool fullPath);
    }

    public interface IArchiveFieldCollection
    {
        IArchiveFieldCollection Clone();
        ArchiveFieldBase this[String name] { get; }
        ArchiveFieldBase this[Int32 index] { get; }
    }

    /// <summary>
    /// Checks an archive on a worker thread; the events are raised on that thread.
    /// </summary>
    public interface IArchiveIntegrityChecker : IDisposable
    {
        event EventHandler ProgressChanged;
        event EventHandler ProgressFinished;
        bool IsDisposed { get; }
        void Start();
        bool Cancel { get; set; }
        Int32 DocCount { get; }
        Int32 DocIndex { get; }
        Int32 MissingPageCount { get; }
        Int32 TimeStarted { get; }
    }
}

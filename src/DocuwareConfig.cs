using System;
using Belveza.ECM.Migration.Common;

namespace Belveza.ECM.Migration.DocuwareLibrary
{
    /// <summary>
    /// Where DocuwareExplorer looks for archive files, and how many folder levels below it.
    /// </summary>
    public class DocuwareConfig : ArchiveExplorerConfigBase
    {
        private String m_archivePath;
        private Int32 m_recursiveLevelCount;

        public String ArchivePath
        {
            get { return m_archivePath; }
            set { m_archivePath = value; }
        }
        public Int32 RecursiveLevelCount
        {
            get { return m_recursiveLevelCount; }
            set { m_recursiveLevelCount = value; }
        }
    }
}

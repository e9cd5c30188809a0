using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belveza.ECM.Migration.DocuwareLibrary.Docuware50;

namespace CYMEVEL.Migration.DocuWare
{
    /// <summary>
    /// A document as the DocuWare 5 XML header in its folder describes it.
    /// </summary>
    public class DocuwareLogicalDocument
    {
        private Int32 m_length = 0;

        /// <summary>
        /// Reads the first *.xml header in the folder; a folder without one, or readHeader false,
        /// gives a document of length 0.
        /// </summary>
        public static DocuwareLogicalDocument FromDir(String dirPath, bool readHeader)
        {
            DocuwareLogicalDocument ldoc = new DocuwareLogicalDocument();
            String xmlFile = readHeader ? Directory.GetFiles(dirPath, "*.xml").FirstOrDefault() : null;
            if (xmlFile != null)
            {
                DWDocument doc = DWDocument.FromFile(xmlFile);
                ldoc.m_length = doc.FileInfos.ImageInfos.Sum(i => i.Children.Count);
            }
            return ldoc;
        }

        /// <summary>
        /// The number of files the header lists.
        /// </summary>
        public Int32 Length
        {
            get { return m_length; }
        }
    }

    public static class DocuwareTools
    {
        /// <summary>
        /// Converts a DWSTORETIME value, the time of day as HHMMSS (e.g. 143005 for 14:30:05), or
        /// returns null when it is no valid time of day.
        /// </summary>
        public static TimeSpan? ConvertDocuwareTime(Int32 time)
        {
            Int32 hours = time / 10000;
            Int32 minutes = (time / 100) % 100;
            Int32 seconds = time % 100;
            if (time < 0 || hours > 23 || minutes > 59 || seconds > 59)
            {
                return null;
            }
            return new TimeSpan(hours, minutes, seconds);
        }
    }

    /// <summary>
    /// A page file that a document's page count expects and its folder lacks.
    /// </summary>
    public class MissingPageEntry
    {
        private String m_dirPath;
        private Int32 m_documentID;
        private Int32 m_pageIndex;

        public MissingPageEntry(String dirPath, Int32 documentID, Int32 pageIndex)
        {
            m_dirPath = dirPath;
            m_documentID = documentID;
            m_pageIndex = pageIndex;
        }
        public String DirPath
        {
            get { return m_dirPath; }
        }
        public Int32 DocumentID
        {
            get { return m_documentID; }
        }
        public Int32 PageIndex
        {
            get { return m_pageIndex; }
        }
    }

    public class MissingPageEntryCollection : List<MissingPageEntry> { }
}

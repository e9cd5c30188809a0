/*
 * Describes one document page by its number, a missing flag and two file names, and adds the list
 * type that holds a document's pages.
 */
using System;
using System.Collections.Generic;

namespace Belveza.ECM.Migration.DocuwareLibrary
{
    /// <summary>
    /// One page of a document: its page file, or none when the file is missing.
    /// </summary>
    public class DocuwarePage
    {
        /// <summary>
        /// In the tests, page numbers start at 1 in the order the document's header lists its
        /// files.
        /// </summary>
        private Int32 m_number;
        private bool m_isMissing;
        /// <summary>
        /// In the tests, this names the document's XML header, while DocFileName names the page's
        /// own file.
        /// </summary>
        private String m_metaFileName;
        private String m_docFileName;

        public Int32 Number
        {
            get { return m_number; }
            set { m_number = value; }
        }
        public bool IsMissing
        {
            get { return m_isMissing; }
            set { m_isMissing = value; }
        }
        public String MetaFileName
        {
            get { return m_metaFileName; }
            set { m_metaFileName = value; }
        }
        public String DocFileName
        {
            get { return m_docFileName; }
            set { m_docFileName = value; }
        }
    }

    public class DocuwarePageCollection : List<DocuwarePage> { }
}

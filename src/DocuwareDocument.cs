/*
 * Builds one document from a main-table row of a DocuwareArchive. The constructor copies the
 * system columns and every archive field value from the row, finds the document's folder through
 * GetDocumentPath, and turns the files in that folder into DocuwarePage entries. GetDocumentPath
 * caches the first existing folder in m_documentPath, which DocumentPath then exposes. Linked
 * documents are reached through the DWOFFSET column: GetChildDocuments walks forward along it,
 * while GetParentID queries backward for the row that points here and caches the answer that
 * IsAttachedDocument relies on. FilterEmptyPages trims pages after construction and resets
 * PageCount to what is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using Belveza.ECM.Migration.DocuwareLibrary.Docuware50;
using CYMEVEL.Migration.DocuWare;
using System.Text.RegularExpressions;
using Belveza.ECM.Migration.Common;
using log4net;
using System.Reflection;


namespace Belveza.ECM.Migration.DocuwareLibrary
{
    public class DocuwareDocument
    {
        /// <summary>
        /// The row must carry DWDOCID, DWDISK, DWTOTALPAGES, DWSYSTEMFLAGS, the store date columns
        /// for the archive's ConvVersion and a column for each archive field Name, or the DataRow
        /// indexer throws. Construction also lists the document folder, so it throws when no folder
        /// is found under any disk path, because dirPath is then null and Directory.GetFiles
        /// rejects it.
        /// </summary>
        public DocuwareDocument(DataRow row, DocuwareArchive archive, bool readXmlDoc = true)
        {
            String DWDISKField = "DWDISK";
            String DWTOTALPAGES = "DWTOTALPAGES";
            String DWSYSTEMFLAGS = "DWSYSTEMFLAGS";
            m_dataRow = row;
            m_archive = archive;
            // A DBNull page total falls back to 1 page through nzi.
            m_pageCount = nzi(row[DWTOTALPAGES], 1);
            m_documentID = Convert.ToInt32(row["DWDOCID"]);
            m_diskNumber = Convert.ToInt32(row[DWDISKField]);
            m_flags = Convert.IsDBNull(row[DWSYSTEMFLAGS]) ? 0 : Convert.ToInt32(row[DWSYSTEMFLAGS]);
            m_documentDate = DateTime.MinValue;
            // ConvVersion "5" archives keep date and time in one DWSTOREDATETIME column. Other
            // archives keep a date column plus an integer time column; ConvertDocuwareTime turns
            // that integer into a TimeSpan, which is added to the date. A null time or a null
            // TimeSpan leaves midnight, and the direct Int32 cast throws if the column holds
            // another type.
            if (archive.ConvVersion.CompareTo("5") == 0)
            {
                m_documentDate = Convert.ToDateTime(row["DWSTOREDATETIME"]);
            }
            else
            {
                m_documentDate = Convert.ToDateTime(row["DWSTOREDATE"]);
                if (!Convert.IsDBNull(row["DWSTORETIME"]))
                {
                    TimeSpan? timeValue = DocuwareTools.ConvertDocuwareTime((Int32)row["DWSTORETIME"]);
                    if (timeValue.HasValue)
                    {
                        m_documentDate += timeValue.Value;
                    }
                }
            }
            // Each archive field is cloned, and the clone receives this row's value from the
            // column named by the field's Name. DBNull becomes null, which IsAttachedDocument
            // treats as an empty field.
            foreach (DocuwareField item in archive.Fields)
            {
                DocuwareField fieldValue = (DocuwareField)item.Clone();
                fieldValue.Value = Convert.IsDBNull(row[fieldValue.Name]) ? null : row[fieldValue.Name];
                fieldValue.IsInternal = item.IsInternal;
                m_fields.Add(fieldValue);
            }
            //Load page files
            DWDocument docXML = null;
            // Page files are named f followed by digits, with any extension: f0.tif gives page
            // index 0 and f12.jpg gives index 12.
            Regex pfRex = new Regex(@"^f(?<PageIndex>[0-9]+)$");
            MissingPageEntryCollection missingPagesInDocument = new MissingPageEntryCollection();
            // GetDocumentPath also stores the found folder in m_documentPath, which the log lines
            // below print.
            string dirPath = GetDocumentPath(false);
            String[] files = Directory.GetFiles(dirPath);
            List<String> extraFiles = new List<String>();
            Dictionary<int, String> pageFilesWithIndex = new Dictionary<int, string>();
            String metaFile = null;

            if (log.IsInfoEnabled)
                log.InfoFormat("Files-Count: " + files.Length.ToString());

            // This logical document read from the folder supplies the expected page count whenever
            // its Length is positive.
            var ldoc = CYMEVEL.Migration.DocuWare.DocuwareLogicalDocument.FromDir(dirPath, true);
            foreach (String f in files)
            {
                String ext = Path.GetExtension(f).ToLower();
                // A .dwx or .xml file becomes the metadata file recorded on every page, and an
                // .xml file is also parsed into the DWDocument exposed as XmlDoc. If both kinds
                // exist, the one listed later is the metadata file.
                if (ext == ".dwx")
                {
                    metaFile = f;
                }
                else if (ext == ".xml")
                {
                    docXML = DWDocument.FromFile(f);
                    metaFile = f;
                }
                else
                {
                    //Regex
                    String shortFileName = Path.GetFileNameWithoutExtension(f);
                    Match m = pfRex.Match(shortFileName);
                    if (m.Success)
                    {
                        int pageIndex = Convert.ToInt32(m.Groups["PageIndex"].Value);
                        // A repeated index, such as f1.tif and f1.jpg, keeps the file that is
                        // listed last.
                        pageFilesWithIndex[pageIndex] = f;
                    }
                    else
                    {
                        // Files that are neither metadata nor f-numbered are kept as extras; they
                        // become pages only when the folder has no f-numbered file at all.
                        extraFiles.Add(f);
                    }
                }
            }
            log.InfoFormat("Document-Path: " + this.m_documentPath);
            log.InfoFormat("PageFiles-Count: " + pageFilesWithIndex.Count);
            log.InfoFormat("Page-Count: " + this.m_pageCount);

            // With numbered files, the pages follow the expected count and not the files. Indices
            // 0 to count-1 become page numbers 1 to count, an absent index becomes a page marked
            // missing with no DocFileName, and a file whose index is at or past the count is left
            // out. Example: files f0 and f2 with a page total of 3 give pages 1 and 3 present and
            // page 2 missing.
            if (pageFilesWithIndex.Count > 0)
            {
                int expectedPageCount = m_pageCount;
                if (ldoc.Length > 0)
                {
                    expectedPageCount = ldoc.Length;
                }
                for (int i = 0; i < expectedPageCount; i++)
                {
                    DocuwarePage page = new DocuwarePage();
                    page.Number = (i + 1);
                    page.IsMissing = !pageFilesWithIndex.ContainsKey(i);
                    page.MetaFileName = metaFile;
                    if (!page.IsMissing)
                    {
                        page.DocFileName = pageFilesWithIndex[i];
                        log.Info("Found page file " + i.ToString() + " --> " + pageFilesWithIndex[i]);
                    }
                    else
                    {
                        MissingPageEntry missingPage = new MissingPageEntry(dirPath, m_documentID, i);
                        missingPagesInDocument.Add(missingPage);
                    }
                    m_pages.Add(page);
                }
            }
            else
            {
                // Without numbered files, each extra file becomes one present page, numbered from
                // 1 in listing order, and the row's page total is not compared.
                int pageNumber = 1;
                foreach (string pageFile in extraFiles)
                {
                    log.InfoFormat("Registering " + pageFile + " as page " + pageNumber.ToString());
                    DocuwarePage page = new DocuwarePage();
                    page.Number = pageNumber;
                    page.IsMissing = false;
                    page.MetaFileName = metaFile;
                    page.DocFileName = pageFile;
                    pageNumber++;
                    m_pages.Add(page);
                }
            }
            m_xmlDoc = docXML;
        }
        /// <summary>
        /// Returns the fallback i when the value is DBNull, and otherwise the value converted to
        /// int.
        /// </summary>
        private int nzi(object obj, int i)
        {
            if (Convert.IsDBNull(obj))
            {
                return i;
            }
            return Convert.ToInt32(obj);
        }
        public DateTime DocumentDate
        {
            get { return m_documentDate; }
            set { m_documentDate = value; }
        }
        /// <summary>
        /// A non-empty value set here is what GetDocumentPath returns, without searching the disks.
        /// </summary>
        public String DocumentPath
        {
            get { return m_documentPath; }
            set { m_documentPath = value; }
        }
        /// <summary>
        /// Nothing in this class assigns it, so it stays 0 unless it is set through this property.
        /// </summary>
        public int DocumentTime
        {
            get { return m_documentTime; }
            set { m_documentTime = value; }
        }
        public int DocumentID
        {
            get { return m_documentID; }
            set { m_documentID = value; }
        }
        public int Flags
        {
            get { return m_flags; }
            set { m_flags = value; }
        }
        public DocuwareFieldCollection Fields
        {
            get { return m_fields; }
        }
        /// <summary>
        /// Starts as the row's page total and is reset to the remaining page count by
        /// FilterEmptyPages. It is not updated when the constructor builds Pages, so it can differ
        /// from Pages.Count until then.
        /// </summary>
        public int PageCount
        {
            get { return m_pageCount; }
            set { m_pageCount = value; }
        }
        public DocuwarePageCollection Pages
        {
            get { return m_pages; }
        }
        /// <summary>
        /// Remove blank if any where and returns num of removed.
        /// </summary>
        public Int32 FilterEmptyPages(ref String filterLog)
        {
            var sb = new StringBuilder();
            // Pages are collected first and removed afterwards, because removing from m_pages
            // during the foreach would break its enumeration.
            List<DocuwarePage> pageToRemove = new List<DocuwarePage>();
            foreach (DocuwarePage page in this.m_pages)
            {
                // Missing pages have no DocFileName, so they are removed here too and logged as
                // missing below.
                if (String.IsNullOrEmpty(page.DocFileName))
                {
                    pageToRemove.Add(page);
                    continue;
                }
                // A page whose file size Utils.GetFileSize reports as 0 or less is removed and
                // logged as a null file.
                if (Utils.GetFileSize(page.DocFileName) <= 0)
                {
                    pageToRemove.Add(page);
                }
            }
            for (int i = 0; i < pageToRemove.Count; i++)
            {
                if (pageToRemove[i].IsMissing == true)
                {
                    sb.AppendLine("Missing page number #" + pageToRemove[i].Number);
                }                 
                else
                {
                    sb.AppendLine("Page Number #" + pageToRemove[i].Number + " is a null file");
                }
                this.m_pages.Remove(pageToRemove[i]);
            }
            // filterLog is replaced, not appended to, and it is empty when nothing was removed.
            filterLog = sb.ToString();
            // Example: 5 pages, with page 2 missing and page 4 of size 0, leave 3 pages and
            // PageCount 3, and the method returns 2.
            this.m_pageCount = m_pages.Count;
            return pageToRemove.Count;
        }
        /// <summary>
        /// Gets the full disk specific document path.
        /// </summary>
        /// <param name="mustExist">if set to <c>true</c> then [must exist].</param>
        public String GetDocumentPath(bool mustExist = false)
        {
            String path = null;
            bool is5Conv = m_archive.ConvVersion.CompareTo("5") == 0;
            // The search runs only while m_documentPath is empty. Once a folder is found, every
            // later call returns the cached value without checking the disks again.
            if (String.IsNullOrEmpty(m_documentPath))
            {
                // Each non-empty path of the document's disk is tried in order, and the first path
                // under which the document folder exists wins.
                ArchiveDisk aDisk = m_archive.GetDiskInfo(m_diskNumber);
                for (int i = 0; i < aDisk.Paths.Count; i++)
                {
                    String ddir = aDisk.Paths[i];
                    if (!String.IsNullOrEmpty(ddir))
                    {
                        String prefix = aDisk.Prefix[i];
                        prefix = "000\\";
                        // Both layouts split the ID into a top folder (ID / 65536, rounded down)
                        // and a sub folder ((ID / 256) & 255). ID 70000 gives 001 and 017, so
                        // version 5 yields 000\001\017\0000070000 with a 10-digit ID, and other
                        // versions yield 001\017\00070000 with 8 digits.
                        if (is5Conv)
                        {
                            int topLevelFolder = (int)Math.Floor(m_documentID / 65536.0);
                            int subLevelFolder = (m_documentID / 256) & 255;
                            // Flat version 5 archives skip the two folder levels, for example
                            // 000\0000070000.
                            if (m_archive.IsFlatPath)
                            {
                                path = prefix + m_documentID.ToString("0000000000");
                            }
                            else
                            {
                                path = (prefix + String.Format(@"{0}\{1}\{2}", topLevelFolder.ToString("000"), subLevelFolder.ToString("000"), m_documentID.ToString("0000000000")));
                            }
                        }
                        else
                        {
                            int topLevelFolder = (int)Math.Floor(m_documentID / 65536.0);
                            int subLevelFolder = (m_documentID / 256) & 255;
                            path = String.Format(@"{0}\{1}\{2}", topLevelFolder.ToString("000"), subLevelFolder.ToString("000"), m_documentID.ToString("00000000"));
                        }
                        path = Path.Combine(ddir, path);
                        if (Directory.Exists(path))
                        {
                            m_documentPath = path;
                            break;
                        }
                        else
                        {
                            path = null;
                        }
                    }
                }
            }
            else
            {
                path = m_documentPath;
            }
            // When no folder exists under any path, m_documentPath keeps its earlier empty value,
            // so null or an empty string is returned.
            return m_documentPath;
        }
        /// <summary>
        /// Follows the DWOFFSET chain row by row, loading each linked document, until an offset is
        /// 0 or null or no row matches; an error in a query or a document goes to the caller.
        /// </summary>
        public DocuwareDocument[] GetChildDocuments()
        {
            List<DocuwareDocument> docList = new List<DocuwareDocument>();
            DataRow currentParentRow = m_dataRow;
            while (true)
            {
                int parentDocId = Convert.IsDBNull(currentParentRow["DWOFFSET"]) ? 0 : Convert.ToInt32(currentParentRow["DWOFFSET"]);
                if (parentDocId == 0)
                {
                    break;
                }
                String sql = String.Format("SELECT * FROM {0} WHERE DWDOCID = {1}", m_archive.GetMainTableName(), parentDocId);
                DataTable dt = m_archive.GetDataTable(sql);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    // Each linked document is fully built, including its folder scan, and its row
                    // becomes the starting point of the next step.
                    DocuwareDocument doc = new DocuwareDocument(dr, m_archive);
                    docList.Add(doc);
                    currentParentRow = dr;
                }
                else
                {
                    break;
                }
            }
            return docList.ToArray();
        }
        /// <summary>
        /// -2 means the parent has not been looked up yet, and -1 means a referring row was found
        /// whose DWDOCID is null.
        /// </summary>
        private int m_parentDocID = -2;
        public int GetParentID()
        {
            // When no row refers to this document, or the query throws, the value stays -2. Only a
            // found row is cached, so the next call queries again.
            if (m_parentDocID == -2)
            {
                try
                {
                    String sql = String.Format("SELECT DWDOCID FROM {0} WHERE DWOFFSET = {1}", m_archive.GetMainTableName(), m_documentID);
                    DataTable dt = m_archive.GetDataTable(sql);
                    if (dt.Rows.Count > 0)
                    {
                        // If several rows point at this document, the first one returned is taken.
                        var row = dt.Rows[0];
                        if (!Convert.IsDBNull(row["DWDOCID"]))
                        {
                            // The direct Int32 cast needs DWDOCID as a 32-bit integer. Any other
                            // type throws, the catch below swallows it, and the value stays -2.
                            m_parentDocID = (Int32)row["DWDOCID"];
                        }
                        else
                        {
                            m_parentDocID = -1;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return m_parentDocID;
        }
        /// <summary>
        /// Returns true is this documents is an attached document (all fields are empty)
        /// </summary>
        public bool IsAttachedDocument()
        {
            bool isAttached = false;
            bool isEmpty = true;
            // Every field counts here, internal ones included, and one non-null value ends the
            // check as not attached.
            foreach (DocuwareField fld in m_fields)
            {
                if (fld.Value != null)
                {
                    isEmpty = false;
                    break;
                }
            }
            if (isEmpty)
            {
                // An all-empty document counts as attached only if a referring row with a positive
                // DWDOCID exists. The -1 and -2 results both give false.
                isAttached = GetParentID() > 0;
            }
            return isAttached;
        }
        private int m_documentID;
        private DateTime m_documentDate = DateTime.MinValue;
        private int m_documentTime;
        private int m_diskNumber;
        private int m_pageCount;
        private int m_flags;
        private DataRow m_dataRow;
        private String m_documentPath;
        private DocuwareArchive m_archive;
        private DocuwareFieldCollection m_fields = new DocuwareFieldCollection();
        private DocuwarePageCollection m_pages = new DocuwarePageCollection();
        /// <summary>
        /// Set from the last .xml file parsed in the constructor, and null if the folder had none.
        /// </summary>
        private DWDocument m_xmlDoc = null;
        public DWDocument XmlDoc
        {
            get { return m_xmlDoc; }
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}

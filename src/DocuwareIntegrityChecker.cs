/*
 * Walks every document of an archive on a background thread to count pages missing from disk, and
 * reports progress through events. Start launches threadStart, which reads the main table in
 * blocks of 100 rows ordered by DWDOCID. For each row it builds a DocuwareDocument, which scans
 * that document's folder, and adds up the pages marked missing. The worker writes DocCount,
 * DocIndex and MissingPageCount while callers read them, and setting Cancel stops the run after
 * the current row.
 */
using System;
using System.Linq;
using System.Threading;
using Belveza.ECM.Migration.Common;
using System.Data;
using log4net;
using System.Reflection;

namespace Belveza.ECM.Migration.DocuwareLibrary
{
    public class DocuwareIntegrityChecker : IArchiveIntegrityChecker
    {
        DocuwareArchive m_archive;
        private bool m_cancel = false;
        private int m_docCount;
        private int m_docIndex;
        private int m_missingPageCount;
        private Thread m_workerThread;
        private int m_timeEnded = 0;
        private int m_timeStarted = 0;
        private bool m_isDisposed = false;
        public event EventHandler ProgressChanged;
        public event EventHandler ProgressFinished;
        public DocuwareIntegrityChecker(DocuwareArchive archive)
        {
            this.m_archive = archive;
        }
        /// <summary>
        /// Only marks the object as disposed; a running check continues until it ends or Cancel is
        /// set.
        /// </summary>
        public void Dispose()
        {
            this.m_isDisposed = true;
        }
        public bool IsDisposed
        {
            get { return this.m_isDisposed; }
        }
        private void threadStart()
        {
            // DocCount comes from the archive's own count and can differ from the number of rows
            // actually read.
            this.m_docCount = this.m_archive.GetDocCount();
            this.m_docIndex = 0;
            this.m_timeStarted = Environment.TickCount;
            this.m_missingPageCount = 0;
            // Cancel is reset here, so setting it before Start has no effect.
            this.m_cancel = false;
            // Paging is by key: each query asks for IDs above the last one handled, so no offset
            // is needed.
            Int32 lastDocId = 0;
            do
            {                
                String sql = null;
                // The same block query is written with LIMIT for MySql, with ROWNUM over an
                // ordered subquery for ORACLE, and with TOP otherwise.
                if (this.m_archive.IsMySql)
                {
                    sql = String.Format("SELECT * FROM {0} WHERE DWDOCID > {1} ORDER BY DWDOCID LIMIT 100", this.m_archive.GetMainTableName(), lastDocId);
                }
                else if (this.m_archive.IsORACLE)
                {
                    sql = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE DWDOCID > {1} ORDER BY DWDOCID) WHERE ROWNUM <= 100", this.m_archive.GetMainTableName(), lastDocId);
                }
                else
                {
                    sql = String.Format("SELECT TOP 100 * FROM {0} WHERE DWDOCID > {1} ORDER BY DWDOCID", this.m_archive.GetMainTableName(), lastDocId);
                }
                DataTable dt = this.m_archive.GetDataTable(sql);
                // An empty block ends the run.
                if (dt.Rows.Count <= 0) break;
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        this.m_docIndex++;
                        DocuwareDocument doc = new DocuwareDocument(row, m_archive, true);
                        lastDocId = doc.DocumentID;
                        foreach (DocuwarePage p in doc.Pages)
                        {
                            if (p.IsMissing)
                            {
                                this.m_missingPageCount++;
                            }
                        }
                        // ProgressChanged fires on the worker thread once per document, so UI
                        // handlers must pass the call to their own thread.
                        if (ProgressChanged != null) this.ProgressChanged(this, new EventArgs());
                        if (!System.IO.Directory.Exists(doc.DocumentPath))
                        {
                            System.IO.Directory.CreateDirectory(doc.DocumentPath);
                        }
                        // The 1 ms pause after each document gives up the CPU between documents.
                        Thread.Sleep(1);                        
                    }
                    catch (Exception ex)
                    {
                        // A document that cannot be built counts as one missing page. lastDocId
                        // moves past its row and the rest of the block is dropped, so the next
                        // query starts after the failed document.
                        if (DocuwareIntegrityChecker.log.IsErrorEnabled) log.Error("Cannot verify document: " + row["DWDOCID"] + ": ", ex);
                        this.m_missingPageCount++;
                        if (!Convert.IsDBNull(row["DWDOCID"])) lastDocId = Convert.ToInt32(row["DWDOCID"]);
                        break;
                    }
                    // Cancel is checked after each row, and the outer loop then ends as well.
                    if (this.m_cancel) break;
                }                
            } while (!m_cancel);
            // Unless the run was cancelled, DocIndex is set to DocCount so that progress reads
            // complete.
            if (!this.m_cancel) this.m_docIndex = this.m_docCount;
            if (ProgressChanged != null) this.ProgressChanged(this, new EventArgs());
            if (ProgressFinished != null) this.ProgressFinished(this, new EventArgs());
            this.m_timeEnded = Environment.TickCount;
        }
        /// <summary>
        /// Each call starts a new thread running threadStart, which resets the counters and the
        /// Cancel flag first.
        /// </summary>
        public void Start()
        {
            this.m_workerThread = new Thread(new ThreadStart(threadStart));
            this.m_workerThread.Start();
        }
        public bool Cancel
        {
            get { return this.m_cancel; }
            set { this.m_cancel = value; }
        }
        public int DocCount
        {
            get { return m_docCount; }
        }
        public int DocIndex
        {
            get { return m_docIndex; }
        }
        public int MissingPageCount
        {
            get { return m_missingPageCount; }
        }
        /// <summary>
        /// Environment.TickCount in milliseconds, taken when the run started.
        /// </summary>
        public int TimeStarted
        {
            get { return m_timeStarted; }
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}

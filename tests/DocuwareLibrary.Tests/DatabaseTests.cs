/*
 * Runs integration tests against a database server named by DOCUWARE_TEST_DB. The ArchiveDatabase
 * fixture recreates two databases, writes document folders, and writes archive files that point at
 * those databases. Each test then loads its own explorer from those files and checks the archives,
 * documents, parent and child links, and the integrity checker against the known rows and files.
 * Because xUnit builds the fixture once for the class, the databases and folders are set up a
 * single time and shared by all tests.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Belveza.ECM.Migration.Common;
using Belveza.ECM.Migration.DocuwareLibrary;
using MySqlConnector;
using Xunit;

namespace DocuwareLibrary.Tests
{
    /// <summary>
    /// An archive database DWTEST on the MariaDB server that DOCUWARE_TEST_DB names, with its
    /// document folders and the archive files that point at it.
    /// </summary>
    public class ArchiveDatabase
    {
        /// <summary>
        /// This is read once. The constructor asserts it before touching the server, so a missing
        /// variable fails the fixture and with it every test in the class.
        /// </summary>
        public readonly String Server = Environment.GetEnvironmentVariable("DOCUWARE_TEST_DB");
        public readonly String DataPath = ExplorerTests.NewFolder();
        public readonly String OldDataPath = ExplorerTests.NewFolder();
        public readonly String ArchivePath = ExplorerTests.NewFolder();
        public readonly String MappedArchivePath = ExplorerTests.NewFolder();

        public ArchiveDatabase()
        {
            Assert.False(String.IsNullOrEmpty(Server), "DOCUWARE_TEST_DB must name the test MariaDB server");
            using (MySqlConnection conn = new MySqlConnection(Server))
            {
                conn.Open();
                // Dropping and recreating gives known rows on each run. ARCHIVE1 holds IDs 1, 2
                // and 70000. OLDARC holds three documents with separate store date and time
                // columns, linked through DWOFFSET. dwlower holds two empty tables.
                new MySqlCommand("DROP DATABASE IF EXISTS DWTEST; CREATE DATABASE DWTEST;"
                    + "CREATE TABLE DWTEST.ARCHIVE1 (DWDOCID INT PRIMARY KEY, DWDISK INT, DWTOTALPAGES INT, DWSYSTEMFLAGS INT, DWSTOREDATETIME DATETIME, DWOFFSET INT, CUSTOMER VARCHAR(40), AMOUNT DECIMAL(10,2), INVOICEDATE DATETIME);"
                    + "CREATE TABLE DWTEST.ARCHIVE1_DSK (DWDISKNO INT, PATH VARCHAR(200));"
                    + "CREATE TABLE DWTEST.OLDARC (DWDOCID INT, DWDISK INT, DWTOTALPAGES INT, DWSYSTEMFLAGS INT, DWSTOREDATE DATE, DWSTORETIME INT, DWOFFSET INT, CUSTOMER VARCHAR(40));"
                    + "INSERT INTO DWTEST.ARCHIVE1 VALUES (1, 1, 2, 4, '2021-03-04 05:06:07', 0, 'Acme', 12.50, '2021-03-01'), (2, 1, 2, 0, '2021-03-05', 0, 'Beta', NULL, NULL), (70000, 1, 1, 0, '2021-03-06', 0, NULL, NULL, NULL);"
                    + "INSERT INTO DWTEST.OLDARC VALUES (1, 1, 1, 0, '2020-05-17', 143005, 2, 'Acme'), (2, 1, 1, 0, '2020-05-18', NULL, 3, NULL), (3, 1, 1, 0, '2020-05-19', 250000, 0, NULL);"
                    + "DROP DATABASE IF EXISTS dwlower; CREATE DATABASE dwlower; CREATE TABLE dwlower.ARCHIVE2 (DWDOCID INT); CREATE TABLE dwlower.ARCHIVE2_DSK (DWDISKNO INT);", conn).ExecuteNonQuery();
            }
            // Document 1's header lists three files, f0, f1 and f2, but only f0 and f2 exist, so
            // its second page is missing.
            WriteFile(DataPath, "000/000/000/0000000001/f0.tif", "page 1");
            WriteFile(DataPath, "000/000/000/0000000001/f2.tif", "page 3");
            WriteFile(DataPath, "000/000/000/0000000001/header.xml", "<DWDocument><FileInfos><ImageInfos><ImageInfo id='1' nPages='3'>"
                + "<FileInfo dwFileName='f0'/><FileInfo dwFileName='f1'/><FileInfo dwFileName='f2'/></ImageInfo></ImageInfos></FileInfos></DWDocument>");
            // Document 2 has no header, and its second page file is empty.
            WriteFile(DataPath, "000/000/000/0000000002/f0.tif", "page 1");
            WriteFile(DataPath, "000/000/000/0000000002/f1.tif", "");
            // ID 70000 sits under different leading folders than IDs 1 and 2, and its only file is
            // not an image.
            WriteFile(DataPath, "000/001/017/0000070000/letter.pdf", "%PDF");
            for (int id = 1; id <= 3; id++)
            {
                // Seven zeros plus a one-digit ID give the eight-digit folder name, which holds
                // only while the ID stays below 10.
                WriteFile(OldDataPath, "000/000/0000000" + id + "/f0.tif", "page 1");
            }
            // The second DataPath does not exist. The first test expects it to be kept in
            // SearchPaths after the real folder, in file order.
            String reference = "[DatabaseReference]\nDBProvider=MYSQL\nConnectionString=" + Server + ";Database=DWTEST\nSchema=DWTEST\nDataPath=" + DataPath + "\nDataPath=/no/such/folder\n";
            // Port 1 makes this reference's connection fail, which is one source of a PROBLEM box
            // during loading.
            WriteFile(ArchivePath, "a_down.adf", "[DatabaseReference]\nDBProvider=MYSQL\nConnectionString=" + Server + ";Port=1\n");
            WriteFile(ArchivePath, "b_ref.adf", reference);
            WriteFile(ArchivePath, "c_lower.adf", "[DatabaseReference]\nDBProvider=MYSQL\nConnectionString=" + Server + ";Database=dwlower\nSchema=dwlower\n");
            // The mapped copy adds [ArchiveMappings], so the main table ARCHIVE1 yields two
            // archives, Invoices and Orders.
            WriteFile(MappedArchivePath, "b_ref.adf", reference + "[ArchiveMappings]\nARCHIVE1=Invoices,Orders\n");
            // This is an older archive file: CONVVERSION 4, an ODBC connect string to the same
            // database, one search path to the eight-digit folders and a single field, CUSTOMER.
            WriteFile(MappedArchivePath, "c_old.adf", "[DN31]\nODBC=1\nCONVVERSION=4\nSEARCH001=" + OldDataPath + "\n[Fields]\nCUSTOMER=1\n"
                + "[ODBC_Setup]\nConnectString=Driver={MariaDB Unicode};" + Server + ";Database=DWTEST\n[TableName]\nMainTable=OLDARC\n");
        }

        private static void WriteFile(String root, String name, String text)
        {
            String path = Path.Combine(root, name);
            // The nested folders of the relative name must exist before File.WriteAllText can
            // create the file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// Each call builds and loads a new explorer from the mapped folder.
        /// </summary>
        public DocuwareExplorer LoadMapped()
        {
            DocuwareExplorer explorer = new DocuwareExplorer(new DocuwareConfig() { ArchivePath = MappedArchivePath });
            explorer.Load();
            return explorer;
        }
    }

    /// <summary>
    /// xUnit creates ArchiveDatabase once for this class and passes it to each test instance's
    /// constructor.
    /// </summary>
    public class DatabaseTests : IClassFixture<ArchiveDatabase>
    {
        private ArchiveDatabase m_db;

        public DatabaseTests(ArchiveDatabase db)
        {
            m_db = db;
        }

        private static DocuwareDocument ReadDocument(DocuwareArchive arc, Int32 id)
        {
            // A single row is selected by document ID. Rows[0] throws if no document has that ID.
            DataTable dt = arc.GetDataTable("SELECT * FROM " + arc.GetMainTableName() + " WHERE DWDOCID = " + id);
            return new DocuwareDocument(dt.Rows[0], arc);
        }

        [Fact]
        public void ReferenceFileGivesArchivesWithTypedFieldsAfterAFailedConnection()
        {
            DocuwareExplorer explorer = new DocuwareExplorer(new DocuwareConfig() { ArchivePath = m_db.ArchivePath });
            // Each form shown during loading is closed by the second lambda, so error dialogs do
            // not block the test, and the shown boxes are returned for checking.
            var boxes = Dialogs.Run(() => explorer.Load(), form => form.Close());

            // c_lower.adf: the upper-cased schema names no database, so its preflight fails.
            Assert.Equal(new[] { "PROBLEM", "PROBLEM" }, boxes.Select(b => b.Text));
            // Only b_ref yields an archive, because a_down cannot connect and c_lower's preflight
            // fails.
            DocuwareArchive arc = explorer.Archives.Single();
            Assert.Equal("ARCHIVE1", arc.Name);
            Assert.Equal("ARCHIVE1_DSK", arc.DisksTableName);
            Assert.Equal("DWTEST.ARCHIVE1", arc.GetMainTableName());
            Assert.Equal("5", arc.ConvVersion);
            Assert.True(arc.IsMySql);
            Assert.Equal(new[] { m_db.DataPath, "/no/such/folder" }, arc.SearchPaths);
            // There is one field per column of ARCHIVE1, including the DW columns flagged
            // internal.
            Assert.Equal(9, arc.Fields.Count);
            Assert.True(arc.Fields["DWDOCID"].IsInternal);
            Assert.Equal(ArchiveFieldType.tDecimal, arc.Fields["DWDOCID"].FieldType);
            Assert.False(arc.Fields["CUSTOMER"].IsInternal);
            Assert.Equal(ArchiveFieldType.tString, arc.Fields["CUSTOMER"].FieldType);
            Assert.Equal(ArchiveFieldType.tDecimal, arc.Fields["AMOUNT"].FieldType);
            Assert.Equal(ArchiveFieldType.tDateTimeStraight, arc.Fields["INVOICEDATE"].FieldType);
            // The preflight read holds all three rows of ARCHIVE1.
            Assert.Equal(3, arc.PreflightTable.Rows.Count);

            // The mapping replaces ARCHIVE1 with its two names, while the older archive is named
            // after its file.
            Assert.Equal(new[] { "Invoices", "Orders", "c_old" }, m_db.LoadMapped().GetArcNames());
        }

        [Fact]
        public void DocumentIsReadFromItsRowAndFolder()
        {
            // The collection's lookup ignores case, so "invoices" finds the Invoices archive.
            DocuwareArchive arc = m_db.LoadMapped().Archives["invoices"];
            DocuwareDocument doc = ReadDocument(arc, 1);

            Assert.Equal("Acme", doc.Fields["CUSTOMER"].Value);
            Assert.Equal(12.50m, doc.Fields["AMOUNT"].Value);
            // The document's value lives on its own field copy, so the archive's definition keeps
            // null.
            Assert.Null(arc.Fields["CUSTOMER"].Value);
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), doc.DocumentDate);
            // This is DWSYSTEMFLAGS of row 1.
            Assert.Equal(4, doc.Flags);
            Assert.Equal(Path.Combine(m_db.DataPath, @"000\000\000\0000000001"), doc.DocumentPath);
            Assert.Equal(new[] { 1, 2, 3 }, doc.Pages.Select(p => p.Number));
            // Three pages come from the header's three file entries, and only the middle one, f1,
            // lacks a file.
            Assert.Equal(new[] { false, true, false }, doc.Pages.Select(p => p.IsMissing));
            Assert.Equal("f2.tif", Path.GetFileName(doc.Pages[2].DocFileName));
            Assert.Equal("header.xml", Path.GetFileName(doc.Pages[0].MetaFileName));
            Assert.Equal(3, doc.XmlDoc.FileInfos.ImageInfos[0].Children.Count);
            String log = null;
            // Starting from null, filtering drops the missing page and writes one line.
            Assert.Equal(1, doc.FilterEmptyPages(ref log));
            Assert.Equal("Missing page number #2" + Environment.NewLine, log);
            Assert.Equal(2, doc.PageCount);

            DocuwareDocument withEmptyPage = ReadDocument(arc, 2);
            Assert.Equal(1, withEmptyPage.FilterEmptyPages(ref log));
            // log still held the first document's line before this call, yet the expected text
            // holds only this document's line.
            Assert.Equal("Page Number #2 is a null file" + Environment.NewLine, log);
            Assert.Equal(new[] { 1 }, withEmptyPage.Pages.Select(p => p.Number));

            DocuwareDocument other = ReadDocument(arc, 70000);
            Assert.Equal(Path.Combine(m_db.DataPath, @"000\001\017\0000070000"), other.DocumentPath);
            Assert.Equal("letter.pdf", Path.GetFileName(other.Pages.Single().DocFileName));
            // This document's folder has no header, so XmlDoc stays null.
            Assert.Null(other.XmlDoc);
        }

        [Fact]
        public void OdbcAdfArchiveReadsStoreDateAndTimeAndEightDigitFolder()
        {
            DocuwareDocument doc = ReadDocument(m_db.LoadMapped().Archives["c_old"], 1);

            // DWSTOREDATE 2020-05-17 combined with DWSTORETIME 143005, read as HHMMSS, gives
            // 14:30:05.
            Assert.Equal(new DateTime(2020, 5, 17, 14, 30, 5), doc.DocumentDate);
            Assert.Equal(Path.Combine(m_db.OldDataPath, @"000\000\00000001"), doc.DocumentPath);
            // The archive file defines only CUSTOMER, so the document carries exactly one field.
            Assert.Equal("Acme", doc.Fields.Cast<DocuwareField>().Single().Value);
            Assert.Equal("f0.tif", Path.GetFileName(doc.Pages.Single().DocFileName));
        }

        [Fact]
        public void AttachedDocumentsAreFollowedThroughDwOffset()
        {
            DocuwareArchive arc = m_db.LoadMapped().Archives["c_old"];
            DocuwareDocument first = ReadDocument(arc, 1);

            // DWOFFSET chains the rows: document 1 points to 2, document 2 points to 3, and
            // document 3's offset of 0 ends the chain. That gives children 2 and 3.
            DocuwareDocument[] children = first.GetChildDocuments();
            Assert.Equal(new[] { 2, 3 }, children.Select(c => c.DocumentID));
            // Document 3's store time 250000 is no valid time of day, so only the date remains, at
            // midnight.
            Assert.Equal(new DateTime(2020, 5, 19), children[1].DocumentDate);
            Assert.False(first.IsAttachedDocument());
            // The tests expect -2 as the parent ID of a document that is not attached.
            Assert.Equal(-2, first.GetParentID());
            Assert.True(children[0].IsAttachedDocument());
            // Document 3 reports 2, the document whose offset points to it, rather than the
            // chain's first document.
            Assert.Equal(2, children[1].GetParentID());
            arc.SearchPaths.Clear();
            // With the search paths cleared, following the chain throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => first.GetChildDocuments());
        }

        [Fact]
        public void IntegrityCheckCountsMissingPagesAndStopsOnCancel()
        {
            DocuwareArchiveCollection archives = m_db.LoadMapped().Archives;
            DocuwareArchive arc = archives["Invoices"];
            // The same database is checked three ways: a full run, a run cancelled from its first
            // progress event, and a run on an archive whose only existing folder has been removed.
            DocuwareIntegrityChecker checker = new DocuwareIntegrityChecker(arc);
            DocuwareIntegrityChecker cancelled = new DocuwareIntegrityChecker(arc);
            // This handler runs on the checker's worker thread and sets Cancel on the first
            // progress report.
            cancelled.ProgressChanged += (sender, e) => cancelled.Cancel = true;
            DocuwareArchive moved = archives["Orders"];
            // The full run still expects one missing page, so this removal must affect only the
            // Orders archive's list.
            moved.SearchPaths.Remove(m_db.DataPath);
            DocuwareIntegrityChecker failing = new DocuwareIntegrityChecker(moved);

            foreach (DocuwareIntegrityChecker c in new[] { checker, cancelled, failing })
            {
                // ProgressFinished is raised on the worker thread, so each run is awaited for up
                // to a minute before the next one starts.
                ManualResetEventSlim finished = new ManualResetEventSlim();
                c.ProgressFinished += (sender, e) => finished.Set();
                c.Start();
                Assert.True(finished.Wait(60000));
            }
            Assert.Equal(3, checker.DocCount);
            Assert.Equal(3, checker.DocIndex);
            // Only document 1's page f1 is missing in the full run.
            Assert.Equal(1, checker.MissingPageCount);
            Assert.True(cancelled.Cancel);
            // The cancelled run stops after the first document, although all three were counted.
            Assert.Equal(1, cancelled.DocIndex);
            Assert.Equal(3, cancelled.DocCount);
            // The run on the moved archive still finishes and reports three missing pages.
            Assert.Equal(3, failing.MissingPageCount);
        }
    }
}

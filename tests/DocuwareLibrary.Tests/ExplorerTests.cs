/*
 * Tests the archive explorer against real folders of .adf files written under the temp directory.
 * It checks three things: which archive names are found at each search depth, how one complete
 * definition is parsed into archive and field properties, and which errors Load raises. Each test
 * builds its own folder through NewFolder, so no two tests share files. The other test classes use
 * NewFolder for their temp files as well.
 */
using System;
using System.IO;
using Belveza.ECM.Migration.Common;
using Belveza.ECM.Migration.DocuwareLibrary;
using Xunit;

namespace DocuwareLibrary.Tests
{
    public class ExplorerTests
    {
        /// <summary>
        /// A complete archive definition in INI form. From the four SEARCH keys the test expects
        /// only /data/a and /data/b. CUSTOMER is renamed to CUSTNAME through [Field_Rename]. Owner
        /// and table name are given for both the system and the main table.
        /// </summary>
        internal const String Invoices = "[DN31]\nDBDATETIME=20010203040506\nDisplayName=All invoices\nODBC=1\nCONVVERSION=4\nFLATPATH=1\n"
            + "SEARCH001=/data/a\nSEARCH002=/data/b\nsearch003=/data/a\nSEARCHX=/ignored\n"
            + "[Fields]\nNUMBER=1,N,F,R2\nCUSTOMER=2,P,U,X\n[Field_Rename]\nCUSTOMER=CUSTNAME\n"
            + "[ODBC_Setup]\nConnectString=DSN=invoices\nMSSQL7=1\nDWLoginName=1\nMainTableVersion=3\n"
            + "[TableName]\nSystemTable=DWSYS\nMainTable=INVOICES\n[TableOwner]\nSystemTable=dbo\nMainTable=sales\n";

        /// <summary>
        /// A GUID name makes every call return a new, empty folder under the temp path.
        /// </summary>
        internal static String NewFolder()
        {
            String dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// With depth 1 the search covers the root and one level below it, so c.adf, two levels
        /// down, is not found. notes.txt is ignored because of its extension. Names come back
        /// without the extension and sorted, so a precedes b even though b.adf sits at the root.
        /// Passing true returns full paths instead.
        /// </summary>
        [Fact]
        public void ArchiveNamesAreFoundDownToRecursiveLevelCount()
        {
            String root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "one", "two"));
            File.WriteAllText(Path.Combine(root, "b.adf"), "");
            File.WriteAllText(Path.Combine(root, "notes.txt"), "");
            File.WriteAllText(Path.Combine(root, "one", "a.adf"), "");
            File.WriteAllText(Path.Combine(root, "one", "two", "c.adf"), "");
            DocuwareExplorer explorer = new DocuwareExplorer(new DocuwareConfig() { ArchivePath = root, RecursiveLevelCount = 1 });

            Assert.Equal(new[] { "a", "b" }, explorer.GetArcNames());
            Assert.Equal(new[] { Path.Combine(root, "b.adf"), Path.Combine(root, "one", "a.adf") }, explorer.GetArcNames(true));
            // Changing the config after construction affects the next call, so the depth is read
            // on every call. Depth 2 adds c, and depth 0 keeps only the root file.
            explorer.Config.RecursiveLevelCount = 2;
            Assert.Equal(new[] { "a", "b", "c" }, explorer.GetArcNames());
            explorer.Config.RecursiveLevelCount = 0;
            Assert.Equal(new[] { "b" }, explorer.GetArcNames());
        }

        [Fact]
        public void AdfArchiveIsLoadedAndReachedThroughTheExplorerContract()
        {
            String root = NewFolder();
            File.WriteAllText(Path.Combine(root, "Invoices.adf"), Invoices);
            DocuwareExplorer explorer = new DocuwareExplorer(new DocuwareConfig() { ArchivePath = root });
            explorer.Load();
            IArchiveExplorer contract = explorer;

            // Lookup through the interface uses the main table name INVOICES, while GetArcNames
            // reports the file name, Invoices.
            DocuwareArchive arc = (DocuwareArchive)contract.GetArc("INVOICES");
            Assert.Equal(new[] { "Invoices" }, contract.GetArcNames());
            Assert.Equal("20010203040506", arc.ArchiveID);
            Assert.Equal("All invoices", arc.DisplayName);
            Assert.True(arc.IsODBC);
            Assert.True(arc.IsFlatPath);
            Assert.Equal("4", arc.ConvVersion);
            Assert.Equal(new[] { "/data/a", "/data/b" }, arc.SearchPaths);
            Assert.Equal("DSN=invoices", arc.ConnectionString);
            Assert.True(arc.IsMSSQL7);
            Assert.True(arc.ODBCUseDWLoginName);
            Assert.Equal(3, arc.MainTableVersion);
            Assert.Equal("DWSYS", arc.SysTableName);
            Assert.Equal("dbo", arc.SysTableOwner);
            // The main table name joins the [TableOwner] and [TableName] MainTable values with a
            // dot: sales and INVOICES give sales.INVOICES.
            Assert.Equal("sales.INVOICES", arc.GetMainTableName());

            // For NUMBER=1,N,F,R2 the test expects index 1, result position R2, the document-name
            // flag set, and neither nullable nor unique. CUSTOMER=2,P,U,X yields the opposite
            // flags plus limited-to-list.
            DocuwareField number = arc.Fields["NUMBER"];
            Assert.Equal(1, number.Index);
            Assert.Equal("R2", number.ResultPosition);
            Assert.True(number.IsDocumentName);
            Assert.False(number.IsNullable);
            Assert.False(number.IsUnique);
            // Position 1 is the second field added. After the rename, Name holds CUSTNAME and
            // DisplayName keeps the original key.
            DocuwareField customer = arc.Fields[1];
            Assert.Equal("CUSTNAME", customer.Name);
            Assert.Equal("CUSTOMER", customer.DisplayName);
            Assert.True(customer.IsLimitedToList);
            Assert.True(customer.IsUnique);
            Assert.True(customer.IsNullable);
            Assert.False(customer.IsDocumentName);
        }

        [Fact]
        public void LoadFailsForAMissingFolderAndAMissingSection()
        {
            DocuwareExplorer missing = new DocuwareExplorer(new DocuwareConfig() { ArchivePath = "/no/such/folder" });
            // A folder that does not exist raises a plain Exception with exactly this message.
            Assert.Equal("Archive path not found", Assert.Throws<Exception>(() => missing.Load()).Message);

            String root = NewFolder();
            File.WriteAllText(Path.Combine(root, "Broken.adf"), "[Fields]\nNUMBER=1\n");
            DocuwareExplorer broken = new DocuwareExplorer(new DocuwareConfig() { ArchivePath = root });
            // A file without [DN31] fails with a message naming that section, and Archives stays
            // empty afterwards, so a failed load adds no partial entry.
            Assert.Contains("[DN31]", Assert.Throws<Exception>(() => broken.Load()).Message);
            Assert.Empty(broken.Archives);

            File.WriteAllText(Path.Combine(root, "Broken.adf"), "[DN31]\nCONVVERSION=5\n");
            // With [DN31] present but [Fields] missing, the same file fails again, and the message
            // now names [Fields].
            Assert.Contains("[Fields]", Assert.Throws<Exception>(() => broken.Load()).Message);
        }
    }
}

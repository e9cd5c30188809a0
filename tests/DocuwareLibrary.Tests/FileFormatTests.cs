/*
 * Tests the file-level readers: the INI parser, the XML header of a stored document, and the field
 * collection. Each input is written to a fresh temp folder through WriteTemp and then parsed from
 * that path. Every test checks both the normal lookups and what comes back for a missing key,
 * section, file or field.
 */
using System;
using System.IO;
using System.Linq;
using Belveza.ECM.Migration.Common;
using Belveza.ECM.Migration.DocuwareLibrary;
using Belveza.ECM.Migration.DocuwareLibrary.Docuware50;
using Xunit;

namespace DocuwareLibrary.Tests
{
    public class FileFormatTests
    {
        internal static String WriteTemp(String fileName, String text)
        {
            String path = Path.Combine(ExplorerTests.NewFolder(), fileName);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void IniFileKeepsDuplicateKeysAndFallsBackForMissingOnes()
        {
            // The text contains a key before any section header, two keys that differ only in
            // case, a value that itself contains '=', an empty value, and a second header spelled
            // [main].
            INIFile ini = INIFile.Load(WriteTemp("a.ini", "Orphan=1\n[Main]\nKey=first\nkey=second\nUrl=a=b\nEmpty=\n[main]\nKey=other\n"));
            INISection main = ini.Sections["MAIN"];
            // Two sections in total, and four entries under MAIN: Key, key, Url and Empty. The
            // Key=other line under [main] is not among those four.
            Assert.Equal(2, ini.Count);
            Assert.Equal(4, main.Count);
            // Key matching ignores case and returns the first duplicate; the second duplicate
            // stays reachable by position. Only the first '=' splits a line, so Url keeps a=b, and
            // an empty value is returned as empty rather than as the default.
            Assert.Equal("first", main.GetString("KEY", "def"));
            Assert.Equal("second", main[1].Value);
            Assert.Equal("a=b", main.GetString("Url", "def"));
            Assert.Equal("", main.GetString("Empty", "def"));
            Assert.Equal("def", main.GetString("Missing", "def"));
            // An unknown section gives null instead of an exception, and a file that does not
            // exist loads as an empty INI.
            Assert.Null(ini.Sections["None"]);
            Assert.Empty(INIFile.Load("/no/such/file.ini"));
        }

        [Fact]
        public void Dw5HeaderIsReadWithItsFilesSectionsAndTextFields()
        {
            // One image of two pages stored as two files, plus one section whose metadata carries
            // system, store and field properties.
            String xml = "<DWDocument DW5BasketFileName='basket.dwb'><FileInfos><ImageInfos>"
                + "<ImageInfo id='1' nPages='2'><FileInfo fileName='scan.tif' dwFileName='f0' type='tif'/><FileInfo fileName='b.tif' dwFileName='f1' type='tif'/></ImageInfo>"
                + "</ImageInfos></FileInfos>"
                + "<Section number='1' startPage='0' dwguid='0f8fad5b-d9cb-469f-a165-70867728950e'><Metadata version='2'>"
                + "<SystemProperties><DocID>17</DocID><PageCount>2</PageCount><StoreUser>ADMIN</StoreUser></SystemProperties>"
                + "<StoreProperties DocumentName='Invoice 17'/>"
                + "<FieldProperties><TextVar field='CUSTOMER' id='1' length='30'>Acme</TextVar><TextVar field='CITY' id='2' length='20'>Berlin</TextVar></FieldProperties>"
                + "</Metadata></Section></DWDocument>";
            DWDocument doc = DWDocument.FromFile(WriteTemp("header.xml", xml));

            Assert.Equal("basket.dwb", doc.BasketFileName);
            ImageInfo image = doc.FileInfos.ImageInfos.Single();
            Assert.Equal(2, image.PageCount);
            // The full name is needed because System.IO.FileInfo is also in scope.
            Assert.Equal(new[] { "f0", "f1" }, image.Children.Cast<Belveza.ECM.Migration.DocuwareLibrary.Docuware50.FileInfo>().Select(f => f.DWFileName));
            Section section = doc.Sections.Single();
            // The dwguid attribute is parsed into a Guid, and the DocID text into a number.
            Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), section.Guid);
            Assert.Equal(17, section.Metadata.SystemProperties.DocID);
            Assert.Equal("ADMIN", section.Metadata.SystemProperties.StoreUser);
            Assert.Equal("Invoice 17", section.Metadata.StoreProperties.DocumentName);
            // Field properties keep document order, so index 1 is the second TextVar, CITY. Its
            // element text becomes Text and its length attribute becomes Length.
            TextField city = (TextField)section.Metadata.FieldProperties[1];
            Assert.Equal("CITY", city.Name);
            Assert.Equal("Berlin", city.Text);
            Assert.Equal(20, city.Length);
        }

        [Fact]
        public void FieldCollectionLooksUpWithoutCaseAndListsDateFields()
        {
            DocuwareFieldCollection fields = new DocuwareFieldCollection();
            fields.Add(new DocuwareField() { Name = "Customer", FieldType = ArchiveFieldType.tString });
            fields.Add(new DocuwareField() { Name = "InvoiceDate", FieldType = ArchiveFieldType.tDateTimeStraight });
            IArchiveFieldCollection contract = fields;

            // Lookup by name ignores case, both directly and through the interface, and returns
            // null for an unknown name.
            Assert.Same(fields[0], fields["CUSTOMER"]);
            Assert.Same(fields[1], contract["invoicedate"]);
            Assert.Null(fields["Missing"]);
            // Clone returns a collection that holds the same field objects, not copies of them.
            IArchiveFieldCollection copy = fields.Clone();
            Assert.Same(fields[1], copy[1]);
            // Only one date field was added, yet GetDateFields also returns an internal
            // DWSTOREDATE field after it.
            Assert.Equal(new[] { "InvoiceDate", "DWSTOREDATE" }, fields.GetDateFields().Select(f => f.Name));
            Assert.True(fields.GetDateFields()[1].IsInternal);
        }
    }
}

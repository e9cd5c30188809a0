/*
 * Tests the helper methods: dialogs, file helpers, the ODBC registry lookup and two string
 * helpers. The dialog tests call Dialogs.Run, whose timer passes each newly shown form to a lambda
 * that fills in its text boxes and clicks a button. The modal call returns only after that click,
 * and the test then checks the result. The file and registry tests create their own temp files and
 * current-user keys before calling the helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Belveza.ECM.Migration.DocuwareLibrary;
using Microsoft.Win32;
using Xunit;

namespace DocuwareLibrary.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void PromptUserInfoReturnsTypedCredentialsOnOkOnly()
        {
            String user = "old";
            String password = "secret";
            String shown = null;
            bool ok = false;
            // The form shows the prompt and the current user name. OK copies both typed values
            // back into the ref arguments and returns true.
            Dialogs.Run(() => ok = Utils.PromptUserInfo("Log in to the archive", ref user, ref password), form =>
            {
                FormCredentials credentials = (FormCredentials)form;
                shown = credentials.Prompt + "|" + credentials.UserName;
                // The last TextBox is the masked password box; the first one holds the user name.
                Assert.True(credentials.Controls.OfType<TextBox>().Last().UseSystemPasswordChar);
                credentials.Controls.OfType<TextBox>().First().Text = "new";
                credentials.Controls.OfType<TextBox>().Last().Text = "word";
                credentials.AcceptButton.PerformClick();
            });
            Assert.True(ok);
            Assert.Equal("Log in to the archive|old", shown);
            Assert.Equal("new", user);
            Assert.Equal("word", password);

            // Cancel returns false and leaves user and password as the first run set them, even
            // though the user box was edited.
            Dialogs.Run(() => ok = Utils.PromptUserInfo("Again", ref user, ref password), form =>
            {
                form.Controls.OfType<TextBox>().First().Text = "other";
                ((FormCredentials)form).CancelButton.PerformClick();
            });
            Assert.False(ok);
            Assert.Equal("new", user);
            Assert.Equal("word", password);
        }

        [Fact]
        public void BrowsePathStartsAtTheFolderAndKeepsThePathOnCancel()
        {
            String folder = ExplorerTests.NewFolder();
            // The dialog's own OK and Cancel buttons are found by their text.
            Action<Form> ok = form => form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();

            String chosen = null;
            Dialogs.Run(() => chosen = Utils.BrowsePath(folder), ok);
            Assert.Equal(folder, chosen);
            // A start folder that does not exist makes OK return the folder of the library
            // assembly, and Cancel returns the passed path unchanged.
            Dialogs.Run(() => chosen = Utils.BrowsePath("/no/such/folder"), ok);
            Assert.Equal(Path.GetDirectoryName(typeof(Utils).Assembly.Location), chosen);
            Dialogs.Run(() => chosen = Utils.BrowsePath(folder), form => form.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick());
            Assert.Equal(folder, chosen);
        }

        [Fact]
        public void FileHelpersEmptyFoldersAndReadSizesAndVersions()
        {
            // Setup: a file inside a subfolder, a five-byte file, and an empty read-only file.
            String folder = ExplorerTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "kept.txt"), "x");
            File.WriteAllText(Path.Combine(folder, "a.txt"), "12345");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "");
            File.SetAttributes(Path.Combine(folder, "b.txt"), FileAttributes.ReadOnly);

            Assert.Equal(5, Utils.GetFileSize(Path.Combine(folder, "a.txt")));
            Assert.Equal(0, Utils.GetFileSize(Path.Combine(folder, "b.txt")));
            // A missing file reports a size of -1 instead of throwing.
            Assert.Equal(-1, Utils.GetFileSize(Path.Combine(folder, "none.txt")));
            // Two files are deleted, the read-only one included, and that count is returned. The
            // subfolder and its file are left in place.
            Assert.Equal(2, Utils.EmptyDirectory(folder));
            Assert.Empty(Directory.GetFiles(folder));
            Assert.True(File.Exists(Path.Combine(folder, "sub", "kept.txt")));

            // The version is read from the assembly file as three parts, and a missing file gives
            // an empty string.
            Assert.Equal("1.0.0", Utils.GetFileVersion(typeof(Utils).Assembly.Location));
            Assert.Equal("", Utils.GetFileVersion(Path.Combine(folder, "none.dll")));
        }

        [Fact]
        public void DsnAuthModeComesFromTheOdbcRegistryKey()
        {
            // The DSN with Trusted_Connection=Yes maps to integrated, and the one without that
            // value maps to user. A DSN that has no key, or an empty name, gives an empty string.
            String dsn = "DocuwareLibraryTest";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ODBC\ODBC.INI\" + dsn + "Trusted"))
            {
                key.SetValue("Trusted_Connection", "Yes");
            }
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ODBC\ODBC.INI\" + dsn + "User").Close();

            Assert.Equal("integrated", Utils.GetDSNAuthMode(dsn + "Trusted"));
            Assert.Equal("user", Utils.GetDSNAuthMode(dsn + "User"));
            Assert.Equal("", Utils.GetDSNAuthMode(dsn + "None"));
            Assert.Equal("", Utils.GetDSNAuthMode(""));
        }

        [Fact]
        public void IsNumericAcceptsDigitsOnlyAndRightTakesTheLastCharacters()
        {
            // IsNumeric accepts surrounding spaces and an empty string but rejects a sign or a
            // decimal point. Right returns the whole string when it is shorter than the count.
            Assert.True(Utils.IsNumeric(" 007 "));
            Assert.True(Utils.IsNumeric(""));
            Assert.False(Utils.IsNumeric("-1"));
            Assert.False(Utils.IsNumeric("1.5"));
            Assert.Equal("345", Utils.Right("12345", 3));
            Assert.Equal("12", Utils.Right("12", 3));
        }
    }
}

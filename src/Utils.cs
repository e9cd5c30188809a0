/*
 * Static helpers for folder and credential dialogs, file deletion, file size and version queries,
 * an ODBC data source registry lookup, and small string checks. Each helper stands alone and
 * shares no state with the others.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;


namespace Belveza.ECM.Migration.DocuwareLibrary
{
    public static class Utils
    {
        /// <summary>
        /// Returns the chosen folder, or the given path unchanged when the dialog is cancelled. A
        /// path that does not exist, including null or empty, starts the dialog in the folder of
        /// the executing assembly.
        /// </summary>
        public static string BrowsePath(string path)
        {
            // Create the dialog instance
            using (FolderBrowserDialog folderDlg = new FolderBrowserDialog())
            {
                // Set our default path
                if (Directory.Exists(path))
                {
                    folderDlg.SelectedPath = path;
                }
                else
                {
                    folderDlg.SelectedPath =
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
                // Show the dialog
                if (folderDlg.ShowDialog() == DialogResult.OK)
                {
                    return folderDlg.SelectedPath;
                }
                return path;
            }
        }
        /// <summary>
        /// Deletes only the files directly in dirName, not subfolders. Attributes are reset to
        /// Normal first so read-only files can be deleted. A file that still fails is skipped
        /// silently and not counted, so the result can be less than the number of files. A missing
        /// directory throws from GetFiles.
        /// </summary>
        public static int EmptyDirectory(string dirName)
        {
            int fileCount = 0;
            string[] files = Directory.GetFiles(dirName);
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    File.SetAttributes(files[i], FileAttributes.Normal);
                    File.Delete(files[i]);
                    fileCount++;
                }
                catch { }
            }
            return fileCount;
        }

        public static long GetFileSize(string fileName)
        {
            // A value of -1 marks a missing file, which keeps it distinct from an existing empty
            // file with size 0.
            long fileSize = -1;
            if (File.Exists(fileName))
            {
                FileInfo fileInfo = new FileInfo(fileName);
                fileSize = fileInfo.Length;
            }
            return fileSize;
        }
        public static string GetFileVersion(string fileName)
        {
            string version = "";
            if (File.Exists(fileName))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(fileName);
                version = string.Format("{0}.{1}.{2}", versionInfo.FileMajorPart,
                    versionInfo.FileMinorPart, versionInfo.FileBuildPart);
            }
            return version;
        }

        /// <summary>
        /// Looks up the data source under HKEY_LOCAL_MACHINE first, then HKEY_CURRENT_USER, and
        /// stops at the first key whose Trusted_Connection value is yes or no, compared
        /// case-insensitively. A key without that value counts as No and gives user. Any other text
        /// leaves the result empty and moves on to the next hive, and a data source found in
        /// neither returns an empty string. A non-string registry value makes the cast throw.
        /// </summary>
        public static string GetDSNAuthMode(string dsnName)
        {
            string retVal = "";
            if (!string.IsNullOrEmpty(dsnName))
            {
                string keyName = string.Format(@"SOFTWARE\ODBC\ODBC.INI\{0}", dsnName);
                RegistryKey[] topLevelKeys = new RegistryKey[]{
                    Registry.LocalMachine,
                    Registry.CurrentUser};
                foreach (RegistryKey topLevelKey in topLevelKeys)
                {
                    RegistryKey dsnKey = topLevelKey.OpenSubKey(keyName);
                    if (dsnKey != null)
                    {
                        switch (((string)dsnKey.GetValue("Trusted_Connection", "No")).ToLower())
                        {
                            case "yes":
                                retVal = "integrated";
                                break;
                            case "no":
                                retVal = "user";
                                break;
                        }
                        dsnKey.Close();
                    }
                    if (retVal != "") { break; }
                    dsnKey = null;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Accepts only ASCII digits after trimming, so "-1" and "1.5" are false. An empty or
        /// all-whitespace string is true because the loop never runs, and null throws on Trim.
        /// </summary>
        public static bool IsNumeric(string val)
        {
            bool retVal = true;
            val = val.Trim();
            for (int i = 0; i < val.Length; i++)
            {
                char c = val[i];
                if ((c < '0') || (c > '9'))
                {
                    retVal = false;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// The incoming username and password are shown as initial values and are overwritten only
        /// when the user confirms with OK. On cancel they keep their old values and the method
        /// returns false.
        /// </summary>
        public static bool PromptUserInfo(string prompt, ref string username, ref string password)
        {
            using (FormCredentials form = new FormCredentials())
            {
                form.Prompt = prompt;
                form.UserName = username;
                form.Password = password;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    username = form.UserName;
                    password = form.Password;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets right N characters of a string.  If string is less 
        /// than the length, entire string is returned.
        /// </summary>
        /// <param name="val">The string</param>
        /// <param name="length">The length.</param>
        /// <returns>The right N characters.</returns>
        public static string Right(string val, int length)
        {
            // Right("ABCDEF", 2) gives "EF" and Right("AB", 5) gives "AB". A negative length
            // passes this check and makes Substring throw.
            if (val.Length < length)
                return val;

            return val.Substring(val.Length - length);
        }
    }
}

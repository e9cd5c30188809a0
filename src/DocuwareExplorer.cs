/*
 * Finds the archives under the configured archive path and builds a DocuwareArchive for each one.
 * Load clears the list and scans for .adf files, down to the configured folder depth, through
 * GetArcNames(true). It then offers each file to DatabaseReferenceFile.FromFile. A file read as a
 * database reference goes to ProcessRefFile, which connects to the database and creates archives
 * from tables that have a matching disk table. Any other file goes to ProcessADFFile, which reads
 * it as an INI archive definition. Both processors append to m_archives, which GetArcNames(false)
 * and GetArc read after Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belveza.ECM.Migration.Common;
using System.IO;
using CYMEVEL.Data.Common;
using System.Windows.Forms;
using CYMEVEL.Migration.Common;
using System.Data;
using DevExpress.XtraEditors;


namespace Belveza.ECM.Migration.DocuwareLibrary
{
    public class DocuwareExplorer : IArchiveExplorer
    {
        DocuwareConfig m_config;
        /// <summary>
        /// Filled only by Load. Until then it is empty, and name lookups fall back to a disk scan.
        /// </summary>
        DocuwareArchiveCollection m_archives = new DocuwareArchiveCollection();
        public DocuwareExplorer(DocuwareConfig config)
        {
            m_config = config;
        }

        public DocuwareArchiveCollection Archives
        {
            get { return m_archives; }
        }
        public DocuwareConfig Config
        {
            get { return m_config; }
        }
#region IArchiveExplorer Members

        ArchiveExplorerConfigBase IArchiveExplorer.Config
        {
            get { return this.m_config; }
        }

        /// <summary>
        /// Looks the archive up by name in the loaded list, so Load has to run first.
        /// </summary>
        ArchiveBase IArchiveExplorer.GetArc(string arcName)
        {
            return this.Archives[arcName];
        }

        /// <summary>
        /// The starting folder is level 0, and subfolders are entered while the level is below
        /// RecursiveLevelCount, so a count of 1 searches the folder and its direct subfolders. Any
        /// exception, such as an unreadable folder, silently drops that folder and the rest of its
        /// subtree, and names already added are kept.
        /// </summary>
        private void getArcNames(string dirPath, List<String> listArcNames, int currentLevel, bool fullPath)
        {
            String[] allArcs;
            try
            {
                // With fullPath set, full file paths are collected; otherwise the names without
                // extension are collected.
                allArcs = Directory.GetFiles(dirPath, "*.adf");
                for (int i = 0; i < allArcs.Length; i++)
                {
                    if (fullPath)
                    {
                        listArcNames.Add(allArcs[i]);
                    }
                    else
                    {
                        listArcNames.Add(Path.GetFileNameWithoutExtension(allArcs[i]));
                    }
                }
                if (currentLevel < m_config.RecursiveLevelCount)
                {
                    String[] subDirs = Directory.GetDirectories(dirPath);
                    foreach (String dir in subDirs)
                    {
                        getArcNames(dir, listArcNames, currentLevel + 1, fullPath);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        public String[] GetArcNames()
        {
            return GetArcNames(false);
        }
        public String[] GetArcNames(bool fullPath)
        {
            // Full paths, and names until Load has filled the archive list, come from a disk scan
            // (sorted); afterwards names are the loaded archive names.
            if (fullPath || this.m_archives == null || this.m_archives.Count == 0)
            {
                List<String> tmp = new List<String>();
                getArcNames(m_config.ArchivePath, tmp, 0, fullPath);
                tmp.Sort();
                return tmp.ToArray();
            }
            else
            {
                // Loaded names come back in load order, not sorted.
                return (from i in this.m_archives select i.Name).ToArray();
            }
        }

#endregion

        /// <summary>
        /// Every archive created here shares the one connection built from the file, uses
        /// ConvVersion "5" and the non-flat path layout, and takes its fields from the columns of a
        /// small sample query.
        /// </summary>
        protected void ProcessRefFile(DatabaseReferenceFile dbRefFile)
        {
            string connString = dbRefFile.ConnectionString;
            DBProvider provider = DBProvider.Unknown;
            // An empty provider leaves DBProvider.Unknown, and a non-empty name that is not a
            // DBProvider member throws. Both throws reach Load, which shows them in a message box.
            if (!String.IsNullOrEmpty(dbRefFile.DBProvider) && !Enum.TryParse<DBProvider>(dbRefFile.DBProvider, out provider))
            {
                throw new Exception("Unknown database provider " + dbRefFile.DBProvider);
            }
            if (String.IsNullOrEmpty(connString)) throw new Exception("Empty connection string in ref file");
            IDbConnection conn = ConnectionBuilder.Build(provider, connString);
            String sqlSYS = "SELECT * FROM ";
            if (!String.IsNullOrEmpty(dbRefFile.Schema))
            {
                sqlSYS += dbRefFile.Schema + "." ;
            }
            sqlSYS += "DWSYS";
            // The ODPT, ODPTRAW and MYSQL providers need their own row-limit syntax and a schema
            // prefix on the main table below.
            bool isOracle = provider == DBProvider.ODPT || provider == DBProvider.ODPTRAW;
            bool isMySql = provider == DBProvider.MYSQL;
            // At most 10 rows are read from each main table to learn its columns.
            int preflightCount = 10;
            int preflightPassed = 0;
            DataTable sysTable = null;
            if (preflightPassed != 0)
            {
                try
                {
                    sysTable = conn.GetDataTable(sqlSYS, false);
                }
                catch (Exception)
                {
                }
            }
            List<string> tableNames = new List<string>();
            string sysTableName = null;
            // Each non-empty ARCHIVE value in the DWSYS rows names a main table.
            if (sysTable != null)
            {
                String ARCHIVEField = "ARCHIVE";
                foreach (DataRow sysRow in sysTable.Rows)
                {
                    String arcName = Convert.ToString(sysRow[ARCHIVEField]);
                    if (!String.IsNullOrEmpty(arcName))
                    {
                        tableNames.Add(arcName);
                    }
                }
                if (!String.IsNullOrEmpty(dbRefFile.Schema))
                {
                    sysTableName = dbRefFile.Schema + ".";
                }
                else
                {
                    sysTableName = "";
                }
                sysTableName = "DWSYS";
            }
            else
            {
                // The table list comes from the connection: the default schema when the reference
                // file names none, otherwise that schema. An empty listing adds no archives.
                bool isDefaultSchemaDb = String.IsNullOrEmpty(dbRefFile.Schema) ? true : false;
                List<String> dbTableNames = conn.GetTableNames(isDefaultSchemaDb, dbRefFile.Schema);
                if (dbTableNames.Count > 0)
                {
                    tableNames = dbTableNames;
                }
            }
            foreach (String mainTable in tableNames)
            {                
                String dskTableName = null;
                // A table is used as a main table only if the list also holds a disk table named
                // after it with _DSK, _DSKS or _DISKS. Names are compared case-insensitively and
                // the suffixes are tried in that order, so ORDERS pairs with ORDERS_DSK before
                // ORDERS_DSKS. A disk table is itself skipped unless its own name plus one of
                // these suffixes is also listed.
                String[] knownDiskTableSuffixes = new String[] { "_DSK", "_DSKS", "_DISKS" };
                foreach (String suffix in knownDiskTableSuffixes)
                {
                    String testDiskTableName = mainTable + suffix;
                    if (tableNames.Contains(testDiskTableName, StringComparer.CurrentCultureIgnoreCase))
                    {
                        dskTableName = testDiskTableName;
                        break;
                    }
                }
                if (!String.IsNullOrEmpty(dskTableName))
                {
                    List<String> archivesToConsider = new List<string>();
                    // ArchiveMappings can turn one main table into several archives, each with its
                    // own Name and ArchiveID but the same main table, disk table and connection.
                    // Without a mapping, the table name becomes the archive name.
                    if (dbRefFile.ArchiveMappings.ContainsKey(mainTable))
                    {
                        archivesToConsider = dbRefFile.ArchiveMappings[mainTable];
                    }
                    else
                    {
                        archivesToConsider.Add(mainTable);
                    }
                    foreach (var tab in archivesToConsider)
                    {
                        var arc = new DocuwareArchive();
                        arc.ConnectionString = connString;
                        arc.IsFlatPath = false;
                        arc.IsODBC = true;
                        arc.Name = tab;
                        arc.SysTableName = sysTableName;
                        arc.SysTableOwner = dbRefFile.Schema;
                        arc.DisksTableName = dskTableName;
                        arc.ArchiveID = tab;
                        arc.DBProvider = provider;
                        arc.MainTableName = mainTable;
                        
                        String realMainTable = mainTable;
                        // ODPT, ODPTRAW and MYSQL providers get the upper-cased schema as a
                        // prefix, and other providers query the bare table name.
                        if ((isOracle || isMySql) && !String.IsNullOrEmpty(dbRefFile.Schema))
                        {
                            realMainTable = dbRefFile.Schema.ToUpper() + "." + realMainTable;
                        }
                        // For other providers this gives SELECT TOP 10 * FROM ORDERS. For ODPT
                        // with schema dw it gives SELECT  * FROM DW.ORDERS WHERE ROWNUM <= 10, and
                        // MYSQL uses LIMIT 10 instead. The query runs once for each mapped
                        // archive.
                        sqlSYS = "SELECT " + (isOracle || isMySql ? "" : String.Format("TOP {0}", preflightCount)) + " * FROM " + realMainTable;
                        if (isOracle)
                        {
                            sqlSYS = sqlSYS + " WHERE ROWNUM <= " + preflightCount.ToString();
                        }
                        else if(isMySql)
                        {
                            sqlSYS = sqlSYS + " LIMIT " + preflightCount.ToString();
                        }
                        DataTable dataTable = conn.GetDataTable(sqlSYS, false);
                        // The sample rows are kept as PreflightTable alongside the fields read
                        // from their columns.
                        arc.PreflightTable = dataTable;
                        foreach (DataColumn c in dataTable.Columns)
                        {
                            DocuwareField fi = new DocuwareField();
                            fi.Name = c.ColumnName;
                            fi.DisplayName = c.ColumnName;
                            // Columns whose names start with DW are flagged internal.
                            if (c.ColumnName.StartsWith("DW"))
                            {
                                fi.IsInternal = true;
                            }
                            // Strings map to tString and DateTime maps to tDateTimeStraight.
                            // decimal, double, float, Int32 and Int64 all map to tDecimal, and any
                            // other column type, such as Int16, maps to Unknown.
                            Type colType = c.DataType;
                            if (colType.Equals(typeof(String)))
                            {
                                fi.FieldType = ArchiveFieldType.tString;
                            }
                            else if (colType.Equals(typeof(DateTime)))
                            {
                                fi.FieldType = ArchiveFieldType.tDateTimeStraight;
                            }
                            else if (colType.Equals(typeof(decimal)) || colType.Equals(typeof(double)) || colType.Equals(typeof(float)))
                            {
                                fi.FieldType = ArchiveFieldType.tDecimal;
                            }
                            else if (colType.Equals(typeof(Int32)) || colType.Equals(typeof(Int64)))
                            {
                                fi.FieldType = ArchiveFieldType.tDecimal;
                            }
                            else
                            {
                                fi.FieldType = ArchiveFieldType.Unknown;
                            }
                            arc.Fields.Add(fi);
                        }
                        // Version 5 makes each document read DWSTOREDATETIME and use the 10-digit
                        // folder layout.
                        arc.ConvVersion = "5";
                        arc.Connection = conn;
                        arc.MainTableName = mainTable;
                        arc.MainTableOwner = dbRefFile.Schema;
                        // The reference file's data paths become the archive's search paths, kept
                        // in the same order.
                        if (dbRefFile.DataPath != null)
                        {
                            foreach (var p in dbRefFile.DataPath)
                            {
                                arc.SearchPaths.Add(p);
                            }
                        }
                        m_archives.Add(arc);
                    }
                }
            }
        }
        /// <summary>
        /// A missing [DN31] or [Fields] section throws, and so does a non-numeric field index or
        /// MainTableVersion. Load does not catch these errors, so Load stops and this archive is
        /// not added.
        /// </summary>
        protected void ProcessADFFile(String fileName)
        {
            INIFile iniFile = INIFile.Load(fileName);
            DocuwareArchive arch = new DocuwareArchive();
            arch.Name = Path.GetFileNameWithoutExtension(fileName);
            // ArchiveID starts as the file path and is then replaced by DBDATETIME from [DN31], or
            // by an empty string when that key is absent.
            arch.ArchiveID = fileName;
            INISection sectionDN31 = iniFile.Sections["DN31"];
            INISection sectionFields = iniFile.Sections["Fields"];
            INISection sectionFieldRename = iniFile.Sections["Field_Rename"];
            INISection sectionODBC = iniFile.Sections["ODBC_Setup"];
            INISection sectionTableName = iniFile.Sections["TableName"];
            INISection sectionTableOwner = iniFile.Sections["TableOwner"];
            if (sectionDN31 != null)
            {
                arch.ArchiveID = sectionDN31.GetString("DBDATETIME", "");
                arch.DisplayName = sectionDN31.GetString("DisplayName", arch.Name);
                // ODBC and FLATPATH, like the other switches read here, are true only for the
                // exact string 1.
                arch.IsODBC = sectionDN31.GetString("ODBC", "0") == "1" ? true : false;
                arch.ConvVersion = sectionDN31.GetString("CONVVERSION", "");
                arch.IsFlatPath = sectionDN31.GetString("FLATPATH", "0") == "1" ? true : false;
                //Search path collect
                foreach (INIValue val in sectionDN31)
                {
                    // Keys starting with SEARCH, in any case, whose last three characters are
                    // numeric, such as SEARCH001, add their value as a search path. A value
                    // already present is not added twice, and the order follows the section.
                    if (val.Name.StartsWith("SEARCH", true, null) && Utils.IsNumeric(Utils.Right(val.Name, 3)))
                    {
                        Int32 i = Convert.ToInt32(Utils.Right(val.Name, 3)); // may be irregular
                        if (!arch.SearchPaths.Contains(val.Value))
                        {
                            arch.SearchPaths.Add(val.Value);
                        }
                    }
                }
                if (sectionFields != null)
                {
                    foreach (INIValue val in sectionFields)
                    {
                        DocuwareField fi = new DocuwareField();
                        // A field value is a comma list. The first item is the index, items
                        // starting with R give the result position, N, F, P and U set flags, and
                        // any other item is ignored. Example: 3,N,F,R12 gives Index 3, a
                        // document-name field, not nullable, ResultPosition R12.
                        String[] items = val.Value.Split(',');
                        fi.Name = val.Name;                        
                        fi.Index = Convert.ToInt32(items[0]);
                        for (int i = 1; i < items.Length; i++)
                        {
                            if (items[i].StartsWith("R"))
                            {
                                fi.ResultPosition = items[i];
                                continue;
                            }
                            switch (items[i])
                            {
                                case "N":
                                    fi.IsDocumentName = true;
                                    break;
                                case "F":
                                    fi.IsNullable = false;
                                    break;
                                case "P":
                                    fi.IsLimitedToList = true;
                                    break;
                                case "U":
                                    fi.IsUnique = true;
                                    break;
                            }
                        }
                        // With a [Field_Rename] section, the ADF key stays as DisplayName and Name
                        // becomes the renamed value, falling back to the key when no entry exists.
                        // Without the section both are the key. Name is the column name that
                        // DocuwareDocument reads from each row.
                        if (sectionFieldRename != null)
                        {
                            fi.DisplayName = fi.Name;
                            fi.Name = sectionFieldRename.GetString(fi.Name, fi.Name);
                        }
                        else
                        {
                            fi.DisplayName = fi.Name;
                        }
                        arch.Fields.Add(fi);
                    }
                }
                else
                {
                    throw new Exception(String.Format("Error reading [Fields] section of archive '{0}", arch.Name));
                }

                if (sectionODBC != null)
                {
                    arch.ConnectionString = sectionODBC.GetString("ConnectString", "");
                    arch.IsMSSQL7 = sectionODBC.GetString("MSSQL7", "0") == "1" ? true : false;
                    arch.ODBCUseDWLoginName = sectionODBC.GetString("DWLoginName", "0") == "1" ? true : false;
                    // MainTableVersion has to be an integer string, and 0 is used when the key is
                    // absent.
                    arch.MainTableVersion = Convert.ToInt32(sectionODBC.GetString("MainTableVersion", "0"));
                }
                if (sectionTableName != null)
                {
                    arch.SysTableName = sectionTableName.GetString("SystemTable", "");
                    arch.MainTableName = sectionTableName.GetString("MainTable", "");
                }
                if (sectionTableOwner != null)
                {
                    arch.SysTableOwner = sectionTableOwner.GetString("SystemTable", "");
                    arch.MainTableOwner = sectionTableOwner.GetString("MainTable", "");
                }
            }
            else
            {
                throw new Exception(String.Format("Error reading [DN31] section of archive '{0}'", arch.Name));
            }
            this.m_archives.Add(arch);
        }

        public void Load()
        {
            // Each file found by the scan is first offered to DatabaseReferenceFile.FromFile, and
            // a null result means the file is read as an INI archive definition.
            if (!Directory.Exists(this.m_config.ArchivePath))
            {
                throw new Exception("Archive path not found");
            }
            // Clearing first makes a repeated Load rebuild the list instead of adding duplicates.
            this.m_archives.Clear();
            
            // Full paths are needed to open each file, and fullPath forces the disk scan.
            foreach (String arcName in this.GetArcNames(true))
            {
                DatabaseReferenceFile dbRefFile = DatabaseReferenceFile.FromFile(arcName);
                if (dbRefFile != null)
                {
                    try
                    {
                        this.ProcessRefFile(dbRefFile);
                    }
                    catch (Exception ex)
                    {
                        // A failing reference file is shown in a message box and skipped, so the
                        // remaining files still load.
                        XtraMessageBox.Show("Connection to DocuWare database not working: " + ex.ToString(), "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                else
                {
                    this.ProcessADFFile(arcName);
                }               
            }
            Console.WriteLine(this.m_archives.Count);
        }
    }
}

/*
 * Holds one archive's definition and reads its main table through a connection that is created
 * once and then kept. GetDataTable builds that connection from DBProvider and ConnectionString the
 * first time it has none, and GetDocCount and callers' queries all run through it against
 * GetMainTableName. GetDiskInfo answers any disk number with the archive's search paths, each
 * paired with an empty prefix, so ArchiveDisk.Paths and Prefix stay index-aligned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Belveza.ECM.Migration.Common;
using CYMEVEL.Data.Common;

namespace Belveza.ECM.Migration.DocuwareLibrary
{
    /// <summary>
    /// One archive: its definition from an .adf file or a reference file, and access to its main
    /// table.
    /// </summary>
    public class DocuwareArchive : ArchiveBase
    {
        private String m_name;
        private String m_displayName;
        private String m_archiveID;
        private String m_connectionString;
        private bool m_isFlatPath;
        private bool m_isODBC;
        private bool m_isMSSQL7;
        private bool m_odbcUseDWLoginName;
        /// <summary>
        /// This starts as an empty string rather than null, just as the setter turns null into an
        /// empty string, so code comparing it needs no null check.
        /// </summary>
        private String m_convVersion = "";
        private String m_sysTableName;
        private String m_sysTableOwner;
        private String m_disksTableName;
        private String m_mainTableName;
        private String m_mainTableOwner;
        private Int32 m_mainTableVersion;
        /// <summary>
        /// While this is Unknown, ConnectionBuilder falls back to an ODBC connection and both
        /// IsMySql and IsORACLE return false.
        /// </summary>
        private DBProvider m_dbProvider = DBProvider.Unknown;
        private DataTable m_preflightTable;
        /// <summary>
        /// A loader sets this, or GetDataTable creates it. It stays open after the first query,
        /// because the query extension opens a closed connection and never closes it.
        /// </summary>
        private IDbConnection m_connection;
        /// <summary>
        /// These are the definition fields. The tests expect their values to stay null while
        /// documents carry their own values.
        /// </summary>
        private DocuwareFieldCollection m_fields = new DocuwareFieldCollection();
        /// <summary>
        /// These folders are kept in file order, including ones that do not exist on disk.
        /// GetDiskInfo hands out all of them for every disk.
        /// </summary>
        private List<String> m_searchPaths = new List<String>();

        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public String DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }
        public String ArchiveID
        {
            get { return m_archiveID; }
            set { m_archiveID = value; }
        }
        public String ConnectionString
        {
            get { return m_connectionString; }
            set { m_connectionString = value; }
        }
        public bool IsFlatPath
        {
            get { return m_isFlatPath; }
            set { m_isFlatPath = value; }
        }
        public bool IsODBC
        {
            get { return m_isODBC; }
            set { m_isODBC = value; }
        }
        public bool IsMSSQL7
        {
            get { return m_isMSSQL7; }
            set { m_isMSSQL7 = value; }
        }
        public bool ODBCUseDWLoginName
        {
            get { return m_odbcUseDWLoginName; }
            set { m_odbcUseDWLoginName = value; }
        }
        /// <summary>
        /// "5" for DocuWare 5 archives; never null.
        /// </summary>
        public String ConvVersion
        {
            get { return m_convVersion; }
            set { m_convVersion = value ?? ""; }
        }
        public String SysTableName
        {
            get { return m_sysTableName; }
            set { m_sysTableName = value; }
        }
        public String SysTableOwner
        {
            get { return m_sysTableOwner; }
            set { m_sysTableOwner = value; }
        }
        public String DisksTableName
        {
            get { return m_disksTableName; }
            set { m_disksTableName = value; }
        }
        public String MainTableName
        {
            get { return m_mainTableName; }
            set { m_mainTableName = value; }
        }
        public String MainTableOwner
        {
            get { return m_mainTableOwner; }
            set { m_mainTableOwner = value; }
        }
        public Int32 MainTableVersion
        {
            get { return m_mainTableVersion; }
            set { m_mainTableVersion = value; }
        }
        public DBProvider DBProvider
        {
            get { return m_dbProvider; }
            set { m_dbProvider = value; }
        }
        public bool IsMySql
        {
            get { return m_dbProvider == DBProvider.MYSQL; }
        }
        /// <summary>
        /// Both Oracle provider names count here, the same pair that ConnectionBuilder sends to the
        /// Oracle client.
        /// </summary>
        public bool IsORACLE
        {
            get { return m_dbProvider == DBProvider.ODPT || m_dbProvider == DBProvider.ODPTRAW; }
        }
        /// <summary>
        /// The first rows of the main table, read when the archive came from a reference file.
        /// </summary>
        public DataTable PreflightTable
        {
            get { return m_preflightTable; }
            set { m_preflightTable = value; }
        }
        public IDbConnection Connection
        {
            get { return m_connection; }
            set { m_connection = value; }
        }
        public DocuwareFieldCollection Fields
        {
            get { return m_fields; }
        }
        public List<String> SearchPaths
        {
            get { return m_searchPaths; }
        }

        /// <summary>
        /// The main table, qualified with its owner when one is set.
        /// </summary>
        public String GetMainTableName()
        {
            // An empty owner counts like null, so no leading dot is written. For example, owner
            // DWTEST with table ARCHIVE1 gives DWTEST.ARCHIVE1, while no owner gives just
            // ARCHIVE1.
            if (String.IsNullOrEmpty(m_mainTableOwner))
            {
                return m_mainTableName;
            }
            return m_mainTableOwner + "." + m_mainTableName;
        }

        /// <summary>
        /// Runs the query on Connection; an archive without one (an .adf archive) gets a
        /// connection built from DBProvider and ConnectionString, and keeps it.
        /// </summary>
        public DataTable GetDataTable(String sql)
        {
            // The connection is built only once. Later calls reuse it even if DBProvider or
            // ConnectionString have changed since.
            if (m_connection == null)
            {
                m_connection = ConnectionBuilder.Build(m_dbProvider, m_connectionString);
            }
            return m_connection.GetDataTable(sql, false);
        }

        public Int32 GetDocCount()
        {
            // COUNT(*) always returns exactly one row with one column, so Rows[0][0] exists even
            // for an empty table, where it holds 0.
            DataTable dt = GetDataTable("SELECT COUNT(*) FROM " + GetMainTableName());
            // The provider may return the count as another numeric type, such as a 64-bit integer,
            // which Convert.ToInt32 narrows.
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>
        /// The folders of a disk: every disk of the archive lies in its search paths.
        /// </summary>
        public ArchiveDisk GetDiskInfo(Int32 diskNumber)
        {
            ArchiveDisk disk = new ArchiveDisk();
            // Each search path becomes one disk folder with an empty prefix, added to both lists
            // together. With no search paths, both lists come back empty.
            foreach (String path in m_searchPaths)
            {
                disk.Paths.Add(path);
                disk.Prefix.Add("");
            }
            return disk;
        }
    }

    /// <summary>
    /// The folders of one archive disk, each with its prefix (Paths[i] goes with Prefix[i]).
    /// </summary>
    public class ArchiveDisk
    {
        /// <summary>
        /// Paths[i] pairs with Prefix[i], so anything that fills these lists must add to both in
        /// step.
        /// </summary>
        private List<String> m_paths = new List<String>();
        private List<String> m_prefix = new List<String>();

        public List<String> Paths
        {
            get { return m_paths; }
        }
        public List<String> Prefix
        {
            get { return m_prefix; }
        }
    }
}

using System;
using System.Collections.Generic;
using Belveza.ECM.Migration.DocuwareLibrary;

namespace CYMEVEL.Migration.Common
{
    /// <summary>
    /// An archive file that points at an archive database instead of defining one archive. It is
    /// an INI file with a [DatabaseReference] section (DBProvider, ConnectionString, Schema and
    /// one DataPath line per folder) and an optional [ArchiveMappings] section whose lines map a
    /// main table to a comma list of archive names.
    /// </summary>
    public class DatabaseReferenceFile
    {
        private String m_connectionString;
        private String m_dbProvider;
        private String m_schema;
        private List<String> m_dataPath;
        private Dictionary<String, List<String>> m_archiveMappings = new Dictionary<String, List<String>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns null when the file has no [DatabaseReference] section.
        /// </summary>
        public static DatabaseReferenceFile FromFile(String fileName)
        {
            INIFile iniFile = INIFile.Load(fileName);
            INISection sectionReference = iniFile.Sections["DatabaseReference"];
            if (sectionReference == null)
            {
                return null;
            }
            DatabaseReferenceFile refFile = new DatabaseReferenceFile();
            refFile.m_dbProvider = sectionReference.GetString("DBProvider", "");
            refFile.m_connectionString = sectionReference.GetString("ConnectionString", "");
            refFile.m_schema = sectionReference.GetString("Schema", "");
            foreach (INIValue val in sectionReference)
            {
                if (String.Compare(val.Name, "DataPath", true) == 0)
                {
                    if (refFile.m_dataPath == null)
                    {
                        refFile.m_dataPath = new List<String>();
                    }
                    refFile.m_dataPath.Add(val.Value);
                }
            }
            INISection sectionMappings = iniFile.Sections["ArchiveMappings"];
            if (sectionMappings != null)
            {
                foreach (INIValue val in sectionMappings)
                {
                    refFile.m_archiveMappings[val.Name] = new List<String>(val.Value.Split(','));
                }
            }
            return refFile;
        }

        public String ConnectionString
        {
            get { return m_connectionString; }
        }
        public String DBProvider
        {
            get { return m_dbProvider; }
        }
        public String Schema
        {
            get { return m_schema; }
        }
        /// <summary>
        /// The folders that hold the documents, or null when the file names none.
        /// </summary>
        public List<String> DataPath
        {
            get { return m_dataPath; }
        }
        public Dictionary<String, List<String>> ArchiveMappings
        {
            get { return m_archiveMappings; }
        }
    }
}

/*
 * Reads an INI-style text file into sections of name/value pairs and offers case-insensitive
 * lookup of sections and values. INIFile.Load parses the file line by line into INISection
 * objects, which are themselves INIValueCollections, and INIFile is the collection of sections, so
 * Sections returns the same object. Lookups by name scan from the start and return the first
 * match, so duplicates are kept but shadowed.
 */
using System;
using System.IO;

namespace Belveza.ECM.Migration.DocuwareLibrary
{
    /// <summary>
    /// One name=value line of a section.
    /// </summary>
    public class INIValue
    {
        private string m_name;
        private string m_value;
        public INIValue( string name, string value )
        {
            m_name = name;
            m_value = value;
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Value
        {
            get { return m_value; }
        }
    }

    public class INIValueCollection : System.Collections.CollectionBase
    {	
        public INIValue Add(INIValue value)
        {
            this.InnerList.Add( value );
            return value;
        }

        public INIValue Add(string name, string value)
        {
            return this.Add(new INIValue(name, value));
        }

        public INIValue this[int index]
        {
            get { return (INIValue) this.InnerList[index]; }
            set { this.InnerList[index] = value; }
        }

        public void Remove( INIValue value )	
        {
            this.InnerList.Remove( value );
        }
    }

    public class INISection : INIValueCollection
    {
        private string m_name = "";
        public INISection( string sectionName )
        {
            m_name = sectionName;
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// This is a linear, case-insensitive scan where the first duplicate wins, so a section
        /// holding Path=a and PATH=b returns a for "path".
        /// </summary>
        private int getValueIndex( string name )
        {
            for( int i = 0; i < this.InnerList.Count; i++ ) 
            {
                if ( string.Compare( ((INIValue)this.InnerList[i]).Name, name, true )  == 0 )
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns def only when the name is absent; a present name with an empty value returns an
        /// empty string.
        /// </summary>
        public string GetString( string name, string def )
        {
            int index = this.getValueIndex( name );
            string val = null;

            if ( index >= 0 )
            {
                val = this[index].Value;
            } else
            {
                val = def;
            }

            return val;
        }

    }

    public class INISectionCollection : System.Collections.CollectionBase
    {	
        public INISection Add( INISection section )
        {
            this.InnerList.Add( section );
            return section;
        }

        public INISection Add( string sectionName )
        {
            INISection section = new INISection( sectionName );
            this.InnerList.Add( section );
            return section;
        }

        public INISection this[int index]
        {
            get { return (INISection) this.InnerList[index]; }
            set { this.InnerList[index] = value; }
        }

        public int GetSectionIndex( string name )
        {
            for( int i = 0; i < this.InnerList.Count; i++ ) 
            {
                if ( string.Compare( ((INISection)this.InnerList[i]).Name, name, true ) == 0 )
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns null instead of throwing when no section matches. The index is looked up twice,
        /// once to test and once to fetch.
        /// </summary>
        public INISection this[string name]
        {
            get 
            { 
                if ( this.GetSectionIndex( name ) != -1 )
                {
                    return this[this.GetSectionIndex(name)];
                }
                return null;
            }
        }

        public void Remove( INISection section )
        {
            this.InnerList.Remove( section );
        }
    }

    public class INIFile : INISectionCollection
    {
        /// <summary>
        /// A missing file yields an empty INIFile. FileName is set only when the file existed,
        /// which is how a missing file can be told apart from an empty one.
        /// </summary>
        public static INIFile Load( string fileName )
        {
            INIFile iniFile = new INIFile();
            INISection section = null;
            if ( File.Exists(fileName) )
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(fileName, System.Text.Encoding.Default );
                // Starting with an empty line makes the first pass a no-op that reads the first
                // real line at the bottom. ReadLine returns null at end of file, which ends the
                // loop.
                string line = "";	
                while (line != null)
                {
                    line = line.Trim();
                    // Any trimmed line that starts with '[' and contains ']' is a header. The
                    // first and last characters are dropped, so "[Main]" becomes section Main.
                    if ((line.StartsWith("[")) && (line.IndexOf("]") != -1))
                    {
                        string name = line.Substring(1, (line.Length - 2));
                        section = iniFile.Add( name );
                    }
                    else if (line != "")
                    {
                        // Only the first '=' splits, so "a=b=c" gives name a and value b=c, and a
                        // line with no '=' gives an empty value. Name and value are not trimmed
                        // separately, so "key = v" stores "key " and " v".
                        string[] nameValues = line.Split( new char[]{'='}, 2 );
                        // Pairs that appear before the first header have no section and are
                        // dropped.
                        if ( section != null )
                        {
                            section.Add( nameValues[0], nameValues.Length > 1 ? nameValues[1] : "" );
                        }
                    }
                    line = sr.ReadLine();
                }
                iniFile.m_fileName = fileName;
                sr.Close();
            }
            return iniFile;
        }

        private string m_fileName = "";

        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        public INISectionCollection Sections
        {
            get { return this; }
        }
    }
}

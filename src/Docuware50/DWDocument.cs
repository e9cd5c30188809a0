/*
 * Loads a document description from an XML file into an object graph through XmlSerializer, after
 * first reshaping the XML so it matches the serializer mappings declared on these classes.
 * FromFile reads the file and hands it to prepareXmlFileForRead, which moves each ImageInfo's
 * children under a new BaseItems element and gathers every Section element under one new Sections
 * element below the root, then rewinds the rewritten XML in memory for deserialization. The
 * resulting DWDocument holds file information (ImageInfos with FileInfo children and page counts)
 * and a list of Sections, each carrying metadata made of system properties, store properties and
 * text fields.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Belveza.ECM.Migration.DocuwareLibrary.Docuware50
{
	[XmlRoot("DWDocument")]
	public class DWDocument
	{
		private string m_basketFileName = string.Empty;

		[XmlAttribute("DW5BasketFileName")]
		public string BasketFileName
		{
			get { return m_basketFileName; }
			set { m_basketFileName = value; }
		}
	
		private FileInfos m_fileInfos = new FileInfos();

		[XmlElement("FileInfos")]
		public FileInfos FileInfos
		{
			get { return m_fileInfos; }
			set { m_fileInfos = value; }
		}

		private SectionCollection m_sections = new SectionCollection();

		[XmlArray("Sections")]
		[XmlArrayItem("Section")]
		public SectionCollection Sections
		{
			get { return m_sections; }
			set { m_sections = value; }
		}

		/// <summary>
		/// Rewrites the loaded XML so it fits the array mappings on ImageInfo.Children and
		/// DWDocument.Sections, which expect wrapper elements that the input lacks. The result is a
		/// new stream, and the input stream is only read.
		/// </summary>
		private static MemoryStream prepareXmlFileForRead(FileStream inputStream)
		{
			MemoryStream outputStream = new MemoryStream();
			XmlDocument doc = new XmlDocument();
			doc.Load(inputStream);

			// The root element must be named DWDocument; otherwise docNode is null and appending
			// the Sections element below fails.
			XmlNode docNode = doc.SelectSingleNode("DWDocument");

			//Wrap the children of each ImageInfo node in a BaseItems node
			foreach (XmlNode imageInfo in doc.SelectNodes("//ImageInfo"))
			{
				// The wrapper is appended first, so the loop below must skip it when moving the
				// siblings into it.
				XmlNode baseItemsNode = imageInfo.AppendChild(doc.CreateElement("BaseItems"));

                // ChildNodes changes while nodes are moved, so it is copied to a list first. Text
                // and comment nodes move along with the elements, so
                // <ImageInfo><FileInfo/><FileInfo/></ImageInfo> becomes
                // <ImageInfo><BaseItems><FileInfo/><FileInfo/></BaseItems></ImageInfo>.
                foreach (XmlNode child in imageInfo.ChildNodes.Cast<XmlNode>().ToList())
                {
                    if (!child.Equals(baseItemsNode))
                    {
                        imageInfo.RemoveChild(child);
                        baseItemsNode.AppendChild(child);
                    }
                }
            }

			// Every Section element found below is detached from its parent and appended here in
			// document order, so all of them end up as direct children of one Sections element at
			// the end of the root.
			XmlNode sectionsNode = docNode.AppendChild(doc.CreateElement("Sections"));
			XmlNodeList sectionList = doc.SelectNodes("//Section");
			for (int i = 0; i < sectionList.Count; i++ )
			{
				XmlNode section = sectionList[i];
                section.ParentNode.RemoveChild(section);
                sectionsNode.AppendChild(section);
            }

			doc.Save(outputStream);

            // Saving leaves the position at the end, so it is rewound here; otherwise Deserialize
            // would find no content.
            outputStream.Position = 0;
			return outputStream;
		}
		
		/// <summary>
		/// Opens the file read-only, so a missing file throws before any parsing. Malformed XML
		/// throws from XmlDocument.Load, and values that cannot be converted, such as a non-numeric
		/// nPages, make Deserialize throw.
		/// </summary>
		public static DWDocument FromFile(string xmlFileName)
		{
			DWDocument doc = null;
			using (FileStream fileStream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read))
			{
				MemoryStream memStream = prepareXmlFileForRead(fileStream);
				XmlSerializer serXml = new XmlSerializer(typeof(DWDocument));
				doc = (DWDocument)serXml.Deserialize(memStream);
			}

			return doc;
		}
	}

	public class FileInfos
	{
		private ImageInfoCollection m_imageInfos = new ImageInfoCollection();

		[XmlArray("ImageInfos")]
		[XmlArrayItem("ImageInfo")]
		public ImageInfoCollection ImageInfos
		{
			get { return m_imageInfos; }
			set { m_imageInfos = value; }
		}
	}

	/// <summary>
	/// Inside this namespace FileInfo names this class, not System.IO.FileInfo, even though
	/// System.IO is imported.
	/// </summary>
	[XmlRoot("FileInfo")]
	public class FileInfo: DWBaseItem
	{
		private string m_fileName = string.Empty;

		[XmlAttribute("fileName")]
		public string FileName
		{
			get { return m_fileName; }
			set { m_fileName = value; }
		}

		private string m_dwFileName = string.Empty;

		[XmlAttribute("dwFileName")]
		public string DWFileName
		{
			get { return m_dwFileName; }
			set { m_dwFileName = value; }
		}

		private string m_type = string.Empty;

		[XmlAttribute("type")]
		public string Type
		{
			get { return m_type; }
			set { m_type = value; }
		}
	}

	[XmlRoot("ImageInfo")]
	public class ImageInfo
	{
		private DWBaseCollection m_children = new DWBaseCollection();

		/// <summary>
		/// Only BaseItems children named FileInfo become items, and the serializer ignores other
		/// elements inside the wrapper, so every item in Children is a FileInfo.
		/// </summary>
		[XmlArray("BaseItems")]
		[XmlArrayItem("FileInfo", Type = typeof(FileInfo))]
		public DWBaseCollection Children
		{
			get { return m_children; }
			set { m_children = value; }
		}

		private string m_id = string.Empty;

		[XmlAttribute("id")]
		public string Id
		{
			get { return m_id; }
			set { m_id = value; }
		}

		private int m_pageCount;

		[XmlAttribute("nPages")]
		public int PageCount
		{
			get { return m_pageCount; }
			set { m_pageCount = value; }
		}
	}

	public class ImageInfoCollection : List<ImageInfo> { }

	/// <summary>
	/// DWBaseItem has no members; it only gives DWBaseCollection a common item type for the
	/// FileInfo entries.
	/// </summary>
	public class DWBaseItem { }

	public class DWBaseCollection: List<DWBaseItem> { }
	
	[XmlRoot("Section")]
	public class Section
	{
		private Guid m_guid = Guid.Empty;

		/// <summary>
		/// The attribute text is parsed as a Guid, so a malformed value makes deserialization fail.
		/// When the attribute is absent, the value stays Guid.Empty.
		/// </summary>
		[XmlAttribute("dwguid")]
		public Guid Guid
		{
			get { return m_guid; }
			set { m_guid = value; }
		}

		private Metadata m_metadata = new Metadata();

		[XmlElement("Metadata")]
		public Metadata Metadata
		{
			get { return m_metadata; }
			set { m_metadata = value; }
		}

		private int m_number;

		[XmlAttribute("number")]
		public int Number
		{
			get { return m_number; }
			set { m_number = value; }
		}

		private int m_startPage;

		[XmlAttribute("startPage")]
		public int StartPage
		{
			get { return m_startPage; }
			set { m_startPage = value; }
		}

	}

	public class SectionCollection : List<Section> { }

	/// <summary>
	/// No serialization attributes are declared here, so each property is read from a child element
	/// with the property's own name, such as &lt;DocID&gt;. Missing elements leave the defaults: 0,
	/// an empty string, or DateTime.MinValue.
	/// </summary>
	public class SystemProperties
	{
		private int m_docId;

		public int DocID
		{
			get { return m_docId; }
			set { m_docId = value; }
		}

		private int m_diskNo;

		public int DiskNo
		{
			get { return m_diskNo; }
			set { m_diskNo = value; }
		}

		private int m_pageCount;

		public int PageCount
		{
			get { return m_pageCount; }
			set { m_pageCount = value; }
		}

		private int m_flags;

		public int Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		private string m_storeUser = string.Empty;

		public string StoreUser
		{
			get { return m_storeUser; }
			set { m_storeUser = value; }
		}

		private int m_offset;

		public int Offset
		{
			get { return m_offset; }
			set { m_offset = value; }
		}

		private string m_modificationUser = string.Empty;

		public string ModificationUser
		{
			get { return m_modificationUser; }
			set { m_modificationUser = value; }
		}

		private DateTime m_storeDateTime = DateTime.MinValue;

		public DateTime StoreDateTime
		{
			get { return m_storeDateTime; }
			set { m_storeDateTime = value; }
		}

		private DateTime m_modificationDateTime = DateTime.MinValue;
	
		public DateTime ModificationDateTime
		{
			get { return m_modificationDateTime; }
			set { m_modificationDateTime = value; }
		}
	}

	[XmlRoot("Metadata")]
	public class Metadata
	{
		private SystemProperties m_systemProperties = new SystemProperties();

		public SystemProperties SystemProperties
		{
			get { return m_systemProperties; }
			set { m_systemProperties = value; }
		}

		private int m_version;

		[XmlAttribute("version")]
		public int Version
		{
			get { return m_version; }
			set { m_version = value; }
		}

        /// <summary>
        /// Unlike the other members, this property has no initializer, so it is null when the
        /// StoreProperties element is absent.
        /// </summary>
        [XmlElement("StoreProperties")]
        public StoreProperties StoreProperties { get; set; }

		private FieldProperties m_fieldProperties = new FieldProperties();

		/// <summary>
		/// Only TextVar elements are mapped, and each becomes a TextField; Field itself is abstract
		/// and cannot be created from XML.
		/// </summary>
		[XmlArray("FieldProperties")]
		[XmlArrayItem("TextVar", Type = typeof(TextField))]
		public FieldProperties FieldProperties 
		{
			get { return m_fieldProperties; }
			set { m_fieldProperties = value; }
		}
	}

	[XmlRoot("Field")]
	public abstract class Field
	{
		private string m_name = string.Empty;

		[XmlAttribute("field")]
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
	
		private string m_id = string.Empty;

		[XmlAttribute("id")]
		public string Id
		{
			get { return m_id; }
			set { m_id = value; }
		}
	}

	[XmlRoot("TextVar")]
	public class TextField: Field
	{
		private string m_text = string.Empty;

		/// <summary>
		/// The element's text content becomes Text, while field, id and length come from
		/// attributes, so &lt;TextVar field="A" length="10"&gt;x&lt;/TextVar&gt; gives Name A,
		/// Length 10 and Text x.
		/// </summary>
		[XmlText]
		public string Text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		private int m_length;

		[XmlAttribute("length")]
		public int Length
		{
			get { return m_length; }
			set { m_length = value; }
		}
	}

	/// <summary>
	/// The typed Add and indexer let XmlSerializer fill and read this collection as Field items,
	/// although InnerList itself accepts any object.
	/// </summary>
	public class FieldProperties : System.Collections.CollectionBase
	{
		public void Add(Field field)
		{
			this.InnerList.Add(field);
		}

		public Field this[int index]
		{
			get { return (Field)this.InnerList[index]; }
			set { this.InnerList[index] = value; }
		}

		public void Remove(Field field)
		{
			this.InnerList.Remove(field);
		}
	}

    public class StoreProperties
    {
        [XmlAttribute("DocumentName")]
        public string DocumentName { get; set; }
    }
}

/*
 * Declares the types an archive field can have and a field record with its name, display name,
 * position, definition flags and a slot for one document's value. Clone copies the record as its
 * runtime type, so each document can set its own values while the archive's definition record
 * stays unchanged.
 */
using System;

namespace Belveza.ECM.Migration.Common
{
    /// <summary>
    /// Unknown is what a field has until a loader sets a type. The tests expect tDecimal for
    /// integer and decimal columns, tString for text columns and tDateTimeStraight for datetime
    /// columns.
    /// </summary>
    public enum ArchiveFieldType
    {
        Unknown,
        tString,
        tDecimal,
        tDateTimeStraight
    }

    /// <summary>
    /// One index field of an archive, with its definition flags and, on a document, its value.
    /// </summary>
    [Serializable]
    public class ArchiveFieldBase
    {
        private String m_name;
        private String m_displayName;
        private Int32 m_index;
        private String m_resultPosition;
        private bool m_isDocumentName = false;
        /// <summary>
        /// A new field starts out nullable, while every other flag starts out false.
        /// </summary>
        private bool m_isNullable = true;
        private bool m_isLimitedToList = false;
        private bool m_isUnique = false;
        private bool m_isInternal = false;
        private ArchiveFieldType m_fieldType = ArchiveFieldType.Unknown;
        /// <summary>
        /// This holds a document's value. The tests expect it to stay null on the archive's own
        /// definition after a document has been read.
        /// </summary>
        private object m_value;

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
        public Int32 Index
        {
            get { return m_index; }
            set { m_index = value; }
        }
        public String ResultPosition
        {
            get { return m_resultPosition; }
            set { m_resultPosition = value; }
        }
        public bool IsDocumentName
        {
            get { return m_isDocumentName; }
            set { m_isDocumentName = value; }
        }
        public bool IsNullable
        {
            get { return m_isNullable; }
            set { m_isNullable = value; }
        }
        public bool IsLimitedToList
        {
            get { return m_isLimitedToList; }
            set { m_isLimitedToList = value; }
        }
        public bool IsUnique
        {
            get { return m_isUnique; }
            set { m_isUnique = value; }
        }
        public bool IsInternal
        {
            get { return m_isInternal; }
            set { m_isInternal = value; }
        }
        public ArchiveFieldType FieldType
        {
            get { return m_fieldType; }
            set { m_fieldType = value; }
        }
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Memberwise copy, of the derived type, so a document can set its own values.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies the Value reference. Assigning Value on the clone replaces
            // only the clone's reference, but a mutable object in Value would be shared by both
            // copies.
            return this.MemberwiseClone();
        }
    }
}

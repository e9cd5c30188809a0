/*
 * Holds a list of DocuwareField on top of CollectionBase, with typed access by position and by
 * case-insensitive name. The same lookups are exposed through IArchiveFieldCollection. Clone gives
 * a new list over the same field objects, and GetDateFields lists the date fields plus a synthetic
 * DWSTOREDATE entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belveza.ECM.Migration.Common;

namespace Belveza.ECM.Migration.DocuwareLibrary
{
    [Serializable]
    public class DocuwareFieldCollection : System.Collections.CollectionBase, IArchiveFieldCollection
    {
        public DocuwareField Add(DocuwareField field)
        {
            this.InnerList.Add(field);
            return field;
        }

        /// <summary>
        /// The new collection holds the same field instances, so a change made to a field through
        /// one collection shows in the other. Only the membership of the two lists is independent.
        /// </summary>
        public IArchiveFieldCollection Clone()
        {
            DocuwareFieldCollection col = new DocuwareFieldCollection();
            foreach(DocuwareField fld in this)
            {
                col.Add(fld);
            }
            return col;
        }

        public ArchiveFieldBase[] GetDateFields()
        {
            List<ArchiveFieldBase> fields = new List<ArchiveFieldBase>();
            foreach (ArchiveFieldBase field in InnerList)
            {
                if (field.FieldType == ArchiveFieldType.tDateTimeStraight)
                {
                    fields.Add(field);
                }
            }

            // A new internal DWSTOREDATE field is appended on every call, even when the collection
            // already has a field of that name, so the result always ends with it.
            fields.Add(new DocuwareField() { IsInternal = true, Name = "DWSTOREDATE" });
            return fields.ToArray();
        }
        public void Remove(DocuwareField field)
        {
            this.InnerList.Remove(field);
        }
        /// <summary>
        /// An index outside the list throws, as the inner ArrayList does.
        /// </summary>
        public DocuwareField this[Int32 index]
        {
            get
            {
                return (DocuwareField)this.InnerList[index];
            }
            set
            {
                this.InnerList[index] = value;
            }
        }
        /// <summary>
        /// Matches Name case-insensitively and returns the first match, or null when no field has
        /// that name. DisplayName is not searched.
        /// </summary>
        public DocuwareField this[String name]
        {
            get
            {
                DocuwareField fld = null;
                foreach (DocuwareField field in this.InnerList)
                {
                    if (String.Compare(field.Name, name, true) == 0)
                    {
                        fld = field;
                        break;
                    }
                }
                return fld;
            }
        }

          #region IArchiveFieldCollection Member

        ArchiveFieldBase IArchiveFieldCollection.this[string name]
        {
            get { return this[name]; }
        }

        ArchiveFieldBase IArchiveFieldCollection.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }
}

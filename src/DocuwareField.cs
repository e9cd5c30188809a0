/*
 * A serializable field type that adds nothing to ArchiveFieldBase.
 */
using System;
using Belveza.ECM.Migration.Common;

namespace Belveza.ECM.Migration.DocuwareLibrary
{
    [Serializable]
    public class DocuwareField : ArchiveFieldBase
    {
        public DocuwareField() : base()
        {
        }
    }
}

/*
 * Lists archives and adds a name lookup that ignores case and returns the first match, or null
 * when no archive matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.ECM.Migration.DocuwareLibrary
{
    public class DocuwareArchiveCollection : List<DocuwareArchive>
    {
        public DocuwareArchive this[String name]
        {
            get { return this.FirstOrDefault(arc => String.Compare(arc.Name, name, true) == 0); }
        }
    }
}

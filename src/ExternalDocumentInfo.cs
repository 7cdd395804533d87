/*
 * A document type entry for the settings grid; it is always created as saved, so when it is
 * checked its id is stored and its name shown.
 */
using System;

namespace Brarovo.Integration.CSV
{
    [Serializable]
    public class ExternalDocumentInfo : ICheckedInfo<Int32>
    {
        public ExternalDocumentInfo(Int32 id, String name)
        {
            Id = id;
            Name = name;
            IsSaved = true;
        }

        public Int32 Id { get; set; }
        public Boolean Checked { get; set; }
        public String Name { get; set; }
        public Boolean IsSaved { get; set; }

        public override String ToString()
        {
            return this.Name;
        }
    }
}

/*
 * A store or department entry for the settings grid; only nodes created with isSaved true, which
 * are the stores, have their checked state stored and shown.
 */
using System;

namespace Brarovo.Integration.CSV
{
    [Serializable]
    public sealed class StoreInfoNode : ICheckedInfo<Guid>
    {
        public StoreInfoNode(String name, Guid id, Guid parentId, Boolean isSaved)
        {
            ParentId = parentId;
            Id = id;
            Name = name;
            IsSaved = isSaved;
        }

        public Boolean Checked { get; set; }
        public String Name { get; set; }

        public Boolean IsSaved { get; set; }

        public Guid Id { get; set; }

        public Guid ParentId { get; private set; }
    }
}

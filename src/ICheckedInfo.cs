/*
 * An item with an id, a name, and checked and saved flags.
 */
using System;

namespace Brarovo.Integration.CSV
{
    public interface ICheckedInfo<out T>
    {
        Boolean Checked { get; set; }

        T Id { get; }

        String Name { get; set; }

        Boolean IsSaved { get; set; }
    }
}

/*
 * Shows a list of checked items as the comma-separated names of those that are both checked and
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Integration.CSV
{
    public class CheckedInfoTypeConverter<T> : CsvBaseTypeConverter
    {
        protected override String ConvertValue(Object value)
        {
            var result = String.Empty;

            var enumerable = value as IEnumerable<ICheckedInfo<T>>;

            // Other values, or no matching items, yield an empty string, which the base class
            // shows as (none).
            if (enumerable == null) return result;

            var collection =
                enumerable.Where(i => i.Checked && i.IsSaved).ToList();

            if (collection.Any())
            {
                result = String.Join(", ", collection.Select(i => i.Name));
            }

            return result;
        }
    }
}

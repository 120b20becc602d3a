// Stand-in for the host maker's CI base library: the entries to run among a list's items.
using System.Collections.Generic;
using System.Linq;
using Tricentis.TCAPIObjects.Objects;

namespace Tricentis.CI.CIBase
{
    public static class ExecutionEntryGetter
    {
        /// <summary>The entries among the items, those in an entry folder in its place, depth first.</summary>
        public static IEnumerable<ExecutionEntry> GetEntriesForExecution(IEnumerable<ExecutionListItem> items)
        {
            return items.SelectMany(item => item is ExecutionEntryFolder folder
                ? GetEntriesForExecution(folder.Items)
                : item is ExecutionEntry entry ? new[] { entry } : Enumerable.Empty<ExecutionEntry>());
        }
    }
}

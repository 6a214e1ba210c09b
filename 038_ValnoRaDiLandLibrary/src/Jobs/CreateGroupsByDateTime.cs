using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Splits items taken at different times into groups of neighbouring times: the items are sorted by
    /// time and cut at the widest time gaps, up to maxNoOfGroups groups of at least minNoOfItemsPerGroup
    /// items each; a group still above maxNoOfItemsPerGroup is then cut into runs of that size.
    /// </summary>
    public static class CreateGroupsByDateTime
    {
        public class GroupableByDateTime<T>
        {
            public GroupableByDateTime(T item, DateTime dateTime)
            {
                Item = item;
                DateTime = dateTime;
            }

            public T Item { get; private set; }

            public DateTime DateTime { get; private set; }
        }

        public static List<List<GroupableByDateTime<T>>> Execute<T>(List<GroupableByDateTime<T>> items, int maxNoOfGroups, int minNoOfItemsPerGroup, int maxNoOfItemsPerGroup)
        {
            var groups = new List<List<GroupableByDateTime<T>>> { items.OrderBy(x => x.DateTime).ToList() };
            int minItems = Math.Max(1, minNoOfItemsPerGroup);
            while (groups.Count < maxNoOfGroups)
            {
                // The widest gap that leaves at least minItems on both sides, over all groups.
                int bestGroup = -1, bestIndex = -1;
                var bestGap = TimeSpan.MinValue;
                for (int g = 0; g < groups.Count; g++)
                {
                    for (int i = minItems; i <= groups[g].Count - minItems; i++)
                    {
                        var gap = groups[g][i].DateTime - groups[g][i - 1].DateTime;
                        if (gap > bestGap)
                        {
                            bestGap = gap;
                            bestGroup = g;
                            bestIndex = i;
                        }
                    }
                }
                if (bestGroup < 0)
                {
                    break;
                }
                var group = groups[bestGroup];
                groups[bestGroup] = group.Take(bestIndex).ToList();
                groups.Insert(bestGroup + 1, group.Skip(bestIndex).ToList());
            }

            if (maxNoOfItemsPerGroup <= 0)
            {
                return groups;
            }
            var result = new List<List<GroupableByDateTime<T>>>();
            foreach (var group in groups)
            {
                for (int i = 0; i < group.Count; i += maxNoOfItemsPerGroup)
                {
                    result.Add(group.Skip(i).Take(maxNoOfItemsPerGroup).ToList());
                }
            }
            return result;
        }
    }
}

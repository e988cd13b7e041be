/*
 * Generic page wrapper that pairs a list of items with a total count.
 */
using System.Collections.Generic;

namespace TORDALIN.Local.DTO
{
    public class PagerDTO<T>
    {
        public int Total { get; set; }
        public List<T> List { get; set; }
    }
}

/*
 * Describes one department, including its parent ID, ordering, level and its child departments.
 */
using System.Collections.Generic;

namespace JalreTro.Application.Common.Helpers
{
    public class DepartmentInfo
    {
        public string DepartmentId { get; set; }
        public string Description { get; set; }
        public string DepartmentParentId { get; set; }
        /// <summary>
        /// Null until a caller assigns a list, because this class creates none.
        /// </summary>
        public List<DepartmentInfo> ChildDepartments { get; set; }
        public decimal Ordering { get; set; }
        public int NodeLevel { get; set; }
    }
}

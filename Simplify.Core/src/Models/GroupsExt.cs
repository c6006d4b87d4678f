using System.Linq;

namespace Simplify.Core.Models
{
    /// <summary>
    /// A group as the group pages edit and list it, with the names of its parent and its type.
    /// </summary>
    public class GroupsExt : Groups
    {
        /// <summary>
        /// The parent group's name, read from the database on each call; empty for a top-level
        /// group.
        /// </summary>
        public string ParentName
        {
            get { return ParentId == 0 ? "" : GetList().Where(a => a.Id == ParentId).Select(a => a.Name).FirstOrDefault(); }
        }

        /// <summary>
        /// The GroupType name with underscores shown as spaces, e.g. "Direct Expenses".
        /// </summary>
        public string TypeName
        {
            get { return ((GroupType)Type).ToString().Replace("_", " "); }
        }
    }
}

using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace ABLEWeb.Extensions
{
    public static class ReflectionExtension
    {
        /// <summary>
        /// Gets the name given by the member's [Display(Name)], or the member's own name when it has
        /// none.
        /// </summary>
        public static string GetDisplayName(this MemberInfo member)
        {
            return member.GetCustomAttribute<DisplayAttribute>()?.Name ?? member.Name;
        }
    }
}

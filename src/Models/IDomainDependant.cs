/*
 * Implemented by a type that carries its parent organisation's code.
 */
namespace ABLEWeb.Models
{
    public interface IDomainDependant
    {
        string ParentOrganisationCode { get; set; }
    }
}

/*
 * An interface with no members; implementing it adds no behavior.
 */
namespace Identity.Application.IServices
{
    public interface IPermissionPropertyService
    {
    }
}

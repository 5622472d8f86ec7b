/*
 * Holds a single member, SingleTenant, whose value is 1.
 */
namespace Identity.Common.Enum;

public enum SingleTenantCount
{
    SingleTenant = 1
}

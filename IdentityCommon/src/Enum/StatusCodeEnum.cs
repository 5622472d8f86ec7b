/*
 * Success is 1 and Failed is 2, so the default value 0 is neither.
 */
namespace Identity.Common.Enum;


public enum StatusCodeEnum
{
    Success = 1,
    Failed = 2
}

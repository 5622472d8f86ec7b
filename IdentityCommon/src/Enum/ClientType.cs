/*
 * User is 0, so it is the default value and also TokenHandler's fallback.
 */
namespace Identity.Common.Enum;

public enum ClientType
{
    User = 0,
    Server = 1,
}

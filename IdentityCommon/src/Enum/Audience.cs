/*
 * Two audiences, Web and Mobile, numbered from 1, so 0 names no member.
 */
namespace Identity.Common.Enum;

public enum Audience
{
    Web = 1,
    Mobile = 2
}

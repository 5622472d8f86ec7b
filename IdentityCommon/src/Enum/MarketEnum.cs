/*
 * Two markets, Egypt and UAE, numbered from 1, so 0 names no member.
 */
namespace Identity.Common.Enum;

public enum MarketEnum
{
    Egypt = 1,
    UAE = 2
}

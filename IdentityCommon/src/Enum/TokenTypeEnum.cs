/*
 * Names two token kinds, numbered from 1 so default 0 matches neither.
 */
namespace Identity.Common.Enum
{
    public enum TokenTypeEnum
    {
        AccessToken = 1,
        RefreshToken = 2
    }
}

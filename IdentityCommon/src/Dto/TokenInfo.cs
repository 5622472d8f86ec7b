/*
 * Declares no members at all, so an instance holds no information.
 */
namespace Identity.Common.Dto;

public class TokenInfo
{
}

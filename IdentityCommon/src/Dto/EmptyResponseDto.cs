/*
 * A class with no members, so its instances carry no data.
 */
namespace Identity.Common.Dto;

public class EmptyResponseDto
{
}

/*
 * A generic id and name pair, both optional.
 */
namespace Identity.Application.Dto.GenericDto
{
    public class LookupDto
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
    }
}

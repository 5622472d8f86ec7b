/*
 * Pairs a string identifier with a name, both plain settable strings.
 */
namespace Identity.Common.Dto
{
    public class TextValueDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

}

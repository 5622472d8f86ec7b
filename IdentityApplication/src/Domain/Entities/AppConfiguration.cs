/*
 * A setting stored as a text Value with a DataType tag. AppDbContext makes Key the primary key, so
 * each key exists once.
 */
namespace Identity.Domain.Entities
{
    public class AppConfiguration
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string DataType { get; set; }
        public string? Category { get; set; }
        public string? Description { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string? ModifiedBy { get; set; }
    }
}

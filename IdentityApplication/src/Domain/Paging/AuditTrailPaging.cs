/*
 * A date range and page settings for listing audit events. GetAudits treats both dates as
 * inclusive bounds.
 */
namespace Identity.Domain.Paging.AuditTrailPaging
{
    public class AuditTrailparameter
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}

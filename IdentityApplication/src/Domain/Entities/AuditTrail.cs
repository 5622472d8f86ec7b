/*
 * One audit event: who it concerns, who acted, when, which AuditEventType, and optional JSON
 * metadata that AuditTrailResponseDto rewrites for display.
 */
using Identity.Domain.Enum;

namespace Identity.Domain.Entities
{
    public class AuditTrail
    {
        public long Id { get; set; }
        public string? TenantId { get; set; }
        public string? UserId { get; set; }
        public DateTime EventTime { get; set; }
        public AuditEventType TypeOfEvent { get; set; }
        public string? Actor { get; set; }
        public string? MetaDataJson { get; set; }
    }
}

using Identity.Domain.Enum;

namespace Identity.Application.HelperServices
{
    public static class ResourceFileHelper
    {
        /// <summary>
        /// The label of the event from Resources/AuditTrail/AuditEventType.resx, keyed by the
        /// member name.
        /// </summary>
        public static string? GetAuditTrailEventType(AuditEventType eventType) =>
            Resources.AuditTrail.AuditEventType.ResourceManager.GetString(eventType.ToString(), Resources.AuditTrail.AuditEventType.Culture);
    }
}

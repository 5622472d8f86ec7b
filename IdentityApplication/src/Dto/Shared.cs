namespace Identity.Application.Dto
{
    /// <summary>
    /// How many items were created and why the others failed.
    /// </summary>
    public class CreationReport<T>
    {
        public CreationReport(int createdQuantity, int failedQuantity, List<T> reasons)
        {
            CreatedQuantity = createdQuantity;
            FailedQuantity = failedQuantity;
            Reasons = reasons;
        }

        public int CreatedQuantity { get; set; }
        public int FailedQuantity { get; set; }
        public List<T> Reasons { get; set; }
    }

    public class FailureReasonOfRoleCreation
    {
        public FailureReasonOfRoleCreation(string tenantId, string reason)
        {
            TenantId = tenantId;
            Reason = reason;
        }

        public string TenantId { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// One named change in an audit event's metadata.
    /// </summary>
    public class AuditMetaData
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}

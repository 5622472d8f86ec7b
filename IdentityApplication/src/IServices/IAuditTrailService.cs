/*
 * Defines how audit events are recorded and queried. Events can be added singly with optional
 * tenant and metadata, or in bulk as entities. They can be read back as a paged list filtered by
 * parameters and a from–to range given as strings. The event types can also be listed as untyped
 * objects.
 */
using Application.Utilities;
using Identity.Application.Dto;
using Identity.Domain.Entities;
using Identity.Domain.Enum;
using Identity.Domain.Paging.AuditTrailPaging;
using Identity.Domain.Paging.Shared;

namespace Identity.Application.IServices
{
	public interface IAuditTrailService
	{
		void AddAuditTrail(AuditEventType eventType, string userId, string actor, string tenantId = "", string metaData = null);

		void AddBulkAuditTrail(List<AuditTrail> audits);

		Task<Result<PageList<AuditTrailResponseDto>>> GetAuditTrails(AuditTrailparameter auditParameter, string from, string to);

		List<object> GetAuditEventTypes();
	}
}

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
		/// <summary>
		/// When omitted, requestUrl defaults to an empty string and metaDataJson to null.
		/// </summary>
		void AddAuditTrail(AuditEventType action, string userId, string actor, string requestUrl = "", string metaDataJson = null);

		void AddBulkAuditTrail(List<AuditTrail> audits);

		/// <summary>
		/// The from and to bounds arrive as strings, not as DateTime values.
		/// </summary>
		Task<Result<PageList<AuditTrailResponseDto>>> GetAuditTrails(AuditTrailparameter auditParameter, string from, string to);

		List<object> GetAuditEventTypes();
	}
}

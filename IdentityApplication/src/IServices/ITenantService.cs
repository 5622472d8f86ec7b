/*
 * Defines tenant (facility) management. Tenants can be looked up by id, by a list of ids, by owner
 * or by the current user's management scope. Tenants can also be edited, created, checked for
 * existence, mapped to partners and bulk-imported from Excel. Results mostly come wrapped in
 * ResponseDto, while AddTenant and GetTenantsUnderCurrentUserManagement use Result instead.
 */
using System.Threading.Tasks;
using Identity.Common.Dto;
using Identity.Application.Dto;
using Identity.Application.IServices;
using Application.Utilities;
using Identity.Domain.Paging.UsersPaging;
using Identity.Domain.Paging.Shared;
using Identity.Application.Dto.UserDtos;
using Identity.Domain.Paging.Roles;
using Identity.Application.Dto.GenericDto;
using Microsoft.AspNetCore.Http;
using Identity.Application.Dto.AuthenticationDto;
using Identity.Application.Dto.TenantDto;
using Identity.Application.Dto.OwnerDto;

namespace Identity.Application.IServices
{
	public interface ITenantService
	{
		Task<ResponseDto<TenantDto>> GetById(string tenantId);

		Task<ResponseDto<EmptyResponseDto>> Edit(TenantEditDto request);

		Task<Result> AddTenant(TenantCreateRequestDto request);

		/// <summary>
		/// Takes the raw uploaded file and returns its validation findings as a list of untyped
		/// objects.
		/// </summary>
		Task<ResponseDto<List<object>>> ValidateTenantExcelFile(IFormFile file);

		Task<ResponseDto<List<TenantDto>>> GetTenants();

		Task<ResponseDto<OwnerInfoDto>> GetOwnerByTenantId(string tenantId);

		Task<ResponseDto<EmptyResponseDto>> MapTenantToPartners(PartnersToTenantMappingRequestDto request);

		Task<ResponseDto<EmptyResponseDto>> MapTenantToPartner(string partnerId);

		Task<ResponseDto<List<TenantDto>>> GetFacilitiesByIdList(TenatnsIdsListDto request);

		Task<Result<List<TenantDto>>> GetTenantsUnderCurrentUserManagement();
		Task<ResponseDto<bool>> DoesTenantExist(string tenantId);
		Task<ResponseDto<List<TenantDto>>> GetTenantsByOwner(string ownerId);

		/// <summary>
		/// Bulk creation takes an already built BulkUpload rather than the file. Like validation,
		/// it reports back as a list of untyped objects.
		/// </summary>
		Task<ResponseDto<List<object>>> AddTenantsFromExcelSheet(Identity.Application.Dto.TenantDto.BulkUpload bulkUploadList);
	}
}

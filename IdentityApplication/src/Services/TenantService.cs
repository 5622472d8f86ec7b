/*
 * Manages tenants: editing a tenant's name and logo, read-only lookups that turn Tenant entities
 * into TenantDto, creating one tenant with its admin role and user, linking partner tenants under
 * the same owner, and bulk-importing tenants from an Excel workbook. The bulk path runs
 * ValidateTenantExcelFile, which checks the file type and the header rows of the "Tenants" and
 * "TenantConfigurations" sheets, validates each row, and matches each tenant to one configuration
 * row. Only when no tenant is invalid does it hand the result to AddTenantsFromExcelSheet, which
 * creates owners, tenants, roles, users and settings, then posts the tenants to the WES service. A
 * generated admin password passes from user creation to login through _tenantAdminPasswords, so
 * those two steps must run in that order on the same instance. Most writes are staged on
 * UnitOfWork and take effect at Commit.
 */
using Application.Utilities;
using Identity.Application.Dto.AuthenticationDto;
using Identity.Application.Dto.GenericDto;
using Identity.Application.Dto.OwnerDto;
using Identity.Application.Dto.PartnerDto;
using Identity.Application.Dto.TenantDto;
using Identity.Application.Dto.UserDto;
using Identity.Application.Dto.UserDtos;
using Identity.Application.IServices;
using Identity.Application.Localization;
using Identity.Application.Services.Base;
using Identity.Common.Dto;
using Identity.Common.Enum;
using Identity.Common.IServices;
using Identity.Common.Settings;
using Identity.Domain.Entities;
using Identity.Domain.Enum;
using Identity.Infrastructure.UnitOfWork;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Identity.Application.Services
{
    /// <summary>
    /// The current tenant and user ids come from TokenHandler, and UnitOfWork and _userManager come
    /// from BaseService through the base constructor.
    /// </summary>
    internal class TenantService : BaseService, ITenantService
    {
        /// <summary>
        /// Supplies the folder for uploaded tenant logos (UploadTenantPhoto) and the default image
        /// name used when one tenant is created through AddTenant.
        /// </summary>
        protected readonly RootSettings _rootSettings;
        private readonly IConfiguration _configuration;
        private readonly IAuthService _authService;
        /// <summary>
        /// Base address of the WES service, read from the "WES:URL" configuration key.
        /// AddTenantsFromExcelSheet appends "api/..." to it directly, so the configured value must
        /// end with '/' for the combined address to be well formed.
        /// </summary>
        private readonly string WESURI;
        /// <summary>
        /// Holds each generated tenant admin password, keyed by tenant id, between
        /// AddUserWithRolesForTenantAdmin and GetTokenForUser. The entry is removed as soon as the
        /// login request is built. The dictionary belongs to this instance, so both calls must run
        /// on the same service object.
        /// </summary>
        private readonly Dictionary<string, string> _tenantAdminPasswords = new Dictionary<string, string>();
        public TenantService(UserManager<User> userManager, JWTSettings jWTSettings, IUnitOfWork unitOfWork,
            ITokenHandler tokenInfoReader, ICacheHandler cacheHandler, ILocalizationService localizationService,
            RootSettings rootSettings, IConfiguration configuration, IAuthService authService)
            : base(userManager, jWTSettings, unitOfWork, tokenInfoReader, localizationService)
        {
            this._rootSettings = rootSettings;
            this._configuration = configuration;
            this._authService = authService;
            // The WES address is read once here, so a later change to that setting is not seen by
            // an existing instance.
            this.WESURI = this._configuration["WES:URL"];
        }

        /// <summary>
        /// Checks run in order and the first failure returns Error with nothing written: name
        /// present, name not already used (the tenant id goes with the name to the uniqueness
        /// check), tenant found, photo extension allowed. The photo is optional; without one, only
        /// the name changes.
        /// </summary>
        public async Task<ResponseDto<EmptyResponseDto>> Edit(TenantEditDto request)
        {
            if (string.IsNullOrEmpty(request.Name))
            {
                return new ResponseDto<EmptyResponseDto>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Name is required"
                };
            }

            if (await UnitOfWork.TenantRepository.IsTenantNameExist(name: request.Name, tenantId: request.TenantId))
            {
                return new ResponseDto<EmptyResponseDto>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Name already exists"
                };
            }

            var result = await UnitOfWork.TenantRepository.GetByTenantId(tenantId: request.TenantId);
            if (result == null)
            {
                return new ResponseDto<EmptyResponseDto>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "No Data Found"
                };
            }

            if (request.Photo != null)
            {
                // The extension is compared in lower case, so "Logo.PNG" yields ".png" and passes.
                // A file name with no extension yields an empty string and is rejected.
                if (!new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" }.Contains(Path.GetExtension(request.Photo.FileName).ToLowerInvariant()))
                {
                    return new ResponseDto<EmptyResponseDto>()
                    {
                        Code = (int)ActionStatusEnum.Error,
                        Message = "Photo must be a png, jpg, jpeg, gif or bmp image"
                    };
                }

                // The stored name is a new GUID plus the extension as uploaded, so two uploads
                // never clash by name and the client's file name is not used on disk. For example,
                // "Logo.PNG" is saved as "<guid>.PNG".
                var fileName = Guid.NewGuid() + Path.GetExtension(request.Photo.FileName);
                var filePath = Path.Combine(this._rootSettings.UploadTenantPhoto, fileName);

                // FileMode.Create replaces any file already at this path. The file is written
                // before the database commit below, and only its name is recorded on the entity.
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    await request.Photo.CopyToAsync(fileStream);
                }

                // Only the bare file name is stored, not the folder path.
                result.Logo = fileName;
            }

            result.Name = request.Name;

            UnitOfWork.TenantRepository.Update(result);
            // A positive count from Commit means success. Zero is reported as Error with no
            // message.
            var response = await UnitOfWork.Commit();

            if (response > 0)
            {
                return new ResponseDto<EmptyResponseDto>()
                {
                    Code = (int)ActionStatusEnum.Success,
                };
            }

            return new ResponseDto<EmptyResponseDto>()
            {
                Code = (int)ActionStatusEnum.Error,
            };
        }

        /// <summary>
        /// Loads the tenant with its Owner navigation so the owner fields can be filled. OwnerGLN
        /// here comes from the loaded Owner's Id, not from OwnerId, and both owner fields are null
        /// when no owner is attached.
        /// </summary>
        public async Task<ResponseDto<TenantDto>> GetById(string tenantId)
        {
            Tenant tenant = await UnitOfWork.TenantRepository.GetByTenantId(tenantId, "Owner");
            if (tenant == null)
            {
                return new ResponseDto<TenantDto>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Tenant doesn't exist"
                };
            }
            return new ResponseDto<TenantDto>()
            {
                Code = (int)ActionStatusEnum.Success,
                Data = new TenantDto()
                {
                    Id = tenant.Id,
                    IsActive = tenant.IsActive,
                    IsVirtual = tenant.IsVirtual,
                    Logo = tenant.Logo,
                    OwnerGLN = tenant.Owner?.Id,
                    OwnerName = tenant.Owner?.Name,
                    Name = tenant.Name,
                    countryCode = tenant.CountryCode
                },
            };
        }

        /// <summary>
        /// Get Owner By Tenant Id
        /// </summary>
        public async Task<ResponseDto<OwnerInfoDto>> GetOwnerByTenantId(string tenantId)
        {
            // A missing owner is not an error: the response is Success with Data null, so callers
            // must check Data, not Code.
            var owner = await UnitOfWork.OwnerRepository.GetByTenantId(tenantId);
            if (owner == null)
            {
                return new ResponseDto<OwnerInfoDto>()
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = null
                };
            }


            return new ResponseDto<OwnerInfoDto>()
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = new OwnerInfoDto() { OwnerId = owner.Id, OwnerName = owner.Name }
            };
        }


        /// <summary>
        /// Creates one tenant. After validation, CreateNewTenant builds an unsaved graph of the
        /// tenant, one admin role and one user. That graph and the super admin's extra role are
        /// staged together and written by the single Commit below.
        /// </summary>
        public async Task<Result> AddTenant(TenantCreateRequestDto request)
        {
            var res = await this.ValidateTenantCreationRequest(request: request, isBulkInsert: false);
            if (!res.Success)
            {
                return res;
            }

            var newTenant = await CreateNewTenant(request: request, isBulkInsert: false);

            #region Assign newly created tenant roles to superdamin
            //1- get SuperAdmin user
            User superAdmin = await UnitOfWork.UserRepository.GetSuperAdmin("Roles");

            //2- add newly created tenant roles to SuperAdmin (should add only admin role)
            superAdmin.Roles.Add(newTenant.Roles.First());
            #endregion

            // The role given to the super admin above is the only entry CreateNewTenant puts in
            // newTenant.Roles, so First() picks the tenant's admin role. Both changes are only
            // staged until Commit.
            UnitOfWork.TenantRepository.CreateAsyn(entityT: newTenant);
            UnitOfWork.UserRepository.Update(superAdmin);

            var response = await UnitOfWork.Commit();
            // A positive commit count maps to Ok. Anything else returns UnprocessableEntity with a
            // generic message.
            return response > 0
                 ? Result.Ok()
                 : Result.UnprocessableEntity(errorMessage: "General failure");
        }

        /// <summary>
        /// Entry point for bulk upload, and the order matters: file type, Tenants headers,
        /// empty-row removal, tenant rows, configuration headers and rows, then
        /// tenant-to-configuration matching. Row mapping and configuration parsing throw for an
        /// empty sheet or a bad Tenants cell, or for more than one '*'. Those exceptions are not
        /// caught in this method.
        /// </summary>
        public async Task<ResponseDto<List<object>>> ValidateTenantExcelFile(IFormFile file)
        {
            ResponseDto<List<object>> response = ValidateExcelFileTypeAndLenght(file);
            if (response.Code == (int)ActionStatusEnum.Error)
            {
                return response;
            }
            // Later helpers find "Tenants" and "TenantConfigurations" by name through
            // sheet.Workbook. DeleteEmptyRows and the row-count check below, however, act on this
            // first worksheet itself.
            ExcelWorksheet sheet = GetSheet(file);

            response = TenantTemplateValidation(sheet);

            if (response.Code == (int)ActionStatusEnum.Error)
            {
                return response;
            }
            // Blank rows are removed before counting. A sheet with only a header, or a header
            // followed by blank rows, ends with fewer than 2 rows and is rejected.
            DeleteEmptyRows(sheet);
            if (sheet.Dimension.Rows < 2)
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "File Is Null"
                };

            }
            // Each tenant row is validated on its own by TenantValidation, including a database
            // existence check, before the configuration sheet's headers are examined.
            var TenantsResult = await MappingTenants(sheet);

            response = ConfigurationTemplateValidation(sheet);

            if (response.Code == (int)ActionStatusEnum.Error)
            {
                return response;
            }

            // A single invalid configuration row fails the whole upload. No per-row detail is
            // returned for it.
            var ConfigurationsResult = MappingConfigurations(sheet).Result;


        
            if (ConfigurationsResult.InvalidRows.Count > 0)
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Configurations sheet contain invalid configurations check it !"
                };
            }
            List<CreateTenantInfo> ValidTenants = TenantsResult.ValidRows;
            List<InvalidRow<CreateTenantInfo>> InValidTenants = TenantsResult.InvalidRows;
            // ValidTenants is passed as the list object itself, and ValidateTenantConfigurations
            // removes every tenant for which CheckTenantConfiguration returns null. Those tenants
            // come back as invalid rows with row number -1 and are appended to InValidTenants
            // here.
            List<InvalidRow<CreateTenantInfo>> InValidTenantConfigurations = ValidateTenantConfigurations(ValidTenants,MapRowsToTenantConfigurations(ConfigurationsResult.ValidRows));
            InValidTenants.AddRange(InValidTenantConfigurations);

        
            // Every tenant appears in the result list: valid ones with true and a fixed message,
            // invalid ones with false and their validation message.
            var tenantsResults = new List<UploadTenantsResults>();
            tenantsResults.AddRange(ValidTenants.Select(x => new UploadTenantsResults(true, "this tenant is correct", x.Id, x.Name, x.OwnerId, x.OwnerName, x.CountryCode, x.StakeholderType)));
            tenantsResults.AddRange(InValidTenants.Select(x => new UploadTenantsResults(false, x.Message, x.Obj.Id, x.Obj.Name, x.Obj.OwnerId, x.Obj.OwnerName, x.Obj.CountryCode, x.Obj.StakeholderType)));
            // InvalidRows of the configuration tuple is always empty here, because any invalid
            // configuration already returned above.
            var bulkUplad = new BulkUpload()
            {
                tenantsResults = tenantsResults,
                ConfigurationsResult = new()
                {
                    Item1 = ConfigurationsResult.ValidRows,
                    Item2 = ConfigurationsResult.InvalidRows
                }
            };
            // Creation runs only when no tenant failed. Otherwise nothing is written and the full
            // BulkUpload goes back in Data. AddTenantsFromExcelSheet is public and takes the same
            // BulkUpload, keeping only the entries whose Stored flag is true.
            if (InValidTenants.Count == 0)
                return await AddTenantsFromExcelSheet(bulkUplad);

            return new ResponseDto<List<object>>()
            {
                Code = (int)ActionStatusEnum.Error,
                Message = "There is invalid tenants ! ",
                Data = new List<object>() { bulkUplad }
            };
        }

        /// <summary>
        /// An empty tenant table is reported as Error rather than as an empty Success list.
        /// OwnerGLN here is the OwnerId foreign key, Label repeats Name, and the country code is
        /// not filled.
        /// </summary>
        public async Task<ResponseDto<List<TenantDto>>> GetTenants()
        {
            var response = new ResponseDto<List<TenantDto>>
            {
                Data = new List<TenantDto>()
            };
            List<Tenant> tenants = await UnitOfWork.TenantRepository.GetAllAsync(includeProperties: "Owner");

            if (tenants == null || tenants.Count == 0)
            {
                response.Code = (int)ActionStatusEnum.Error;
                response.Message = "Tenant don't exist";
                return response;
            }
            response.Code = (int)ActionStatusEnum.Success;

            foreach (Tenant tenant in tenants)
            {
                response.Data.Add(
                         new TenantDto()
                         {
                             Logo = tenant.Logo,
                             OwnerGLN = tenant.OwnerId,
                             OwnerName = tenant.Owner?.Name,
                             Id = tenant.Id,
                             Name = tenant.Name,
                             IsActive = tenant.IsActive,
                             IsVirtual = tenant.IsVirtual,
                             Label = tenant.Name
                         }
                    );
            }

            return response;
        }

        /// <summary>
        /// Links the tenants in request.PartnerIds as partners of the tenant in the current token.
        /// Every requested id must exist, and every partner must have the same OwnerId as the
        /// current tenant. Any failed check returns Error before anything is changed.
        /// </summary>
        public async Task<ResponseDto<EmptyResponseDto>> MapTenantToPartners(PartnersToTenantMappingRequestDto request)
        {

            #region Validations
            Tenant tenant = await UnitOfWork.TenantRepository.GetByTenantId(TokenHandler.TenantId, "Partners");

            if (tenant == null)
            {
                return new ResponseDto<EmptyResponseDto>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Tenant isn't found"
                };
            }

            List<Tenant> partners = await UnitOfWork.TenantRepository.GetByTenantIds(request.PartnerIds);
            // Requesting ids A, B and C but getting back only A and B gives 2 < 3 and fails, even
            // though some partners were found.
            if (partners == null || partners.Count == 0 || partners.Count < request.PartnerIds.Count)
            {
                return new ResponseDto<EmptyResponseDto>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Tenant isn't found"
                };
            }

            // Only OwnerId values are compared. If the current tenant's OwnerId is null, only
            // partners whose OwnerId is also null pass.
            if (partners.Any(p => p.OwnerId != tenant.OwnerId))
            {
                return new ResponseDto<EmptyResponseDto>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Tenants aren't under the same owner"
                };
            }

            #endregion

            // Except drops partners already in tenant.Partners, using Tenant equality, so only new
            // links are added.
            tenant.Partners.AddRange(partners.Except(tenant.Partners));
            UnitOfWork.TenantRepository.Update(tenant);

            // A zero count from Commit is reported as General failure.
            var response = await UnitOfWork.Commit();
            if (response > 0)
            {
                return new ResponseDto<EmptyResponseDto>()
                {
                    Code = (int)ActionStatusEnum.Success,
                };
            }
            return new ResponseDto<EmptyResponseDto>()
            {
                Code = (int)ActionStatusEnum.Error,
                Message = "General failure"
            };
        }

        /// <summary>
        /// Wraps one id in a list and applies the same checks as MapTenantToPartners, against the
        /// tenant in the current token.
        /// </summary>
        public async Task<ResponseDto<EmptyResponseDto>> MapTenantToPartner(string partnerId)
        {
            return await MapTenantToPartners(new PartnersToTenantMappingRequestDto { PartnerIds = new List<string> { partnerId } });
        }

        /// <summary>
        /// Returns one entry per requested id, in request order, with null where an id was not
        /// found. It is an Error only when none is found. For example, ids [A, X, B] with X unknown
        /// give [A, null, B].
        /// </summary>
        public async Task<ResponseDto<List<TenantDto>>> GetFacilitiesByIdList(TenatnsIdsListDto request)
        {
            var response = new ResponseDto<List<TenantDto>>
            {
                Data = new List<TenantDto>()
            };
            List<Tenant> tenants = await UnitOfWork.TenantRepository.GetByTenantIds(
                request.TenantIds, "Owner");

            if (tenants == null || tenants.Count == 0)
            {
                response.Code = (int)ActionStatusEnum.Error;
                response.Message = "Tenant don't exist";
                return response;
            }
            response.Code = (int)ActionStatusEnum.Success;

            foreach (string tenantId in request.TenantIds)
            {
                // The loop follows the request list, not the repository result, so a repeated id
                // in the request produces a repeated entry.
                var tenant = tenants.FirstOrDefault(f => f.Id == tenantId);
                if (tenant == null)
                {
                    response.Data.Add(null);
                    continue;
                }
                response.Data.Add(
                    new TenantDto()
                    {
                        Logo = tenant.Logo,
                        OwnerGLN = tenant.OwnerId,
                        OwnerName = tenant.Owner?.Name,
                        Id = tenant.Id,
                        Name = tenant.Name,
                        Label = tenant.Name,
                        IsActive = tenant.IsActive,
                        IsVirtual = tenant.IsVirtual
                    }
                );
            }

            return response;
        }

        /// <summary>
        /// Unlike the other lookups, this never reports Error. A null repository result gives Ok
        /// with null data, and an empty one gives an empty list. IsVirtual and OwnerGLN are left
        /// unset.
        /// </summary>
        public async Task<Result<List<TenantDto>>> GetTenantsUnderCurrentUserManagement()
        {
            var tenants = await this.UnitOfWork.TenantRepository.GetUnderUserManagement(userId: TokenHandler.UserId, includeProperties: "Owner");
            var tenantDTOs = tenants?.Select(t => new TenantDto()
            {
                Id = t.Id,
                Name = t.Name,
                Label = t.Name,
                Logo = t.Logo,
                IsActive = t.IsActive,
                OwnerName = t.Owner?.Name
            })
            .ToList();
            return Result.Ok(tenantDTOs);
        }
        /// <summary>
        /// Existence is carried in Data. Code is Success whether or not the tenant exists.
        /// </summary>
        public async Task<ResponseDto<bool>> DoesTenantExist(string tenantId)
        {

            var tenant = await UnitOfWork.TenantRepository.GetByTenantId(tenantId);
            if (tenant == null)
            {
                return new ResponseDto<bool>()
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = false
                };
            }
            return new ResponseDto<bool>()
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = true
            };
        }

        /// <summary>
        /// An owner with no tenants gives Success with an empty list. Logo, OwnerName and Label are
        /// not filled.
        /// </summary>
        public async Task<ResponseDto<List<TenantDto>>> GetTenantsByOwner(string ownerId)
        {
            var tenants = await UnitOfWork.TenantRepository.GetWhereAsync(t => t.OwnerId == ownerId);
            var tenantsDto =  tenants.Select(t => new TenantDto()
            {
                Id = t.Id,
                Name = t.Name,
                IsActive = t.IsActive,
                IsVirtual = t.IsVirtual,
                OwnerGLN = t.OwnerId
            }).ToList();
            return new ResponseDto<List<TenantDto>>()
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = tenantsDto
            };
        }

        /// <summary>
        /// Creates every entry whose Stored flag is true. Each tenant is fully processed, from
        /// owner, tenant, role, user and token through to configurations, before the next one
        /// starts. The owner, tenant, role and user steps each commit on their own, so a failure
        /// partway leaves earlier work in place. Any exception becomes an Error response that
        /// carries only its message.
        /// </summary>
        public async Task<ResponseDto<List<object>>> AddTenantsFromExcelSheet(BulkUpload bulkUploadList)
        {
            try
            {
                var TenantsResults = bulkUploadList.tenantsResults.Where(x => x.Stored);
                var configurationsResult = MapRowsToTenantConfigurations(bulkUploadList.ConfigurationsResult.Item1);
                var validTenants = GetValidTenants(TenantsResults);

                // When no entry is Stored, the literal code 500 and null data are returned before
                // anything is written.
                if (validTenants.Count == 0)
                {
                    return new ResponseDto<List<object>>()
                    {
                        Code = 500,
                        Message = "No Tenants Exist To Add",
                        Data = null
                    };

                }
                // Only the last tenant's token is kept; it authenticates the single WES call after
                // the loop. The list is non-empty and every failed step throws, so token is set
                // whenever that call is reached.
                string? token = null;
                foreach (var tenant in validTenants)
                {
                    var addedOwner = await GetOrCreateOwner(tenant.OwnerId, tenant.OwnerName);
                    var tenantExistAsPartner = await UnitOfWork.TenantRepository.GetByTenantId(tenant.Id);

                    // An existing tenant with no owner is given the owner and reactivated. Any
                    // other case inserts a new tenant with this id.
                    if (tenantExistAsPartner != null && tenantExistAsPartner.OwnerId == null)
                    {
                        await UpdateExistingTenantOwner(tenantExistAsPartner, addedOwner);
                    }
                    else
                    {
                        await CreateNewTenant(tenant, addedOwner);
                    }
                    // The role and user come after the tenant because AddRoleToDatabase loads the
                    // tenant by id and adds the role to its Roles collection.
                    var role = await AddRoleForTenantAdmin(tenant.Id);
                    var user = await AddUserWithRolesForTenantAdmin(tenant, addedOwner.Id, role.Id);
                    // Logs in as the admin just created, using the password
                    // AddUserWithRolesForTenantAdmin stored in _tenantAdminPasswords one line
                    // earlier.
                    token = await GetTokenForUser(user, tenant.Id);

                    // Picks this tenant's configuration dictionary from the full parsed list. Only
                    // keys with exactly two '-' characters become settings.
                    var tenantConfigs = GetTenantConfigurationsFromExcelSheet(tenant.Id, configurationsResult);

                    await UnitOfWork.ConfigrationProviderSettingRepository.AddRange(tenantConfigs, tenant.Id);

                }
                string URL = WESURI + "api/TenantSettings/AddTenantCreationDefaultValues";

                // All created tenants go in one JSON body under the property "tenants", serialized
                // by Newtonsoft.Json.
                var requestContent = new
                {
                    tenants = validTenants
                };
                // WESPostCall returns null for a non-success status and rethrows on errors.
                // Rethrown errors are caught below; a null response gives the error response here.
                // In both cases the tenants stay created.
                var wesResponse = WESPostCall(URL, token, requestContent);
                if (wesResponse == null)
                {
                    return new ResponseDto<List<object>>()
                    {
                        Code = (int)ActionStatusEnum.Error,
                        Message = "Tenants were created, but the WES service did not accept their default settings",
                        Data = validTenants.ToList<object>()
                    };
                }

                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Tenant Created Successfully",
                    Data = validTenants.ToList<object>()
                };
            }
            catch (Exception expection)
            {

                // Only the exception message reaches the caller, with null Data, so the response
                // does not say which tenants were already created.
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = expection.Message,
                    Data = null
                };
            }
        }
        /// <summary>
        /// Creates the role "&lt;tenantId&gt;_admin" with every permission in the database.
        /// AddRoleToDatabase reads the role back using that same name pattern, so the two must stay
        /// in step.
        /// </summary>
        private async Task<Role> AddRoleForTenantAdmin(string tenantId)
        {
            var roleName = tenantId + "_admin";
            return await AddRoleToDatabase(new RoleDto
            {
                RoleName = roleName,
                Description = "Default Tenant Role",
                TenantId = tenantId,
                Permissions = await GetPermissionIds()
            });
        }
        /// <summary>
        /// Creates the user "&lt;tenantId&gt;_admin" with a random password, derives the e-mail
        /// from the tenant id, and gives it only the role just created. The plain password is kept
        /// in _tenantAdminPasswords until GetTokenForUser reads it.
        /// </summary>
        private async Task<User> AddUserWithRolesForTenantAdmin(CreateTenantInfo tenant, string ownerId, string roleId)
        {
            string userName = tenant.Id + "_admin";
            string password = GenerateAdminPassword();
            _tenantAdminPasswords[tenant.Id] = password;
            return await AddUserWithRoles(
               new UserCreationDto
               {
                   FullName = tenant.Name,
                   Password = password,
                   Email = tenant.Id + "_serviceUser@service.example",
                   UserName = userName,
                   RolesIds = new List<string> { roleId }

               }, ownerId);
        }
        /// <summary>
        /// Reads and removes the stored password, then asks the auth service for a token. A missing
        /// entry throws KeyNotFoundException from the indexer. If the response has no Data or
        /// Token, the dereference on the return line throws; AddTenantsFromExcelSheet catches that.
        /// </summary>
        private async Task<string> GetTokenForUser(User user,string tenantId)
        {
            var loginRequest = new LoginRequestDto
            {
                UserName = user.UserName,
                Password = _tenantAdminPasswords[tenantId]
            };
            // The entry is removed before the login call, so the password is gone from the
            // dictionary even if the call throws.
            _tenantAdminPasswords.Remove(tenantId);
            var authServiceResponse = await _authService.GetToken(loginRequest);


            return authServiceResponse.Data.Token.ToString();
        }
        /// <summary>
        /// 24 random bytes encode to exactly 32 Base64 characters with no padding, because 24 is a
        /// multiple of 3. The fixed "Aa1!" suffix makes 36 characters and guarantees an upper-case
        /// letter, a lower-case letter, a digit and a symbol whatever the random part holds.
        /// </summary>
        private static string GenerateAdminPassword()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)) + "Aa1!";
        }
        /// <summary>
        /// Inserts an active, non-virtual tenant with a fixed default logo name and commits at
        /// once. StakeholderType is parsed ignoring case, and blank or unparsable text stores null
        /// rather than failing. Enum.TryParse would also accept a numeric string here, but the
        /// sheet path rejects those earlier in ValidateStakeholderType.
        /// </summary>
        private async Task CreateNewTenant(CreateTenantInfo tenant, Owner owner)
        {
            var addedTenant = new Tenant
            {
                CountryCode = tenant.CountryCode,
                Id = tenant.Id,
                IsActive = true,
                IsVirtual = false,
                Name = tenant.Name,
                Owner = owner,
                OwnerId = owner.Id,
                Logo = "199999999991.png",
                StakeholderType = string.IsNullOrWhiteSpace(tenant.StakeholderType) || !Enum.TryParse(tenant.StakeholderType, true, out StakeholderType parsedStakeholder)
                ? null
                : parsedStakeholder

            };

            UnitOfWork.TenantRepository.CreateAsyn(addedTenant);
            await UnitOfWork.Commit();


        }
        /// <summary>
        /// Attaches the owner to a tenant loaded earlier by GetByTenantId, reactivates it and
        /// commits. Unlike Edit, no repository Update call comes before Commit.
        /// </summary>
        private async Task UpdateExistingTenantOwner(Tenant tenant, Owner owner)
        {
            tenant.Owner = owner;
            tenant.OwnerId = owner.Id;
            tenant.IsActive = true;
            await UnitOfWork.Commit();
        }
        /// <summary>
        /// Reuses the owner when the id already exists, ignoring the sheet's owner name in that
        /// case. Otherwise it inserts a new active owner and commits at once, so later tenants in
        /// the same upload with that owner id find it.
        /// </summary>
        private async Task<Owner> GetOrCreateOwner(string ownerId, string ownerName)
        {
            var addedOwner = await UnitOfWork.OwnerRepository.GetById(ownerId);

            if (addedOwner == null)
            {
                addedOwner = new Owner
                {
                    Id = ownerId,
                    Name = ownerName,
                    IsActive = true,
                    IsVirtual = false
                };
                UnitOfWork.OwnerRepository.CreateAsyn(addedOwner);
                await UnitOfWork.Commit();
            }
            return addedOwner;
        }

        /// <summary>
        /// Sends a synchronous POST with a bearer token and a fixed User-Agent, blocking on
        /// PostAsync through Result. Returns the response only for a 2xx status. Otherwise it logs
        /// the status and returns null. It logs and rethrows any exception, including the one a
        /// null token raises at Trim.
        /// </summary>
        private HttpResponseMessage WESPostCall(string uri, string token, object requestData)
        {
            try
            {

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Trim());

                    var userAgent = "Identity-Management-Service";
                    httpClient.DefaultRequestHeaders.Add("User-Agent", userAgent);
                    var requestContent = JsonConvert.SerializeObject(requestData);
                    var content = new StringContent(requestContent, Encoding.UTF8, "application/json");
                    var responsec = httpClient.PostAsync(uri, content).Result;
                    if (responsec.IsSuccessStatusCode)
                        return responsec;
                    Console.WriteLine("Response status: " + responsec.StatusCode);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception occurred: " + ex.Message);
                throw;
            }

        }
        /// <summary>
        /// Turns the dictionary matched to this tenant into settings. Each key must contain exactly
        /// two '-' and is split into three parts, which the constructor receives in reverse order.
        /// For example, "Host-SFTP-SCM" gives ["Host","SFTP","SCM"], so the arguments are "SCM",
        /// "SFTP", "Host", the value and "user". A null or empty match yields an empty list.
        /// </summary>
        private List<ConfigrationProviderSetting> GetTenantConfigurationsFromExcelSheet(string tenantid, List<TenantConfigurations> tenantConfigurations)
        {
            var Result = new List<ConfigrationProviderSetting>();


            var tenantConfiguration = CheckTenantConfiguration(tenantid, tenantConfigurations);
            string[] keys;
            if (tenantConfiguration != null && tenantConfiguration.Count > 0)
            {
                foreach (var item in tenantConfiguration)
                {
                    if (item.Key.Count(x => x == '-') == 2)
                    {
                        keys = item.Key.Split('-');
                        Result.Add(new ConfigrationProviderSetting(keys[2], keys[1], keys[0], item.Value, "user"));

                    }
                }
            }
            return Result;
        }
        /// <summary>
        /// Builds the user directly instead of calling UserManager.CreateAsync. The normalized name
        /// and e-mail are set here with ToUpperInvariant, and the password is hashed with the
        /// manager's PasswordHasher, so the manager's user and password validators do not run on
        /// this path. Roles are loaded by id, and the user is saved with an immediate commit.
        /// </summary>
        private async Task<User> AddUserWithRoles(UserCreationDto userCreationDto, string ownerId)
        {

            List<Role> roles = await UnitOfWork.RoleRepository.GetRolesByIdList(
                userCreationDto
                    .RolesIds
                );

            var user = new User()
            {
                FullName = userCreationDto.FullName,
                Email = userCreationDto.Email,
                NormalizedEmail = userCreationDto.Email.ToUpperInvariant(),
                NormalizedUserName = userCreationDto.UserName.ToUpperInvariant(),
                UserName = userCreationDto.UserName,
                OwnerId = ownerId,
                RegistrationDate = DateTime.Now,
                IsActive = true,
                Roles = roles,
                PasswordState = PasswordState.Valid,
                LastPasswordChangedAt = DateTime.UtcNow,
            };
            user.PasswordHash = _userManager.PasswordHasher.HashPassword(user, userCreationDto.Password);

            UnitOfWork.UserRepository.CreateAsyn(user);
            await UnitOfWork.Commit();
            return user;
        }
        /// <summary>
        /// Loads every permission and turns its id into text. AddRoleToDatabase parses the text
        /// back to int, so the round trip only works while permission ids format as integers.
        /// </summary>
        private async Task<List<PermissionDto>>GetPermissionIds()
        {
            return (await UnitOfWork.PermissionRepository.GetAllAsync()).Select(p => new PermissionDto()
            {
                PermissionId= p.Id.ToString(),
                PermissionName = p.Name
            }).ToList();
        }
        /// <summary>
        /// Adds the role to the tenant's Roles and to each selected permission's Roles, updates
        /// both sides and commits. It then reads the role back by tenant id and the name
        /// "&lt;tenantId&gt;_admin", not by roleDto.RoleName, so callers must pass a role name of
        /// that form.
        /// </summary>
        private async Task<Role> AddRoleToDatabase(RoleDto roleDto)
        {
            Role role = new()
            {
                Description = roleDto.Description,
                Name = roleDto.RoleName,
                TenantId = roleDto.TenantId,
                Permissions = new List<Permission>()
            };
            var permissionIds = roleDto.Permissions.Select(p =>
            {
                // One non-numeric permission id aborts role creation before anything is staged or
                // saved.
                if (!int.TryParse(p.PermissionId, out var permissionId)) throw new Exception("Cannot parse permission id");
                return permissionId;
            }).ToList();

            // The tenant must already be saved under this id. If it is not found, the Roles access
            // below throws.
            var tenant = await UnitOfWork.TenantRepository.GetByTenantId(roleDto.TenantId, "Roles");
            var selectedPermissions = await UnitOfWork.PermissionRepository.GetByIdList(permissionIds);

            tenant.Roles.Add(role);
            selectedPermissions.ForEach(p => p.Roles.Add(role));
            UnitOfWork.PermissionRepository.UpdateList(selectedPermissions);
            UnitOfWork.TenantRepository.Update(tenant);

            await UnitOfWork.Commit();

            return (await this.UnitOfWork.RoleRepository.GetWhereAsync(r=>r.TenantId == tenant.Id && r.Name == $"{tenant.Id}_admin")).FirstOrDefault();
        }

        /// <summary>
        /// Copies the id, name, owner, country and type fields of each result into a
        /// CreateTenantInfo. The Stored filter is applied by the caller, so every entry passed in
        /// is kept.
        /// </summary>
        private List<CreateTenantInfo> GetValidTenants(IEnumerable<UploadTenantsResults> tenantsResults)
        {
            var tenants = new List<CreateTenantInfo>();
            tenants.AddRange(
                tenantsResults
                .Select(x =>
                    new CreateTenantInfo()
                    {
                        Id = x.Id,
                        Name = x.Name,
                        OwnerId = x.OwnerId,
                        OwnerName = x.OwnerName,
                        CountryCode = x.CountryCode,
                        StakeholderType = x.StakeholderType
                    })
                );
            return tenants;
        }
        /// <summary>
        /// Turns each configuration row into a key-to-value dictionary plus the tenant ids it
        /// applies to. The Tenants cell must be a comma-separated list, contain '*', or be one
        /// 13-character id; anything else throws. For example, "A , B" becomes ["A","B"] after
        /// trimming.
        /// </summary>
        private List<TenantConfigurations> MapRowsToTenantConfigurations(List<TenantConfiguration> validRows)
        {

            var TenantConfigurationss = new List<TenantConfigurations>();
            foreach (var row in validRows)
            {

                var mapConfigurations = new Dictionary<string, string>();
                List<string> tenantsForeachConfigurations = new List<string>();
                if (row.Tenants.Contains(","))
                {
                    tenantsForeachConfigurations = row?.Tenants.Split(',').ToList();
                }
                else if (row.Tenants.Contains("*") || row.Tenants.Trim().Length == 13)
                {
                    tenantsForeachConfigurations.Add(row.Tenants);
                }
                else
                {
                    throw new Exception("Tenants in configurations sheet contain character that not allowed ,allowed characters ',' to sperate between tenants and '*' to apply configurations to all tenants  ");
                }

                // Every key has the form "Part-Part-Part" with exactly two '-', which
                // GetTenantConfigurationsFromExcelSheet requires before turning a key into a
                // setting.
                mapConfigurations["Subscriptions-General-SC"] = row.Subscriptions_General_SC;
                mapConfigurations["Host-SFTP-SCM"] = row.Host_SFTP_SCM;
                mapConfigurations["UserName-SFTP-SCM"] = row.UserName_SFTP_SCM;
                mapConfigurations["Password-SFTP-SCM"] = row.Password_SFTP_SCM;
                mapConfigurations["Path-SFTP-SCM"] = row.Path_SFTP_SCM;
                mapConfigurations["Port-SFTP-SCM"] = row.Port_SFTP_SCM;

                tenantsForeachConfigurations = tenantsForeachConfigurations.Select(x => x.Trim()).ToList();

                TenantConfigurationss.Add(new TenantConfigurations { Configurations = mapConfigurations, Tenants = tenantsForeachConfigurations });
            }
            // '*' entries are counted across all rows, so only one wildcard is allowed in total.
            // Two wildcard rows, or a single cell such as "*,*", throw.
            var wildcardCount = TenantConfigurationss.Sum(x => x.Tenants.Count(c => c.Contains("*")));
            if (wildcardCount > 1)
            {
                throw new Exception("Configurations sheet must have one '*' ");
            }
            return TenantConfigurationss;
        }
        /// <summary>
        /// Loops over a copy made by ToList so it can remove failing tenants from the caller's list
        /// during the loop. Each removed tenant is returned as an invalid row with row number -1.
        /// </summary>
        private List<InvalidRow<CreateTenantInfo>> ValidateTenantConfigurations(List<CreateTenantInfo> tenants, List<TenantConfigurations> tenantConfigurations)
        {
            var Result = new List<InvalidRow<CreateTenantInfo>>();

            foreach (var tenant in tenants.ToList())
            {

                var resutl = CheckTenantConfiguration(tenant.Id, tenantConfigurations);
                if (resutl == null)
                {
                    Result.Add(new InvalidRow<CreateTenantInfo>(-1, tenant, "This tenant may have more than one configurations or don't have any configurations"));
                    tenants.Remove(tenant);
                }
            }
            return Result;
        }
        /// <summary>
        /// The matching is done by TenantIdConfigurationsCheck. Callers treat a null result as a
        /// tenant that failed to match.
        /// </summary>
        private Dictionary<string, string> CheckTenantConfiguration(string tenantId, List<TenantConfigurations> configurations)
        {
            var validator = new TenantIdConfigurationsCheck();
            return validator.CheckConfiguration(configurations, tenantId);
        }
        /// <summary>
        /// Reads all tenant rows and splits them by TenantValidation. Row numbers are i + 2 because
        /// data starts at sheet row 2, counted as the rows stand after DeleteEmptyRows. For
        /// example, the third tenant (i = 2) is reported as row 4.
        /// </summary>
        private async Task<(List<CreateTenantInfo> ValidRows, List<InvalidRow<CreateTenantInfo>> InvalidRows)> MappingTenants(ExcelWorksheet sheet)
        {
            var validRows = new List<CreateTenantInfo>();
            var invalidRows = new List<InvalidRow<CreateTenantInfo>>();
            var tenants = ImportTenantFromSheet(sheet);
            if (tenants.Count == 0)
            {
                throw new Exception("Tenants Sheet can't be empty ");
            }
            for (int i = 0; i < tenants.Count; ++i)
            {

                var tenantValidationResult = await TenantValidation(tenants[i], validRows);
                if (!tenantValidationResult.IsValid) invalidRows.Add(new InvalidRow<CreateTenantInfo>(rowNumber: i + 2, obj: tenants[i], message: tenantValidationResult.ErrorMessage));
                else validRows.Add(tenants[i]);
            }

            return (validRows, invalidRows);
        }
        /// <summary>
        /// Every invalid configuration is reported with row number 1 and the message "notvalid",
        /// and the specific reason is dropped. The validation can also change a row in place by
        /// adding '/' to its path, and that changed row is the one kept as valid.
        /// </summary>
        private async Task<(List<TenantConfiguration> ValidRows, List<InvalidRow<TenantConfiguration>> InvalidRows)> MappingConfigurations(ExcelWorksheet sheet)
        {
            sheet = sheet.Workbook.Worksheets["TenantConfigurations"];
            var validRows = new List<TenantConfiguration>();
            var invalidRows = new List<InvalidRow<TenantConfiguration>>();
            var configurations = ImportConfigurationFromSheet(sheet);
            for (var i = 0; i < configurations.Count; ++i)
            {
                var TenantConfigurationValidationResult = TenantConfigurationValidation(configurations[i]).IsValid;
                if (TenantConfigurationValidationResult) validRows.Add(configurations[i]); else invalidRows.Add(new InvalidRow<TenantConfiguration>(rowNumber: 1, obj: configurations[i], message: "notvalid"));
            }
            return (validRows, invalidRows);
        }
        /// <summary>
        /// Reads columns 1 to 7 from row 2 to the last used row. A row missing any of the first six
        /// values is skipped without being reported. Port, in column 7, may be blank here and is
        /// only checked later. If no row survives, an exception is thrown.
        /// </summary>
        private List<TenantConfiguration> ImportConfigurationFromSheet(ExcelWorksheet sheet)
        {
            sheet = sheet.Workbook.Worksheets["TenantConfigurations"];
            var tenantConfigurations = new List<TenantConfiguration>();

            var EndRows = sheet.Dimension.Rows;

            //Row=2: this row is after header row
            for (int i = 2; i <= EndRows; ++i)
            {
                TenantConfiguration tenantConfigurationrow = new TenantConfiguration
                {
                    Tenants = sheet?.Cells[i, 1].Value?.ToString()?.Trim(),
                    Subscriptions_General_SC = sheet?.Cells[i, 2].Value?.ToString()?.Trim(),
                    Host_SFTP_SCM = sheet?.Cells[i, 3].Value?.ToString()?.Trim(),
                    UserName_SFTP_SCM = sheet?.Cells[i, 4].Value?.ToString()?.Trim(),
                    Password_SFTP_SCM = sheet?.Cells[i, 5].Value?.ToString()?.Trim(),
                    Path_SFTP_SCM = sheet?.Cells[i, 6].Value?.ToString()?.Trim(),
                    Port_SFTP_SCM = sheet?.Cells[i, 7].Value?.ToString()?.Trim()
                };



                if (!string.IsNullOrEmpty(tenantConfigurationrow.Tenants) && !string.IsNullOrEmpty(tenantConfigurationrow.Subscriptions_General_SC) && !string.IsNullOrEmpty(tenantConfigurationrow.Host_SFTP_SCM) && !string.IsNullOrEmpty(tenantConfigurationrow.UserName_SFTP_SCM) && !string.IsNullOrEmpty(tenantConfigurationrow.Password_SFTP_SCM) && !string.IsNullOrEmpty(tenantConfigurationrow.Path_SFTP_SCM))
                {
                    tenantConfigurations.Add(tenantConfigurationrow);
                }
            }
            if (tenantConfigurations.Count == 0)
            {
                throw new Exception("Configurations Sheet can't be empty");
            }
            return tenantConfigurations;

        }
        /// <summary>
        /// Returns the first failing field in a fixed order. The first four checks use
        /// IsNullOrEmpty and the last three IsNullOrWhiteSpace. The method also changes its input:
        /// once Tenants, UserName, Subscriptions and Path have passed, a path without a trailing
        /// slash gains one, so "/data/in" becomes "/data/in/".
        /// </summary>
        private (bool IsValid, string ErrorMessage) TenantConfigurationValidation(TenantConfiguration configuration)
        {
            if (string.IsNullOrEmpty(configuration.Tenants))
            {
                return (false, $"Tenants Can't Be Empty");
            }
            else if (string.IsNullOrEmpty(configuration.UserName_SFTP_SCM))
            {
                return (false, $"UserName_SFTP_SCM Can't Be Empty");
            }
            else if (string.IsNullOrEmpty(configuration.Subscriptions_General_SC))
            {
                return (false, $"Subscriptions_General_SC Can't Be Empty");
            }
            else if (string.IsNullOrEmpty(configuration.Path_SFTP_SCM))
            {
                return (false, $"Path_SFTP_SCM Can't Be Empty");
            }
            else if (!configuration.Path_SFTP_SCM.EndsWith("/"))
            {
                configuration.Path_SFTP_SCM += "/";
            }

            if (string.IsNullOrWhiteSpace(configuration.Host_SFTP_SCM))
            {
                return (false, $"Host_SFTP_SCM Can't Be Empty");
            }
            else if (string.IsNullOrWhiteSpace(configuration.Password_SFTP_SCM))
            {
                return (false, $"Password_SFTP_SCM Can't Be Empty");
            }
            else if (string.IsNullOrWhiteSpace(configuration.Port_SFTP_SCM))
            {
                return (false, $"Port_SFTP_SCM Can't Be Empty");
            }
            return (true, null);
        }
        /// <summary>
        /// Checks in order: the id is not already in the database, required fields are present,
        /// country code and type name enum members, and the id is exactly 13 characters long. Only
        /// the length of the id is checked, so any 13 characters pass. The database check runs
        /// first, before the id is known to be non-empty.
        /// </summary>
        private async Task<(bool IsValid, string ErrorMessage)> TenantValidation(CreateTenantInfo tenant, List<CreateTenantInfo> validRows)
        {
            bool isExist = await UnitOfWork.TenantRepository.IsTenantExist(tenant.Id);

            if (isExist)
            {
                return (false, "This Tenant is already Exist");
            }
            if (string.IsNullOrEmpty(tenant.OwnerId))
            {
                return (false, $"Owner Id Can't Be Empty !");
            }
            if (string.IsNullOrEmpty(tenant.OwnerName))
            {
                return (false, $"Owner Name Can't Be Empty !");
            }
            if (string.IsNullOrEmpty(tenant.Id))
            {
                return (false, $"Tenant Id Can't Be Empty ! ");
            }
            if (string.IsNullOrEmpty(tenant.Name))
            {
                return (false, $"Tenant Name Can't Be Empty ! ");
            }
            if (string.IsNullOrWhiteSpace(tenant.CountryCode))
            {
                return (false, $"Country Code Can't Be Empty !");
            }
            if (string.IsNullOrWhiteSpace(tenant.StakeholderType))
            {
                return (false, $"Type Can't Be Empty!");
            }
            if (!ValidateCountryCode(tenant.CountryCode))
            {
                return (false, $"Invalid Country Code !");
            }
            if (!ValidateStakeholderType(tenant.StakeholderType))
            {
                return (false, $"Invalid Type!");
            }

            if (tenant.Id?.Length != 13)
            {
                return (false, "Tenant Id Length Must Be 13 digit");
            }

            return (true, null);
        }
        /// <summary>
        /// Upper-cases the code, rejects anything that parses as an integer, then requires a name
        /// defined in CountryCodeEnum. The integer guard is needed because Enum.TryParse accepts a
        /// numeric string such as "5" even when no member has that value.
        /// </summary>
        private bool ValidateCountryCode(string countyCode)
        {
            countyCode = countyCode.ToUpper();
            return !int.TryParse(countyCode, out _) && Enum.TryParse(typeof(CountryCodeEnum), countyCode, out _);
        }
        /// <summary>
        /// Uses the same integer guard as ValidateCountryCode. Parsing here is case-sensitive, so a
        /// row that passes always parses again in CreateNewTenant, which ignores case.
        /// </summary>
        private bool ValidateStakeholderType(string type)
        {
            return !int.TryParse(type, out _) && Enum.TryParse(typeof(StakeholderType), type, out _);
        }
        /// <summary>
        /// Reads columns 1 to 6 of "Tenants" from row 2 to the last used row without filtering, so
        /// a blank row becomes an entry full of nulls. All spaces are removed from the owner id and
        /// the tenant id, so "123 456" becomes "123456"; the other fields are only trimmed.
        /// </summary>
        private List<CreateTenantInfo> ImportTenantFromSheet(ExcelWorksheet sheet)
        {
            sheet = sheet.Workbook.Worksheets["Tenants"];

            var tenants = new List<CreateTenantInfo>();

            var EndRows = sheet.Dimension.Rows;

            //Row=2: this row is after header row
            for (int i = 2; i <= EndRows; ++i)
            {
                CreateTenantInfo tenant = new CreateTenantInfo
                {
                    OwnerId = sheet?.Cells[i, 1].Value?.ToString()?.Trim().Replace(" ", string.Empty),
                    OwnerName = sheet?.Cells[i, 2].Value?.ToString()?.Trim(),
                    Id = sheet?.Cells[i, 3].Value?.ToString().Trim().Replace(" ", string.Empty),
                    Name = sheet?.Cells[i, 4].Value?.ToString()?.Trim(),
                    CountryCode = sheet?.Cells[i, 5].Value?.ToString()?.Trim(),
                    StakeholderType = sheet?.Cells[i, 6].Value?.ToString()?.Trim()
                };
                tenants.Add(tenant);
            }
            return tenants;
        }

        /// <summary>
        /// Checks every setting but keeps only the last failure found. A missing value overwrites
        /// an earlier missing-key error, so at most one message is returned.
        /// </summary>
        private ResponseDto<EmptyResponseDto> ValidateSettingsListValues(List<TenantSettingDto> settingsDtos)
        {
            var response = new ResponseDto<EmptyResponseDto>() { Code = (int)ActionStatusEnum.Success };

            foreach (var setting in settingsDtos)
            {
                if (string.IsNullOrEmpty(setting.Key))
                {
                    response = new ResponseDto<EmptyResponseDto>()
                    {
                        Code = (int)ActionStatusEnum.Error,
                        Message = "Key is required"
                    };
                }

                if (string.IsNullOrEmpty(setting.Value))
                {
                    response = new ResponseDto<EmptyResponseDto>()
                    {
                        Code = (int)ActionStatusEnum.Error,
                        Message = "Value is required"
                    };
                }
            }

            return response;
        }

        /// <summary>
        /// The name is required and must be unused by any tenant; no tenant id goes to the check,
        /// unlike in Edit. The check that the owner exists and is active is skipped when
        /// isBulkInsert is true.
        /// </summary>
        private async Task<Result> ValidateTenantCreationRequest(TenantCreateRequestDto request, bool isBulkInsert)
        {
            #region Validations
            if (string.IsNullOrEmpty(request.Name))
            {
                return Result.UnprocessableEntity(errorMessage: "Tenant Name is required");
            }

            if (await this.UnitOfWork.TenantRepository.IsTenantNameExist(request.Name))
            {
                return Result.UnprocessableEntity(errorMessage: "Tenant Name already exists");
            }

            if (!isBulkInsert)
            {
                if (!await this.UnitOfWork.OwnerRepository.IsOwnerExistAndActive(request.OwnerId))
                {
                    return Result.UnprocessableEntity(errorMessage: "Owner isn't active or doesn't exist");
                }
            }
            #endregion

            return Result.Ok();
        }
        /// <summary>
        /// Only the name is inspected, not the content. The text after the first '.' of the
        /// extension, lower-cased, must name a FileExtensionsEnum member. For example,
        /// "Tenants.XLSX" gives ".XLSX" and then "xlsx". Enum.IsDefined with a string is
        /// case-sensitive, so the member name must match in lower case.
        /// </summary>
        private ResponseDto<List<object>> ValidateExcelFileTypeAndLenght(IFormFile file)
        {
            if (file == null || file.Length == 0)
            {
                return new ResponseDto<List<object>>()
                {

                    Code = (int)ActionStatusEnum.Error,
                    Message = "File is empty",
                    Data = null
                };
            }
            string extension = Path.GetExtension(file.FileName);

            if (string.IsNullOrEmpty(extension) || !Enum.IsDefined(typeof(FileExtensionsEnum), value: extension.ToLower().Split('.')[1]))
            {

                return new ResponseDto<List<object>>()
                {

                    Code = (int)ActionStatusEnum.Error,
                    Message = "Invalid file type",
                    Data = null
                };
            }


            return new ResponseDto<List<object>>()
            {
                Code = (int)ActionStatusEnum.Success,
            };
        }
        /// <summary>
        /// Returns the first worksheet of the uploaded workbook, or null when it has none. Later
        /// helpers reach the named sheets through this worksheet's Workbook.
        /// </summary>
        private ExcelWorksheet GetSheet(IFormFile file)
        {
            ExcelWorksheet sheet;
            using (var stream = file.OpenReadStream())
            {
                var package = new ExcelPackage(stream);

                sheet = package.Workbook.Worksheets.FirstOrDefault();
            }

            return sheet;
        }
        /// <summary>
        /// Compares the lower-cased display text of header cells A1 to F1 of "TenantConfigurations"
        /// with fixed names, so header case does not matter. Column 7, the port, is read later but
        /// its header is not checked here.
        /// </summary>
        private ResponseDto<List<object>> ConfigurationTemplateValidation(ExcelWorksheet sheet)
        {
            sheet = sheet.Workbook.Worksheets["TenantConfigurations"];
            if (sheet == null)
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Configurations Sheet CanNot Be Empty !"
                };
            }
            if (sheet.Cells[1, 1].Text.ToLower() != "tenants" || string.IsNullOrEmpty(sheet.Cells[1, 1].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Tenants Column Not Found !"
                };
            }
            if (sheet.Cells[1, 2].Text.ToLower() != "subscriptions-general-sc" || string.IsNullOrEmpty(sheet.Cells[1, 2].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "TheSubscriptions_general_SC_ColumnNotFound"
                };
            }
            if (sheet.Cells[1, 3].Text.ToLower() != "host-sftp-scm" || string.IsNullOrEmpty(sheet.Cells[1, 3].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Thehost_SFTP_SCM_ColumnNotFound"
                };
            }
            if (sheet.Cells[1, 4].Text.ToLower() != "username-sftp-scm" || string.IsNullOrEmpty(sheet.Cells[1, 4].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Theusername_SFTP_SCM_ColumnNotFound"
                };
            }
            if (sheet.Cells[1, 5].Text.ToLower() != "password-sftp-scm" || string.IsNullOrEmpty(sheet.Cells[1, 5].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Thepassword_SFFP_SCM_ColumnNotFound"
                };
            }
            if (sheet.Cells[1, 6].Text.ToLower() != "path-sftp-scm" || string.IsNullOrEmpty(sheet.Cells[1, 6].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "ThePath_sftp_scm_ColumnNotFound"
                };
            }
            return new ResponseDto<List<object>>()
            {
                Code = (int)ActionStatusEnum.Success,
            };
        }
        /// <summary>
        /// A1 to F1 of "Tenants" must read ownerid, ownername, id, name, countrycode and type, in
        /// that order and in any case. ImportTenantFromSheet reads the columns in that same order.
        /// </summary>
        private ResponseDto<List<object>> TenantTemplateValidation(ExcelWorksheet sheet)
        {
            sheet = sheet.Workbook.Worksheets["Tenants"];
            if (sheet == null)
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Sheet is empty"
                };
            }
            if (sheet.Cells[1, 1].Text.ToLower() != "ownerid" || string.IsNullOrEmpty(sheet.Cells[1, 1].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Owner Id Column is required"
                };
            }
            if (sheet.Cells[1, 2].Text.ToLower() != "ownername" || string.IsNullOrEmpty(sheet.Cells[1, 2].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Owner Name Column is required"
                };
            }
            if (sheet.Cells[1, 3].Text.ToLower() != "id" || string.IsNullOrEmpty(sheet.Cells[1, 3].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Tenant Id Column is required"
                };
            }
            if (sheet.Cells[1, 4].Text.ToLower() != "name" || string.IsNullOrEmpty(sheet.Cells[1, 4].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Tenant Name Column is required"
                };
            }
            if (sheet.Cells[1, 5].Text.ToLower() != "countrycode" || string.IsNullOrEmpty(sheet.Cells[1, 5].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Country Code is required"
                };
            }
            if (sheet.Cells[1, 6].Text.ToLower() != "type" || string.IsNullOrEmpty(sheet.Cells[1, 6].Text.ToLower()))
            {
                return new ResponseDto<List<object>>()
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Type is required"
                };
            }
            return new ResponseDto<List<object>>()
            {
                Code = (int)ActionStatusEnum.Success,
            };
        }
        /// <summary>
        /// A row is empty when the joined text of all its cells is empty. After a deletion, row
        /// steps back so the row that moved up into this position is checked next, and rowsCount
        /// shrinks to match. For example, deleting row 3 of 5 rechecks the new row 3 and stops
        /// after row 4.
        /// </summary>
        private void DeleteEmptyRows(ExcelWorksheet sheet)
        {
            var rowsCount = sheet.Dimension.Rows;
            var colsCount = sheet.Dimension.End.Column;

            for (int row = 2; row <= rowsCount; row++)
            {
                StringBuilder rowValues = new StringBuilder();

                for (int col = 1; col <= colsCount; col++)
                {
                    var cellValue = sheet?.Cells[row, col]?.Value?.ToString();
                    rowValues.Append(cellValue);
                }

                if (string.IsNullOrEmpty(rowValues.ToString()))
                {
                    sheet.DeleteRow(row);
                    row--;
                    rowsCount--;
                }
            }
        }
        /// <summary>
        /// Builds an unsaved role named "&lt;tenantName&gt;_admin" that holds every permission.
        /// CreateNewTenant(TenantCreateRequestDto, bool) attaches it to the tenant graph.
        /// </summary>
        private async Task<Role> CreateRoleObjectForTenant(string tenantName)
        {
            var permissions = await UnitOfWork.PermissionRepository.GetAllAsync();
            Role newRole = new()
            {
                Name = tenantName + "_admin",
                Description = "Default Role!",
                Permissions = permissions
            };

            return newRole;
        }
        /// <summary>
        /// Names here come from the tenant name, not a tenant id as in the bulk path. The generated
        /// password is hashed and then discarded, so no plain copy is kept.
        /// </summary>
        private async Task<User> CreateUserObjectForTenant(string tenantName, string ownerId)
        {
            User newUser = new()
            {
                UserName = tenantName + "_admin",
                NormalizedUserName = (tenantName + "_admin").ToUpperInvariant(),
                Email = tenantName + "_serviceUser@service.example",
                NormalizedEmail = (tenantName + "_serviceUser@service.example").ToUpperInvariant(),
                OwnerId = ownerId,
                RegistrationDate = DateTime.UtcNow,
            };

            newUser.PasswordHash = _userManager.PasswordHasher.HashPassword(newUser, GenerateAdminPassword());

            return newUser;
        }

        /// <summary>
        /// Builds an unsaved graph of a tenant, one admin role with every permission, and one user
        /// in that role; no tenant Id is set here. Logo stores the folder joined with the default
        /// image name, whereas Edit and the bulk path store only a file name.
        /// </summary>
        private async Task<Tenant> CreateNewTenant(TenantCreateRequestDto request, bool isBulkInsert)
        {
            var LogoPath = _rootSettings.UploadTenantPhoto;
            Tenant newTenant = new()
            {
                Name = request.Name,
                OwnerId = request.OwnerId,
                Logo = Path.Combine(LogoPath, _rootSettings.DefaultImagePath),
                IsActive = true,
                IsVirtual = false
            };

            User newUser = await CreateUserObjectForTenant(request.Name, request.OwnerId);
            Role newRole = await CreateRoleObjectForTenant(request.Name);

            // AddTenant takes newTenant.Roles.First() as the role for the super admin, so this
            // list must hold exactly this admin role.
            newRole.Tenant = newTenant;
            newRole.Users = new List<User> { newUser };
            newTenant.Roles = new List<Role> { newRole };

            return newTenant;
        }

       
    }
}

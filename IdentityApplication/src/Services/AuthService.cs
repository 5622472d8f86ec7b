/*
 * Implements registration, login, token refresh, tenant switching, password change and reset, and
 * server client credentials on top of ASP.NET Core Identity's UserManager and the unit of work
 * inherited from BaseService. User tokens are HMAC-SHA256 JWTs signed with JWTSettings.Key.
 * CreateLoginResponse issues an access and refresh pair at login or tenant switch, and
 * GetNewAccessToken later validates the refresh token through GetClaimsFromJWT before minting a
 * new access token. Server clients get a separate one-hour token signed with the OAuthSettings
 * key. Every password replacement archives the previous hash through ArchivePasswordHistoryAsync
 * before PasswordState changes, and lockout and password-policy values are read from
 * IAppConfigurationProvider at the moment each check runs.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Transactions;
using Application.Utilities;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;
using Microsoft.AspNetCore.Identity;
using Identity.Application.Dto.AuthenticationDto;
using Identity.Application.Dto.AuthenticationDto.OAuth;
using Identity.Application.Dto.TenantDto;
using Identity.Application.Helper;
using Identity.Application.IServices;
using Identity.Application.Localization;
using Identity.Application.Services.Base;
using Identity.Common.Configuration;
using Identity.Common.Dto;
using Identity.Common.Enum;
using Identity.Common.IServices;
using Identity.Common.Settings;
using Identity.Domain.Entities;
using Identity.Domain.Enum;
using Identity.Infrastructure.UnitOfWork;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Identity.Application.Services
{
    /// <summary>
    /// _userManager, UnitOfWork, JWTSettings and TokenHandler, used throughout, come from
    /// BaseService through the base constructor call.
    /// </summary>
    internal class AuthService : BaseService, IAuthService
    {
        private readonly IConfiguration _configuration;
        private readonly ApiSecretHelper _apiSecretHelper;
        private readonly IAuditTrailService _auditTrailService;
        private readonly IEmailService _emailService;
        private readonly EmailSettings _emailSettings;
        /// <summary>
        /// Supplies the lockout, password-policy and inactivity-timeout values. They are fetched
        /// each time a check runs, not cached in fields.
        /// </summary>
        private readonly IAppConfigurationProvider _config;

        public AuthService(UserManager<User> userManager, JWTSettings jWTSettings, IUnitOfWork unitOfWork
            , ITokenHandler tokenInfoReader, ICacheHandler cacheHandler, ILocalizationService localizationService,
              PasswordHasher<Domain.Entities.User> passwordHasher
            , IConfiguration configuration, ApiSecretHelper apiSecretHelper
            , IAuditTrailService auditTrailService
            , IEmailService emailService
            , IOptions<EmailSettings> emailSettings
            , IAppConfigurationProvider config)
            : base(userManager, jWTSettings, unitOfWork, tokenInfoReader, localizationService)
        {
            CacheHandler = cacheHandler;
            PasswordHasher = passwordHasher;
            _configuration = configuration;
            _apiSecretHelper = apiSecretHelper;
            _emailService = emailService;
            // Only the bound EmailSettings value is kept. Its TempPasswordExpiryMinutes sets how
            // long the temporary passwords issued by ForgotPassword and ResetPassword remain
            // valid.
            _emailSettings = emailSettings.Value;
            _auditTrailService = auditTrailService;
            _config = config;
        }

        ICacheHandler CacheHandler { get; set; }
        PasswordHasher<Domain.Entities.User> PasswordHasher { get; }


        public async Task<ResponseDto<EmptyResponseDto>> RegisterUser(RegistrationRequestDto request)
        {
            // Both uniqueness checks run before the transaction opens, so a duplicate name or
            // email returns without touching the database.
            var userExists = await _userManager.FindByNameAsync(request.UserName);
            if (userExists != null)
            {
                return new ResponseDto<EmptyResponseDto>() { Data = null, Message = "User Name already exists", Code = (int)Response.BadRequest };
            }

            var userEmailExists = await _userManager.FindByEmailAsync(request.Email);
            if (userEmailExists != null)
            {
                return new ResponseDto<EmptyResponseDto>() { Data = null, Message = "Email already exists" };
            }

            // The user is inserted through the role's Users collection rather than
            // UserManager.CreateAsync, so the normalized name and email are set here by hand with
            // invariant upper-casing. FindByNameAsync and FindByEmailAsync search those normalized
            // columns.
            var user = new User()
            {
                Email = request.Email,
                NormalizedEmail = request.Email.ToUpperInvariant(),
                UserName = request.UserName,
                NormalizedUserName = request.UserName.ToUpperInvariant(),
                Id = Guid.NewGuid().ToString(),
            };
            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // awaits below. Any return before scope.Complete leaves the scope uncompleted when it
            // is disposed, so nothing inside it is committed.
            using (TransactionScope scope = new(TransactionScopeAsyncFlowOption.Enabled))
            {

                Owner owner = await UnitOfWork.OwnerRepository.GetByTenantId(request.TenantId);
                if (owner == null)
                {
                    return new ResponseDto<EmptyResponseDto>()
                    {
                        Code = (int)Response.BadRequest,
                        Message = "Owner don't exist",
                    };
                }
                // Takes the first role of the tenant that FirstOrDefaultAsync returns, with its
                // Users loaded, and the new user is attached to that role.
                Role? role = await UnitOfWork.RoleRepository.FirstOrDefaultAsync(x => x.TenantId == request.TenantId
                    , nameof(Role.Users));
                if (role == null)
                {
                    return new ResponseDto<EmptyResponseDto>()
                    {
                        Code = (int)Response.BadRequest,
                        Message = "role don't exist",
                    };
                }
                user.PasswordHash = _userManager.PasswordHasher.HashPassword(user, request.Password);
                user.OwnerId = owner.Id;
                user.RegistrationDate = DateTime.Now;
                if (role.Users.Count == 0)
                {
                    role.Users = new List<User> { user };
                }
                else
                {
                    role.Users.Add(user);
                }
                UnitOfWork.RoleRepository.Update(role);
                // Commit reports how many rows were written. Zero or fewer means the role update
                // did not save the user.
                if (await UnitOfWork.Commit() <= 0)
                {
                    return new ResponseDto<EmptyResponseDto>() { Data = null, Message = "Creation Failed!", Code = (int)Response.BadRequest };
                }
                // Runs after the commit so the user row exists when UserManager stores the
                // SecurityStamp and UserId claims against it.
                var claimResult = await AddClaimsToUser(user);
                if (!claimResult.Succeeded)
                {
                    // Disposing without Complete ends the transaction uncommitted, so the user
                    // saved above is not kept either. The using block's later dispose has nothing
                    // left to do.
                    scope.Dispose();
                    return new ResponseDto<EmptyResponseDto>() { Data = null, Message = "Creation Failed!", Code = (int)Response.BadRequest };
                }
                scope.Complete();
            }
            return new ResponseDto<EmptyResponseDto>() { Code = (int)Response.Success, Data = null, Message = "Success" };
        }

        public async Task<Result> ChangePassword(ChangePasswordRequestDto request)
        {
            // The user comes from the caller's token, not from the request body, so a caller can
            // change only their own password.
            var user = await _userManager.Users.FirstOrDefaultAsync(u => u.Id == TokenHandler.UserId);
            if (user == null)
            {
                return Result.Unauthorized("User not found or session is invalid.");
            }

            var userHistory = await UnitOfWork.PasswordHistoryRepository.GetPasswordHistoriesByUserId(user.Id);
            // Uses the CreatedDate of the first history row returned as the time of the last
            // change. With no history this is default(DateTime), and the minimum-age check below
            // is skipped.
            var lastChange = userHistory.Select(h => h.CreatedDate).FirstOrDefault();
            // Minimum password age applies only to Active passwords; a user on any temporary state
            // can change immediately. Example: with MinPasswordAgeHours 24 and a last change 10
            // hours ago, the message says to try again in 14h 0m.
            if (user.PasswordState == PasswordState.Active)
            {
                int minAgeHours = _config.Get<int>(AppConfigKey.PasswordPolicy.MinPasswordAgeHours);
                if (minAgeHours > 0 && lastChange != default &&
                    lastChange.AddHours(minAgeHours) > DateTime.UtcNow)
                {
                    var remainingTime = lastChange.AddHours(minAgeHours) - DateTime.UtcNow;
                    return Result.UnprocessableEntity($"You can only change your password once every {minAgeHours} hours. Please try again in {remainingTime.Hours}h {remainingTime.Minutes}m.");
                }
            }

            // The hash is captured before ChangePasswordAsync replaces it, because it is the value
            // archived into password history afterwards.
            var oldPasswordHashed = user.PasswordHash;
            // ChangePasswordAsync checks the old password and runs the configured password
            // validators. Their error descriptions are joined into a single 422 message.
            var result = await _userManager.ChangePasswordAsync(user, request.OldPassword, request.NewPassword);
            if (!result.Succeeded)
            {
                var errorMessages = string.Join(", ", result.Errors.Select(e => e.Description));
                return Result.UnprocessableEntity(errorMessages);
            }

            await ArchivePasswordHistoryAsync(user.Id, oldPasswordHashed);

            // Must run before PasswordState is overwritten below, because the audit event it
            // records is chosen from the state the password is leaving.
            CheckPasswordState(user);
            user.PasswordState = PasswordState.Active;
            user.LastPasswordChangedAt = DateTime.UtcNow;
            user.TempPasswordExpiresAt = null;
            await _userManager.UpdateAsync(user);
            // UpdateAsync saves the user through UserManager. Commit then persists the unit of
            // work's other staged changes.
            await UnitOfWork.Commit();

            return Result.Ok();
        }

        public async Task<Result<RefreshTokenResponseDto>> GetNewAccessToken(RefreshTokenRequestDto request)
        {
            // A blank token is rejected before any parsing, because the JWT handler would throw on
            // it.
            if (string.IsNullOrWhiteSpace(request.RefreshToken))
            {
                return Result.UnprocessableEntity("Refresh Token Required");
            }

            List<Claim> refreshTokenClaims;
            try
            {
                // Verifies signature, algorithm, lifetime and, when configured, issuer and
                // audience. Any failure throws, and the two exception kinds caught below become
                // the same 422 response.
                refreshTokenClaims = GetClaimsFromJWT(request.RefreshToken);
            }
            catch (Exception ex) when (ex is SecurityTokenException || ex is ArgumentException)
            {
                return Result.UnprocessableEntity("Invalid Refresh Token");
            }

            // Only tokens built by CreateRefreshTokenClaims carry TokenType=RefreshToken. Access
            // tokens from CreateAccessTokenClaims have no TokenType claim, so they cannot be used
            // here to obtain new tokens.
            if (!refreshTokenClaims.Any(x => x.Type == "TokenType" && x.Value == TokenTypeEnum.RefreshToken.ToString()))
            {
                return Result.UnprocessableEntity("Invalid Refresh Token");
            }

            // Re-parsed without validation only to read ValidTo for the rotation decision further
            // down.
            var jwtSecurityToken = new JwtSecurityToken(request.RefreshToken);
            var newRefreshToken = request.RefreshToken;
            // The null-forgiving operators rely on CreateRefreshTokenClaims always writing both
            // the user id and tenant id claims.
            var userId = refreshTokenClaims.FirstOrDefault(x => x.Type == IdentityClaimsEnum.UserId.ToString())!.Value;
            var tenantId = refreshTokenClaims.FirstOrDefault(x => x.Type == IdentityClaimsEnum.TenantId.ToString())!.Value;

            var user = await UnitOfWork.UserRepository.GetByUserId(userId, $"{nameof(User.Roles)}.{nameof(Role.Tenant)};{nameof(User.Roles)}.{nameof(Role.Permissions)}");
            if (user is null)
            {
                return Result.UnprocessableEntity("No User found");
            }

            var tenant = await UnitOfWork.TenantRepository.GetByTenantId(tenantId);
            if (tenant is null)
            {
                return Result.UnprocessableEntity("No Tenant found");
            }
            var owner = await UnitOfWork.OwnerRepository.GetByTenantId(tenantId);

            // Expired only when expiry is enabled and a change time is recorded. Example: with
            // ExpiryMonths 3 and the last change 4 months ago, the sum is in the past, so refresh
            // is refused with PWD_EXPIRED.
            bool passwordExpired = _config.Get(AppConfigKey.PasswordPolicy.ExpiryEnabled) && user.LastPasswordChangedAt.HasValue &&
                           user.LastPasswordChangedAt.Value.AddMonths(_config.Get(AppConfigKey.PasswordPolicy.ExpiryMonths)) <= DateTime.UtcNow;

            if (passwordExpired)
            {
                return Result.PWD_EXPIRED("Password expired. Please login and change your password.");
            }

            // The new access token carries only permissions from the user's roles in the refresh
            // token's tenant, plus that tenant's name and owner.
            var newAccessToken = CreateJwt(CreateAccessTokenClaims(user, tenantId, tenant.Name, owner.Id), JWTSettings.AccessTokenDurationInMinutes);

            // The refresh token is replaced only once its own expiry has passed. Otherwise the
            // caller gets the same refresh string back with the new access token.
            if (jwtSecurityToken.ValidTo <= DateTime.UtcNow)
            {
                newRefreshToken = CreateJwt(CreateRefreshTokenClaims(userId, tenantId), JWTSettings.RefreshTokenTokenDurationInHours * 60);
            }
            var refreshTokenResponse = new RefreshTokenResponseDto
            {
                AccessToken = newAccessToken,
                RefreshToken = newRefreshToken,
            };

            // Every successful refresh stamps LastRefreshTokenTime on the user.
            user.LastRefreshTokenTime = DateTime.UtcNow;
            UnitOfWork.UserRepository.Update(user);
            await UnitOfWork.Commit();
            return Result.Ok(refreshTokenResponse);
        }

        public async Task<Result<TokenResponseDto>> GetToken(LoginRequestDto request)
        {
            // This flag controls only whether failed attempts are counted. A LockoutEnd already in
            // the future is still enforced below when the flag is off.
            bool lockoutEnabled = _config.Get<bool>(AppConfigKey.Lockout.Enabled);

            // The user name is trimmed before lookup; the password is used exactly as sent.
            request.UserName = request.UserName.Trim();

            var user = await UnitOfWork.UserRepository.GetByUserName(request.UserName, $"{nameof(User.Roles)}.{nameof(Role.Tenant)};{nameof(User.Roles)}.{nameof(Role.Permissions)}");

            // Lockout is checked before the password, so even a correct password is refused while
            // locked. The audit row is committed before returning. Example: 4 min 12 s left rounds
            // up to 5 minute(s).
            if (user?.LockoutEnd.HasValue == true && user.LockoutEnd > DateTimeOffset.UtcNow)
            {
                _auditTrailService.AddAuditTrail(AuditEventType.AccountLockoutPreventedLogin, user.Id, "System", "");
                await UnitOfWork.Commit();
                var remainingMinutes = (int)Math.Ceiling((user.LockoutEnd.Value - DateTimeOffset.UtcNow).TotalMinutes);
                return Result.UnprocessableEntity($"Your account has been temporarily locked. Please try again after {remainingMinutes} minute(s) or contact admin.");
            }

            // An unknown user name and a wrong password produce the same message.
            if (user == null || !await _userManager.CheckPasswordAsync(user, request.Password))
            {
                if (user != null && lockoutEnabled)
                {
                    _auditTrailService.AddAuditTrail(AuditEventType.Login_Failure, user.Id, user.UserName, "");

                    // Example: with MaxFailedAttempts 3, the third consecutive failure sets
                    // LockoutEnd to now plus DurationMinutes and resets the counter to 0, so a new
                    // run of attempts starts after the lockout.
                    user.AccessFailedCount += 1;
                    if (user.AccessFailedCount >= _config.Get<int>(AppConfigKey.Lockout.MaxFailedAttempts))
                    {
                        user.LockoutEnd = DateTimeOffset.UtcNow.AddMinutes(_config.Get<int>(AppConfigKey.Lockout.DurationMinutes));
                        user.AccessFailedCount = 0;
                    }
                    UnitOfWork.UserRepository.Update(user);
                    await UnitOfWork.Commit();
                }
                return Result.UnprocessableEntity("Invalid login credentials");
            }

            // The expiry is enforced only for the Temporary state, which ForgotPassword sets, and
            // only when an expiry time is recorded.
            if (user.PasswordState == PasswordState.Temporary && user.TempPasswordExpiresAt.HasValue
                && user.TempPasswordExpiresAt.Value < DateTime.UtcNow)
            {
                return Result.UnprocessableEntity("Your temporary password has expired. Please use Forgot Password or contact administration.");
            }

            if (!user.IsActive)
                return Result.UnprocessableEntity("This user is inactive.");


            // Distinct by tenant, so this counts tenants, not roles. A user with no roles at all
            // cannot log in.
            var roles = user.Roles.DistinctBy(x => x.TenantId).ToList();
            if (roles == null || roles.Count() <= 0)
            {
                return Result.UnprocessableEntity("No Roles found");
            }

            List<TenantInfoDto> tenants = new();
            // Builds one TenantInfoDto per tenant and merges permission names across that tenant's
            // roles. Example: roles with {X,Y} and {Y,Z} in the same tenant yield [X,Y,Z].
            var groupedRoles = user.Roles.GroupBy(r => r.TenantId);
            foreach (var roleGroup in groupedRoles)
            {
                tenants.Add(
                new TenantInfoDto
                {
                    Logo = roleGroup.First().Tenant.Logo,
                    TenantName = roleGroup.First().Tenant.Name,
                    TenantId = roleGroup.First().TenantId,
                    Permissions = roleGroup.SelectMany(r => r.Permissions).DistinctBy(p => p.Name).Select(p => p.Name).ToList()
                }
                );
            }
            // With one tenant the token is issued for it. With several, the tenant id is empty, so
            // CreateAccessTokenClaims finds no matching roles and the access token carries no
            // permission claims until SwitchTenant is called.
            var tenantId = tenants.Count > 1 ? "" : tenants.First().TenantId;
            var tenant = await UnitOfWork.TenantRepository.GetByTenantId(tenantId);

            // When the lookup returns no tenant, for example with the empty id used for several
            // tenants, the country code and stakeholder type are sent as empty strings.
            var tokenResponse = await CreateLoginResponse(user, tenants, tenants.Count > 1 ? "" : tenants.First().TenantId, tenants.Count > 1 ? "" : tenants.First().TenantName, tenant is null ? "" : tenant.CountryCode!, tenant is null ? "" : tenant.StakeholderType.ToString());
            tokenResponse.Tenants = tenants;
            tokenResponse.Email = user.Email!;

            user.LastLoginTime = DateTime.UtcNow;
            user.LoginCount = (user.LoginCount ?? 0) + 1;
            // A lockout that has already run out is audited as expired before LockoutEnd and the
            // failure count are cleared below.
            if (user.LockoutEnd.HasValue && DateTimeOffset.UtcNow > user.LockoutEnd.Value)
            {
                _auditTrailService.AddAuditTrail(AuditEventType.Lockout_Expired, user.Id, "System", "");
            }
            user.AccessFailedCount = 0;
            user.LockoutEnd = null;
            UnitOfWork.UserRepository.Update(user);
            _auditTrailService.AddAuditTrail(AuditEventType.Login, user.Id, user.UserName, "");
            await UnitOfWork.Commit();

            tokenResponse.AppConfiguration = BuildAppConfigurationDto();
            return Result.Ok(tokenResponse);
        }

        public async Task<Result<TokenResponseDto>> SwitchTenant(string tenantId)
        {
            // The user comes from the current bearer token, with roles, tenants and permissions
            // loaded in one query.
            var user = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId, $"{nameof(User.Roles)}.{nameof(Role.Tenant)};{nameof(User.Roles)}.{nameof(Role.Permissions)}");
            if (user == null)
            {
                return Result.UnprocessableEntity("It's either this user doesn't exist or the password is wrong");
            }
            var tenant = await UnitOfWork.TenantRepository.GetByTenantId(tenantId);
            // Switching is allowed only to an existing tenant in which the user holds at least one
            // role.
            if (tenant == null || !user.Roles.Any(r => r.TenantId == tenantId))
            {
                return Result.UnprocessableEntity("No Data Found");
            }
            // Only the chosen tenant is listed, and its TenantName is left unset. Its permissions
            // come from tenant.Roles whose Users include the caller.
            var tenants = new List<TenantInfoDto>(){
                    new(){
                        Logo = tenant.Logo,
                        TenantId = tenant.Id,
                        Permissions = tenant.Roles.Where(r=> r.Users.Any(u=>u.Id ==  TokenHandler.UserId)).SelectMany(r=> r.Permissions).Select(p=> p.Name).ToList()
                    }
                };

            // CreateLoginResponse resolves the owner from tenants.First(), which here is the
            // chosen tenant, and issues a new token pair scoped to it.
            TokenResponseDto tokenResponse = await CreateLoginResponse(user, tenants, tenant.Id, tenant.Name, tenant.CountryCode!, tenant.StakeholderType.ToString());
            tokenResponse.AppConfiguration = BuildAppConfigurationDto();
            return Result.Ok(tokenResponse);
        }

        /// <summary>
        /// Returns the current inactivity and password-policy settings to the client with each
        /// login or tenant switch.
        /// </summary>
        private AppConfigurationDto BuildAppConfigurationDto()
        {
            return new AppConfigurationDto
            {
                InactivityTimeout = new InactivityTimeoutDto
                {
                    Enabled = _config.Get<bool>(AppConfigKey.InactivityTimeout.Enabled),
                    TimeoutMinutes = _config.Get<int>(AppConfigKey.InactivityTimeout.TimeoutMinutes)
                },
                PasswordPolicy = new PasswordPolicyDto
                {
                    ExpiryEnabled = _config.Get<bool>(AppConfigKey.PasswordPolicy.ExpiryEnabled),
                    ExpiryMonths = _config.Get<int>(AppConfigKey.PasswordPolicy.ExpiryMonths),
                    HistoryEnabled = _config.Get<bool>(AppConfigKey.PasswordPolicy.HistoryEnabled),
                    HistoryLimit = _config.Get<int>(AppConfigKey.PasswordPolicy.HistoryLimit),
                    MinPasswordAgeHours = _config.Get<int>(AppConfigKey.PasswordPolicy.MinPasswordAgeHours),
                    AllowSpaces = _config.Get<bool>(AppConfigKey.PasswordPolicy.AllowSpaces),
                    AllowUserName = _config.Get<bool>(AppConfigKey.PasswordPolicy.AllowUsername),
                    AllowEmail = _config.Get<bool>(AppConfigKey.PasswordPolicy.AllowEmail),
                    MinLength = _config.Get<int>(AppConfigKey.PasswordPolicy.MinLength),
                    MaxLength = _config.Get<int>(AppConfigKey.PasswordPolicy.MaxLength)
                }
            };
        }

        private List<Claim> CreateAccessTokenClaims(User user, string tenantId, string tenantName, string ownerId)
        {
            var claims = new List<Claim>();
            // Roles are filtered to the given tenant. An empty tenantId matches none, so no
            // Permissions claims are added.
            var roles = user.Roles.Where(x => x.TenantId == tenantId);
            var permissions = roles.SelectMany(x => x.Permissions).DistinctBy(x => x.Name).ToList();
            // iat is written as Unix seconds with the Integer64 value type, as the JWT standard
            // expects for that claim.
            claims.Add(new Claim("iat", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), ClaimValueTypes.Integer64));
            claims.Add(new Claim(nameof(user.SecurityStamp), user.SecurityStamp!));
            claims.Add(new Claim("UserId", user.Id));
            claims.Add(new Claim("TenantId", tenantId));
            claims.Add(new Claim("TenantName", tenantName));
            claims.Add(new Claim("UserName", user.UserName));

            claims.Add(new Claim("ClientType", "User"));

            // Each distinct permission name becomes its own repeated "Permissions" claim.
            foreach (var permission in permissions)
            {
                claims.Add(new Claim("Permissions", permission.Name));
            }

            return claims;
        }

        /// <summary>
        /// Holds only identity and tenant plus the TokenType marker. Permissions are recomputed
        /// from the database whenever GetNewAccessToken uses this token.
        /// </summary>
        private List<Claim> CreateRefreshTokenClaims(string userId, string tenantId)
        {
            var userIdClaim = new Claim(IdentityClaimsEnum.UserId.ToString(), userId);
            var tenantIdClaim = new Claim(IdentityClaimsEnum.TenantId.ToString(), tenantId);

            var claims = new List<Claim>
            {
                userIdClaim,
                tenantIdClaim,
                new Claim("TokenType", TokenTypeEnum.RefreshToken.ToString()),
            };

            return claims;
        }

        /// <summary>
        /// Signs with HMAC-SHA256 over the UTF-8 bytes of JWTSettings.Key, the same key
        /// GetClaimsFromJWT verifies with. Refresh callers pass hours times 60, so 24 hours becomes
        /// 1440 minutes.
        /// </summary>
        private string CreateJwt(List<Claim> claims, int expirationTimeInMinutes)
        {

            var key = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(JWTSettings.Key));
            var signingCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var issuer = JWTSettings.Issuer;
            var audience = JWTSettings.Audience;
            
            var token = new JwtSecurityToken(
                issuer,
                audience,
                claims: claims,
                expires: DateTime.Now.AddMinutes(expirationTimeInMinutes),
                signingCredentials: signingCredentials);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// Stores SecurityStamp and UserId as persistent Identity claims for a newly registered
        /// user.
        /// </summary>
        private async Task<IdentityResult> AddClaimsToUser(User user)
        {
            var claims = new List<Claim> {
                new Claim(nameof(user.SecurityStamp), user.SecurityStamp!),
                new Claim("UserId", user.Id)
            };
            return await _userManager.AddClaimsAsync(user, claims);
        }

        /// <summary>
        /// The owner is looked up from the first tenant in the list. The refresh token carries the
        /// same tenantId as the access token, which is empty when the user belongs to several
        /// tenants.
        /// </summary>
        private async Task<TokenResponseDto> CreateLoginResponse(User user, List<TenantInfoDto> tenants, string tenantId, string tenantName, string countryCode, string stakeholderType)
        {
            var response = new TokenResponseDto();
            var owner = await UnitOfWork.OwnerRepository.GetByTenantId(tenants.First().TenantId);
            response.Token = CreateJwt(CreateAccessTokenClaims(user, tenantId, tenantName, owner.Id), JWTSettings.AccessTokenDurationInMinutes);
            response.OwnerName = owner.Name;
            response.OwnerId = owner.Id;
            response.UserId = user.Id;
            response.UserName = user.UserName!;
            response.RefreshToken = CreateJwt(CreateRefreshTokenClaims(user.Id, tenantId), JWTSettings.RefreshTokenTokenDurationInHours * 60);
            response.FullName = user.FullName!;
            response.CountryCode = countryCode;
            response.Type = stakeholderType;

            // The reset flag, the message and the expiry notification all come from
            // PasswordStateHelper, based on the user's PasswordState. The notification also uses
            // the last change time and the configured ExpiryMonths.
            response.ForcePasswordReset = PasswordStateHelper.RequiresReset(user.PasswordState);
            response.PasswordStateMessage = PasswordStateHelper.GetMessage(user.PasswordState);
            int expiryMonths = _config.Get(AppConfigKey.PasswordPolicy.ExpiryMonths);
            response.Notification = PasswordStateHelper.GetExpiryNotification(user.PasswordState, user.LastPasswordChangedAt, expiryMonths);

            return response;
        }

        private List<Claim> GetClaimsFromJWT(string jwt)
        {
            // MapInboundClaims = false keeps claim types exactly as written, such as TokenType,
            // instead of mapping them to long URI names, so the callers' type comparisons match.
            var jwtTokenHandler = new JwtSecurityTokenHandler { MapInboundClaims = false };
            var validationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(JWTSettings.Key)),
                ValidAlgorithms = new[] { SecurityAlgorithms.HmacSha256 },
                ValidateIssuer = !string.IsNullOrEmpty(JWTSettings.Issuer),
                ValidIssuer = JWTSettings.Issuer,
                ValidateAudience = !string.IsNullOrEmpty(JWTSettings.Audience),
                ValidAudience = JWTSettings.Audience,
                ValidateLifetime = true
            };
            jwtTokenHandler.ValidateToken(jwt, validationParameters, out var validatedToken);
            var token = (JwtSecurityToken)validatedToken;
            return token.Claims.ToList();
        }

        public async Task<List<Tenant>> GetAllFacilities()
        {
            return await UnitOfWork.TenantRepository.GetAllAsync();
        }

        public async Task<Result<ResetPasswordResponseDto>> ResetPassword(ResetPasswordRequestDto request)
        {
            try
            {
                // The request must carry a secret key equal to this fixed string before any user
                // lookup happens.
                if (request.SecretKey != "<RESET_PASSWORD_SECRET_KEY>")
                    return Result.UnprocessableEntity("Invalid Requests.");

                var user = await _userManager.Users.FirstOrDefaultAsync(u => u.UserName == request.username);
                if (user == null) return Result.UnprocessableEntity("User not found !");

                var oldPasswordHashed = user.PasswordHash;
                // A reset token lets ResetPasswordAsync replace the password without the old one.
                // The password validators still run on the generated temporary password.
                var token = await _userManager.GeneratePasswordResetTokenAsync(user);

                var tempPassword = GenerateTemporaryPassword();
                var result = await _userManager.ResetPasswordAsync(user, token, tempPassword);

                if (!result.Succeeded)
                {
                    var errorMessages = string.Join(",", result.Errors.Select(e => e.Description));
                    return Result.UnprocessableEntity(errorMessages);
                }

                await ArchivePasswordHistoryAsync(user.Id, oldPasswordHashed);

                // TemporaryResetApplied marks an admin-issued reset. CheckPasswordState turns it
                // into the matching audit event when the user next changes their password.
                user.PasswordState = PasswordState.TemporaryResetApplied;
                user.LastPasswordChangedAt = DateTime.UtcNow;
                user.TempPasswordExpiresAt = DateTime.UtcNow.AddMinutes(_emailSettings.TempPasswordExpiryMinutes);

                // An active lockout is cleared together with the failure count so the user can log
                // in with the temporary password at once.
                if (user?.LockoutEnd.HasValue == true && user.LockoutEnd.Value > DateTimeOffset.UtcNow)
                {
                    user.LockoutEnd = null;
                    user.AccessFailedCount = 0;
                }

                await _userManager.UpdateAsync(user);
                _auditTrailService.AddAuditTrail(AuditEventType.PasswordReset_Admin, user.Id, "Super Admin", "");
                await UnitOfWork.Commit();
                return Result.Ok(new ResetPasswordResponseDto { NewPassword = tempPassword });
            }
            catch (Exception ex)
            {
                return Result.UnprocessableEntity("An unexpected error occurred.");
            }
        }

        public async Task<Result<OAuthTokenResponseDto>> GetOAuthToken(TokenRequest request)
        {
            try
            {
                var apiSecret = await UnitOfWork.ApiSecretRepository
                    .FirstOrDefaultAsync(x => x.Id == request.ClientId,
                            $"{nameof(ApiSecret.ApiSecretPermissions)}.{nameof(ApiSecretPermission.Permission)}");

                // The secret is verified even when no client is found, using an empty hash. The
                // combined check below then returns one message for unknown id, wrong secret or
                // inactive client.
                var isValid = _apiSecretHelper.VerifySecret(request.ClientSecret, apiSecret?.HashedSecret ?? string.Empty);
                if (apiSecret == null || !isValid || !apiSecret.IsActive)
                {
                    return Result.UnprocessableEntity("Invalid client Id or client Secret.");
                }

                if (isValid)
                {
                    // Each successful authentication stamps LastUsedAt on the client before the
                    // token is issued.
                    apiSecret.LastUsedAt = DateTime.UtcNow;
                    UnitOfWork.ApiSecretRepository.Update(apiSecret);
                    await UnitOfWork.Commit();
                }

                var token = GenerateJwtToken(apiSecret);

                var tokenResponse = new OAuthTokenResponseDto
                {
                    Token = token,
                };

                return Result.Ok(tokenResponse);
            }
            catch (Exception ex)
            {
                return Result.UnprocessableEntity("Error While Authentication process");
            }

        }


        public async Task<Result<ApiSecretResponse>> GenerateApiSecretAsync(ApiSecretRequest request)
        {
            // A new Guid becomes the client id. The plain secret is returned once, and only its
            // hash is stored.
            var clientId = Guid.NewGuid();
            var clientSecret = _apiSecretHelper.GenerateSecret();
            var hashedSecret = _apiSecretHelper.HashSecret(clientSecret);

            UnitOfWork.ApiSecretRepository.CreateAsyn(
                 new Domain.Entities.ApiSecret
                 {
                     Id = clientId,
                     HashedSecret = hashedSecret,
                     CreatedAt = DateTime.UtcNow,
                     Name = request.ClientName,
                     IsActive = true,
                     ApiSecretPermissions = request.PermissionIds?.Select(id => new ApiSecretPermission
                     {
                         ApiSecretId = clientId,
                         PermissionId = id
                     }).ToList() ?? new List<ApiSecretPermission>()
                 });
            await UnitOfWork.Commit();
            return Result.Ok(new ApiSecretResponse { ClientId = clientId, ClientSecret = clientSecret });
        }

        public async Task<Result> ForgotPassword(string username)
        {
            var user = await _userManager.FindByNameAsync(username);
            // A missing user, or one without an email, gets the same success message as a real
            // reset, so the response does not show whether the account exists.
            if (user == null || string.IsNullOrWhiteSpace(user.Email))
                return Result.Ok("a temporary password has been sent to the registered email address. Please check your email and use it to log in");

            var oldPasswordHashed = user.PasswordHash;
            var tempPassword = GenerateTemporaryPassword();
            var resetToken = await _userManager.GeneratePasswordResetTokenAsync(user);
            var resetResult = await _userManager.ResetPasswordAsync(user, resetToken, tempPassword);

            if (!resetResult.Succeeded)
            {
                var errors = string.Join(", ", resetResult.Errors.Select(e => e.Description));
                return Result.UnprocessableEntity(errors);
            }

            await ArchivePasswordHistoryAsync(user.Id, oldPasswordHashed);

            // The Temporary state is what makes GetToken enforce TempPasswordExpiresAt at login.
            user.PasswordState = PasswordState.Temporary;
            user.TempPasswordExpiresAt = DateTime.UtcNow.AddMinutes(_emailSettings.TempPasswordExpiryMinutes);

            user.LastPasswordChangedAt = DateTime.UtcNow;

            if (user?.LockoutEnd.HasValue == true && user.LockoutEnd.Value > DateTimeOffset.UtcNow)
            {
                user.LockoutEnd = null;
                user.AccessFailedCount = 0;
            }

            // The new password state is saved before the email is sent. The audit entry is
            // committed only after sending.
            await _userManager.UpdateAsync(user);

            var body = BuildEmailBody(tempPassword, _emailSettings.TempPasswordExpiryMinutes);
            await _emailService.SendAsync(user.Email, "Password Reset", body);

            _auditTrailService.AddAuditTrail(AuditEventType.PasswordReset, user.Id, user.UserName, "");
            await UnitOfWork.Commit();
            return Result.Ok("a temporary password has been sent to the registered email address. Please check your email and use it to log in");
        }


        /// <summary>
        /// Signs server tokens with the OAuthSettings key, issuer and audience, not JWTSettings,
        /// and each token is valid for one hour. Every token gets a fresh jti claim.
        /// </summary>
        private string GenerateJwtToken(ApiSecret apiSecret)
        {
            var claims = new List<Claim>
            {
                new Claim("sub", apiSecret.Id.ToString()),
                new Claim("jti", Guid.NewGuid().ToString()),
                new Claim("ClientType", "Server"),
                new Claim("ClientId", apiSecret.Id.ToString()),
            };

            // A null Permissions collection becomes an empty list, so the token then carries no
            // Permissions claims.
            var permissions = (apiSecret.Permissions ?? new List<Permission>()).DistinctBy(x => x.Name).ToList() ?? new List<Permission>();
            claims.AddRange(permissions.Select(permission => new Claim("Permissions", permission.Name)));

            var key = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(_configuration["OAuthSettings:Key"]));
            var signingCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var issuer = _configuration["OAuthSettings:Issuer"];
            var audience = _configuration["OAuthSettings:Audience"];

            var token = new JwtSecurityToken(
                issuer,
                audience,
                claims: claims,
                expires: DateTime.Now.AddHours(1),
                signingCredentials: signingCredentials);

            return new JwtSecurityTokenHandler().WriteToken(token);

        }

        /// <summary>
        /// Builds a 12-character password from 12 cryptographically random bytes, using one byte
        /// per position. The alphabets leave out easily confused characters such as O, 0, I, l and
        /// 1, and the four alphabets together give 60 characters.
        /// </summary>
        private static string GenerateTemporaryPassword()
        {
            var bytes = new byte[12];
            RandomNumberGenerator.Fill(bytes);

            var upper = "ABCDEFGHJKLMNPQRSTUVWXYZ";
            var lower = "abcdefghjkmnpqrstuvwxyz";
            var digits = "23456789";
            var special = "!@#$%";
            var chars = upper + lower + digits + special;

            var password = new char[12];
            // The first four positions guarantee one uppercase letter, one lowercase letter, one
            // digit and one special character. Example: byte 200 gives 200 % 24 = 8, which picks
            // upper[8], 'J'.
            password[0] = upper[bytes[0] % upper.Length];
            password[1] = lower[bytes[1] % lower.Length];
            password[2] = digits[bytes[2] % digits.Length];
            password[3] = special[bytes[3] % special.Length];

            for (int i = 4; i < password.Length; i++)
                password[i] = chars[bytes[i] % chars.Length];

            // Shuffles the guaranteed characters away from the front. Each position i is swapped
            // with position bytes[i] % 12, reusing the same random bytes.
            for (int i = 0; i < password.Length; i++)
            {
                int j = bytes[i] % password.Length;
                (password[i], password[j]) = (password[j], password[i]);
            }

            return new string(password);
        }

        private async Task ArchivePasswordHistoryAsync(string userId, string? oldPasswordHashed)
        {
            // Nothing is archived when history is disabled or there is no previous hash, for
            // example a user who never had a password.
            if (!_config.Get<bool>(AppConfigKey.PasswordPolicy.HistoryEnabled))
                return;

            if (string.IsNullOrEmpty(oldPasswordHashed))
                return;

            var newHistory = new PasswordHistory
            {
                UserId = userId,
                PasswordHash = oldPasswordHashed,
                CreatedDate = DateTime.UtcNow,
            };
            UnitOfWork.PasswordHistoryRepository.AddAsyn(newHistory);

            int historyLimit = _config.Get<int>(AppConfigKey.PasswordPolicy.HistoryLimit);
            var userHistory = await UnitOfWork.PasswordHistoryRepository.GetPasswordHistoriesByUserId(userId);
            // Keeps the first historyLimit - 1 rows the query returns and removes the rest.
            // Example: limit 5 with 7 rows returned removes 3. A limit of 0 gives Skip(-1), which
            // removes every returned row.
            var recordsToDelete = userHistory.Skip(historyLimit - 1).ToList();
            if (recordsToDelete.Any())
            {
                UnitOfWork.PasswordHistoryRepository.RemoveRange(recordsToDelete);
            }

            // Commits here as well, so the history change is saved even if the caller's later
            // steps fail.
            await UnitOfWork.Commit();
        }

        /// <summary>
        /// Builds an HTML body from an interpolated raw string literal. The temporary password and
        /// expiry minutes are inserted as they are.
        /// </summary>
        private static string BuildEmailBody(string tempPassword, int expiryMinutes) =>
            $"""
            <p>Dear User,</p>
            <p>A request has been made to reset your password.</p>
            <p>Your temporary password is: <strong>{tempPassword}</strong></p>
            <p>This password will expire in <strong>{expiryMinutes} minutes</strong> and can only be used once.</p>
            <p>For security reasons, you will be required to change your password upon login.</p>
            <p>If you did not request this, please contact your system administrator immediately.</p>
            """;

        /// <summary>
        /// Chooses the audit event from the state the password is leaving. Any state not listed,
        /// such as Active, is recorded as an ordinary user password change.
        /// </summary>
        private void CheckPasswordState(User user)
        {
            if (user.PasswordState == PasswordState.TemporaryAdminSet)
            {
                _auditTrailService.AddAuditTrail(AuditEventType.PasswordReset_TemporaryAdminSet, user.Id, user.UserName, "");
            }
            else if (user.PasswordState == PasswordState.UserSetPasswordAfterTemporary)
            {
                _auditTrailService.AddAuditTrail(AuditEventType.PasswordReset_TemporaryUserSet, user.Id, user.UserName, "");
            }
            else if (user.PasswordState == PasswordState.TemporaryResetApplied)
            {
                _auditTrailService.AddAuditTrail(AuditEventType.PasswordReset_TemporaryReset, user.Id, user.UserName, "");
            }
            else if (user.PasswordState == PasswordState.Temporary)
            {
                _auditTrailService.AddAuditTrail(AuditEventType.PasswordReset_ForgotPassword, user.Id, user.UserName, "");
            }
            else
            {
                _auditTrailService.AddAuditTrail(AuditEventType.UserChangePassword, user.Id, user.UserName, "");
            }

        }
    }
}

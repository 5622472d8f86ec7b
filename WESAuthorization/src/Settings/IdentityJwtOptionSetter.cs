/*
 * Registers JWT bearer authentication with two schemes. "Bearer" is the default for authenticating
 * and challenging requests and is validated against the JWTSettings section. "OAuthScheme" is
 * validated against OAuthSettings and applies only where a caller names it. Both check signature,
 * issuer, audience and lifetime with a symmetric key.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.IdentityModel.Tokens;
using System.Text;

namespace WESAuthorization.Settings
{
    public class IdentityJwtOptionSetter
    {
        public static void SetJwtOptions(IServiceCollection services, IConfiguration configuration)
        {
            services.AddAuthentication(option =>
            {
                option.DefaultAuthenticateScheme = "Bearer";
                option.DefaultChallengeScheme = "Bearer";
            }).AddJwtBearer("Bearer", config =>
            {
                config.RequireHttpsMetadata = false;
                config.SaveToken = false;
                config.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = true,
                    ValidIssuer = configuration["JWTSettings:Issuer"],
                    ValidAudience = configuration["JWTSettings:Audience"],
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["JWTSettings:Key"]!)),
                    ClockSkew = TimeSpan.Zero,
                };
            }).AddJwtBearer("OAuthScheme", options =>
            {
                options.RequireHttpsMetadata = false;
                // Unlike the default scheme, this one keeps the raw token in the authentication
                // properties after validation.
                options.SaveToken = true;
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = true,
                    ValidIssuer = configuration["OAuthSettings:Issuer"],
                    ValidAudience = configuration["OAuthSettings:Audience"],
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["OAuthSettings:Key"]!)),
                    ClockSkew = TimeSpan.Zero
                };
            });
        }
    }
}

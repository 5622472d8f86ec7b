namespace Identity.Common.Settings;

/// <summary>
/// Only AcsPath, SloPath, SsoOnly and SsoButtonText have initial values. BaseUrl,
/// DefaultSpEntityId, FrontendUrl, DefaultTenantId and PostLogoutUrl stay null unless set, so code
/// reading them must handle null. SsoOnly starts false, which means the local login page with its
/// button shows unless it is turned on.
/// </summary>
public class SamlSettings
{
    // BaseUrl is the public URL where Identity Server is accessible
    public string BaseUrl { get; set; }

    // DefaultSpEntityId identifies this application as the Service Provider to external Identity Providers
    public string DefaultSpEntityId { get; set; }

    // AcsPath is the path where SAML responses are posted back
    // Defaults to /saml2/acs
    public string AcsPath { get; set; } = "/saml2/acs";

    // FrontendUrl is where to redirect after successful SAML authentication
    public string FrontendUrl { get; set; }

    // DefaultTenantId is used when a subdomain cannot be determined
    public string DefaultTenantId { get; set; }

    // PostLogoutUrl is where to redirect users after Single Logout
    public string PostLogoutUrl { get; set; }

    // When true, automatically redirect to external IdP (skip Identity Server login page).
    // Set to false to show Identity Server login page with "Login with SSO" button.
    public bool SsoOnly { get; set; } = false;

    // Text for SSO login button (e.g., "Join us. Login with Microsoft.")
    // For SsoOnly=false only.
    public string SsoButtonText { get; set; } = "Login with SSO";

    // SloPath is the path where SAML logout requests/responses are received
    // Defaults to /saml2/slo
    public string SloPath { get; set; } = "/saml2/slo";
}

namespace valdaRia.Core.Domain.Models;

/// <summary>
/// Bound from the AppSettings section. Nested settings bind from its subsections.
/// </summary>
public class AppSettings
{
    public string AddressGetToken { get; set; }
    public string WelsatixClientId { get; set; }
    public string WelsatixClientSecret { get; set; }
    public string WelsatixCompanyApiKey { get; set; }
    public string OpenApiWelsatixEndpoint { get; set; }
    public string OcpApimSubscriptionKey { get; set; }
    public string ClientPortalApiKey { get; set; }
    public string ClientPortalClientEndpoint { get; set; }
    public string SolrabexCoreIntegrationApiKey { get; set; }
    public SolrabexShortenUrlSettings SolrabexShortenUrl { get; set; }
    public string DocOnePath { get; set; }
    public string EDocPath { get; set; }
    public string DocumentUrl { get; set; }
    public string RdEbXmlEndpoint { get; set; }

    /// <summary>
    /// The folder of one day's output under a base path, e.g. base/20240305.
    /// </summary>
    public string CreatePath(string _basePath, string folderName)
    {
        // When folderName is rooted, Path.Combine returns folderName alone and ignores the base
        // path.
        return Path.Combine(_basePath, folderName);
    }
}

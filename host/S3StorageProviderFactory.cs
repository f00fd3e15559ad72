using System.Net;
using Amazon.Runtime;
using Amazon.S3;
using Microsoft.Extensions.Configuration;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Host;

/// <summary>
/// Reads objects from the S3-compatible store named by the prefix in the "Storage" settings
/// (endpoint, bucket and keys). A company's objects sit under its company code.
/// </summary>
public class S3StorageProviderFactory : IStorageProviderFactory
{
    private readonly IConfiguration configuration;

    public S3StorageProviderFactory(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public Task<IStorageProvider> CreateStorageProviderAsync(Company company, string prefix)
    {
        // Settings come from Storage:{prefix}, e.g. Storage:Outbox:Bucket,
        // Storage:Outbox:AccessKey and Storage:Outbox:ServiceUrl.
        var settings = configuration.GetSection($"Storage:{prefix}");
        // Each call builds a new client from that call's settings.
        var client = new AmazonS3Client(
            new BasicAWSCredentials(settings["AccessKey"], settings["SecretKey"]),
            new AmazonS3Config
            {
                ServiceURL = settings["ServiceUrl"],
                ForcePathStyle = true,
                AuthenticationRegion = "auto",
                RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
                ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
            });
        // For company code C001, the path "a/b.pdf" reads key "C001/a/b.pdf".
        return Task.FromResult<IStorageProvider>(new S3StorageProvider(client, settings["Bucket"], company.CompanyCode + "/"));
    }

    private class S3StorageProvider : IStorageProvider
    {
        private readonly IAmazonS3 client;
        private readonly string bucket;
        private readonly string keyPrefix;

        public S3StorageProvider(IAmazonS3 client, string bucket, string keyPrefix)
        {
            this.client = client;
            this.bucket = bucket;
            this.keyPrefix = keyPrefix;
        }

        /// <summary>
        /// A missing object is left out of the result.
        /// </summary>
        public async Task<List<StorageFileContent>> GetFileStreams(string[] paths)
        {
            var files = new List<StorageFileContent>();
            // Results keep the order of paths, with missing objects dropped.
            foreach (var path in paths)
            {
                // Any S3 error other than not-found ends the whole call.
                try
                {
                    // The response is disposed here, so its stream is copied into memory first.
                    using var response = await client.GetObjectAsync(bucket, keyPrefix + path);
                    var content = new MemoryStream();
                    await response.ResponseStream.CopyToAsync(content);
                    // Name keeps only the file name, e.g. "b.pdf" for "a/b.pdf".
                    files.Add(new StorageFileContent { Name = Path.GetFileName(path), Content = content });
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                }
            }

            return files;
        }
    }
}

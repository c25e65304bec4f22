using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Azure.Identity;
using Azure.Storage.Blobs;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// The blob service.
    /// </summary>
    /// <seealso cref="IBlobService"/>
    public class BlobService : IBlobService
    {
        private readonly IConfiguration _configuration;
        private readonly IWebHostEnvironment _webHostEnvironment;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobService"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="webHostEnvironment">The web host environment.</param>
        public BlobService(IConfiguration configuration, IWebHostEnvironment webHostEnvironment)
        {
            _configuration = configuration;
            _webHostEnvironment = webHostEnvironment;
        }

        private BlobContainerClient BuildBlobContainerClient(string containerName, string blobName)
        {
          return BuildBlobContainerClient(containerName, blobName, out string containerEndpoint);
        }

        private BlobContainerClient BuildBlobContainerClient(string containerName, string blobName, out string containerEndpoint)
        {
            try
            {
                string storageAccount = _configuration["BlobStorage:StorageAccountName"];
                containerEndpoint = $"https://{storageAccount}.blob.core.windows.net/{containerName}/{blobName}";
                var containerClient = new BlobContainerClient(new Uri(containerEndpoint), new DefaultAzureCredential());

                // Local development swaps the default credential for a service principal read from
                // the AzureAd settings. Every other environment keeps DefaultAzureCredential.
                if (_webHostEnvironment.IsLocalDev())
                {
                    // Given system assigned managed identity is not available for local development scenarios,
                    // we use azure service principal this developer is authorized to.

                    string tenantId = _configuration["AzureAd:TenantId"];
                    string clientId = _configuration["AzureAd:ClientId"];
                    string clientSecret = _configuration["AzureAd:ClientSecret"];
                    var clientSecretCredential = new ClientSecretCredential(tenantId, clientId, clientSecret);
                    containerClient = new BlobContainerClient(new Uri(containerEndpoint), clientSecretCredential);
                }

                // This runs on every build, including for downloads and deletes, so each container
                // is created on first use and never has to be provisioned beforehand. It is a
                // blocking call inside otherwise async callers.
                containerClient.CreateIfNotExists();

                return containerClient;
            }
            catch (Exception e)
            {
                // If the first attempt fails, the client is built again with a URL that stops at
                // the container. In that case the out value no longer ends with the blob name.
                System.Diagnostics.Trace.WriteLine(e);
                try
                {
                    string storageAccount = _configuration["BlobStorage:StorageAccountName"];
                    containerEndpoint = $"https://{storageAccount}.blob.core.windows.net/{containerName}";
                    var containerClient = new BlobContainerClient(new Uri(containerEndpoint), new DefaultAzureCredential());

                    if (_webHostEnvironment.IsLocalDev())
                    {
                        // Given system assigned managed identity is not available for local development scenarios,
                        // we use azure service principal this developer is authorized to.
                        string tenantId = _configuration["AzureAd:TenantId"];
                        string clientId = _configuration["AzureAd:ClientId"];
                        string clientSecret = _configuration["AzureAd:ClientSecret"];
                        var clientSecretCredential = new ClientSecretCredential(tenantId, clientId, clientSecret);
                        containerClient = new BlobContainerClient(new Uri(containerEndpoint), clientSecretCredential);
                    }

                    containerClient.CreateIfNotExists();

                    // The client returned from this branch is built fresh from the container-only
                    // URL, with the same credential choice as above.
                    containerClient = new BlobContainerClient(new Uri(containerEndpoint), new DefaultAzureCredential());

                    if (_webHostEnvironment.IsLocalDev())
                    {
                        // Given system assigned managed identity is not available for local development scenarios,
                        // we use azure service principal this developer is authorized to.

                        string tenantId = _configuration["AzureAd:TenantId"];
                        string clientId = _configuration["AzureAd:ClientId"];
                        string clientSecret = _configuration["AzureAd:ClientSecret"];
                        var clientSecretCredential = new ClientSecretCredential(tenantId, clientId, clientSecret);
                        containerClient = new BlobContainerClient(new Uri(containerEndpoint), clientSecretCredential);
                    }

                    containerClient.CreateIfNotExists();

                    return containerClient;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex);
                    // If the second attempt also fails, the exception goes back to the caller
                    // after both failures are traced.
                    throw;
                }
            }
        }

        /// <summary>
        /// With overwrite set to true, uploading again under the same container and blob name
        /// replaces the existing content instead of failing.
        /// </summary>
        private async Task<string> CreateBlockBlobAsync(string containerName, string blobName, byte[] byteArray)
        {
            try
            {
                //Block Blob
                await using var stream = new MemoryStream(byteArray);
                // The upload is made from the container-level client, so the blob name passed here
                // selects the blob. The returned URL comes from the endpoint built above.
                var containerClient = BuildBlobContainerClient(containerName, blobName, out string blobUrl);
                await containerClient
                    .GetBlobClient(blobName)
                    .UploadAsync(stream, overwrite: true);

                return blobUrl;
            }
            catch (Azure.RequestFailedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task<byte[]> DownloadBlockBlobAsync(string containerName, string blobName)
        {
            try
            {
                var containerClient = BuildBlobContainerClient(containerName, blobName);
                await using var stream = new MemoryStream();
                // The whole blob is read into memory before it is returned as a byte array.
                await containerClient.GetBlobClient(blobName).DownloadToAsync(stream);

                return stream.ToArray();
            }
            catch (Azure.RequestFailedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task<bool> DeleteBlockBlobAsync(string containerName, string blobName)
        {
            try
            {
                var containerClient = BuildBlobContainerClient(containerName, blobName);
                // A blob that does not exist returns false rather than throwing, so deleting twice
                // is harmless.
                var response = await containerClient.DeleteBlobIfExistsAsync(blobName);
                return response;
            }
            catch (Azure.RequestFailedException ex)
            {
                throw ex;
            }
            catch (Exception ex)

            {
                throw ex;
            }
        }

        /// <summary>
        /// Upload the specified file.
        /// </summary>
        /// <param name="importFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns></returns>
        public async Task<string> UploadImportFileToBlobAsync(Guid importFileID, IFormFile uploadedFile)
        {
            // The uploaded file is buffered fully in memory before it is sent, so memory use grows
            // with the file size.
            await using var fileData = new MemoryStream();
            await uploadedFile.CopyToAsync(fileData);
            // The blob is named by the GUID alone, so the original file name and extension are not
            // kept in storage.
            string blobUrl = await CreateBlockBlobAsync("uploads", $"{importFileID}", fileData.ToArray());
            return blobUrl;
        }

        /// <summary>
        /// Download the blob file.
        /// </summary>
        /// <param name="importFile"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public async Task<byte[]> DownloadBlobImportFileAsync(ImportFile importFile, GetFileType fileType)
        {
            // A fileType outside the three cases below leaves both names unset, and the download
            // is still attempted with them.
            string containerName = string.Empty;
            string blobName = string.Empty;

            switch (fileType)
            {
                case GetFileType.Imported:
                    containerName = "uploads";
                    // Uploaded imports are stored under their ID, matching
                    // UploadImportFileToBlobAsync and DeleteImportFileFromBlobAsync.
                    blobName = $"{importFile.ID}";
                    break;
                case GetFileType.Template:
                    containerName = "template";
                    // Templates are looked up by name plus extension. For example, Name
                    // "ImportTemplate" and Extension ".xlsx" give "ImportTemplate.xlsx", the blob
                    // that AddImportTemplate writes.
                    blobName = $"{importFile.Name}{importFile.Extension}";
                    break;
                case GetFileType.Instructions:
                    containerName = "import-instructions";
                    // Instructions follow the same rule. "ImportInstructions" plus ".xlsx" matches
                    // the blob that AddImportInstructions writes.
                    blobName = $"{importFile.Name}{importFile.Extension}";
                    break;
            }

            var fileByte = await DownloadBlockBlobAsync(containerName, blobName);

            return fileByte;
        }

        /// <summary>
        /// Delete Import file from blob
        /// </summary>
        /// <param name="importFile"></param>
        /// <returns></returns>
        public async Task<bool> DeleteImportFileFromBlobAsync(ImportFile importFile)
        {
            // The container and the ID-based name must match those used when the import was
            // uploaded, or nothing is found and false is returned.
            var response = await DeleteBlockBlobAsync("uploads", $"{importFile.ID}");
            return response;
        }

        /// <summary>
        /// Upload the specified test file.
        /// </summary>
        /// <param name="testFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns></returns>
        public async Task<string> UploadTestFileToBlobAsync(Guid testFileID, IFormFile uploadedFile)
        {
            await using var fileData = new MemoryStream();
            await uploadedFile.CopyToAsync(fileData);
            return await CreateBlockBlobAsync("test-files", $"{testFileID}", fileData.ToArray());
        }

        /// <summary>
        /// Download the blob File.
        /// </summary>
        /// <param name="testFile"></param>
        /// <returns></returns>
        public async Task<byte[]> DownloadBlobTestFileAsync(TestFile testFile)
        {
            var fileByte = await DownloadBlockBlobAsync("test-files", $"{testFile.ID}");

            return fileByte;
        }

        /// <summary>
        /// Delete test file from blob
        /// </summary>
        /// <param name="testFile"></param>
        /// <returns></returns>
        public async Task<bool> DeleteTestFileFromBlobAsync(TestFile testFile)
        {
            var response = await DeleteBlockBlobAsync("test-files", $"{testFile.ID}");
            return response;
        }

        /// <summary>
        /// Upload the specified Process file.
        /// </summary>
        /// <param name="processFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns></returns>
        public async Task<string> UploadProcessFileToBlobAsync(Guid processFileID, IFormFile uploadedFile)
        {
            await using var fileData = new MemoryStream();
            await uploadedFile.CopyToAsync(fileData);
            return await CreateBlockBlobAsync("process-files", $"{processFileID}", fileData.ToArray());
        }

        /// <summary>
        /// Download the blob File.
        /// </summary>
        /// <param name="processFile"></param>
        /// <returns></returns>
        public async Task<byte[]> DownloadBlobProcessFileAsync(ExternalFile processFile)
        {
            var fileByte = await DownloadBlockBlobAsync("process-files", $"{processFile.ID}");
            return fileByte;
        }

        /// <summary>
        /// Deletes the Process File blob from blob.
        /// </summary>
        /// <param name="processFile">The Process File.</param>
        /// <returns>A task.</returns>
        public async Task DeleteProcessFileFromBlobAsync(ExternalFile processFile)
        {
            // The delete result is discarded, so a missing process file blob completes without
            // error.
            await DeleteBlockBlobAsync("process-files", $"{processFile.ID}");
        }

        /// <summary>
        /// Upload the specified Remediation file.
        /// </summary>
        /// <param name="remediationFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns></returns>
        public async Task<string> UploadRemediationFileToBlobAsync(Guid remediationFileID, IFormFile uploadedFile)
        {
            await using var fileData = new MemoryStream();
            await uploadedFile.CopyToAsync(fileData);
            return await CreateBlockBlobAsync("remediation-files", $"{remediationFileID}", fileData.ToArray());
        }

        /// <summary>
        /// Download the blob File.
        /// </summary>
        /// <param name="remediationFile"></param>
        /// <returns></returns>
        public async Task<byte[]> DownloadBlobRemediationFileAsync(RemediationFile remediationFile)
        {
            return await DownloadBlockBlobAsync("remediation-files", $"{remediationFile.ID}");
        }

        /// <summary>
        /// Deletes the Remediation blob from blob.
        /// </summary>
        /// <param name="remediationFile">The Remediation File.</param>
        /// <returns>A task.</returns>
        public async Task DeleteRemediationFileFromBlobAsync(RemediationFile remediationFile)
        {
            // The delete result is discarded here too, so a missing blob is not reported.
            await DeleteBlockBlobAsync("remediation-files", $"{remediationFile.ID}");
        }

        /// <summary>
        /// Upload the specified Remediation-Test file.
        /// </summary>
        /// <param name="remediationTestFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns></returns>
        public async Task<string> UploadRemediationTestFileToBlobAsync(Guid remediationTestFileID, IFormFile uploadedFile)
        {
            await using var fileData = new MemoryStream();
            await uploadedFile.CopyToAsync(fileData);
            return await CreateBlockBlobAsync("remediation-test-files", $"{remediationTestFileID}", fileData.ToArray());
        }

        /// <summary>
        /// Download the Remediation-Test blob file.
        /// </summary>
        /// <param name="remediationTestFileID"></param>
        /// <returns></returns>
        public async Task<byte[]> DownloadBlobRemediationTestFileAsync(Guid remediationTestFileID)
        {
            return await DownloadBlockBlobAsync("remediation-test-files", $"{remediationTestFileID}");
        }

        /// <summary>
        /// Deletes the Remediation Test File blob from remediation-test-files container.
        /// </summary>
        /// <param name="remediationTestFileID">The Remediation Test File ID.</param>
        /// <returns>A task.</returns>
        public async Task DeleteRemediationTestFileFromBlobAsync(Guid remediationTestFileID)
        {
            await DeleteBlockBlobAsync("remediation-test-files", $"{remediationTestFileID}");
        }

        /// <summary>
        /// Uploads the branding image to blob async.
        /// </summary>
        /// <param name="brandingImageID">The branding image ID.</param>
        /// <param name="brandingImage">The branding image.</param>
        /// <returns>A Task.</returns>
        public async Task<string> UploadBrandingImageToBlobAsync(Guid brandingImageID, IFormFile brandingImage)
        {
            await using var fileData = new MemoryStream();
            await brandingImage.CopyToAsync(fileData);
            return await CreateBlockBlobAsync("branding-logo", $"{brandingImageID}", fileData.ToArray());
        }

        /// <summary>
        /// Downloads the branding image from blob async.
        /// </summary>
        /// <param name="brandingImageID">The branding image ID.</param>
        /// <returns>A Task.</returns>
        public async Task<byte[]> DownloadBrandingImageFromBlobAsync(Guid brandingImageID)
        {
            return await DownloadBlockBlobAsync("branding-logo", $"{brandingImageID}");
        }

        /// <summary>
        /// Deletes the branding image blob from blob.
        /// </summary>
        /// <param name="brandingImageID">The branding image ID .</param>
        /// <returns>A task.</returns>
        public async Task<bool> DeleteBrandingImageFromBlobAsync(Guid brandingImageID)
        {
            // Unlike the process and remediation deletes, this method passes the result on, so
            // callers can tell whether the image existed.
            return await DeleteBlockBlobAsync("branding-logo", $"{brandingImageID}");
        }

        /// <summary>
        /// Adds the import template.
        /// </summary>
        public async Task AddImportTemplate()
        {
            // The search covers the current directory and all subdirectories and takes the first
            // match. The file found therefore depends on the working directory the process starts
            // in.
            string templateFilePath = Directory.GetFiles(Directory.GetCurrentDirectory(), "ImportTemplate.xlsx", SearchOption.AllDirectories).FirstOrDefault();

            // No match leaves the path null, and that case is reported as an update conflict
            // before any read is attempted.
            if (templateFilePath.IsNullOrWhiteSpace())
            {
                throw new UpdateConflictException("No Template File Found In Solution");
            }

            // The null-forgiving operator is backed by the check above. Because the upload
            // overwrites, running this again replaces the stored template.
            await CreateBlockBlobAsync("template", "ImportTemplate.xlsx", templateFilePath!.ReadFile());
        }

        /// <summary>
        /// Adds the import Instructions.
        /// </summary>
        public async Task AddImportInstructions()
        {
            // The search rule and failure handling are the same as in AddImportTemplate, applied
            // to the instructions file.
            string templateFilePath = Directory.GetFiles(Directory.GetCurrentDirectory(), "ImportInstructions.xlsx", SearchOption.AllDirectories).FirstOrDefault();

            if (templateFilePath.IsNullOrWhiteSpace())
            {
                throw new UpdateConflictException("No Template File Found In Solution");
            }

            // The blob name is fixed, so the download side must build "ImportInstructions.xlsx"
            // from the file's Name and Extension to find it.
            await CreateBlockBlobAsync("import-instructions", "ImportInstructions.xlsx", templateFilePath!.ReadFile());
        }
    }
}

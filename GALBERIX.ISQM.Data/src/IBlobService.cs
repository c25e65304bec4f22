using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Each file kind has its own upload, download and delete. Uploads take an id chosen by the
    /// caller and return the URL as a string. Downloads differ in their keys. Import, test, process
    /// and remediation files are passed as their records. Remediation test files and branding
    /// images are passed by id alone. The import download also needs a GetFileType. Process and
    /// remediation downloads both name their parameter remediationFile, but they take different
    /// types: ExternalFile and RemediationFile. Only the import, test and branding deletes return a
    /// bool. The process, remediation and remediation test deletes return a bare Task, so a caller
    /// gets no success value from them. AddImportTemplate and AddImportInstructions take no
    /// arguments and write to the import files container.
    /// </summary>
    public interface IBlobService
    {
        /// <summary>
        /// This will upload the passed in file (non complete evaluation import) to blob storage
        /// </summary>
        /// <param name="importFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns>The URL of the uploaded file</returns>
        public Task<string> UploadImportFileToBlobAsync(Guid importFileID, IFormFile uploadedFile);

        /// <summary>
        /// Gets the import file (non-complete evaluation) file for the passed in file id
        /// </summary>
        /// <param name="importFile"></param>
        /// <param name="fileType"></param>
        public Task<byte[]> DownloadBlobImportFileAsync(ImportFile importFile, GetFileType fileType);


        /// <summary>
        /// Deletes the import file (non-complete evaluation)
        /// </summary>
        /// <param name="importFile"></param>
        public Task<bool> DeleteImportFileFromBlobAsync(ImportFile importFile);

        /// <summary>
        /// Uploads the test file using the Test file ID
        /// </summary>
        /// <param name="testFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns></returns>
        public Task<string> UploadTestFileToBlobAsync(Guid testFileID, IFormFile uploadedFile);

        /// <summary>
        /// Downloads the test file using the Test File object
        /// </summary>
        /// <param name="testFile"></param>
        public Task<byte[]> DownloadBlobTestFileAsync(TestFile testFile);

        /// <summary>
        /// Deletes the test file using the Test File object
        /// </summary>
        /// <param name="testFile"></param>
        public Task<bool> DeleteTestFileFromBlobAsync(TestFile testFile);

        /// <summary>
        /// Gets the process file (all file references used in the process section of ISQM)
        /// </summary>
        /// <param name="remediationFile"></param>
        public Task<byte[]> DownloadBlobProcessFileAsync(ExternalFile remediationFile);

        /// <summary>
        /// Deletes the process file (all file references used in the process section of ISQM)
        /// </summary>
        /// <param name="remediationFile"></param>
        public Task DeleteProcessFileFromBlobAsync(ExternalFile remediationFile);

        /// <summary>
        /// This will upload the passed in file (all file references used in the process section of ISQM) to blob storage
        /// </summary>
        /// <param name="remediationFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns>The URL of the uploaded file</returns>
        public Task<string> UploadProcessFileToBlobAsync(Guid remediationFileID, IFormFile uploadedFile);

        /// <summary>
        /// Gets the remediation file using the Remnediation file object
        /// </summary>
        /// <param name="remediationFile"></param>
        public Task<byte[]> DownloadBlobRemediationFileAsync(RemediationFile remediationFile);

        /// <summary>
        /// Deletes the remediation file using the Remnediation file object
        /// </summary>
        /// <param name="remediationFile"></param>
        public Task DeleteRemediationFileFromBlobAsync(RemediationFile remediationFile);

        /// <summary>
        /// This will upload the passed in file to blob storage
        /// </summary>
        /// <param name="remediationFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns>The URL of the uploaded file</returns>
        public Task<string> UploadRemediationFileToBlobAsync(Guid remediationFileID, IFormFile uploadedFile);

        /// <summary>
        /// This will upload the passed in remediation test file to blob storage
        /// </summary>
        /// <param name="remediationTestFileID"></param>
        /// <param name="uploadedFile"></param>
        /// <returns></returns>
        public Task<string> UploadRemediationTestFileToBlobAsync(Guid remediationTestFileID, IFormFile uploadedFile);

        /// <summary>
        /// This will download the passed in remediation test file
        /// </summary>
        /// <param name="remediationTestFileID"></param>
        /// <returns></returns>
        public Task<byte[]> DownloadBlobRemediationTestFileAsync(Guid remediationTestFileID);

        /// <summary>
        /// This will delete the passed in remediation test file
        /// </summary>
        /// <param name="remediationTestFileID"></param>
        public Task DeleteRemediationTestFileFromBlobAsync(Guid remediationTestFileID);

        /// <summary>
        /// This will upload the passed in image (logo / branding) to blob storage
        /// </summary>
        /// <param name="brandingImageID"></param>
        /// <param name="brandingImage"></param>
        /// <returns>The URL of the uploaded file</returns>
        public Task<string> UploadBrandingImageToBlobAsync(Guid brandingImageID, IFormFile brandingImage);

        /// <summary>
        /// Gets the branding image file for the passed in file id
        /// </summary>
        /// <param name="brandingImageID"></param>
        public Task<byte[]> DownloadBrandingImageFromBlobAsync(Guid brandingImageID);

        /// <summary>
        /// Deletes the branding image file for the passed in file id
        /// </summary>
        /// <param name="brandingImageID"></param>
        public Task<bool> DeleteBrandingImageFromBlobAsync(Guid brandingImageID);

        /// <summary>
        /// This will add the Import Template to the import files container in blob storage
        /// </summary>
        public Task AddImportTemplate();

        /// <summary>
        /// This will add the Import Instructions to the import files container in blob storage
        /// </summary>
        public Task AddImportInstructions();
    }
}

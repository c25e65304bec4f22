// Stand-in for Azure Blob Storage (Azure.Storage.Blobs): the members BlobService calls. Each blob is a file
// {root}/{account}/{container}/{blob}; root is ISQM_BLOB_ROOT, else {temp}/isqm-blobs. The credential is kept, never asked for a token.
using System;
using System.IO;
using System.Threading.Tasks;
using Azure;
using Azure.Core;

namespace Azure.Storage.Blobs
{
    public class BlobContainerClient
    {
        private readonly string _path;

        public BlobContainerClient(Uri blobContainerUri, TokenCredential credential)
        {
            // https://{account}.blob.core.windows.net/{container}[/...]: the container is the first path segment.
            string root = Environment.GetEnvironmentVariable("ISQM_BLOB_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "isqm-blobs");
            }

            _path = Path.Combine(root, blobContainerUri.Host.Split('.')[0], blobContainerUri.AbsolutePath.Trim('/').Split('/')[0]);
        }

        public void CreateIfNotExists()
        {
            Directory.CreateDirectory(_path);
        }

        public BlobClient GetBlobClient(string blobName)
        {
            return new BlobClient(Path.Combine(_path, blobName));
        }

        public Task<Response<bool>> DeleteBlobIfExistsAsync(string blobName)
        {
            string path = Path.Combine(_path, blobName);
            bool exists = File.Exists(path);
            File.Delete(path);

            // No HTTP exchange happens, so there is no raw response behind the value.
            return Task.FromResult(Response.FromValue(exists, null));
        }
    }

    public class BlobClient
    {
        private readonly string _path;

        internal BlobClient(string path)
        {
            _path = path;
        }

        public async Task UploadAsync(Stream content, bool overwrite = false)
        {
            if (!overwrite && File.Exists(_path))
            {
                throw new RequestFailedException(409, "The specified blob already exists.", "BlobAlreadyExists", null);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            await using var file = File.Create(_path);
            await content.CopyToAsync(file);
        }

        public async Task DownloadToAsync(Stream destination)
        {
            if (!File.Exists(_path))
            {
                throw new RequestFailedException(404, "The specified blob does not exist.", "BlobNotFound", null);
            }

            await using var file = File.OpenRead(_path);
            await file.CopyToAsync(destination);
        }
    }
}

/*
 * Stores and serves files attached to a remediation. Upload buffers the form file into bytes for
 * the repository. Reads rewrite the stored URL so its last segment names a service endpoint.
 * Single reads keep the file data, while list reads clear it. Batch delete removes files one at a
 * time through DeleteProcessFile.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Validations;
using GALBERIX.ISQM.Logic.Extensions;


namespace GALBERIX.ISQM.Logic
{

    public class ProcessFileService : IProcessFileService
    {
        private readonly IProcessFileRepository _repository;

        public ProcessFileService(IProcessFileRepository repository)
        {
            _repository = repository;
        }

        public async Task<ExternalFile> UploadProcessFile(Guid remediationID, IFormFile uploadedFile)
        {

            // Require at least one file
            var noFilesUploaded = uploadedFile == null || uploadedFile.Length == 0;
            // A null upload or one of zero length is refused before any reading.
            if (noFilesUploaded)
            {
                throw new Exception("Send us your file!");
            }

            // The whole file is buffered in memory, and the stream is disposed once the bytes are
            // copied out.
            var memoryStream = new MemoryStream();
            await uploadedFile.CopyToAsync(memoryStream);
            Byte[] data = memoryStream.ToArray();
            await memoryStream.DisposeAsync();

            var file = new ExternalFile
            {
                ContentType = uploadedFile.ContentType,
                FileName = uploadedFile.FileName,
                Data = data
            };
            return await _repository.UploadProcessFile(remediationID, file);
        }

        public async Task<ExternalFile> GetProcessFile(Guid id)
        {
            var file = await _repository.GetProcessFile(id);
            // Example: a stored URL x/y/abc becomes x/y/GetProcessFileURL, with data, name and
            // content type copied unchanged. A null file from the repository fails at this line.
            string[] urlParts = file.URL.Split("/");
            urlParts[urlParts.Length - 1] = "GetProcessFileURL";

            return new ExternalFile
            {
                URL = String.Join("/", urlParts),
                FileName = file.FileName,
                Data = file.Data,
                ContentType = file.ContentType                
            };
        }

        public async Task<IEnumerable<ExternalFile>> GetAllProcessFiles(Guid remediationID)
        {            
            var files = await _repository.GetAllProcessFiles(remediationID);

            // Replace the last part of the file URL with the "download" endpoint url
            foreach (var file in files)
            {
                string[] urlParts = file.URL.Split("/");
                // The list uses GetProcessFile as the last segment, where the single read uses
                // GetProcessFileURL.
                urlParts[urlParts.Length - 1] = "GetProcessFile";
                file.URL = String.Join("/", urlParts);
                // The repository's own objects are changed in place, so listed files carry only
                // name, type and rewritten URL.
                file.Data = null; // data load and lose...
            }
            return files;
        }

        public async Task DeleteProcessFile(Guid id, bool softDelete = ServiceConstants.DefaultSoftDelete)
        {
            await _repository.DeleteProcessFile(id, softDelete);
        }

        public async Task BatchDeleteProcessFiles(IEnumerable<Guid> ids, bool softDelete)
        {
            // Deletes in order by recursion: for ids a, b, c it deletes a, recurses on b, c, and
            // stops at the empty sequence. Each level wraps the sequence in another Skip, so a
            // lazy source is enumerated again at every step.
            if (!ids.Any()) return;

            await DeleteProcessFile(ids.First(), softDelete);
            await BatchDeleteProcessFiles(ids.Skip(1), softDelete);
        }

        public async Task RestoreProcessFile(Guid id)
        {
            await _repository.RestoreProcessFile(id);
        }
    }
}

namespace LorraZo.Services
{
	using System.IO;
	using System.Threading.Tasks;
	using Azure.Storage.Blobs;
	using Azure.Storage.Blobs.Models;

	public static class AzureStorage
	{
		/// <summary>
		/// Uploads the stream as the named blob (replacing it) into the container, created with public read access
		/// when missing, and returns the blob's URL.
		/// </summary>
		public static async Task<string> UploadFileAsync(string containerName, string name, Stream stream)
		{
			var container = new BlobContainerClient(App.AzureStorageConnection, containerName);
			await container.CreateIfNotExistsAsync(PublicAccessType.Blob);
			var blob = container.GetBlobClient(name);
			await blob.UploadAsync(stream, true);
			return blob.Uri.ToString();
		}
	}
}

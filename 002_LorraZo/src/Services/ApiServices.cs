namespace LorraZo.Services
{
	using System;
	using System.IO;
	using System.Net.Http;
	using System.Threading.Tasks;
	using Microsoft.AppCenter.Crashes;
	using Xamarin.Essentials;

	public class ApiServices
	{
		/// <summary>
		/// Downloads the profile picture into the app's data folder and stores its path in UserProfileImgPath. A
		/// failed download is logged and leaves the stored path as it was.
		/// </summary>
		public async Task DownloadUserProfileImage(string url)
		{
			try
			{
				using (var client = new HttpClient())
				{
					var bytes = await client.GetByteArrayAsync(url);
					var path = Path.Combine(FileSystem.AppDataDirectory, "userprofile.jpg");
					File.WriteAllBytes(path, bytes);
					Preferences.Set("UserProfileImgPath", path);
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}
	}
}

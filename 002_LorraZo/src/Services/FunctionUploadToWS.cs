/*
 * Pushes local profile data to the portal. It first PUTs the stored member id with
 * App.PushNotificationKey. If a profile image is pending, it then uploads the file through
 * AzureStorage and PUTs the returned URL. Both PUTs need a non-blank member id and App.CdPortal,
 * and each has its own catch so a failed call does not stop the rest. The outer catch reports read
 * or upload failures and leaves the image flag set for a retry.
 */
namespace LorraZo.Services
{
	using System;
	using System.IO;
	using System.Net.Http;
	using System.Threading.Tasks;
	using LorraZo.Models;
	using Microsoft.AppCenter.Crashes;
	using Xamarin.Essentials;

	/// <summary>
	/// Request body for both PUT calls; each call fills MemberId plus only one of DeviceId or
	/// ImageURL.
	/// </summary>
	public class MemberItem
	{
		public string MemberId { get; set; }
		public string DeviceId { get; set; }
		public string ImageURL { get; set; }
	}

	public class FunctionUploadToWs
	{
		public FunctionUploadToWs()
		{
		}

		public async Task UploadToWsPreferences()
		{
			try
			{
				// Backslashes and double quotes are stripped, so a stored value like \"42\"
				// becomes 42.
				var memberId = Preferences.Get("MemberId", "").Replace("\\", "").Replace("\"", "");
				if (!string.IsNullOrWhiteSpace(memberId) && !string.IsNullOrWhiteSpace(App.CdPortal))
				{
					try
					{
						var Token = "YOUR_API_KEY";
						var urlapi = App.CdPortal;
						using (var client = new HttpClient())
						{
							client.BaseAddress = new Uri(urlapi);
							client.DefaultRequestHeaders.Accept.Clear();
							client.DefaultRequestHeaders.Accept.Add(
									new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
							var member = new MemberItem();
							member.MemberId = memberId;
							member.DeviceId = App.PushNotificationKey;
							// The response status is not checked; only thrown exceptions are
							// reported.
							await client.PutAsJsonAsync("/u/putdeviceid?api_key=" + Token, member);
						}
					}
					catch (Exception ex)
					{
						Crashes.TrackError(ex);
					}
				}
				if (Preferences.Get("UserProfileImageToUpload", false))
				{
					// For the path siluette.png nothing is uploaded; the else branch clears the
					// stored image URI and the pending flag instead.
					if (Preferences.Get("UserProfileImgPath", "") != "siluette.png")
					{
						var filePath = Preferences.Get("UserProfileImgPath", "");
						byte[] byteData = File.ReadAllBytes(filePath);

						// The name passed is App.Istance, a slash and the file's name, so a path
						// ending in me.jpg gives Istance/me.jpg.
						var url = await AzureStorage.UploadFileAsync(
									"platform", App.Istance + "/" + System.IO.Path.GetFileName(filePath), new System.IO.MemoryStream(byteData));

						// The flags change before the image URL PUT, so a failing PUT does not
						// cause a re-upload; UserProfilePreferencesToUpload is set here but not
						// read in this method.
						Preferences.Set("UserProfileImgUri", url);
						Preferences.Set("UserProfilePreferencesToUpload", true);
						Preferences.Set("UserProfileImageToUpload", false);
						if (!string.IsNullOrWhiteSpace(memberId) && !string.IsNullOrWhiteSpace(App.CdPortal))
						{
							try
							{
								var Token = "YOUR_API_KEY";
								var urlapi = App.CdPortal;
								using (var client = new HttpClient())
								{
									client.BaseAddress = new Uri(urlapi);
									client.DefaultRequestHeaders.Accept.Clear();
									client.DefaultRequestHeaders.Accept.Add(
											new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
									var member = new MemberItem();
									member.MemberId = memberId;
									member.ImageURL = url;
									await client.PutAsJsonAsync("/u/putimageurl?api_key=" + Token, member);
								}
							}
							catch (Exception ex)
							{
								Crashes.TrackError(ex);
							}
						}
					}
					else
					{
						Preferences.Set("UserProfileImgUri", "");
						Preferences.Set("UserProfileImageToUpload", false);
					}
				}
			}

			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}
	}
}

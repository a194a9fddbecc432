/*
 * Fetches news and events from the portal's JSON API and rebuilds the local news table from them
 * while a pending flag is set. The base address is App.CdPortal, or App.GPortal when that is
 * blank. A successful news response drops and recreates NewsListTable and saves each news item
 * with IsNews true; events are then saved with IsNews false through App.Database. Any exception
 * goes to App Center Crashes.
 */
namespace LorraZo.Services
{
	using System;
	using System.Collections.Generic;
	using System.Net.Http;
	using System.Threading.Tasks;
	using LorraZo.Models;
	using Microsoft.AppCenter.Crashes;
	using Xamarin.Essentials;
	
	public class FunctionDownloadWsToDb
	{
		public FunctionDownloadWsToDb()
		{
		}

		public async Task DownloadFromWsNews()
		{
			// Returning here leaves the flag untouched, so the download stays pending for a later
			// call.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				return;

			try
			{
				// The default of true makes a first run with no stored value download; the flag is
				// cleared further down.
				if (Preferences.Get("NewsTableToDowload", true))
				{
					string Token = "YOUR_API_KEY";
					string urlapi = App.CdPortal;
					// If both portals are blank, new Uri throws and the outer catch reports it.
					if (string.IsNullOrWhiteSpace(urlapi) && !string.IsNullOrWhiteSpace(App.GPortal))
					{
						urlapi = App.GPortal;
					}

					using (var client = new HttpClient())
					{
						client.BaseAddress = new Uri(urlapi);
						client.DefaultRequestHeaders.Accept.Clear();
						client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
						//News
						HttpResponseMessage respNews = await client.GetAsync("/api/news?api_key=" + Token + "&cipa=" + App.CodiceIPA);
						IEnumerable<ItemNews> News = new List<ItemNews>();
						if (respNews.IsSuccessStatusCode)
						{
							// Only a successful news response rebuilds the table; events are added
							// to whatever rows already exist.
							App.db.DropTable<NewsListTable>();
							App.db.CreateTable<NewsListTable>();
							News = await respNews.Content.ReadAsAsync<IEnumerable<ItemNews>>();
							if (News != null)
							{
								foreach (ItemNews item in News)
								{
									NewsListTable singleNews = new NewsListTable();
									singleNews.GUId = item.Id;
									singleNews.Title = item.Title;
									singleNews.Description = item.Description;
									singleNews.Image = item.Image;
									// A relative item URL is resolved against the portal base,
									// while an absolute item URL replaces the base entirely.
									singleNews.Url = new Uri(new Uri(urlapi), item.Url).ToString();
									singleNews.Date = item.Date;
									singleNews.Category = item.Category;
									singleNews.IsNews = true;
									App.Database.SaveNewsItem(singleNews);
								}
							}
						}

						//Events
						HttpResponseMessage respEvents = await client.GetAsync("/api/events?api_key=" + Token + "&cipa=" + App.CodiceIPA);
						if (respEvents.IsSuccessStatusCode)
						{
							News = await respEvents.Content.ReadAsAsync<IEnumerable<ItemNews>>();
							if (News != null)
							{
								foreach (ItemNews item in News)
								{
									NewsListTable singleNews = new NewsListTable();
									singleNews.GUId = item.Id;
									singleNews.Title = item.Title;
									singleNews.Description = item.Description;
									singleNews.Image = item.Image;
									singleNews.Url = new Uri(new Uri(urlapi), item.Url).ToString();
									singleNews.Date = item.Date;
									singleNews.Category = item.Category;
									singleNews.IsNews = false;
									App.Database.SaveNewsItem(singleNews);
								}
							}
						}
					}
					// This line runs even when a response had an error status, so only thrown
					// exceptions leave the flag set for a retry.
					Preferences.Set("NewsTableToDowload", false);
				}

			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}
	}
}

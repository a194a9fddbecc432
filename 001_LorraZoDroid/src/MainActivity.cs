/*
 * Starts the Android app. The launcher activity registers itself with the current-activity plugin
 * and Xamarin.Forms. It then copies the tenant's settings from the bundled JSON asset into App's
 * static fields, and only after that builds the shared App with the device's contacts service. The
 * fields must be set before LoadApplication, because code such as the AzureCloudService
 * constructor reads them, for example App.ApplicationURLTenant as its server address.
 */
using System;
using System.IO;
using Android.App;
using Android.OS;
using LorraZo.Droid.Helpers;
using LorraZo.Droid.Services;
using Newtonsoft.Json.Linq;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;

namespace LorraZo.Droid
{
    [Activity(Label = "LorraZo", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // The tenant's settings ship in Assets/tenant.json; LORRAZO_BACKEND and LORRAZO_BLOB point the app at
            // another backend address or blob storage connection.
            JObject tenant;
            using (var reader = new StreamReader(Assets.Open("tenant.json")))
            {
                tenant = JObject.Parse(reader.ReadToEnd());
            }
            string backend = System.Environment.GetEnvironmentVariable("LORRAZO_BACKEND");
            // A key missing from the JSON leaves a string field null, but the bool casts below
            // throw instead, so IsPortal, IsAppIOEnabled, IsAppIOInstalled and IsTwelveHourFormat
            // must be present.
            App.MainName = (string)tenant["MainName"];
            App.Istance = (string)tenant["Istance"];
            // A single LORRAZO_BACKEND value replaces all three addresses at once: the tenant URL
            // and both portals.
            App.ApplicationURLTenant = backend ?? (string)tenant["ApplicationURLTenant"];
            App.CdPortal = backend ?? (string)tenant["CdPortal"];
            App.GPortal = backend ?? (string)tenant["GPortal"];
            App.CodiceIPA = (string)tenant["CodiceIPA"];
            App.AzureStorageConnection = System.Environment.GetEnvironmentVariable("LORRAZO_BLOB") ?? (string)tenant["AzureStorageConnection"];
            App.PrimaryColor = (string)tenant["PrimaryColor"];
            App.SecondaryColor = (string)tenant["SecondaryColor"];
            App.IsPortal = (bool)tenant["IsPortal"];
            App.IsAppIOEnabled = (bool)tenant["IsAppIOEnabled"];
            App.IsAppIOInstalled = (bool)tenant["IsAppIOInstalled"];
            App.AppIOStore = (string)tenant["AppIOStore"];
            App.StoreRateReview = (string)tenant["StoreRateReview"];
            App.AppCenterAndroid = (string)tenant["AppCenterAndroid"];
            App.ApiIoKey = (string)tenant["ApiIoKey"];
            App.IsTwelveHourFormat = (bool)tenant["IsTwelveHourFormat"];

            // Splash unzips the password blacklist from the cache.
            FileAccessHelper.GetLocalFilePath("nist.zip");

            LoadApplication(new App(new ContactsService()));
        }
    }
}

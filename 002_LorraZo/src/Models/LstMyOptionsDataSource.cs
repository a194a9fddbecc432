using System.Collections.Generic;
using LorraZo.Resources;
using Xamarin.Forms;

namespace LorraZo.Models
{
    /// <summary>
    /// A row of the Others menu. Tag is the action HomeOthers runs on a tap; Image is a Segoe MDL2
    /// glyph.
    /// </summary>
    public class LstMyOptionsDataSource
    {
        public string Tag { get; set; }
        public string Image { get; set; }
        public Color Color { get; set; }
        public string Name { get; set; }
        public Color NameColor { get; set; }

        /// <summary>
        /// The menu for a role: a business (and an admin) gets the management items, a customer
        /// the business information item, any other role only the general items.
        /// </summary>
        public static IEnumerable<LstMyOptionsDataSource> GetList(string role)
        {
            var list = new List<LstMyOptionsDataSource>();

            if (role == RoleType.Customer || role == RoleType.Business || role == RoleType.Admin)
            {
                list.Add(Item("usersettings", "\uE713", AppResources.HomeOthersItemMenuUserSettings));
            }

            if (role == RoleType.Business || role == RoleType.Admin)
            {
                list.Add(Item("businessinformation", "\uE719", AppResources.HomeOthersItemMenuBusinessInformation));
                list.Add(Item("services", "\uE8FD", AppResources.HomeOthersItemMenuSerivices));
                list.Add(Item("workinghours", "\uE823", AppResources.CalendarListPageTitle));
                list.Add(Item("customers", "\uE716", AppResources.BusinessProfilePageSettingsCustomers));
                list.Add(Item("print", "\uE749", AppResources.BusinessProfilePageSettingsPrintPlaybill));
                list.Add(Item("businessedition", "\uE8EC", AppResources.HomeOthersItemMenuBusinessEdition));
                // HomeOthers shares the business text for the business role only.
                list.Add(Item("social", "\uE72D", role == RoleType.Business ? AppResources.HomeOthersItemMenuShareToCustomers : AppResources.HomeOthersItemMenuShareToGeneric));
            }
            else if (role == RoleType.Customer)
            {
                // Without a business the profile page tells how to enable one on the portal.
                list.Add(Item("businessinformation", "\uE719", AppResources.HomeOthersItemMenuBusinessPortalInformation));
                list.Add(Item("social", "\uE72D", AppResources.HomeOthersItemMenuShareToGeneric));
            }
            else
            {
                list.Add(Item("social", "\uE72D", AppResources.HomeOthersItemMenuShareToGeneric));
            }

            list.Add(Item("rateus", "\uE734", AppResources.HomeOthersItemMenuRateOnMarket));
            list.Add(Item("website", "\uE774", AppResources.HomeOthersItemMenuWebsite));
            list.Add(Item("support", "\uE897", AppResources.HomeOthersItemMenuSupport));
            list.Add(Item("about", "\uE946", AppResources.HomeOthersItemMenuAbout));

            // The demo build lets a guest pick another portal or sign in.
            if (App.IsDemo)
            {
                list.Add(Item("chooseportalpage", "\uE80F", AppResources.ChoosePortalPageTitle));
                list.Add(Item("tologin", "\uE77B", AppResources.HomeOthersItemMenuUserAuthentication));
            }

            return list;
        }

        static LstMyOptionsDataSource Item(string tag, string glyph, string name)
        {
            return new LstMyOptionsDataSource
            {
                Tag = tag,
                Image = glyph,
                Color = (Color)Application.Current.Resources["PrimaryColor"],
                Name = name,
                NameColor = (Color)Application.Current.Resources["MainLabelColor"]
            };
        }
    }
}

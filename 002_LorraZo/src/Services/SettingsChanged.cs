/*
 * Declares event arguments carrying one Contact, and a static Settings class whose SetUser body is
 * empty.
 */
namespace LorraZo.Services
{
	using LorraZo.Models;
	using System;

	public class ContactEventArgs : EventArgs
	{
		public Contact Contact { get; }

		public ContactEventArgs(Contact contact)
		{
			Contact = contact;
		}
	}

	public static class Settings
	{
		public static async void SetUser(string property, string value)
        {
		}
	}
}

// Stand-in for Android.Content and Android.Content.Res (contexts, resources, configuration, assets): only the members LorraZo calls.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Content
{
    public class Context
    {
        // One configuration and one asset store for the whole app, as on a phone.
        static readonly Resources resources = new Resources();
        static readonly AssetManager assets = new AssetManager();

        public Resources Resources => resources;

        public AssetManager Assets => assets;
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode
    {
        TypeNormal = 0x01,
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30
    }

    public class Configuration
    {
        /// <summary>
        /// Device hook: the system's night mode lives here (NightNo or NightYes with TypeNormal).
        /// </summary>
        public UiMode UiMode { get; set; } = UiMode.TypeNormal | UiMode.NightNo;
    }

    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
    }

    /// <summary>
    /// The app's bundled assets: the Assets folder copied beside the app's assemblies.
    /// </summary>
    public class AssetManager
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }

    public class ColorStateList
    {
        ColorStateList(Android.Graphics.Color color)
        {
            DefaultColor = color;
        }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}

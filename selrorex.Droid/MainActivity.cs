/*
 * Android launcher activity whose OnCreate initializes Xamarin.Essentials and then Xamarin.Forms
 * before loading the shared App. App's constructor receives a callback that registers this head's
 * ImageResize as the singleton IImageResize. The activity handles the listed configuration changes
 * itself instead of being recreated.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using selrorex.Extensions;

namespace selrorex.Droid
{
    [Activity(Label = "selrorex", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App(services => services.AddSingleton<IImageResize, ImageResize>()));
        }
    }
}

/*
 * Code-behind for a Xamarin.Forms page whose constructor only builds the layout defined in its
 * XAML.
 */
using Xamarin.Forms;
using selrorex.ViewModels;

namespace selrorex.Views;

public partial class AboutPage : ContentPage
{
    public AboutPage()
    {
        InitializeComponent();
    }
}

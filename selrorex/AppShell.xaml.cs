/*
 * Configures the app's Shell navigation: the constructor builds the XAML-defined shell, then
 * registers route names for pages so code can push them by name. A menu item handler jumps to the
 * login screen.
 */
using System;
using selrorex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace selrorex
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
            // Each name maps to a page type, so GoToAsync("SyncPage") creates a new SyncPage and
            // pushes it onto the current navigation stack.
            Routing.RegisterRoute("SyncPage", typeof(SyncPage));
            Routing.RegisterRoute("AboutProgramPage", typeof(AboutProgramPage));
            Routing.RegisterRoute("AddPicturePage", typeof(AddPicturePage));
            Routing.RegisterRoute("StatPage", typeof(StatPage));
            Routing.RegisterRoute("FindObjectPage", typeof(FindObjectPage));
            Routing.RegisterRoute("CustomerListPage", typeof(CustomerListPage));
            Routing.RegisterRoute("StorePage", typeof(StorePage));
            Routing.RegisterRoute("SettingsPage", typeof(SettingsPage));
            Routing.RegisterRoute("AssemblyPage", typeof(AssemblyPage));
            Routing.RegisterRoute("QueryPage", typeof(QueryPage));
            Routing.RegisterRoute("LogsPage", typeof(LogsPage));
            Routing.RegisterRoute("AddElementPage", typeof(AddElementPage));
            Routing.RegisterRoute("ProblemPage", typeof(ProblemPage));
            Routing.RegisterRoute("MessagePage", typeof(MessagePage));
            Routing.RegisterRoute("MessageListPage", typeof(MessageListPage));
        }

        private async void OnMenuItemClicked(object sender, EventArgs e)
        {
            // The leading "//" makes this an absolute route, which replaces the navigation stack.
            // LoginPage is not registered above, so it must exist in the Shell's XAML hierarchy.
            await Shell.Current.GoToAsync("//LoginPage");
        }
    }
}

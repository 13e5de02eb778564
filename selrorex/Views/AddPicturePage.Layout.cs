/*
 * Builds the page in code: pickers, remark entries and a button grid, all bound to a view model
 * taken from App services.
 */
using Plugin.SimpleAudioPlayer;
using selrorex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace selrorex.Views
{
    public partial class AddPicturePage : ContentPage
    {
        AddPictureViewModel ViewModel;

        public AddPicturePage()
        {
            InitializeComponent();
            
            ViewModel = App.GetService<AddPictureViewModel>();
            BindingContext = ViewModel;
            // Copied once, so later Title changes are not shown.
            Title = ViewModel.Title;   
        }

        private void InitializeComponent()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var selection = new StackLayout();
            Picker AddPicker(string title, string items, string display, string selected, string enabled, System.Func<System.Windows.Input.ICommand> changed)
            {
                var picker = new Picker { Title = title, ItemDisplayBinding = new Binding(display) };
                picker.SetBinding(Picker.ItemsSourceProperty, items);
                picker.SetBinding(Picker.SelectedItemProperty, selected, BindingMode.TwoWay);
                if (enabled != null) picker.SetBinding(IsEnabledProperty, enabled);
                // The view model is a singleton shared by every AddPicturePage built: only the page in
                // the navigation stack runs the command, not one still being bound or already closed.
                picker.SelectedIndexChanged += (s, e) => { if (Parent != null) changed().Execute(null); };
                selection.Children.Add(picker);
                return picker;
            }
            AddPicker("Klient", nameof(AddPictureViewModel.Customers), nameof(Models.Customer.CustomerName), nameof(AddPictureViewModel.SelectedCustomer), null, () => ViewModel.CustomerChangedCommand);
            AddPicker("Zlecenie", nameof(AddPictureViewModel.Commissions), nameof(Models.Commission.CommissionName), nameof(AddPictureViewModel.SelectedCommission), nameof(AddPictureViewModel.IsCommissionEnabled), () => ViewModel.CommissionChangedCommand);
            AddPicker("Miasto", nameof(AddPictureViewModel.Cities), nameof(Models.Cities.City), nameof(AddPictureViewModel.SelectedCity), nameof(AddPictureViewModel.IsCitiesEnabled), () => ViewModel.CityChangedCommand);
            AddPicker("Obiekt", nameof(AddPictureViewModel.Objects), nameof(Models.Objects.Object), nameof(AddPictureViewModel.SelectedObject), nameof(AddPictureViewModel.IsObjectEnabled), () => ViewModel.ObjectChangedCommand);
            AddPicker("Adres", nameof(AddPictureViewModel.Addresses), nameof(Models.Addresses.AddressCode), nameof(AddPictureViewModel.SelectedAddress), nameof(AddPictureViewModel.IsAddressesEnabled), () => ViewModel.AddressChangedCommand);
            AddPicker("Zamontowano", nameof(AddPictureViewModel.IsMounted), nameof(Models.ItemValue.Name), nameof(AddPictureViewModel.SelectedIsMounted), null, () => ViewModel.IsMountedChangedCommand);
            AddPicker("Powód odmowy", nameof(AddPictureViewModel.RefusalItems), nameof(Models.CommissionRefusal.Refusal), nameof(AddPictureViewModel.SelectedRefusal), null, () => ViewModel.RefusalChangedCommand)
                .SetBinding(IsVisibleProperty, nameof(AddPictureViewModel.NotMountedVisible));

            var refusalRemarks = new Entry { Placeholder = "Uwagi do odmowy" };
            refusalRemarks.SetBinding(Entry.TextProperty, "SelectedCommisionObject.RefusalRemarks", BindingMode.TwoWay);
            refusalRemarks.SetBinding(IsVisibleProperty, nameof(AddPictureViewModel.ReasonVisible));
            refusalRemarks.TextChanged += (s, e) => ViewModel.ReasonRemarkTextChangedCommand.Execute(null);
            refusalRemarks.Completed += (s, e) => ViewModel.RemarkCompletedCommand.Execute(null);
            selection.Children.Add(refusalRemarks);

            var remarks = new Entry { Placeholder = "Uwagi" };
            remarks.SetBinding(Entry.TextProperty, "SelectedCommisionObject.Remarks", BindingMode.TwoWay);
            remarks.TextChanged += (s, e) => ViewModel.RemarkTextChangedCommand.Execute(null);
            remarks.Completed += (s, e) => ViewModel.RemarkCompletedCommand.Execute(null);
            selection.Children.Add(remarks);

            var assemblyButton = new ImageButton();
            assemblyButton.SetBinding(ImageButton.CommandProperty, nameof(AddPictureViewModel.AssemblyCommand));
            assemblyButton.SetBinding(IsEnabledProperty, nameof(AddPictureViewModel.IsObjectSelected));
            assemblyButton.SetBinding(ImageButton.SourceProperty, nameof(AddPictureViewModel.AssemblyButtonImage));
            Grid.SetRow(assemblyButton, 0);
            Grid.SetColumnSpan(assemblyButton, 2);
            grid.Children.Add(assemblyButton);

            var selectPictureLabel = new Label();
            selectPictureLabel.SetBinding(Label.TextProperty, nameof(AddPictureViewModel.SelectPictureTitle), BindingMode.TwoWay);
            Grid.SetRow(selectPictureLabel, 1);
            Grid.SetColumnSpan(selectPictureLabel, 2);
            grid.Children.Add(selectPictureLabel);

            var takePhotoButton = new Button { Text = "Zrób zdjęcie" };
            takePhotoButton.SetBinding(Button.CommandProperty, nameof(AddPictureViewModel.TakePhotoCommand));
            takePhotoButton.SetBinding(IsEnabledProperty, nameof(AddPictureViewModel.IsPhotoEnabled));
            Grid.SetRow(takePhotoButton, 2);
            Grid.SetColumn(takePhotoButton, 0);
            grid.Children.Add(takePhotoButton);

            var questionButton = new Button();
            questionButton.SetBinding(Button.TextProperty, nameof(AddPictureViewModel.QuestionButtonText));
            questionButton.SetBinding(Button.CommandProperty, nameof(AddPictureViewModel.QueryCommand));
            questionButton.SetBinding(IsEnabledProperty, nameof(AddPictureViewModel.IsQuestionEnabled));
            questionButton.SetBinding(Button.ImageSourceProperty, nameof(AddPictureViewModel.QuestionButtonImage));
            Grid.SetRow(questionButton, 2);
            Grid.SetColumn(questionButton, 1);
            grid.Children.Add(questionButton);

            var getPhotoButton = new Button { Text = "Zdjęcie z galerii" };
            getPhotoButton.SetBinding(Grid.RowProperty, nameof(AddPictureViewModel.GetPhotoGridRow));
            getPhotoButton.SetBinding(Grid.ColumnProperty, nameof(AddPictureViewModel.GetPhotoGridColumn));
            getPhotoButton.SetBinding(Grid.ColumnSpanProperty, nameof(AddPictureViewModel.GetPhotoGridColumnSpan));
            getPhotoButton.SetBinding(Button.CommandProperty, nameof(AddPictureViewModel.GetPhotoCommand));
            getPhotoButton.SetBinding(IsEnabledProperty, nameof(AddPictureViewModel.IsPhotoEnabled));
            getPhotoButton.SetBinding(IsVisibleProperty, nameof(AddPictureViewModel.GetPhotoIsVisible));
            grid.Children.Add(getPhotoButton);

            var finishButton = new Button { Text = "Zakończ obiekt" };
            finishButton.SetBinding(Grid.RowProperty, nameof(AddPictureViewModel.FinishGridRow));
            finishButton.SetBinding(Grid.ColumnProperty, nameof(AddPictureViewModel.FinishGridColumn));
            finishButton.SetBinding(Grid.ColumnSpanProperty, nameof(AddPictureViewModel.FinishGridColumnSpan));
            finishButton.SetBinding(Button.CommandProperty, nameof(AddPictureViewModel.FinishCommand));
            finishButton.SetBinding(IsEnabledProperty, nameof(AddPictureViewModel.IsFinishEnabled));
            grid.Children.Add(finishButton);

            selection.Children.Add(grid);
            var refreshView = new RefreshView { Content = new ScrollView { Content = selection } };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(AddPictureViewModel.IsRefreshing));
            Content = refreshView;
        }
    }
}

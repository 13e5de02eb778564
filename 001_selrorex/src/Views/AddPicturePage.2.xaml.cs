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
            
            // The view model comes from the service container, so bindings set inside
            // InitializeComponent resolve only once BindingContext is assigned.
            ViewModel = App.GetService<AddPictureViewModel>();
            BindingContext = ViewModel;
            Title = ViewModel.Title;   
        }

        /// <summary>
        /// Builds a five-row, two-column grid by hand; get-photo and finish buttons take their grid
        /// position from the view model.
        /// </summary>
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

            var takePhotoButton = new Button();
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

            var getPhotoButton = new Button();
            getPhotoButton.SetBinding(Grid.RowProperty, nameof(AddPictureViewModel.GetPhotoGridRow));
            getPhotoButton.SetBinding(Grid.ColumnProperty, nameof(AddPictureViewModel.GetPhotoGridColumn));
            getPhotoButton.SetBinding(Grid.ColumnSpanProperty, nameof(AddPictureViewModel.GetPhotoGridColumnSpan));
            getPhotoButton.SetBinding(Button.CommandProperty, nameof(AddPictureViewModel.GetPhotoCommand));
            getPhotoButton.SetBinding(IsEnabledProperty, nameof(AddPictureViewModel.IsPhotoEnabled));
            getPhotoButton.SetBinding(IsVisibleProperty, nameof(AddPictureViewModel.GetPhotoIsVisible));
            grid.Children.Add(getPhotoButton);

            var finishButton = new Button();
            finishButton.SetBinding(Grid.RowProperty, nameof(AddPictureViewModel.FinishGridRow));
            finishButton.SetBinding(Grid.ColumnProperty, nameof(AddPictureViewModel.FinishGridColumn));
            finishButton.SetBinding(Grid.ColumnSpanProperty, nameof(AddPictureViewModel.FinishGridColumnSpan));
            finishButton.SetBinding(Button.CommandProperty, nameof(AddPictureViewModel.FinishCommand));
            finishButton.SetBinding(IsEnabledProperty, nameof(AddPictureViewModel.IsFinishEnabled));
            grid.Children.Add(finishButton);

            Content = grid;
        }
    }
}

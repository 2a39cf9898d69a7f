/*
 * Builds the credential detail page in code, binding each label to a property path on the page's
 * binding context and showing or hiding sections through boolean bindings. Username, password and
 * URL sit in three-column grids whose icon-font labels act as buttons through tap recognizers. The
 * toolbar adds delete and edit items.
 */
using System;
using Pelrevio.MyPasswordApp.Controls;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Pages
{
    /// <summary>
    /// Page for the detail of a given credential
    /// </summary>
    public partial class CredentialDetail : ContentPage
    {
        private Label lblStatus;
        private Label FolderName;
        private Label btnCopyUsername;
        private Label lblPasswordSubtitle;
        /// <summary>
        /// The masked text and lblPassword share grid cell (0,1); lblPassword starts with
        /// HeightRequest 0, so the mask shows until the heights are changed.
        /// </summary>
        private Label lblPasswordHidden;
        private Label lblPassword;
        private Label btnViewPassword;
        private Label btnCopyPassword;
        private Label btnLaunchWebsite;
        private StackLayout stkFolder;
        private StackLayout notes;
        private Grid grdUser;
        private Grid grdPassword;
        private Grid grdURL;
        private Grid grdType;
        /// <summary>
        /// Each indicator shares a cell with its button label and starts running.
        /// </summary>
        private ActivityIndicator viewToglInd;
        private ActivityIndicator copyToglInd;
        private ActivityIndicator launchURLToglInd;
        private TOTPElement totpElement;
        private Frame FrameIntContainer;

        /// <summary>
        /// Builds the page layout and wires up its bindings and handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.Title = "Credential Details";

            var deleteItem = new ToolbarItem
            {
                Icon = "trash.png",
                AutomationId = "btnDelete",
                Priority = 0,
                Order = ToolbarItemOrder.Primary,
            };
            deleteItem.Clicked += ToolbarItem_Clicked_DisableCredential;
            this.ToolbarItems.Add(deleteItem);

            var editItem = new ToolbarItem
            {
                Icon = "edit.png",
                AutomationId = "btnEdit",
                Priority = 1,
                Order = ToolbarItemOrder.Primary,
            };
            editItem.Clicked += ToolbarItem_Clicked_EditCredential;
            this.ToolbarItems.Add(editItem);

            // Description
            var descriptionLabel = new Label
            {
                FontSize = NamedFontSize(NamedSize.Large),
                HorizontalOptions = LayoutOptions.Center,
                Style = FindStyle("labelStyle"),
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            var descriptionStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { descriptionLabel },
            };

            this.lblStatus = new Label
            {
                Text = "Status Message",
                FontSize = NamedFontSize(NamedSize.Medium),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Green,
            };

            // Client
            var clientNameLabel = new Label
            {
                FontSize = NamedFontSize(NamedSize.Small),
                Style = FindStyle("labelStyle"),
            };
            clientNameLabel.SetBinding(Label.TextProperty, "Client_Name");
            var clientStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Client", Style = FindStyle("subTitle") },
                    clientNameLabel,
                },
            };

            // Folder
            this.FolderName = new Label
            {
                Text = "",
                FontSize = NamedFontSize(NamedSize.Small),
            };
            this.stkFolder = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Folder", Style = FindStyle("subTitle") },
                    this.FolderName,
                },
            };
            this.stkFolder.SetBinding(VisualElement.IsVisibleProperty, "IsFolderNotEmpty");

            var folderUnderline = new BoxView
            {
                Style = FindStyle("underlineDark"),
                Margin = new Thickness(-15, 0, -15, 0),
            };

            // Username
            this.grdUser = CreateDetailGrid(GridLength.Star);
            this.grdUser.SetBinding(VisualElement.IsVisibleProperty, "IsUserNotEmpty");
            this.grdUser.Children.Add(new Label { Text = "Username", Style = FindStyle("subTitle") }, 0, 3, 0, 1);

            var usernameLabel = new Label
            {
                FontSize = NamedFontSize(NamedSize.Small),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = FindStyle("labelStyle"),
            };
            usernameLabel.SetBinding(Label.TextProperty, "Username");
            this.grdUser.Children.Add(usernameLabel, 0, 2, 1, 2);

            this.btnCopyUsername = new Label
            {
                Text = "\uF328",
                FontSize = NamedFontSize(NamedSize.Medium),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Style = FindStyle("labelStyle"),
                FontFamily = IconFontFamily,
            };
            this.btnCopyUsername.GestureRecognizers.Add(CreateTap("Username", btnCopyUsername_Clicked));
            this.grdUser.Children.Add(this.btnCopyUsername, 2, 1);

            // Password
            this.grdPassword = CreateDetailGrid(GridLength.Star);

            this.lblPasswordSubtitle = new Label { Text = "Password", Style = FindStyle("subTitle") };
            this.grdPassword.Children.Add(this.lblPasswordSubtitle, 0, 3, 0, 1);

            this.lblPasswordHidden = new Label
            {
                Text = "••••••••••••••••",
                HeightRequest = -1,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = FindStyle("labelStyle"),
            };
            this.grdPassword.Children.Add(this.lblPasswordHidden, 0, 1);

            this.lblPassword = new Label
            {
                HeightRequest = 0,
                BackgroundColor = Color.White,
                FontSize = NamedFontSize(NamedSize.Small),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = FindStyle("labelStyle"),
            };
            this.lblPassword.SetBinding(Label.TextProperty, "Password");
            this.grdPassword.Children.Add(this.lblPassword, 0, 1);

            this.viewToglInd = new ActivityIndicator { IsRunning = true };
            this.grdPassword.Children.Add(this.viewToglInd, 1, 1);

            this.btnViewPassword = new Label
            {
                AutomationId = "btnViewPassword",
                Text = "\uF06E",
                HeightRequest = -1,
                FontSize = NamedFontSize(NamedSize.Medium),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.White,
                Style = FindStyle("labelStyle"),
                FontFamily = IconFontFamily,
            };
            this.btnViewPassword.GestureRecognizers.Add(CreateTap("Password", btnViewPassword_Clicked));
            this.grdPassword.Children.Add(this.btnViewPassword, 1, 1);

            this.copyToglInd = new ActivityIndicator { IsRunning = true };
            this.grdPassword.Children.Add(this.copyToglInd, 2, 1);

            this.btnCopyPassword = new Label
            {
                AutomationId = "btnCopyPassword",
                Text = "\uF328",
                FontSize = NamedFontSize(NamedSize.Medium),
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Style = FindStyle("labelStyle"),
                FontFamily = IconFontFamily,
            };
            this.btnCopyPassword.GestureRecognizers.Add(CreateTap("Password", btnCopyPassword_Clicked));
            this.grdPassword.Children.Add(this.btnCopyPassword, 2, 1);

            var credentialStack = new StackLayout
            {
                Spacing = 15,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Children = { this.grdUser, this.grdPassword },
            };

            // One-time code
            this.totpElement = new TOTPElement();
            this.totpElement.SetBinding(VisualElement.IsVisibleProperty, "Totp");

            var totpUnderline = new BoxView { Style = FindStyle("underlineLight") };

            // URL
            this.grdURL = CreateDetailGrid(GridLength.Auto);
            this.grdURL.SetBinding(VisualElement.IsVisibleProperty, "IsURLNotEmpty");
            this.grdURL.Children.Add(new Label { Text = "URL", Style = FindStyle("subTitle") }, 0, 3, 0, 1);

            var urlLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = FindStyle("labelStyle"),
            };
            urlLabel.SetBinding(Label.TextProperty, "URL");
            this.grdURL.Children.Add(urlLabel, 0, 2, 1, 2);

            this.launchURLToglInd = new ActivityIndicator { IsRunning = true };
            this.grdURL.Children.Add(this.launchURLToglInd, 2, 1);

            this.btnLaunchWebsite = new Label
            {
                Text = "\uF08E",
                FontSize = NamedFontSize(NamedSize.Medium),
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Style = FindStyle("labelStyle"),
                FontFamily = IconFontFamily,
            };
            this.btnLaunchWebsite.GestureRecognizers.Add(CreateTap("URL", btnLaunchWebsite_Clicked));
            this.grdURL.Children.Add(this.btnLaunchWebsite, 2, 1);

            // Credential type
            this.grdType = CreateDetailGrid(GridLength.Star);
            this.grdType.SetBinding(VisualElement.IsVisibleProperty, "IsTypeNotEmpty");
            this.grdType.Children.Add(new Label { Text = "Credential Type", Style = FindStyle("subTitle") }, 0, 3, 0, 1);

            var typeLabel = new Label
            {
                FontSize = NamedFontSize(NamedSize.Small),
                Style = FindStyle("labelStyle"),
            };
            typeLabel.SetBinding(Label.TextProperty, "Credential_Name");
            this.grdType.Children.Add(typeLabel, 0, 3, 1, 2);

            var linkStack = new StackLayout
            {
                Spacing = 15,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Children = { this.grdURL, this.grdType },
            };

            var typeUnderline = new BoxView { Style = FindStyle("underlineLight") };

            // Notes
            var notesLabel = new Label { FontSize = NamedFontSize(NamedSize.Small) };
            notesLabel.SetBinding(Label.TextProperty, "Notes");
            this.notes = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Notes", Style = FindStyle("subTitle") },
                    notesLabel,
                },
            };
            this.notes.SetBinding(VisualElement.IsVisibleProperty, "IsNotesNotEmpty");

            var detailStack = new StackLayout
            {
                Spacing = 20,
                Padding = new Thickness(15),
                Children =
                {
                    descriptionStack,
                    this.lblStatus,
                    clientStack,
                    this.stkFolder,
                    folderUnderline,
                    credentialStack,
                    this.totpElement,
                    totpUnderline,
                    linkStack,
                    typeUnderline,
                    this.notes,
                },
            };

            this.FrameIntContainer = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Content = detailStack,
            };

            this.Content = new ScrollView { Content = this.FrameIntContainer };
        }

        /// <summary>
        /// A grid with the three detail columns and two rows of the given height.
        /// </summary>
        private static Grid CreateDetailGrid(GridLength rowHeight)
        {
            // Star widths 70/15/15 give the value span (columns 0–1) 85% of the width and each
            // icon column 15%; row 0 holds the subtitle across all three.
            return new Grid
            {
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = rowHeight },
                    new RowDefinition { Height = rowHeight },
                },
            };
        }

        /// <summary>
        /// A single tap recognizer passing the bound value as its command parameter.
        /// </summary>
        private static TapGestureRecognizer CreateTap(string parameterPath, EventHandler handler)
        {
            var tap = new TapGestureRecognizer();
            // The path resolves against the binding context of the label the recognizer is
            // attached to, so a tap carries that value.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, parameterPath);
            tap.Tapped += handler;
            return tap;
        }

        private static Style FindStyle(string key)
        {
            // The key must exist in the application resources and hold a Style, or the lookup or
            // cast fails.
            return (Style)Application.Current.Resources[key];
        }

        private static double NamedFontSize(NamedSize size)
        {
            return Device.GetNamedSize(size, typeof(Label));
        }

        /// <summary>
        /// The icon font for the current platform.
        /// </summary>
        private static string IconFontFamily
        {
            get
            {
                // A new OnPlatform is built on each read and converted implicitly to the running
                // platform's string.
                return new OnPlatform<string>
                {
                    Android = "fa-solid-900.ttf#Font Awesome 5 Regular",
                    iOS = "Font Awesome 5 Pro",
                    WinPhone = "Assets/fa-solid-900.ttf#Font Awesome 5",
                };
            }
        }
    }
}

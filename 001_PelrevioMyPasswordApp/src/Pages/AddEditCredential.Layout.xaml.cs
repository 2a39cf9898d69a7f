/*
 * Builds the credential form page entirely in code: labelled sections stack in an 80%-wide centre
 * column inside a scroll view. Text fields bind to Description, Username, URL and Notes on the
 * binding context. The helpers below resolve styles and colours and pick per-platform values while
 * the tree is assembled.
 */
using Pelrevio.MyPasswordApp.Controls;
using Pelrevio.MyPasswordApp.Services;
using Realms;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Pages
{
    public partial class AddEditCredential : ContentPage
    {
        private Grid grdNewCredentialForm;
        private PasswordEntry tbxDescription;
        private PasswordPicker cmbClient;
        private Label lblAddFolderOnTheFly;
        private PasswordPicker cmbFolder;
        private PasswordEntry tbxUsername;
        private PasswordEntry tbxPassword;
        private Label btnRandomize;
        private ActivityIndicator credentialToglInd;
        private Label toglButton;
        private StackLayout stckTOTP;
        private TOTPElement totpElement;
        private Label lblAddCredentialTypeOnTheFly;
        private PasswordPicker cmbCredentialType;
        private PasswordEntry tbxURL;
        private PasswordEditor tbxNotes;
        private CustomSwitch cbxIsVault;
        private Label lblStatus;
        private Button btnSave;
        private Frame lblLoading;
        private Button LoadingImg;

        /// <summary>
        /// Looks in the page's own resources first, then falls back to the application dictionary,
        /// whose indexer throws when the key is absent there too.
        /// </summary>
        private T GetStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Platforms other than Android and iOS get default(T), so iconFont becomes null and
        /// CornerRadius becomes 0.
        /// </summary>
        private static T OnPlatformValue<T>(T android, T iOS)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return iOS;
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// The toolbar item and btnSave share the same Clicked handler, and credentialToglInd and
        /// toglButton overlap in the password grid's third column.
        /// </summary>
        private void InitializeComponent()
        {
            string iconFont = OnPlatformValue("fa-solid-900.ttf#Font Awesome 5 Regular", "Font Awesome 5 Pro");

            Title = "New Password";

            var saveToolbarItem = new ToolbarItem
            {
                Text = "Save",
                Priority = 1,
                Order = ToolbarItemOrder.Primary
            };
            saveToolbarItem.Clicked += btnSave_Clicked;
            ToolbarItems.Add(saveToolbarItem);

            var root = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 15, 0, 15)
            };

            grdNewCredentialForm = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grdNewCredentialForm.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grdNewCredentialForm.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            grdNewCredentialForm.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grdNewCredentialForm.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var form = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            Grid.SetColumn(form, 1);
            Grid.SetRow(form, 0);

            // Description
            var descriptionSection = new StackLayout { Style = GetStaticResource<Style>("formEditBackground") };
            descriptionSection.Children.Add(new Label
            {
                Text = "Description:*",
                Style = GetStaticResource<Style>("formEditLabelStyle")
            });
            tbxDescription = new PasswordEntry { AutomationId = "tbxDescription" };
            tbxDescription.SetBinding(Entry.TextProperty, "Description");
            tbxDescription.Style = GetStaticResource<Style>("formEditEntryStyle");
            descriptionSection.Children.Add(tbxDescription);
            form.Children.Add(descriptionSection);

            // Client
            var clientSection = new StackLayout { Style = GetStaticResource<Style>("formEditBackground") };
            clientSection.Children.Add(new Label
            {
                Text = "Client:",
                Style = GetStaticResource<Style>("formEditLabelStyle")
            });
            cmbClient = new PasswordPicker
            {
                AutomationId = "cmbClient",
                Style = GetStaticResource<Style>("formEditEntryStyle")
            };
            cmbClient.SetValue(PasswordPicker.ImageProperty, "ic_arrow_drop_down");
            clientSection.Children.Add(cmbClient);
            form.Children.Add(clientSection);

            // Folder
            var folderSection = new StackLayout { Style = GetStaticResource<Style>("formEditBackground") };
            var folderGrid = new Grid();
            folderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            folderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            folderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            folderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var folderLabel = new Label
            {
                Text = "Folder",
                Style = GetStaticResource<Style>("formEditLabelStyle")
            };
            Grid.SetColumn(folderLabel, 0);
            Grid.SetRow(folderLabel, 0);
            folderGrid.Children.Add(folderLabel);

            lblAddFolderOnTheFly = new Label
            {
                Text = "+ Create Folder",
                TextColor = GetStaticResource<Color>("ColorPrimary"),
                Style = GetStaticResource<Style>("formEditLabelStyle"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(lblAddFolderOnTheFly, 1);
            Grid.SetRow(lblAddFolderOnTheFly, 0);
            folderGrid.Children.Add(lblAddFolderOnTheFly);

            cmbFolder = new PasswordPicker
            {
                AutomationId = "cmbFolder",
                Style = GetStaticResource<Style>("formEditEntryStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            cmbFolder.SetValue(PasswordPicker.ImageProperty, "ic_arrow_drop_down");
            Grid.SetRow(cmbFolder, 1);
            Grid.SetColumn(cmbFolder, 0);
            Grid.SetColumnSpan(cmbFolder, 2);
            folderGrid.Children.Add(cmbFolder);

            folderSection.Children.Add(folderGrid);
            form.Children.Add(folderSection);

            // Username
            var usernameSection = new StackLayout { Style = GetStaticResource<Style>("formEditBackground") };
            usernameSection.Children.Add(new Label
            {
                Text = "Username:*",
                Style = GetStaticResource<Style>("formEditLabelStyle")
            });
            tbxUsername = new PasswordEntry { AutomationId = "tbxUsername" };
            tbxUsername.SetBinding(Entry.TextProperty, "Username");
            tbxUsername.Keyboard = Keyboard.Email;
            tbxUsername.Style = GetStaticResource<Style>("formEditEntryStyle");
            usernameSection.Children.Add(tbxUsername);
            form.Children.Add(usernameSection);

            // Password
            var passwordSection = new StackLayout { Style = GetStaticResource<Style>("formEditBackground") };
            passwordSection.Children.Add(new Label
            {
                Text = "Password:*",
                Style = GetStaticResource<Style>("formEditLabelStyle")
            });

            var passwordGrid = new Grid
            {
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 5, 0)
            };
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) });
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            passwordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            passwordGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            tbxPassword = new PasswordEntry
            {
                AutomationId = "tbxPassword",
                IsPassword = true,
                PlaceholderColor = Color.FromHex("#1F1F1F"),
                Style = GetStaticResource<Style>("formEditEntryStyle"),
                Margin = OnPlatformValue(new Thickness(0, 2, 0, 0), new Thickness(15, 2, 0, 0))
            };
            tbxPassword.SetValue(PasswordEntry.IsAppendedProperty, true);
            tbxPassword.TextChanged += tbxPassword_TextChanged;
            Grid.SetColumn(tbxPassword, 0);
            Grid.SetRow(tbxPassword, 0);
            passwordGrid.Children.Add(tbxPassword);

            btnRandomize = new Label
            {
                AutomationId = "btnRandomize",
                IsVisible = true,
                Text = "\uF2F1",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = iconFont
            };
            var randomizeTap = new TapGestureRecognizer();
            randomizeTap.Tapped += RandomizePassword_Tapped;
            btnRandomize.GestureRecognizers.Add(randomizeTap);
            Grid.SetColumn(btnRandomize, 1);
            Grid.SetRow(btnRandomize, 0);
            passwordGrid.Children.Add(btnRandomize);

            credentialToglInd = new ActivityIndicator
            {
                IsRunning = false,
                HeightRequest = 0
            };
            Grid.SetColumn(credentialToglInd, 2);
            Grid.SetRow(credentialToglInd, 0);
            passwordGrid.Children.Add(credentialToglInd);

            toglButton = new Label
            {
                HeightRequest = -1,
                Text = "\uF06E",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = Color.FromHex("#E8E8E8"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = iconFont
            };
            var showPasswordTap = new TapGestureRecognizer();
            showPasswordTap.Tapped += cbxShowPassword_PropertyChanged;
            toglButton.GestureRecognizers.Add(showPasswordTap);
            Grid.SetColumn(toglButton, 2);
            Grid.SetRow(toglButton, 0);
            passwordGrid.Children.Add(toglButton);

            passwordSection.Children.Add(passwordGrid);
            form.Children.Add(passwordSection);

            // One-time code
            stckTOTP = new StackLayout { Style = GetStaticResource<Style>("formEditBackground") };
            totpElement = new TOTPElement
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 0, 10)
            };
            stckTOTP.Children.Add(totpElement);
            form.Children.Add(stckTOTP);

            // Credential type
            var credentialTypeSection = new StackLayout { Style = GetStaticResource<Style>("formEditBackground") };
            var credentialTypeGrid = new Grid();
            credentialTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            credentialTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            credentialTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            credentialTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var credentialTypeLabel = new Label
            {
                Text = "Credential Type:*",
                Style = GetStaticResource<Style>("formEditLabelStyle")
            };
            Grid.SetColumn(credentialTypeLabel, 0);
            Grid.SetRow(credentialTypeLabel, 0);
            credentialTypeGrid.Children.Add(credentialTypeLabel);

            lblAddCredentialTypeOnTheFly = new Label
            {
                Text = "+ Create Type",
                TextColor = GetStaticResource<Color>("ColorPrimary"),
                Style = GetStaticResource<Style>("formEditLabelStyle"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(lblAddCredentialTypeOnTheFly, 1);
            Grid.SetRow(lblAddCredentialTypeOnTheFly, 0);
            credentialTypeGrid.Children.Add(lblAddCredentialTypeOnTheFly);

            cmbCredentialType = new PasswordPicker
            {
                AutomationId = "cmbCredentialType",
                Style = GetStaticResource<Style>("formEditEntryStyle"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            cmbCredentialType.SetValue(PasswordPicker.ImageProperty, "ic_arrow_drop_down");
            Grid.SetRow(cmbCredentialType, 1);
            Grid.SetColumn(cmbCredentialType, 0);
            Grid.SetColumnSpan(cmbCredentialType, 2);
            credentialTypeGrid.Children.Add(cmbCredentialType);

            credentialTypeSection.Children.Add(credentialTypeGrid);
            form.Children.Add(credentialTypeSection);

            // URL
            var urlSection = new StackLayout { Style = GetStaticResource<Style>("formEditBackground") };
            urlSection.Children.Add(new Label
            {
                Text = "URL:",
                Style = GetStaticResource<Style>("formEditLabelStyle")
            });
            tbxURL = new PasswordEntry();
            tbxURL.SetBinding(Entry.TextProperty, "URL");
            tbxURL.AutomationId = "tbxURL";
            tbxURL.Keyboard = Keyboard.Url;
            tbxURL.Style = GetStaticResource<Style>("formEditEntryStyle");
            urlSection.Children.Add(tbxURL);
            form.Children.Add(urlSection);

            // Notes
            var notesSection = new StackLayout { Style = GetStaticResource<Style>("formEditBackground") };
            notesSection.Children.Add(new Label
            {
                Text = "Notes:",
                Style = GetStaticResource<Style>("formEditLabelStyle")
            });
            tbxNotes = new PasswordEditor { AutomationId = "tbxNotes" };
            tbxNotes.SetBinding(Editor.TextProperty, "Notes");
            tbxNotes.Style = GetStaticResource<Style>("formEditorStyle");
            notesSection.Children.Add(tbxNotes);
            form.Children.Add(notesSection);

            // Personal vault
            var vaultSection = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 17, 0, 20)
            };
            cbxIsVault = new CustomSwitch();
            cbxIsVault.SetDynamicResource(CustomSwitch.SwitchThumbColorProperty, "ColorSecondary");
            cbxIsVault.SetValue(CustomSwitch.SwitchOffColorProperty, Color.Gray);
            cbxIsVault.SetDynamicResource(CustomSwitch.SwitchOnColorProperty, "ColorSecondary");
            cbxIsVault.HorizontalOptions = LayoutOptions.Start;
            cbxIsVault.VerticalOptions = LayoutOptions.Center;
            vaultSection.Children.Add(cbxIsVault);
            vaultSection.Children.Add(new Label
            {
                Text = "Personal Vault:",
                Style = GetStaticResource<Style>("formSwitchLabelStyle")
            });
            form.Children.Add(vaultSection);

            // Status
            lblStatus = new Label
            {
                Text = "",
                IsVisible = false,
                Style = GetStaticResource<Style>("formErrorStyle")
            };
            form.Children.Add(lblStatus);

            // Save
            btnSave = new Button
            {
                AutomationId = "btnSave",
                Text = "Save"
            };
            btnSave.Clicked += btnSave_Clicked;
            btnSave.Style = GetStaticResource<Style>("formSubmitButtonStyle");
            form.Children.Add(btnSave);

            // Saving overlay
            lblLoading = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                BackgroundColor = GetStaticResource<Color>("NavigationPrimary"),
                HasShadow = false,
                Padding = new Thickness(0),
                CornerRadius = OnPlatformValue(0f, 5f)
            };

            var loadingContent = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            LoadingImg = new Button
            {
                Text = "\uF1CE",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Color.Transparent,
                TextColor = GetStaticResource<Color>("NavigationText"),
                FontFamily = iconFont
            };
            loadingContent.Children.Add(LoadingImg);

            loadingContent.Children.Add(new Label
            {
                Text = "Saving",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = GetStaticResource<Color>("NavigationText"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            });

            lblLoading.Content = loadingContent;
            form.Children.Add(lblLoading);

            grdNewCredentialForm.Children.Add(form);
            root.Children.Add(grdNewCredentialForm);

            Content = new ScrollView { Content = root };
        }
    }
}

/*
 * Shows a settings page listing four entries, each with a title icon, a title and an action icon,
 * through a list element defined in the page's XAML. A back tap pops this page off the navigation
 * stack, and the logout click handler pushes a Settings page.
 */
using Pelrevio.MyPasswordApp.Models;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsFuture : ContentPage
    {
        private ObservableCollection<SettingsView> SettingsOptions = new ObservableCollection<SettingsView>();

        public SettingsFuture()
        {

            // Must run before the ItemsSource assignment below, because the XAML-declared list
            // element is only set up here.
            InitializeComponent();

            SettingsOptions = new ObservableCollection<SettingsView>();
            SettingsOptions.Add(new SettingsView() { TitleIcon = '\uf3f0', Title = "Advanced Options", ActionIcon = '\uf054' });
            SettingsOptions.Add(new SettingsView() { TitleIcon = '\uf30d', Title = "Security Settings", ActionIcon = '\uf054' });
            SettingsOptions.Add(new SettingsView() { TitleIcon = '\uf0ad', Title = "Application Behavior", ActionIcon = '\uf054' });
            SettingsOptions.Add(new SettingsView() { TitleIcon = '\uf05a', Title = "Account Information", ActionIcon = '\uf054'});

            SettingsView.ItemsSource = SettingsOptions;

        }

        void HandleBackTapped(object sender)
        {
            Navigation.PopAsync();
        }

        void btnLogout_Clicked(object sender, EventArgs e)
        {
            // Pushes onto the stack rather than popping, so back navigation returns to this page.
            Navigation.PushAsync(new Settings());
        }
    }
}

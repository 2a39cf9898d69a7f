/*
 * Shows the documents and folders of one template for a client, either at the top level or inside
 * a folder. The constructor sets the title and then loads that level's items from DataStore into
 * an observable collection bound to the list. If nothing is found, the list is swapped for an
 * empty-state panel. Tapping a folder opens another instance of this page scoped to it, and
 * tapping a document opens its detail page. Page-change events append more documents to the same
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Pelrevio.MyPasswordApp.Controls;

namespace Pelrevio.MyPasswordApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Documents : ContentPage
    {
        private readonly long ClientId;
        DocumentFolderView ParentDocumentView { get; set; }

        private readonly DocumentFolderView Parent;
        private readonly TemplateType Template;
        /// <summary>
        /// Shared by the initial load and paging. Because it is the ItemsSource, later additions
        /// appear without rebinding.
        /// </summary>
        ObservableCollection<DocumentFolderView> DocumentFolderListView = new ObservableCollection<DocumentFolderView>();

        public Documents(TemplateType template, long clientId, DocumentFolderView parent = null)
        {
            this.ClientId = clientId;
            this.Template = template;
            this.Parent = parent;

            var title = Template.Name;
            // Only a folder parent changes the title; otherwise the template name is kept.
            if(this.Parent != null && this.Parent.IsFolder)
            {
                title = this.Parent.Title;
            }

            // Set before InitializePage because the empty-state text reads Title.
            Title = title;
            InitializeComponent();
            InitializePage();
        }

        private void InitializePage()
        {
            // Zero is the folder id used when there is no folder parent.
            long folderId = 0;
            if (this.Parent != null && this.Parent.IsFolder)
            {
                folderId = this.Parent.FolderId;
            }

            List<DocumentFolderView> documents = DataStore.GetDocumentFolderViews(ClientId, Template, folderId);

            // Sorting a bool descending puts true first, so folders come before documents, each
            // group alphabetical.
            documents = documents.OrderByDescending(x => x.IsFolder).ThenBy(x => x.Title).ToList();

            foreach (var item in documents)
            {
                DocumentFolderListView.Add(item);
            }

            MyListView.ItemsSource = DocumentFolderListView;

            if(documents.Count == 0)
            {
                ShowCallToActionIfEmpty();
            }
            else
            {
                HideCallToAction();
            }
        }

        void ShowCallToActionIfEmpty()
        {
            // A zero height collapses the list so the panel takes its space; -1 in
            // HideCallToAction restores automatic sizing.
            MyListView.HeightRequest = 0;
            MyListView.IsVisible = false;
            IsEmptyList.IsVisible = true;
            IsEmptyList.IsEnabled = true;

            lblHelpText.Text = $@"Looks like {Title} is empty";
        }

        void HideCallToAction()
        {
            MyListView.HeightRequest = -1;
            MyListView.IsVisible = true;

            IsEmptyList.IsVisible = false;
            IsEmptyList.IsEnabled = false;
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            var documentView = (DocumentFolderView)e.Item;
            // Clearing the selection lets the row be tapped again later.
            if (!documentView.IsAccessible)
            {
                ((ListView)sender).SelectedItem = null;
                return;
            }

            if (documentView.IsFolder)
            {
                var documentsPage = new Documents(Template, ClientId, documentView);
                Navigation.PushAsync(documentsPage);
            }
            else
            {
                var documentDetail = new DocumentDetail(documentView.DocumentItem);
                Navigation.PushAsync(documentDetail);
            }

            ((ListView)sender).SelectedItem = null;
        }

        void Handle_PageChanged(object sender, PageEventArgs e)
        {
            // Loads by client, template id and page index, then appends items unsorted after
            // existing ones; a null result adds nothing.
            List<APIDocument> documents = DataStore.GetDocuments(ClientId, Template.Id, e.PageIndex);
            if(documents != null)
            {
                foreach (var document in documents.ToList())
                {
                    var item = new DocumentFolderView(document);
                    DocumentFolderListView.Add(item);
                }
            }
        }

        protected void HideListViewRefreshing(object sender, System.EventArgs e)
        {
            // Only stops the pull-to-refresh indicator; no data is reloaded.
            var lv = sender as ListView;
            lv.IsRefreshing = false;
        }
    }
}

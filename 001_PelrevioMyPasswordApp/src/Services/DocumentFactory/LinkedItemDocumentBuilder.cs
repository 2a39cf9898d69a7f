/*
 * Builds the detail view for a document attribute as a vertical stack of two labels, the
 * attribute's name above its value, each styled from the application's resources.
 */
using System;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Services.DocumentFactory
{
    public class LinkedItemDocumentBuilder : IDocumentBuilder
    {
        public Xamarin.Forms.StackLayout GetAddEditLayout(Models.DocumentAttribute documentAttribute)
        {
            throw new NotImplementedException();
        }

        public Xamarin.Forms.StackLayout GetDetailLayout(Models.DocumentAttribute documentAttribute)
        {
            StackLayout returnLayout = new StackLayout();
            // The 15-unit top margin puts space above the name, while both labels carry zero
            // margin and padding of their own.
            returnLayout.Margin = new Thickness(0, 15, 0, 0);
            Label nameLabel = new Label { Text = documentAttribute.Name, Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0) };
            // The "as" cast leaves Style null when the resource under that key is not a Style.
            nameLabel.Style = Application.Current.Resources["subTitle"] as Style;
            returnLayout.Children.Add(nameLabel);
            Label valueLabel = new Label { Text = documentAttribute.Value.Text, Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0) };
            valueLabel.Style = Application.Current.Resources["labelStyle"] as Style;
            returnLayout.Children.Add(valueLabel);
            return returnLayout;
        }
    }
}

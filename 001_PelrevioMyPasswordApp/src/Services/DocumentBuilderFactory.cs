/*
 * Picks the builder for a document attribute type: "string" and "html" get their own builders, and
 * any other value, null included, gets the linked-item builder.
 */
using System;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Services
{
    public static class DocumentBuilderFactory
    {
        public static IDocumentBuilder GetDocumentBuilder(String type)
        {
            switch (type)
            {
                case "string":
                    return new DocumentFactory.StringDocumentBuilder();
                case "html":
                    return new DocumentFactory.HTMLDocumentBuilder();
                default:
                    return new DocumentFactory.LinkedItemDocumentBuilder();
            }
        }
    }
}

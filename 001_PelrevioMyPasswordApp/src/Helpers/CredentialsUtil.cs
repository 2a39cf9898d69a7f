using System;
using System.Collections.Generic;
using System.Linq;
using Pelrevio.MyPasswordApp.Models;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public class CredentialsUtil
    {
        /// <summary>
        /// Sorts an input list based on the sort setting
        /// </summary>
        /// <param name="credentialList">List to be sorted</param>
        /// <returns>The sorted list</returns>
        public static List<CredentialFolderView> SortCredentialList(List<CredentialFolderView> credentialList)
        {
            List<CredentialFolderView> sortedCredentials = new List<CredentialFolderView>();

            switch (AppSettings.CredentialSortOption)
            {
                case "Username":
                    /* Get a list of items that have a username and sort them by username
                     * then add a list of the rest of the items to the end of the list. */
                    sortedCredentials = credentialList.Where(x => !string.IsNullOrEmpty(x.CredentialItem.Username)).OrderBy(x => x.CredentialItem.Username).ToList();
                    sortedCredentials.AddRange(credentialList.Where(x => string.IsNullOrEmpty(x.CredentialItem.Username)).ToList());
                    break;
                case "Description":
                    /* Get a list of items that have a description and sort them by description
                     * then add a list of the rest of the items to the end of the list. */
                    sortedCredentials = credentialList.Where(x => !string.IsNullOrEmpty(x.CredentialItem.Description)).OrderBy(x => x.CredentialItem.Description).ToList();
                    sortedCredentials.AddRange(credentialList.Where(x => string.IsNullOrEmpty(x.CredentialItem.Description)).ToList());
                    break;
                case "Credential Type":
                    // Nothing is split out here, and the default comparer puts null
                    // Credential_Name values first.
                    sortedCredentials = credentialList.OrderBy(x => x.CredentialItem.Credential_Name).ToList();
                    break;
            }
            return sortedCredentials;
        }

        /// <summary>
        /// Sorts an input list based on the sort setting
        /// </summary>
        /// <param name="credentialList">List to be sorted</param>
        /// <returns>The sorted list</returns>
        public static List<Credential> SortCredentialList(List<Credential> credentialList)
        {
            List<Credential> sortedCredentials = new List<Credential>();

            switch (AppSettings.CredentialSortOption)
            {
                case "Username":
                    /* Get a list of items that have a username and sort them by username
                     * then add a list of the rest of the items to the end of the list. */
                    sortedCredentials = credentialList.Where(x => !string.IsNullOrEmpty(x.Username)).OrderBy(x => x.Username).ToList();
                    sortedCredentials.AddRange(credentialList.Where(x => string.IsNullOrEmpty(x.Username)).ToList());
                    break;
                case "Description":
                    /* Get a list of items that have a description and sort them by description
                     * then add a list of the rest of the items to the end of the list. */
                    sortedCredentials = credentialList.Where(x => !string.IsNullOrEmpty(x.Description)).OrderBy(x => x.Description).ToList();
                    sortedCredentials.AddRange(credentialList.Where(x => string.IsNullOrEmpty(x.Description)).ToList());
                    break;
                case "Credential Type":
                    sortedCredentials = credentialList.OrderBy(x => x.Credential_Name).ToList();
                    break;
            }
            return sortedCredentials;
        }
    }
}

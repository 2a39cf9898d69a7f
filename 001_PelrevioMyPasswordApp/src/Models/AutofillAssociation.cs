/*
 * Autofill links stored in Realm by Id, each tying a username, password id and URL to a use count;
 * the iOS wrapper adds an identity type.
 */
using Realms;

namespace Pelrevio.MyPasswordApp.Models
{
    public class AutofillAssociation : RealmObject
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Username { get; set; }
        public long Password_Id { get; set; }
        public string URL { get; set; }
        public long TimesUsed { get; set; }
    }

    public class iOSAutofillAssociation
    {
        public AutofillAssociation AutofillAssociation;

        //0 = Service idenntifier, 1 URL
        public int CredentialIdentityType;

        /// <summary>
        /// Starts with an empty association so a new wrapper has a non-null one to fill.
        /// </summary>
        public iOSAutofillAssociation()
        {
            AutofillAssociation = new AutofillAssociation();
        }
    }
}

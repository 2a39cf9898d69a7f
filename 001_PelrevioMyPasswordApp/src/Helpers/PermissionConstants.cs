/*
 * Gives each permission a long id. The values count up by one rather than by powers of two. Unlike
 * OrganizationFeatures, each value names a single permission and cannot be combined with bitwise
 * OR; for example, UserAdd | UserEdit gives 3, which is UserDisable's id.
 */
namespace Pelrevio.MyPasswordApp.Helpers
{
    /// <summary>
    /// Const values are copied into the calling code at build time, so changing a number here needs
    /// every assembly that uses it to be rebuilt.
    /// </summary>
    public static class PermissionConstants
    {
        /// <summary>
        /// Ids start at 1, so a value of 0 matches no permission in this class.
        /// </summary>
        public const long UserAdd = 1L;
        public const long UserEdit = 2L;
        public const long UserDisable = 3L;
        public const long ClientAdd = 4L;
        public const long ClientEdit = 5L;
        public const long ClientDisable = 6L;
        public const long ClientViewList = 7L;
        public const long ClientAssignUser = 8L;
        public const long PasswordAdd = 9L;
        public const long PasswordEdit = 10L;
        public const long PasswordArchive = 11L;
        /// <summary>
        /// No constant here takes 12; the ids jump from PasswordArchive's 11 to 13.
        /// </summary>
        public const long PasswordView = 13L;
        public const long PermissionView = 14L;
        public const long PermissionAdd = 15L;
        public const long PermissionEdit = 16L;
        public const long PermissionDelete = 17L;
        public const long OrganizationEdit = 18L;
        public const long OrganizationAdmin = 19L;
        public const long ReportPasswordStrength = 20L;
        public const long ReportPasswordUnchanged = 21L;
        /// <summary>
        /// This id is separate from ReportPasswordUnchanged above; the two similar names carry
        /// different ids, 21 and 22.
        /// </summary>
        public const long ReportUnchangedPassword = 22L;
        public const long ReportPasswordInputted = 23L;
        public const long ReportPasswordExported = 24L;
        public const long ReportPasswordHistory = 25L;
        public const long ReportAuditLog = 26L;
        /// <summary>
        /// Id 27 is skipped here and given to Manager below, so the constants are not listed in
        /// numeric order.
        /// </summary>
        public const long ReportLogin = 28L;
        public const long ReportAuditHistoryUser = 29L;
        public const long ReportAuditHistoryUserUnique = 30L;
        /// <summary>
        /// Manager's 27 falls between ReportAuditLog's 26 and ReportLogin's 28 above.
        /// </summary>
        public const long Manager = 27L;
        public const long ExportData = 31L;
        public const long ImportData = 32L;
        public const long ClientRestrictedAccess = 33L;
        public const long AdOnly = 34L;
        public const long PasswordClearFlags = 35L;
        public const long FolderAddEdit = 36L;
        public const long ClientAdministrator = 37L;
        public const long Share = 38L;
        public const long ChangeUserAdUsername = 39L;
        public const long ChangeUserAdPassword = 40L;
        public const long ChangeSelfAdPassword = 41L;
        public const long PsaSync = 42L;
        public const long Branding = 43L;
        public const long PaymentDetails = 44L;
        public const long Invoices = 45L;
        public const long CancelAccount = 46L;
        public const long ManageLockouts = 47L;
        public const long ManageAccessRequests = 48L;
        public const long DownloadMarketing = 49L;
        public const long AdSync = 50L;
        public const long ClientDefaultAccess = 51L;
        public const long CredentialTypeAddEdit = 52L;
        public const long ToolsAccess = 53L;
        public const long ToolsOrderSystem = 54L;
        public const long BlinkUserReset = 55L;
        public const long SiteAdministrator = 56L;
        public const long VaultAccess = 57L;
        public const long PluginAccess = 58L;
        public const long FileAddEdit = 59L;
        public const long FileView = 60L;
        public const long FileDelete = 61L;
        public const long FileFolderAddEdit = 62L;
        public const long FileFolderDelete = 63L;
        /// <summary>
        /// The Digidocs ids 64 to 66 are separate from the Document ids 73 to 75 further down.
        /// </summary>
        public const long DigidocsView = 64L;
        public const long DigidocsAddEdit = 65L;
        public const long DigidocsDelete = 66L;
        public const long SiteAdministratorDeluxe = 67L;
        public const long SiteUserAdd = 68L;
        public const long SiteUserEdit = 69L;
        public const long SiteUserDisable = 70L;
        public const long SecurityGroupManage = 71L;
        public const long SecurityGroupView = 72L;
        public const long DocumentAddEdit = 73L;
        public const long DocumentView = 74L;
        public const long DocumentDelete = 75L;
        public const long SslAddEdit = 76L;
        public const long SslView = 77L;
        public const long SslDelete = 78L;
        public const long SslViewLogs = 79L;
        public const long DomainAddEdit = 80L;
        public const long DomainView = 81L;
        public const long DomainDelete = 82L;
        public const long DomainViewLogs = 83L;
        public const long RmmActions = 84L;
        public const long TemplateAddEdit = 85L;
        public const long TemplateDelete = 86L;
        public const long PermissionFeatureRequestAccess = 87L;
        public const long ManageApis = 88L;
        public const long PublishItem = 89L;
        /// <summary>
        /// The ids jump from 89 to 128, so no constant in this class uses 90 through 127.
        /// </summary>
        public const long PasswordTotpAddRemove = 128L;
    }
}

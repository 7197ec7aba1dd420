// Stands in for Google.Apis.Gmail.v1 (not served): the Gmail service's OAuth scopes.
namespace Google.Apis.Gmail.v1
{
    public class GmailService
    {
        public static class Scope
        {
            /// <summary>
            /// Manage drafts and send e-mails.
            /// </summary>
            public static string GmailCompose = "https://www.googleapis.com/auth/gmail.compose";
        }
    }
}

// Stand-in for Microsoft.Office.Interop.Outlook. Outlook is a program these machines lack, so this
// holds only what OutlookUtilities calls: the session's accounts are a plain list that the caller
// fills, empty at first.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        public Session Session { get; } = new Session();
    }

    public class ApplicationClass : Application
    {
    }

    public class Session
    {
        public List<Account> Accounts { get; } = new List<Account>();
    }

    public class Account
    {
        public string SmtpAddress { get; set; }
    }
}

using System.IO;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using ZaltaLix.Controls;

namespace RenteMex.Tests
{
    public class UtilitiesTests
    {
        private static readonly string s_Long = Path.Combine("/projects", "site-survey", "2026", "december", "final", "points.csv");

        [Fact]
        public void EllipsisFilenameString_ShortensByItsRules()
        {
            // A path within maxLength - 3 characters comes back unchanged.
            string shortPath = Path.Combine("/a", "f.txt");
            Assert.Equal(shortPath, shortPath.EllipsisFilenameString());

            // Inner folders collapse to "..." until the path fits in 27 characters.
            Assert.Equal(Path.Combine("/projects", "...", "points.csv"), s_Long.EllipsisFilenameString());

            // With a callback only the callback decides, whatever maxLength says.
            Assert.Equal(s_Long, s_Long.EllipsisFilenameString(5, t => true));
            Assert.Equal(Path.Combine("/projects", "site-survey", "...", "points.csv"), s_Long.EllipsisFilenameString(callback: t => t.Length <= 40));

            // When nothing fits, the full path comes back rather than a partial form.
            Assert.Equal(s_Long, s_Long.EllipsisFilenameString(callback: t => false));
        }

        [Fact]
        public void GetSenderEmailAddresses_ListsEveryAccount()
        {
            OutlookUtilities outlook = new OutlookUtilities();
            Assert.True(outlook.OutlookFound);
            outlook.Application.Session.Accounts.Add(new Account { SmtpAddress = "survey@example.com" });
            outlook.Application.Session.Accounts.Add(new Account { SmtpAddress = "office@example.com" });

            Assert.Equal(new[] { "survey@example.com", "office@example.com" }, outlook.GetSenderEmailAddresses());
        }
    }
}

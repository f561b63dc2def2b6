using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhonebookServer.DataAPI;
using PhonebookServer.Utils;
using Xunit;

namespace PhonebookServer.Tests
{
    /// <summary>
    /// The contact files that the phone book page imports and exports.
    /// </summary>
    public class ContactFileTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "phonebook-contacts-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            File.Delete(file);
        }

        private static string Describe(DirectoryEntry c)
        {
            return string.Join("|", c.Name, c.Telephone, c.Mobile, c.Other, c.Ring, c.Group);
        }

        [Fact]
        public void XmlCsvAndVcfFilesGiveTheirContacts()
        {
            List<DirectoryEntry> contacts = new List<DirectoryEntry>
            {
                new DirectoryEntry { Name = "Ann", Telephone = "100", Mobile = "139", Other = "7", Ring = 2, Group = "Sales" },
                new DirectoryEntry { Name = "Ben", Telephone = "101", Ring = 0 },
            };
            // An exported XML file is read back whole; blank fields are left out of it.
            XmlUtils.CreateContacts(null, "A", contacts).Save(file);
            Assert.Equal(new[] { "Ann|100|139|7|2|Sales", "Ben|101|||0|" }, new XmlUtils(file).GetContacts().Select(Describe));

            // A CSV row needs six columns with a whole number for the ring; others are skipped.
            File.WriteAllLines(file, new[] { "name,telephone,mobile,other,ring,group", "\"Cy\",102,138,,1,Support", "Dee,103,,,x,", "Eve,104" });
            Assert.Equal(new[] { "Cy|102|138||1|Support" }, new CsvUtils(file).GetContacts().Select(Describe));

            File.WriteAllLines(file, new[] { "BEGIN:VCARD", "N:Fay", "TEL;TYPE=WORK:105", "EMAIL;TYPE=WORK:fay@example.com", "NOTE:desk", "TITLE:Ops", "END:VCARD", "BEGIN:VCARD", "N:Gus", "END:VCARD" });
            Assert.Equal(new[] { "Fay|105|105|desk|0|Ops", "Gus||||0|" }, new VcfUtils(file).GetContacts().Select(Describe));
        }
    }
}

/*
 * Checks what the program reads at start besides the database: its settings file and its English
 * and Chinese string dictionaries. The settings test opens PhonebookServer.exe.config through
 * TestDatabase.ProgramSettings and checks that each key exists, with fixed forms for DB_PATH and
 * PSW. The dictionary test loads each Lang XAML file from the test output folder. It checks that
 * every key is present and not empty, and that each log message holds its placeholders.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace PhonebookServer.Tests
{
    /// <summary>
    /// What the start reads besides the database: the settings and the two language dictionaries.
    /// </summary>
    [Collection("Database")]
    public class StartTests
    {
        [Fact]
        public void TheSettingsHoldEveryKeyThatTheProgramReadsOrWrites()
        {
            // App.config, copied as PhonebookServer.exe.config, the file ConfigUtil.SetAppConfig writes.
            KeyValueConfigurationCollection settings = TestDatabase.ProgramSettings();
            // The indexer returns null for a missing key, so each of the ten keys must be present,
            // even if its value is empty.
            foreach (string key in new[] { "DB_NAME", "DB_PATH", "DB_VER", "CREATE_TIME", "DB_INITED", "LANGUAGE", "SYS_VER", "PORT", "USN", "PSW" })
                Assert.NotNull(settings[key]);
            // The DB_PATH value must both begin and end with a slash.
            Assert.StartsWith("/", settings["DB_PATH"].Value);
            Assert.EndsWith("/", settings["DB_PATH"].Value);
            // The shipped PSW value is the empty string.
            Assert.Equal("", settings["PSW"].Value);
        }

        [Fact]
        public void BothDictionariesHoldEveryStringThatTheProgramLooksUp()
        {
            string[] keys =
            {
                "MSG_CLEAN_WARN", "MSG_CONTAIN_CTT", "MSG_COPYRIGHT", "MSG_DEL_WARN", "MSG_ROOTDIR_CTT", "MSG_SAME_CTT", "MSG_SAME_DIR",
                "STR_ADD", "STR_COPY", "STR_DEL", "STR_DIR", "STR_DIR_NEW", "STR_EDIT", "STR_EXPORT", "STR_FILE_PB", "STR_GRP",
                "STR_NAME", "STR_NO", "STR_OK", "STR_PHONE", "STR_ROOT", "STR_START", "STR_STOP", "STR_TIP", "STR_WARN", "STR_YES",
                "MSG_IMPORT_CTT", "MSG_STOP_SERVER", "MSG_ADD_AUTH",
            };
            // The log actions whose stored parameter fills _FLAG1_ (and _FLAG2_).
            string[] oneFlag = { "MSG_ADD_CTT", "MSG_MODIFY_CTT", "MSG_DEL_CTT", "MSG_DEL_ALLCTT", "MSG_ADD_TREEITEM", "MSG_DEL_TREEITEM", "MSG_START_SERVER" };
            // The x:Key attribute lives in the XAML language namespace. Without this namespace,
            // Attribute would return null for every element.
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            foreach (string culture in new[] { "en-US", "zh-CN" })
            {
                // The path is built from the test run's base directory, so both dictionaries must
                // be copied beside the test assembly.
                XDocument dictionary = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang", "Lang." + culture + ".xaml"));
                // ToDictionary throws on a repeated key or on an element without x:Key, so either
                // of these also fails the test.
                Dictionary<string, string> strings = dictionary.Root.Elements().ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
                // Except leaves the keys that the dictionary lacks, so an empty result means none
                // are missing. MSG_MODIFY_TREEITEM is added only for this check, because the lines
                // below test its placeholders separately.
                Assert.Empty(keys.Concat(oneFlag).Concat(new[] { "MSG_MODIFY_TREEITEM" }).Except(strings.Keys));
                Assert.All(keys.Concat(oneFlag), key => Assert.NotEqual("", strings[key]));
                // Each message with one parameter must contain _FLAG1_, while MSG_MODIFY_TREEITEM
                // must carry both _FLAG1_ and _FLAG2_.
                Assert.All(oneFlag, key => Assert.Contains("_FLAG1_", strings[key]));
                Assert.Contains("_FLAG1_", strings["MSG_MODIFY_TREEITEM"]);
                Assert.Contains("_FLAG2_", strings["MSG_MODIFY_TREEITEM"]);
            }
        }
    }
}

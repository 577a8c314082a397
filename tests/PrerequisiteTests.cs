/*
 * Tests for ReportViewerPrerequisite, all built through Host.Load the way an installer host would
 * configure it. StatusTests write Install values under
 * HKLM\Software\Microsoft\ReportViewer\<subkey> before reading Status, and delete that whole key
 * tree after each test. PrerequisiteTests check that host translations override the default texts,
 * that Prepare writes its settings and copies the assembly into an archive directory, and that the
 * VersionRequired converter maps descriptions to enum values.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using ReportViewer;
using SharpSetup.Prerequisites.Base;
using Xunit;

namespace ReportViewer.Tests
{
    static class Host
    {
        /// <summary>
        /// Configuration is set right after construction because Name reads its texts through it,
        /// as NameUsesDefaultTextsAndHostTranslationWins shows; archiveDirectory stays null unless
        /// a test needs Prepare.
        /// </summary>
        public static ReportViewerPrerequisite Load(ReportViwerVersion version, string archiveDirectory = null)
        {
            ReportViewerPrerequisite prerequisite = new ReportViewerPrerequisite { VersionRequired = version };
            // The name "reportviewer" is also the stem of the settings file that
            // PrepareWritesSettingsAndCopiesTheAssembly expects, reportviewer.sspf.
            prerequisite.Configuration = new PrerequisiteConfiguration(prerequisite) { Name = "reportviewer" };
            prerequisite.Configuration.Context.ArchiveDirectory = archiveDirectory;
            return prerequisite;
        }
    }

    public class StatusTests : IDisposable
    {
        /// <summary>
        /// Each URL is expected as the second line of a Missing description for its version.
        /// </summary>
        const string Url2008 = "http://download.microsoft.com/download/2/d/8/2d889b35-c4db-49c6-ae19-e5a0c7c2b24d/ReportViewer.exe";
        const string Url2010 = "http://download.microsoft.com/download/E/A/1/EA1BF9E8-D164-4354-8959-F96843DD8F46/ReportViewer.exe";

        /// <summary>
        /// CreateSubKey also opens the key when it already exists. An int install is stored as a
        /// DWORD and a string as a REG_SZ, so the tests cover both kinds. When subKey is given,
        /// install must not be null, because RegistryKey.SetValue rejects null.
        /// </summary>
        static PrerequisiteStatus Status(ReportViwerVersion version, string subKey = null, object install = null)
        {
            if (subKey != null)
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\ReportViewer\" + subKey))
                    key.SetValue("Install", install);
            return Host.Load(version).Status;
        }

        /// <summary>
        /// xUnit creates a new StatusTests instance for each test and disposes it afterwards, so
        /// every test starts without the ReportViewer key. Passing false means no exception is
        /// thrown when no key was written.
        /// </summary>
        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\ReportViewer", false);
        }

        [Fact]
        public void Status2008IsMissingWithDownloadAddressThenValidOnceInstalled()
        {
            // No subkey is written, so the status is read with the ReportViewer key absent.
            PrerequisiteStatus missing = Status(ReportViwerVersion.ReportViewer9);
            Assert.Equal(PrerequisiteStatusType.Missing, missing.Type);
            Assert.Equal("This program requires at least Microsoft Report Viewer Redistributable 2008." + Environment.NewLine + Url2008, missing.Description);

            // Status builds a new prerequisite, so it sees the value written just before.
            PrerequisiteStatus valid = Status(ReportViwerVersion.ReportViewer9, "v9.0", 1);
            Assert.Equal(PrerequisiteStatusType.Valid, valid.Type);
            Assert.Equal("Microsoft Report Viewer Redistributable 2008 is already installed on this computer.", valid.Description);
        }

        [Fact]
        public void Status2010IsValidWhenInstalled()
        {
            // A string "1" counts as installed just as the DWORD 1 does.
            PrerequisiteStatus status = Status(ReportViwerVersion.ReportViewer10, "v10.0", "1");
            Assert.Equal(PrerequisiteStatusType.Valid, status.Type);
            Assert.Equal("Microsoft Report Viewer Redistributable 2010 is already installed on this computer.", status.Description);
        }

        [Fact]
        public void Only2010InstalledMeetsThe2008Check()
        {
            // The check means "at least this version": an installed v10.0 satisfies a 2008
            // requirement.
            Assert.Equal(PrerequisiteStatusType.Valid, Status(ReportViwerVersion.ReportViewer9, "v10.0", 1).Type);
        }

        [Fact]
        public void Only2008InstalledFailsThe2010Check()
        {
            PrerequisiteStatus status = Status(ReportViwerVersion.ReportViewer10, "v9.0", 1);
            Assert.Equal(PrerequisiteStatusType.Missing, status.Type);
            Assert.Equal("This program requires at least Microsoft Report Viewer Redistributable 2010." + Environment.NewLine + Url2010, status.Description);
        }

        [Fact]
        public void EmptyInstallValueCountsAsNotInstalled()
        {
            // The key and its value exist but are empty, which still counts as missing.
            Assert.Equal(PrerequisiteStatusType.Missing, Status(ReportViwerVersion.ReportViewer10, "v10.0", "").Type);
        }
    }

    public class PrerequisiteTests
    {
        [Fact]
        public void NameUsesDefaultTextsAndHostTranslationWins()
        {
            ReportViewerPrerequisite prerequisite = Host.Load(ReportViwerVersion.ReportViewer10);
            // The version part comes from the default text under "reportviwer_" plus the enum
            // name.
            Assert.Equal("Minumun required Microsoft Report Viewer Redistributable Version (Microsoft Report Viewer Redistributable 2010)", prerequisite.Name);

            // Only the version's key is overridden, so the surrounding words still come from the
            // default texts.
            prerequisite.Configuration.Translations["reportviwer_ReportViewer10"] = "Report Viewer 2010";
            Assert.Equal("Minumun required Microsoft Report Viewer Redistributable Version (Report Viewer 2010)", prerequisite.Name);
        }

        [Fact]
        public void TranslatableStringsHoldTheDefaultTexts()
        {
            var strings = new ReportViewerPrerequisite().TranslatableStrings;
            Assert.Equal(5, strings.Count);
            Assert.Equal("This program requires at least {0}.", strings["Min_Required_Version"]);
            Assert.Equal("Microsoft Report Viewer Redistributable 2008", strings["reportviwer_ReportViewer9"]);
            Assert.Equal("Microsoft Report Viewer Redistributable 2010", strings["reportviwer_ReportViewer10"]);
        }

        [Fact]
        public void PrepareWritesSettingsAndCopiesTheAssembly()
        {
            string archive = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(archive);
            try
            {
                // Prepare runs twice into the same directory to check that a second run over
                // existing output still succeeds.
                Host.Load(ReportViwerVersion.ReportViewer10, archive).Prepare();
                Host.Load(ReportViwerVersion.ReportViewer10, archive).Prepare();

                XmlDocument settings = new XmlDocument();
                settings.Load(Path.Combine(archive, "reportviewer.sspf"));
                Assert.Equal("prerequisiteObject", settings.DocumentElement.LocalName);
                Assert.Equal("http://sharpsetup.eu/schemas/prerequisite/2011", settings.DocumentElement.NamespaceURI);
                // The root holds the enum name, not the description text the converter shows.
                Assert.Equal("ReportViewer10", settings.DocumentElement["VersionRequired"].InnerText);
                Assert.True(File.Exists(Path.Combine(archive, "ReportViewer.dll")));
            }
            finally
            {
                // The directory is removed even when an assertion fails.
                Directory.Delete(archive, true);
            }
        }

        [Fact]
        public void VersionRequiredConverterShowsAndTakesDescriptions()
        {
            TypeConverter converter = TypeDescriptor.GetProperties(typeof(ReportViewerPrerequisite))["VersionRequired"].Converter;
            Assert.Equal("Microsoft Report Viewer Redistributable 2010", converter.ConvertToString(ReportViwerVersion.ReportViewer10));
            Assert.Equal(ReportViwerVersion.ReportViewer9, converter.ConvertFromString("Microsoft Report Viewer Redistributable 2008"));
        }
    }
}

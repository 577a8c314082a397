/*
 * Checks whether a required version of a report viewer redistributable is registered on this
 * machine and reports the result as a setup prerequisite. VersionRequired, chosen in a property
 * grid, drives both the display name and the Status check, which reads installed versions from the
 * local machine registry and compares them with the requirement. Messages come from translation
 * keys that TranslatableStrings fills with default texts, and the constructor's name and
 * download-link tables feed both. Prepare writes the settings and this assembly into the archive
 * directory, while Download and Install do nothing.
 */
#region Using Directives

using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using SharpSetup.Prerequisites.Base;
using SharpSetup;
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Linq;
using System.Reflection;

#endregion

namespace ReportViewer
{
    [XmlRoot("prerequisiteObject", Namespace = "http://sharpsetup.eu/schemas/prerequisite/2011")]

    [SharpSetup.Prerequisites.Base.PrerequisiteId("reportviewer", "ReportViwer")]
    public class ReportViewerPrerequisite : PrerequisiteBase
    {
        /// <summary>
        /// Backing field for VersionRequired; until it is set it holds the first enum member,
        /// ReportViewer9.
        /// </summary>
        ReportViwerVersion versionRequired;
        private Dictionary<ReportViwerVersion, string> _versionNames = new Dictionary<ReportViwerVersion, string>();
        private Dictionary<ReportViwerVersion, string> _downloadUrls = new Dictionary<ReportViwerVersion, string>();

        /// <summary>
        /// Both tables get an entry for each of the two enum members. Status and
        /// TranslatableStrings index them, so a new enum member without entries here makes Status
        /// throw KeyNotFoundException.
        /// </summary>
        public ReportViewerPrerequisite()
            : base()
        {
            _versionNames.Add(ReportViwerVersion.ReportViewer9, "Microsoft Report Viewer Redistributable 2008");
            _versionNames.Add(ReportViwerVersion.ReportViewer10, "Microsoft Report Viewer Redistributable 2010");
            _downloadUrls.Add(ReportViwerVersion.ReportViewer9, "http://download.microsoft.com/download/2/d/8/2d889b35-c4db-49c6-ae19-e5a0c7c2b24d/ReportViewer.exe");
            _downloadUrls.Add(ReportViwerVersion.ReportViewer10, "http://download.microsoft.com/download/E/A/1/EA1BF9E8-D164-4354-8959-F96843DD8F46/ReportViewer.exe");
        }

        /// <summary>
        /// The converter is the nested closed type below; Category and Description place and
        /// explain the property in the grid.
        /// </summary>
        [TypeConverter(typeof(DescriptionAttributeEnumTypeConverter_ReportViwerVersion))]
        [Category("Check"), Description("Version of Microsoft Report Viewer to check for.")]
        public ReportViwerVersion VersionRequired
        {
            get { return versionRequired; }
            set { versionRequired = value; }
        }

        public override void Prepare()
        {
            // Settings are saved as Name + ".sspf" in the archive directory, next to a copy of
            // this assembly. A copy already there is overwritten.
            this.Configuration.Xml.Save(System.IO.Path.Combine(this.Configuration.Context.ArchiveDirectory, this.Configuration.Name + ".sspf"));
            System.IO.File.Copy(
                    System.Reflection.Assembly.GetExecutingAssembly().Location,
                    System.IO.Path.Combine(this.Configuration.Context.ArchiveDirectory, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location)), true);
        }

        /// <summary>
        /// Nothing is downloaded or installed here; a Missing status only shows the download link
        /// in its description.
        /// </summary>
        public override void Download()
        {
        }

        public override void Install()
        {
        }

        [Browsable(false)]
        public override string Name
        {
            // For ReportViewer10 the key "reportviwer_ReportViewer10" resolves to that version's
            // name, which goes into the {0} slot of the Min_ReportViewer_Version text.
            get { return string.Format(Configuration.GetTranslationOrDefault("Min_ReportViewer_Version"), Configuration.GetTranslationOrDefault("reportviwer_" + this.VersionRequired)); }
        }

        [Browsable(false)]
        public override PrerequisiteStatus Status
        {
            get
            {
                // OpenSubKey returns null when the key is absent, which means no versions are
                // registered.
                RegistryKey rVersions = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ReportViewer");
                // The result array has one slot per subkey and at least one, so Contains still
                // works when the key is missing or empty. Slots for subkeys without an Install
                // value stay null.
                string[] sVersionKeys = rVersions != null ? rVersions.GetSubKeyNames() : new string[] { string.Empty };
                string[] sInstalledVersions = new string[sVersionKeys.Length > 0 ? sVersionKeys.Length : 1];
                if (rVersions != null)
                {
                    for (int i = 0; i < sVersionKeys.Length; i++)
                    {
                        RegistryKey rTemp = rVersions.OpenSubKey(sVersionKeys[i]);
                        if (rTemp == null)
                            continue;
                        // A missing Install value reads as an empty string, so that subkey is not
                        // counted as installed.
                        string sInstall = rTemp.GetValue("Install", string.Empty).ToString();
                        rTemp.Close();
                        if (!string.IsNullOrEmpty(sInstall))
                        {
                            // A subkey named "v10.0" is stored as "10.0". Replace removes every
                            // 'v' in the name, not only a leading one.
                            sInstalledVersions[i] = sVersionKeys[i].Replace("v", string.Empty);

                        }
                    }
                    rVersions.Close();
                }

                PrerequisiteStatus oPrereqStatus = new PrerequisiteStatus();

                // Any value other than the two cases leaves the status as newly constructed.
                switch (VersionRequired)
                {
                    case ReportViwerVersion.ReportViewer9:
                        // A registered 10.0 also satisfies a 9 requirement, because the newer
                        // version is accepted.
                        if (!(sInstalledVersions.Contains("9.0") || sInstalledVersions.Contains("10.0")))
                        {
                            oPrereqStatus.Type = PrerequisiteStatusType.Missing;
                            // The description is the formatted requirement text, then a new line,
                            // then the download link for the required version.
                            oPrereqStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Min_Required_Version"), Configuration.GetTranslationOrDefault("reportviwer_" + this.VersionRequired)) + Environment.NewLine + _downloadUrls[ReportViwerVersion.ReportViewer9];
                        }
                        else
                        {
                            oPrereqStatus.Type = PrerequisiteStatusType.Valid;
                            oPrereqStatus.Description = string.Format(Configuration.GetTranslationOrDefault("ReportViewer_AlreadyInstalled"), _versionNames[ReportViwerVersion.ReportViewer9]);
                        }
                        break;
                    case ReportViwerVersion.ReportViewer10:
                        // Only an exact "10.0" entry satisfies this requirement.
                        if (!sInstalledVersions.Contains("10.0"))
                        {
                            oPrereqStatus.Type = PrerequisiteStatusType.Missing;
                            oPrereqStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Min_Required_Version"), Configuration.GetTranslationOrDefault("reportviwer_" + this.VersionRequired)) + Environment.NewLine + _downloadUrls[ReportViwerVersion.ReportViewer10];
                        }
                        else
                        {
                            oPrereqStatus.Type = PrerequisiteStatusType.Valid;
                            oPrereqStatus.Description = string.Format(Configuration.GetTranslationOrDefault("ReportViewer_AlreadyInstalled"), _versionNames[ReportViwerVersion.ReportViewer10]);
                        }
                        break;
                }
                return oPrereqStatus;
            }

        }

        [Browsable(false)]
        public override IDictionary<string, string> TranslatableStrings
        {
            get
            {
                // The indexer sets or overwrites the three fixed texts, but Add below throws if a
                // "reportviwer_" key is already present in the dictionary.
                IDictionary<string, string> translatable = base.TranslatableStrings;
                translatable["ReportViewer_AlreadyInstalled"] = "{0} is already installed on this computer.";
                translatable["Min_ReportViewer_Version"] = "Minumun required Microsoft Report Viewer Redistributable Version ({0})";
                translatable["Min_Required_Version"] = "This program requires at least {0}.";
                foreach (KeyValuePair<ReportViwerVersion, string> ReportViwerType in _versionNames)
                {
                    // This yields keys such as "reportviwer_ReportViewer9", which Name and Status
                    // look up.
                    translatable.Add("reportviwer_" + ReportViwerType.Key, ReportViwerType.Value);
                }
                return translatable;
            }
        }

        /// <summary>
        /// Closes the generic enum converter over ReportViwerVersion for the TypeConverter
        /// attribute on VersionRequired.
        /// </summary>
        private class DescriptionAttributeEnumTypeConverter_ReportViwerVersion : DescriptionAttributeEnumTypeConverter<ReportViwerVersion>
        {
        }
    }
    public enum ReportViwerVersion
    {
        /// <summary>
        /// These descriptions repeat the display names held in the constructor's table.
        /// </summary>
        [Description("Microsoft Report Viewer Redistributable 2008")]
        ReportViewer9,
        [Description("Microsoft Report Viewer Redistributable 2010")]
        ReportViewer10
    }
}

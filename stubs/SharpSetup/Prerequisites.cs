// Stand-in for the installer framework's prerequisite API, not that framework: only the members that
// the plug-in and the example call.

using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace SharpSetup.Prerequisites.Base
{
    public class PrerequisiteIdAttribute : Attribute
    {
        public PrerequisiteIdAttribute(string id, string name)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    public enum PrerequisiteStatusType
    {
        Missing,
        Valid
    }

    public class PrerequisiteStatus
    {
        public PrerequisiteStatusType Type { get; set; }
        public string Description { get; set; }
    }

    public abstract class PrerequisiteBase
    {
        [XmlIgnore]
        public PrerequisiteConfiguration Configuration { get; set; }

        public abstract void Prepare();
        public abstract void Download();
        public abstract void Install();
        public abstract string Name { get; }
        public abstract PrerequisiteStatus Status { get; }

        public virtual IDictionary<string, string> TranslatableStrings
        {
            get { return new Dictionary<string, string>(); }
        }
    }

    public class PrerequisiteContext
    {
        public string ArchiveDirectory { get; set; }
    }

    public class PrerequisiteConfiguration
    {
        private readonly PrerequisiteBase prerequisite;

        public PrerequisiteConfiguration(PrerequisiteBase prerequisite)
        {
            this.prerequisite = prerequisite;
            Context = new PrerequisiteContext();
            Translations = new Dictionary<string, string>();
        }

        public string Name { get; set; }
        public PrerequisiteContext Context { get; private set; }
        /// <summary>The host's translations; a key found here wins over the prerequisite's default text.</summary>
        public IDictionary<string, string> Translations { get; private set; }

        public XmlDocument Xml
        {
            get
            {
                XmlDocument document = new XmlDocument();
                using (XmlWriter writer = document.CreateNavigator().AppendChild())
                    new XmlSerializer(prerequisite.GetType()).Serialize(writer, prerequisite);
                return document;
            }
        }

        public string GetTranslationOrDefault(string key)
        {
            string translation;
            return Translations.TryGetValue(key, out translation) ? translation : prerequisite.TranslatableStrings[key];
        }
    }
}

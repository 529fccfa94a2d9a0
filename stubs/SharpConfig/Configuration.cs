// Stand-in for the SharpConfig library, which no registry here serves: an INI file of
// [Section] and Key=Value lines, with only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SharpConfig
{
    public class Configuration
    {
        private readonly List<Section> m_sections = new List<Section>();

        /// <summary>
        /// A missing section is created, so reading a setting of it throws instead.
        /// </summary>
        public Section this[string name]
        {
            get
            {
                Section section = m_sections.Find(s => s.Name == name);
                if (section == null)
                {
                    section = new Section(name);
                    m_sections.Add(section);
                }
                return section;
            }
        }

        public static Configuration LoadFromFile(string path)
        {
            var configuration = new Configuration();
            Section section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = configuration[line.Substring(1, line.Length - 2).Trim()];
                }
                else if (section != null && line.Contains("="))
                {
                    // Here a line that begins with ; or # but holds = becomes a setting, while
                    // SharpConfig reads such a line as a comment.
                    int eq = line.IndexOf('=');
                    section[line.Substring(0, eq).Trim()].StringValue = line.Substring(eq + 1).Trim();
                }
            }
            return configuration;
        }

        public void SaveToFile(string path)
        {
            var sb = new StringBuilder();
            foreach (Section section in m_sections)
            {
                sb.AppendLine("[" + section.Name + "]");
                foreach (Setting setting in section.Settings)
                {
                    sb.AppendLine(setting.Name + "=" + setting.StringValue);
                }
            }
            File.WriteAllText(path, sb.ToString());
        }
    }

    public class Section
    {
        public string Name { get; private set; }
        internal readonly List<Setting> Settings = new List<Setting>();

        internal Section(string name)
        {
            Name = name;
        }

        public Setting this[string name]
        {
            get
            {
                Setting setting = Settings.Find(s => s.Name == name);
                if (setting == null)
                {
                    setting = new Setting(name);
                    Settings.Add(setting);
                }
                return setting;
            }
        }
    }

    public class Setting
    {
        private string m_value;
        public string Name { get; private set; }

        internal Setting(string name)
        {
            Name = name;
        }

        public string StringValue
        {
            get
            {
                if (m_value == null)
                {
                    throw new InvalidOperationException("Setting '" + Name + "' has no value");
                }
                return m_value;
            }
            set { m_value = value ?? ""; }
        }

        public int IntValue
        {
            get { return int.Parse(StringValue); }
            set { m_value = value.ToString(); }
        }
    }
}

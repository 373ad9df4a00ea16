// Stand-in for the group policy engine (Citrix.GroupPolicy.Accessors, and PolicySettingAttribute
// and Phase in Citrix.Policies). The policy store is the text file that the environment variable
// GROUP_POLICY_FILE names, one "Name=value" a line; a setting that it lacks has its Default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Citrix.Policies
{
    /// <summary>
    /// The policy refresh phase in which a setting is applied.
    /// </summary>
    public enum Phase
    {
        /// <summary>The first refresh.</summary>
        FirstRefresh,
        /// <summary>The later phase.</summary>
        Whitegum
    }

    /// <summary>
    /// Describes one policy setting of an accessor property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PolicySettingAttribute : Attribute
    {
        /// <summary>The policy path of the setting.</summary>
        public string Path { get; set; }
        /// <summary>The value used when the store holds none.</summary>
        public object Default { get; set; }
        /// <summary>The refresh phase.</summary>
        public Phase Phase { get; set; }
        /// <summary>The name the setting is stored under.</summary>
        public string Value { get; set; }
    }
}

namespace Citrix.GroupPolicy.Accessors
{
    using Citrix.Policies;

    /// <summary>
    /// How settings are cached.
    /// </summary>
    public enum CacheSetting
    {
        /// <summary>Each read reads the store.</summary>
        None,
        /// <summary>The store is read once at Init, and again when it changes.</summary>
        PreLoad
    }

    /// <summary>
    /// How reads are locked.
    /// </summary>
    public enum LockSetting
    {
        /// <summary>No locking.</summary>
        None,
        /// <summary>Reads are locked.</summary>
        Locked
    }

    /// <summary>
    /// Raised when a policy change has been applied.
    /// </summary>
    public class PropertyChangeCompletedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Base of the generated accessors: finds a property's setting in the store.
    /// </summary>
    public class PolicySettingsBase
    {
        private string m_StorePath;
        private string m_StoreText;
        private Dictionary<string, string> m_Cache;
        private FileSystemWatcher m_Watcher;

        /// <summary>The cache mode, set before Init.</summary>
        public CacheSetting Caching { get; set; }

        /// <summary>The lock mode, set before Init.</summary>
        public LockSetting Locking { get; set; }

        /// <summary>The session whose settings are read, set before Init.</summary>
        public int ExplicitSession { get; set; }

        /// <summary>Raised after the store has changed.</summary>
        public event EventHandler<PropertyChangeCompletedEventArgs> PropertyChangeCompleted;

        /// <summary>
        /// Finds the store, preloads it when asked to, and watches it for changes.
        /// </summary>
        public void Init()
        {
            string path = Environment.GetEnvironmentVariable("GROUP_POLICY_FILE");
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            m_StorePath = System.IO.Path.GetFullPath(path);
            m_StoreText = ReadStoreText();
            if (Caching == CacheSetting.PreLoad)
            {
                m_Cache = ReadStore(m_StoreText);
            }
            m_Watcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(m_StorePath), System.IO.Path.GetFileName(m_StorePath));
            m_Watcher.Changed += OnStoreChanged;
            m_Watcher.Created += OnStoreChanged;
            m_Watcher.Deleted += OnStoreChanged;
            m_Watcher.Renamed += OnStoreChanged;
            m_Watcher.EnableRaisingEvents = true;
        }

        private void OnStoreChanged(object sender, FileSystemEventArgs e)
        {
            // One write brings several file events: only a change of the store's text is a policy
            // change, and changes are raised one at a time.
            lock (m_Watcher)
            {
                string text = ReadStoreText();
                if (text == m_StoreText)
                {
                    return;
                }
                m_StoreText = text;
                if (m_Cache != null)
                {
                    m_Cache = ReadStore(text);
                }
                EventHandler<PropertyChangeCompletedEventArgs> handler = PropertyChangeCompleted;
                if (handler != null)
                {
                    handler(this, new PropertyChangeCompletedEventArgs());
                }
            }
        }

        private string ReadStoreText()
        {
            try
            {
                return m_StorePath != null && File.Exists(m_StorePath) ? File.ReadAllText(m_StorePath) : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static Dictionary<string, string> ReadStore(string text)
        {
            Dictionary<string, string> store = new Dictionary<string, string>();
            foreach (string line in (text ?? "").Split('\n'))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    store[line.Substring(0, split).Trim()] = line.Substring(split + 1).TrimEnd('\r');
                }
            }
            return store;
        }

        /// <summary>
        /// Reads the setting of the named property: the stored value, else the attribute's Default,
        /// converted to T.
        /// </summary>
        protected T FindSetting<T>(string propertyName)
        {
            PolicySettingAttribute attribute = (PolicySettingAttribute)Attribute.GetCustomAttribute(GetType().GetProperty(propertyName), typeof(PolicySettingAttribute));
            string stored;
            object value = (m_Cache ?? ReadStore(ReadStoreText())).TryGetValue(attribute.Value, out stored) ? stored : attribute.Default;
            if (value is bool)
            {
                value = (bool)value ? 1 : 0;
            }
            if (value is T)
            {
                return (T)value;
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), (string)value);
            }
            if (typeof(T) == typeof(IEnumerable<string>))
            {
                return (T)(object)((string)value).Split(';');
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

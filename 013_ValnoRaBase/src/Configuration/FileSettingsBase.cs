namespace ValnoRa.Base.Configuration
{
    using System.IO;
    using ValnoRa.Base.ComponentModel;

    /// <summary>
    /// Settings kept in a Props file: read when made and on Reload (a property the file lacks
    /// takes its DefaultValue), written by Save. With backups, Save first keeps the previous file
    /// as .bak, which Props reads when the file itself is damaged.
    /// </summary>
    public abstract class FileSettingsBase : PropsSettingsBase
    {
        private readonly bool keepBackup;

        protected FileSettingsBase(string path)
            : this(path, true)
        {
        }

        protected FileSettingsBase(string path, bool keepBackup)
        {
            this.Path = path;
            this.keepBackup = keepBackup;
            this.Reload();
        }

        [Ignore]
        public string Path { get; private set; }

        public override Props GetProps()
        {
            return new Props(this.Path);
        }

        public virtual void Save()
        {
            var props = new Props();
            foreach (var pi in this.GetAutoSetProperties())
            {
                props.SetProperty(pi.Name, pi.GetValue(this, null));
            }
            if (this.keepBackup && File.Exists(this.Path))
            {
                File.Copy(this.Path, this.Path + ".bak", true);
            }
            props.Save(this.Path);
        }
    }
}

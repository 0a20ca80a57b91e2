/*
 * Plain holder for an id and a version string, set through the properties or the two-argument
 * constructor; the parameterless constructor leaves both null.
 */
namespace WpfApplication2 {
    public class VersionSchema {
        private string id;

        public string Id {
            get { return id; }
            set { id = value; }
        }

        private string version;

        public string Version {
            get { return version; }
            set { version = value; }
        }

        public VersionSchema() {
        }

        public VersionSchema(string id, string version) {
            this.id = id;
            this.version = version;
        }
    }
}

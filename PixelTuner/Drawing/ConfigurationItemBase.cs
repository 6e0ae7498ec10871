/*
 * Abstract base for named configuration items whose Name serializes as an XML attribute. The
 * parameterless constructor, which XmlSerializer requires, starts with an empty name. Subclasses
 * supply Clone.
 */
using System.Xml.Serialization;

namespace PixelTuner.Drawing {
    public abstract class ConfigurationItemBase {

        private string _name;

        [XmlAttribute]
        public virtual string Name {
            get { return _name; }
            set {
                if (_name != value) {
                    _name = value;
                }
            }
        }

        public ConfigurationItemBase() : this("") { }

        public ConfigurationItemBase(string name) {
            _name = name;
        }

        public abstract ConfigurationItemBase Clone();
    }
}

// Stand-in for the Workspace docking library's layout serializer, which no registry here serves:
// the layout is the list of panes by ContentId, marking the ones on top.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Workspace.Layout.Serialization
{
    /// <summary>
    /// Writes a DockingManager's layout to an XML file and reads it back.
    /// </summary>
    public class XmlLayoutSerializer
    {
        private readonly DockingManager _manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Raised by Deserialize for each pane read; the handler may replace args.Content.
        /// </summary>
        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(string filepath)
        {
            XElement layout = new XElement("Layout");
            foreach (object content in _manager.Panes)
            {
                layout.Add(new XElement("Pane",
                    new XAttribute("ContentId", DockingManager.ContentIdOf(content) ?? ""),
                    new XAttribute("Shown", _manager.IsShown(content))));
            }
            layout.Save(filepath);
        }

        /// <summary>
        /// Finds each pane read among the manager's panes by ContentId (Content is null when none
        /// matches) and puts the ones marked on top back on top.
        /// </summary>
        public void Deserialize(string filepath)
        {
            foreach (XElement pane in XElement.Load(filepath).Elements("Pane"))
            {
                string contentId = (string)pane.Attribute("ContentId");
                LayoutSerializationCallbackEventArgs args = new LayoutSerializationCallbackEventArgs(
                    _manager.Panes.FirstOrDefault(c => DockingManager.ContentIdOf(c) == contentId));
                if (LayoutSerializationCallback != null)
                {
                    LayoutSerializationCallback(this, args);
                }
                if (args.Content != null && (bool)pane.Attribute("Shown"))
                {
                    _manager.Show(args.Content);
                }
            }
        }
    }

    public class LayoutSerializationCallbackEventArgs : EventArgs
    {
        public LayoutSerializationCallbackEventArgs(object content)
        {
            Content = content;
        }

        /// <summary>
        /// The pane's content.
        /// </summary>
        public object Content { get; set; }
    }
}

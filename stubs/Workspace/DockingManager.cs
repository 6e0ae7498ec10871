// Stand-in for the Workspace docking library, which no registry here serves: the tool panes sit in
// tabs at the left, the documents in tabs beside them, a splitter between. Each pane is shown
// through LayoutItemTemplateSelector; a tool pane's tab shows its Title and a document's tab its
// FileName (so it follows Open, Save as and changes); each document keeps a view
// of its own, and its tab only picks which view is shown.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Workspace
{
    /// <summary>
    /// Shows the documents and tool panes it is given; ActiveContent is the document on top.
    /// </summary>
    public class DockingManager : UserControl
    {
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            "DocumentsSource", typeof(IEnumerable), typeof(DockingManager));

        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(
            "AnchorablesSource", typeof(IEnumerable), typeof(DockingManager));

        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(
            "ActiveContent", typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty LayoutItemTemplateSelectorProperty = DependencyProperty.Register(
            "LayoutItemTemplateSelector", typeof(DataTemplateSelector), typeof(DockingManager));

        internal readonly TabControl Documents = new TabControl();
        internal readonly TabControl Anchorables = new TabControl { TabStripPlacement = Dock.Bottom };
        private readonly ItemsControl _views = new ItemsControl
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)))
        };

        public DockingManager()
        {
            Documents.DisplayMemberPath = "FileName";
            Anchorables.DisplayMemberPath = "Title";
            Documents.ContentTemplate = new DataTemplate();
            Anchorables.SetBinding(TabControl.ContentTemplateSelectorProperty,
                new Binding("LayoutItemTemplateSelector") { Source = this });
            Documents.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("DocumentsSource") { Source = this });
            _views.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("DocumentsSource") { Source = this });
            _views.SetBinding(ItemsControl.ItemTemplateSelectorProperty,
                new Binding("LayoutItemTemplateSelector") { Source = this });
            _views.ItemContainerGenerator.StatusChanged += (s, e) => ShowActiveView();
            Documents.SelectionChanged += (s, e) => ShowActiveView();
            Documents.SetBinding(Selector.SelectedItemProperty,
                new Binding("ActiveContent") { Source = this, Mode = BindingMode.TwoWay });
            Anchorables.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("AnchorablesSource") { Source = this });

            GridSplitter splitter = new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid.SetColumn(splitter, 1);
            DockPanel.SetDock(Documents, Dock.Top);
            DockPanel documents = new DockPanel();
            documents.Children.Add(Documents);
            documents.Children.Add(_views);
            Grid.SetColumn(documents, 2);

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Children.Add(Anchorables);
            grid.Children.Add(splitter);
            grid.Children.Add(documents);
            Content = grid;
        }

        public IEnumerable DocumentsSource
        {
            get { return (IEnumerable)GetValue(DocumentsSourceProperty); }
            set { SetValue(DocumentsSourceProperty, value); }
        }

        public IEnumerable AnchorablesSource
        {
            get { return (IEnumerable)GetValue(AnchorablesSourceProperty); }
            set { SetValue(AnchorablesSourceProperty, value); }
        }

        public object ActiveContent
        {
            get { return GetValue(ActiveContentProperty); }
            set { SetValue(ActiveContentProperty, value); }
        }

        public DataTemplateSelector LayoutItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(LayoutItemTemplateSelectorProperty); }
            set { SetValue(LayoutItemTemplateSelectorProperty, value); }
        }

        private void ShowActiveView()
        {
            foreach (object item in _views.Items)
            {
                UIElement view = _views.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                if (view != null)
                {
                    view.Visibility = item == Documents.SelectedItem ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The documents and the tool panes.
        /// </summary>
        internal IEnumerable<object> Panes
        {
            get { return Documents.Items.Cast<object>().Concat(Anchorables.Items.Cast<object>()); }
        }

        /// <summary>
        /// Whether the pane is the one on top in its tabs.
        /// </summary>
        internal bool IsShown(object content)
        {
            return content == Documents.SelectedItem || content == Anchorables.SelectedItem;
        }

        /// <summary>
        /// Puts the pane on top in its tabs.
        /// </summary>
        internal void Show(object content)
        {
            TabControl tabs = Documents.Items.Contains(content) ? Documents : Anchorables;
            tabs.SetCurrentValue(Selector.SelectedItemProperty, content);
        }

        /// <summary>
        /// The pane's ContentId property, or null when it has none.
        /// </summary>
        internal static string ContentIdOf(object content)
        {
            PropertyInfo property = content.GetType().GetProperty("ContentId");
            return property == null ? null : property.GetValue(content) as string;
        }
    }
}

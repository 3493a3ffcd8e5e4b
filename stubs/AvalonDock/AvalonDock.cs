// AvalonDock 1.x の代役（stand-in）。どのレジストリからも手に入らないので、ValviRel の MainWindow が
// 使うものだけを持つ: DockingManager, ResizingPanel, DocumentPane, DocumentContent。
// ドキュメントはタブとして並び、レイアウトは開いているドキュメントの順番とアクティブなものだけを保存する。
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;

namespace AvalonDock
{
    /// <summary>
    /// 中身（ResizingPanel）の中の DocumentPane を管理する。
    /// </summary>
    public class DockingManager : ContentControl
    {
        /// <summary>
        /// 中身の論理ツリーにある DocumentPane を順に返す。
        /// </summary>
        IEnumerable<DocumentPane> panes(object element)
        {
            var pane = element as DocumentPane;
            if (pane != null)
            {
                yield return pane;
                yield break;
            }
            var dependencyObject = element as DependencyObject;
            if (dependencyObject == null)
                yield break;
            foreach (var child in LogicalTreeHelper.GetChildren(dependencyObject))
            {
                foreach (var childPane in panes(child))
                    yield return childPane;
            }
        }

        internal DocumentPane MainDocumentPane
        {
            get { return panes(Content).FirstOrDefault(); }
        }

        public IEnumerable<DocumentContent> Documents
        {
            get { return panes(Content).SelectMany(p => p.Items.OfType<DocumentContent>()).ToArray(); }
        }

        /// <summary>
        /// 設定すると、そのドキュメントのタブを選ぶ。
        /// </summary>
        public DocumentContent ActiveContent
        {
            get
            {
                var pane = MainDocumentPane;
                return pane == null ? null : pane.SelectedItem as DocumentContent;
            }
            set
            {
                var pane = panes(Content).FirstOrDefault(p => p.Items.Contains(value));
                if (pane != null)
                    pane.SelectedItem = value;
            }
        }

        /// <summary>
        /// 開いているドキュメントの名前を順に、アクティブなものと一緒に書き出す。
        /// </summary>
        public void SaveLayout(string path)
        {
            // AvalonDock also writes pane sizes and docked and floating content. None of that is
            // recorded here, so RestoreLayout cannot bring it back.
            var active = ActiveContent;
            new XElement("Layout",
                new XAttribute("Active", active == null ? "" : active.Name),
                Documents.Select(d => new XElement("Document", new XAttribute("Name", d.Name)))
            ).Save(path);
        }

        /// <summary>
        /// 開いているドキュメントを保存した順に並べ直し、保存したときのアクティブなものを選ぶ。
        /// 保存されていないドキュメントはその後ろに残る。
        /// </summary>
        public void RestoreLayout(string path)
        {
            var layout = XElement.Load(path);
            var pane = MainDocumentPane;
            if (pane == null)
                return;
            var index = 0;
            foreach (var name in layout.Elements("Document").Select(e => (string)e.Attribute("Name")))
            {
                var document = Documents.FirstOrDefault(d => d.Name == name);
                if (document == null)
                    continue;
                document.Detach();
                pane.Items.Insert(index++, document);
            }
            var active = Documents.FirstOrDefault(d => d.Name == (string)layout.Attribute("Active"));
            if (active != null)
                ActiveContent = active;
        }
    }

    /// <summary>
    /// 子を Orientation の向きに等分して並べる。
    /// </summary>
    public class ResizingPanel : UniformGrid
    {
        Orientation _orientation;

        /// <summary>
        /// AvalonDock's ResizingPanel puts draggable splitters between its children. This one only
        /// sets a one-row or one-column UniformGrid, so the shares stay equal and cannot be
        /// dragged.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                Rows = value == Orientation.Horizontal ? 1 : 0;
                Columns = value == Orientation.Horizontal ? 0 : 1;
            }
        }
    }

    /// <summary>
    /// ドキュメントをタブで表示する。
    /// </summary>
    public class DocumentPane : TabControl
    {
    }

    /// <summary>
    /// DocumentPane の一つのタブ。タイトルがタブの見出しになる。
    /// </summary>
    public class DocumentContent : TabItem
    {
        public string Title
        {
            get { return Header as string; }
            set { Header = value; }
        }

        internal void Detach()
        {
            var pane = Parent as DocumentPane;
            if (pane != null)
                pane.Items.Remove(this);
        }

        /// <summary>
        /// まだどのペインにもなければ manager の最初の DocumentPane に入れ、アクティブにする。
        /// </summary>
        public void Show(DockingManager manager)
        {
            if (!manager.Documents.Contains(this))
                manager.MainDocumentPane.Items.Add(this);
            manager.ActiveContent = this;
        }
    }
}

// Stand-in for BrightIdeasSoftware's ObjectListView, which no package registry serves: a small
// owner-drawn ListView with only the members AlsaVia.GUI uses. Rows come from model objects
// through each column's AspectName or AspectGetter; a column may draw through a BarRenderer or as
// a button that raises ButtonClick; a click on a sortable column's header sorts the rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);

    public delegate string AspectToStringConverterDelegate(object value);

    public delegate object ImageGetterDelegate(object rowObject);

    public class ObjectListView : ListView, ISupportInitialize
    {
        private readonly List<object> objects = new List<object>();
        private OLVColumn sortColumn;
        private bool sortDescending;

        public ObjectListView()
        {
            OwnerDraw = true;
            DrawColumnHeader += (sender, e) => e.DrawDefault = true;
            DrawItem += (sender, e) => e.DrawDefault = false;
            DrawSubItem += OnDrawSubItem;
            MouseClick += OnMouseClick;
            ColumnClick += OnColumnClick;
        }

        public event EventHandler<CellClickEventArgs> ButtonClick = delegate { };

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();

        /// <summary>
        /// No cell editing exists in this stub, so this is never read; in ObjectListView it makes
        /// the cell editor fill the whole cell.
        /// </summary>
        public bool CellEditUseWholeCell { get; set; }

        /// <summary>
        /// Only stored in this stub, whereas ObjectListView uses RowHeight to set the height of its
        /// rows.
        /// </summary>
        public int RowHeight { get; set; }

        public bool UseAlternatingBackColors { get; set; }

        public bool UseNotifyPropertyChanged { get; set; }

        public IReadOnlyList<object> Objects => objects;

        public void SetObjects(IEnumerable modelObjects)
        {
            var models = modelObjects.Cast<object>().ToList();
            InvokeIfRequired(() =>
            {
                foreach (var model in objects)
                    Unsubscribe(model);
                objects.Clear();
                Items.Clear();
                models.ForEach(AddRow);
            });
        }

        public void AddObject(object modelObject)
        {
            InvokeIfRequired(() => AddRow(modelObject));
        }

        /// <summary>
        /// Reads the row of the model object again and redraws it.
        /// </summary>
        public void RefreshObject(object modelObject)
        {
            InvokeIfRequired(() =>
            {
                var index = objects.IndexOf(modelObject);
                if (index < 0)
                    return;
                FillItem((OLVListItem)Items[index]);
                Invalidate(Items[index].Bounds);
            });
        }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Columns that fill free space share the width the other columns leave.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            var columns = Columns.OfType<OLVColumn>().ToList();
            var filling = columns.Where(c => c.FillsFreeSpace).ToList();
            if (filling.Count == 0)
                return;
            var free = ClientSize.Width - columns.Where(c => !c.FillsFreeSpace).Sum(c => c.Width) - 4;
            filling.ForEach(c => c.Width = Math.Max(c.MinimumWidth > 0 ? c.MinimumWidth : 50, free / filling.Count));
        }

        public void EndInit()
        {
        }

        private void AddRow(object model)
        {
            objects.Add(model);
            var item = new OLVListItem(model);
            FillItem(item);
            Items.Add(item);
            if (UseNotifyPropertyChanged && model is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += OnModelPropertyChanged;
        }

        private void Unsubscribe(object model)
        {
            if (model is INotifyPropertyChanged notifying)
                notifying.PropertyChanged -= OnModelPropertyChanged;
        }

        private void FillItem(OLVListItem item)
        {
            var columns = Columns.OfType<OLVColumn>().ToList();
            while (item.SubItems.Count < columns.Count)
                item.SubItems.Add("");
            for (var i = 0; i < columns.Count; i++)
            {
                item.SubItems[i].Text = columns[i].GetStringValue(item.RowObject);
                if (i == 0 && columns[i].ImageGetter?.Invoke(item.RowObject) is string imageKey)
                    item.ImageKey = imageKey;
            }
            if (UseAlternatingBackColors && item.Index % 2 == 1)
                item.BackColor = Color.FromArgb(240, 240, 255);
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsDisposed)
                RefreshObject(sender);
        }

        private void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            var column = (OLVColumn)Columns[e.ColumnIndex];
            var item = (OLVListItem)e.Item;
            e.DrawBackground();
            if (e.ColumnIndex == 0 && SmallImageList != null && SmallImageList.Images.ContainsKey(item.ImageKey))
                e.Graphics.DrawImage(SmallImageList.Images[item.ImageKey], e.Bounds.X + 2, e.Bounds.Y + 2);
            if (column.Renderer != null)
            {
                column.Renderer.Prepare(item, column, e.SubItem.Font ?? Font);
                column.Renderer.Render(e.Graphics, e.Bounds);
            }
            else if (column.IsButton)
            {
                if (!string.IsNullOrEmpty(e.SubItem.Text))
                    ButtonRenderer.DrawButton(e.Graphics, column.GetButtonBounds(e.Bounds), e.SubItem.Text, Font, false, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
            }
            else
            {
                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, e.Bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            var hit = HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null)
                return;
            var columnIndex = hit.Item.SubItems.IndexOf(hit.SubItem);
            if (columnIndex < 0 || !(Columns[columnIndex] is OLVColumn column) || !column.IsButton || string.IsNullOrEmpty(hit.SubItem.Text))
                return;
            ButtonClick(this, new CellClickEventArgs(hit.Item.Index, columnIndex, ((OLVListItem)hit.Item).RowObject));
        }

        /// <summary>
        /// A click on a sortable column's header orders the rows by that column; the next click
        /// on it reverses the order.
        /// </summary>
        private void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (!(Columns[e.Column] is OLVColumn column) || !column.Sortable)
                return;
            sortDescending = column == sortColumn && !sortDescending;
            sortColumn = column;
            SetObjects(sortDescending ? objects.OrderByDescending(column.GetValue).ToList() : objects.OrderBy(column.GetValue).ToList());
        }

        private void InvokeIfRequired(Action action)
        {
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }
    }

    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject)
        {
            RowObject = rowObject;
        }

        public object RowObject { get; }
    }

    public class OLVColumn : ColumnHeader
    {
        public enum ButtonSizingMode
        {
            TextBounds,
            FixedBounds,
            CellBounds
        }

        public string AspectName { get; set; }

        public AspectGetterDelegate AspectGetter { get; set; }

        public AspectToStringConverterDelegate AspectToStringConverter { get; set; }

        public ImageGetterDelegate ImageGetter { get; set; }

        public BarRenderer Renderer { get; set; }

        /// <summary>
        /// Groupable, Hideable and ShowTextInHeader are only stored here; in ObjectListView,
        /// ShowTextInHeader set to false leaves the header text out.
        /// </summary>
        public bool Groupable { get; set; } = true;

        public bool Sortable { get; set; } = true;

        public bool Hideable { get; set; } = true;

        public bool ShowTextInHeader { get; set; } = true;

        public bool FillsFreeSpace { get; set; }

        /// <summary>
        /// Never enforced in this stub, while ObjectListView keeps the column from growing wider
        /// than this.
        /// </summary>
        public int MaximumWidth { get; set; } = -1;

        public int MinimumWidth { get; set; } = -1;

        public bool IsButton { get; set; }

        /// <summary>
        /// ButtonPadding and ButtonSizing are ignored in this stub, where a button always fills the
        /// cell less CellPadding; ObjectListView sizes buttons from these settings.
        /// </summary>
        public Size ButtonPadding { get; set; }

        public ButtonSizingMode ButtonSizing { get; set; }

        public Rectangle? CellPadding { get; set; }

        public object GetValue(object rowObject)
        {
            if (AspectGetter != null)
                return AspectGetter(rowObject);
            return string.IsNullOrEmpty(AspectName) ? null : rowObject?.GetType().GetProperty(AspectName)?.GetValue(rowObject);
        }

        public string GetStringValue(object rowObject)
        {
            var value = GetValue(rowObject);
            return AspectToStringConverter != null ? AspectToStringConverter(value) : Convert.ToString(value);
        }

        internal Rectangle GetButtonBounds(Rectangle cellBounds)
        {
            var padding = CellPadding ?? Rectangle.Empty;
            // Rows lower than the padding allows keep the button at the row's full height.
            var vertical = cellBounds.Height - padding.Y - padding.Height < 14 ? 0 : padding.Y;
            return new Rectangle(cellBounds.X + padding.X, cellBounds.Y + vertical,
                Math.Max(0, cellBounds.Width - padding.X - padding.Width), Math.Max(0, cellBounds.Height - (vertical == 0 ? 0 : padding.Y + padding.Height)));
        }
    }

    /// <summary>
    /// Draws the cell's numeric aspect as a progress bar from 0 to 100.
    /// </summary>
    public class BarRenderer
    {
        public int MaximumWidth { get; set; } = 100;

        public int MaximumValue { get; set; } = 100;

        public object RowObject => ListItem?.RowObject;

        public OLVListItem ListItem { get; private set; }

        public OLVColumn Column { get; private set; }

        protected Font Font { get; private set; }

        internal void Prepare(OLVListItem listItem, OLVColumn column, Font font)
        {
            ListItem = listItem;
            Column = column;
            Font = font;
        }

        public virtual void Render(Graphics g, Rectangle r)
        {
            var value = Convert.ToDouble(Column.GetValue(RowObject) ?? 0);
            var frame = new Rectangle(r.X + 2, r.Y + 4, Math.Min(MaximumWidth, r.Width) - 4, r.Height - 8);
            g.FillRectangle(SystemBrushes.Window, frame);
            var fill = (int)(frame.Width * Math.Max(0, Math.Min(value, MaximumValue)) / MaximumValue);
            g.FillRectangle(Brushes.ForestGreen, frame.X, frame.Y, fill, frame.Height);
            g.DrawRectangle(SystemPens.ControlDark, frame);
        }

        /// <summary>
        /// Draws the text of GetText instead of the bar.
        /// </summary>
        public void StandardRender(Graphics g, Rectangle r)
        {
            TextRenderer.DrawText(g, GetText() ?? "", Font ?? SystemFonts.DefaultFont, r, SystemColors.ControlText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected virtual string GetText()
        {
            return Convert.ToString(Column?.GetValue(RowObject));
        }
    }

    public class CellClickEventArgs : EventArgs
    {
        public CellClickEventArgs(int rowIndex, int columnIndex, object model)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            Model = model;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }

        public object Model { get; }
    }
}

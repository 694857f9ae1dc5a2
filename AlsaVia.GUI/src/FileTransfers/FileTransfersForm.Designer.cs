namespace AlsaVia.GUI.FileTransfers
{
  partial class FileTransfersForm
  {
    private System.ComponentModel.IContainer components;
    private BrightIdeasSoftware.ObjectListView fileTransfersObjectListView;
    private BrightIdeasSoftware.OLVColumn transferTypeColumn;
    private System.Windows.Forms.ImageList smallImageList;
    private BrightIdeasSoftware.OLVColumn descriptionColumn;
    private BrightIdeasSoftware.OLVColumn progressColumn;
    private BrightIdeasSoftware.OLVColumn cancellationColumn;
    private BrightIdeasSoftware.OLVColumn startedTimeColumn;

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileTransfersForm));
      this.fileTransfersObjectListView = new BrightIdeasSoftware.ObjectListView();
      this.transferTypeColumn = new BrightIdeasSoftware.OLVColumn();
      this.startedTimeColumn = new BrightIdeasSoftware.OLVColumn();
      this.descriptionColumn = new BrightIdeasSoftware.OLVColumn();
      this.progressColumn = new BrightIdeasSoftware.OLVColumn();
      this.cancellationColumn = new BrightIdeasSoftware.OLVColumn();
      this.smallImageList = new System.Windows.Forms.ImageList(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.fileTransfersObjectListView)).BeginInit();
      this.SuspendLayout();
      // 
      // fileTransfersObjectListView
      // 
      this.fileTransfersObjectListView.AllColumns.Add(this.transferTypeColumn);
      this.fileTransfersObjectListView.AllColumns.Add(this.startedTimeColumn);
      this.fileTransfersObjectListView.AllColumns.Add(this.descriptionColumn);
      this.fileTransfersObjectListView.AllColumns.Add(this.progressColumn);
      this.fileTransfersObjectListView.AllColumns.Add(this.cancellationColumn);
      this.fileTransfersObjectListView.CellEditUseWholeCell = false;
      this.fileTransfersObjectListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        this.transferTypeColumn,
        this.startedTimeColumn,
        this.descriptionColumn,
        this.progressColumn,
        this.cancellationColumn});
      this.fileTransfersObjectListView.Cursor = System.Windows.Forms.Cursors.Default;
      this.fileTransfersObjectListView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.fileTransfersObjectListView.FullRowSelect = true;
      this.fileTransfersObjectListView.HideSelection = false;
      this.fileTransfersObjectListView.Location = new System.Drawing.Point(0, 0);
      this.fileTransfersObjectListView.Name = "fileTransfersObjectListView";
      this.fileTransfersObjectListView.RowHeight = 32;
      this.fileTransfersObjectListView.Size = new System.Drawing.Size(1002, 712);
      this.fileTransfersObjectListView.SmallImageList = this.smallImageList;
      this.fileTransfersObjectListView.TabIndex = 0;
      this.fileTransfersObjectListView.UseAlternatingBackColors = true;
      this.fileTransfersObjectListView.UseCompatibleStateImageBehavior = false;
      this.fileTransfersObjectListView.UseNotifyPropertyChanged = true;
      this.fileTransfersObjectListView.View = System.Windows.Forms.View.Details;
      this.fileTransfersObjectListView.ButtonClick += new System.EventHandler<BrightIdeasSoftware.CellClickEventArgs>(this.OnFileTransfersListViewButtonClick);
      // 
      // transferTypeColumn
      // 
      this.transferTypeColumn.Groupable = false;
      this.transferTypeColumn.MaximumWidth = 32;
      this.transferTypeColumn.MinimumWidth = 32;
      this.transferTypeColumn.ShowTextInHeader = false;
      this.transferTypeColumn.Sortable = false;
      this.transferTypeColumn.Text = "Transfer Type";
      this.transferTypeColumn.Width = 32;
      // 
      // startedTimeColumn
      // 
      this.startedTimeColumn.AspectName = "Started";
      this.startedTimeColumn.Text = "Started";
      this.startedTimeColumn.Width = 150;
      // 
      // descriptionColumn
      // 
      this.descriptionColumn.AspectName = "Description";
      this.descriptionColumn.FillsFreeSpace = true;
      this.descriptionColumn.Text = "Description";
      this.descriptionColumn.Width = 495;
      // 
      // progressColumn
      // 
      this.progressColumn.AspectName = "Progress";
      this.progressColumn.Groupable = false;
      this.progressColumn.Sortable = false;
      this.progressColumn.Text = "Progress";
      this.progressColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.progressColumn.Width = 100;
      // 
      // cancellationColumn
      // 
      this.cancellationColumn.AspectName = "Cancel";
      this.cancellationColumn.ButtonPadding = new System.Drawing.Size(10, 5);
      this.cancellationColumn.ButtonSizing = BrightIdeasSoftware.OLVColumn.ButtonSizingMode.CellBounds;
      this.cancellationColumn.CellPadding = new System.Drawing.Rectangle(10, 5, 10, 5);
      this.cancellationColumn.Groupable = false;
      this.cancellationColumn.Hideable = false;
      this.cancellationColumn.IsButton = true;
      this.cancellationColumn.ShowTextInHeader = false;
      this.cancellationColumn.Sortable = false;
      this.cancellationColumn.Text = "Cancellation";
      this.cancellationColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.cancellationColumn.Width = 120;
      // 
      // smallImageList
      // 
      this.smallImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("smallImageList.ImageStream")));
      this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
      this.smallImageList.Images.SetKeyName(0, "upload");
      this.smallImageList.Images.SetKeyName(1, "download");
      // 
      // FileTransfersForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1002, 712);
      this.Controls.Add(this.fileTransfersObjectListView);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "FileTransfersForm";
      this.Text = "Transfers";
      ((System.ComponentModel.ISupportInitialize)(this.fileTransfersObjectListView)).EndInit();
      this.ResumeLayout(false);
    }
  }
}

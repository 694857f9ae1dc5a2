/*
 * Lists the manager's transfers in an ObjectListView, one FileTransferListItem per transfer.
 * Existing transfers are loaded when the form is built, and later ones are appended through the
 * manager's NewTransfer event. The cancel button column cancels its row's transfer, and disposing
 * the form unsubscribes from the manager.
 */
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using AlsaVia.Common.FileTransfer;
using NLog;

namespace AlsaVia.GUI.FileTransfers
{
  public partial class FileTransfersForm : Form
  {
    private static readonly ILogger Log = LogManager.GetLogger("FileTransfersForm");

    private readonly IFileTransferManager fileTransferManager;

    public FileTransfersForm(IFileTransferManager fileTransferManager)
    {
      this.fileTransferManager = fileTransferManager;
      // Must run before the column setup below, since it creates the column fields.
      InitializeComponent();

      transferTypeColumn.AspectGetter = FileTransferListItem.TransferTypeAspectGetter;
      transferTypeColumn.AspectToStringConverter = FileTransferListItem.TransferTypeAspectToStringConverter;
      transferTypeColumn.ImageGetter = FileTransferListItem.TransferTypeImageGetter;

      progressColumn.Renderer = new FileTransferProgressRenderer { MaximumWidth = 1000 };

      // Existing transfers are loaded before subscribing, so later ones arrive only through the
      // event.
      fileTransfersObjectListView.SetObjects(fileTransferManager.Transfers.Select(ToListItem));

      // Removed again in Dispose, so the manager stops calling into a disposed form.
      this.fileTransferManager.NewTransfer += OnFileTransferManagerNewTransfer;
    }

    private void OnFileTransferManagerNewTransfer(object sender, FileTransferEventArgs e)
    {
      Log.Debug("Adding new row to the transfers list view");
      // Appends one row per event; AddObject does not check for a transfer that is already listed.
      fileTransfersObjectListView.AddObject(ToListItem(e.FileTransfer));
    }

    private static FileTransferListItem ToListItem(IFileTransfer fileTransfer)
    {
      return new FileTransferListItem(fileTransfer);
    }

    private void OnFileTransfersListViewButtonClick(object sender, CellClickEventArgs e)
    {
      // The row's own transfer: once sorted, the rows no longer follow the manager's order.
      ((FileTransferListItem)e.Model).FileTransfer.Cancel();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The manager outlives the form, so leaving this handler attached would keep the form
        // reachable.
        fileTransferManager.NewTransfer -= OnFileTransferManagerNewTransfer;
        components?.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}

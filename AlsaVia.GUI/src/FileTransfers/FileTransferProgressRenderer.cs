/*
 * Draws the progress column of the transfers list, showing a bar only for running transfers and
 * otherwise the state's name as text.
 */
using System.Drawing;
using BrightIdeasSoftware;
using AlsaVia.Common.FileTransfer;

namespace AlsaVia.GUI.FileTransfers
{
  internal sealed class FileTransferProgressRenderer : BarRenderer
  {
    public override void Render(Graphics g, Rectangle r)
    {
      // Rows not backed by a FileTransferListItem are left blank.
      if (!(RowObject is FileTransferListItem listItem))
      {
        return;
      }

      FileTransferState state = listItem.State;
      if (state == FileTransferState.Running)
      {
        base.Render(g, r);
        return;
      }

      StandardRender(g, r);
    }

    protected override string GetText()
    {
      if (!(ListItem.RowObject is FileTransferListItem listItem))
      {
        return null;
      }

      // Supplies the text for non-running rows, e.g. a finished transfer shows its state name.
      return listItem.State.ToString();
    }
  }
}

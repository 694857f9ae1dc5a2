/*
 * Drives FileTransfersForm against a real FileTransferManager whose transfers go to HeldDevice
 * instances, so each send sits at a known progress until the test releases or cancels it. The form
 * is shown on the test thread and given a ControlContext, so progress reports come back to that
 * thread. Pump then runs the message loop until the list matches the manager. The private
 * ObjectListView is reached by reflection, and its protected column-click and mouse-click handlers
 * are raised directly, so sorting and the Cancel cell are tested without real input.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.Remote;
using AlsaVia.GUI.FileTransfers;
using BrightIdeasSoftware;
using VelnoRa.Common.IO;
using Xunit;

namespace AlsaVia.Tests
{
    public sealed class FileTransfersFormTests
    {
        /// <summary>
        /// A device whose sends report the given progress and then wait until cancelled or released.
        /// </summary>
        private sealed class HeldDevice : IRemoteDevice
        {
            /// <summary>
            /// SetResult lets the pending send finish normally. The cancellation registration in
            /// SendFileAsync cancels the task instead, so the awaited Release.Task throws out of
            /// the send.
            /// </summary>
            public readonly TaskCompletionSource<bool> Release = new TaskCompletionSource<bool>();

            /// <summary>
            /// A fresh Guid per instance keeps the two devices in the test distinct.
            /// </summary>
            public Guid ID { get; } = Guid.NewGuid();

            public string Name => "iPad 1";

            public bool IsAvailable => true;

            public async Task SendFileAsync(string filePath, FileType fileType, IProgress<int> progress, CancellationToken cancellationToken)
            {
                // Reports a fixed 40 before blocking, which is the value the test later expects in
                // the running transfer's progress column.
                progress.Report(40);
                // The registration is disposed once Release completes, so the token's callback is
                // tied only to this one send.
                using (cancellationToken.Register(() => Release.TrySetCanceled()))
                    await Release.Task;
            }
        }

        /// <summary>
        /// Processes queued window messages between checks, for at most 200 rounds of 20 ms (about
        /// 4 seconds). On timeout it returns silently and leaves the asserts that follow to report
        /// the failure.
        /// </summary>
        private static void Pump(Func<bool> until)
        {
            for (var i = 0; i < 200 && !until(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void TransfersShowTheirProgressAndStateAndCancelEndsARunningOne()
        {
            var manager = new FileTransferManager(new FileSystem());
            var finished = new HeldDevice();
            using (var form = new FileTransfersForm(manager))
            {
                form.Show();
                // Progress comes back to this UI thread, as it does under Application.Run.
                SynchronizationContext.SetSynchronizationContext(new ControlContext(form));
                // The first transfer starts at once and stays held at 40 until its Release is set.
                manager.ScheduleTransfer(finished, "/tmp/form.pdf", FileType.Print, false);
                Pump(() => form.Controls[0] is ListView l && l.Items.Count == 1);
                // The list is a private field of the form. The name must match the field exactly,
                // or GetField returns null and the GetValue call fails.
                var list = (ObjectListView)typeof(FileTransfersForm).GetField("fileTransfersObjectListView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Single(list.Items.Cast<ListViewItem>());

                var running = new HeldDevice();
                manager.ScheduleTransfer(running, "/tmp/patient.json", FileType.Patient, false);
                // Releasing the first device finishes its transfer. The wait below holds until the
                // first row's action cell is empty and the second row shows 40.
                finished.Release.SetResult(true);
                // Subitem 2 holds the description, 3 the progress and 4 the action text (Cancel
                // while running, empty once ended).
                Pump(() => list.Items.Count == 2 && list.Items[1].SubItems[3].Text == "40" && list.Items[0].SubItems[4].Text == "");

                Assert.Equal("Printing to iPad 1", list.Items[0].SubItems[2].Text);
                Assert.Equal("upload", list.Items[0].ImageKey);
                Assert.Equal("Sending patient data to iPad 1", list.Items[1].SubItems[2].Text);
                Assert.Equal("40", list.Items[1].SubItems[3].Text);
                Assert.Equal("Cancel", list.Items[1].SubItems[4].Text);

                // Sorted by two clicks on the Started header, the latest transfer comes first.
                var headerClick = new ColumnClickEventArgs(1);
                // OnColumnClick is protected, so it is invoked by reflection.
                // ColumnClickEventArgs(1) targets the column at index 1.
                typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { headerClick });
                typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { headerClick });
                Assert.Equal("Sending patient data to iPad 1", list.Items[0].SubItems[2].Text);

                // The click point is the centre of the running transfer's action cell, which is
                // row 0 after the sort.
                var cancelCell = list.Items[0].SubItems[4].Bounds;
                var click = new MouseEventArgs(MouseButtons.Left, 1, cancelCell.X + cancelCell.Width / 2, cancelCell.Y + cancelCell.Height / 2, 0);
                // OnMouseClick is protected on Control. Invoking it runs the list's click handling
                // as a single left click at that point.
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { click });
                // Manager order is scheduling order, so index 1 is the second transfer. List order
                // is the sorted one, so both are checked.
                Pump(() => manager.Transfers[1].State == FileTransferState.Cancelled && list.Items[0].SubItems[4].Text == "");

                Assert.Equal(FileTransferState.Finished, manager.Transfers[0].State);
                Assert.Equal(FileTransferState.Cancelled, manager.Transfers[1].State);
                Assert.Equal("", list.Items[0].SubItems[4].Text);
            }
        }
    }
}

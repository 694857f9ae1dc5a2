/*
 * Adapts one file transfer into a bindable list row that raises INotifyPropertyChanged
 * notifications. The constructor subscribes to the transfer's progress and state events. Progress
 * reports are cached in Progress and raise a notification only when the value differs. A state
 * change re-raises State, Progress and Cancel. The static getters take an untyped row object and
 * cast it to this type, so any other object throws InvalidCastException.
 */
using AlsaVia.GUI.Annotations;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AlsaVia.Common.FileTransfer;

namespace AlsaVia.GUI.FileTransfers
{
    internal sealed class FileTransferListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Non-null after construction; State, Started and Description read through to it on every
        /// access.
        /// </summary>
        private readonly IFileTransfer fileTransfer;

        public event PropertyChangedEventHandler PropertyChanged;

        public FileTransferListItem([NotNull] IFileTransfer fileTransfer)
        {
            // A null argument throws here, before any event subscription is made.
            this.fileTransfer = fileTransfer ?? throw new ArgumentNullException(nameof(fileTransfer));
            this.fileTransfer.ProgressChanged += OnFileTransferProgressChanged;
            this.fileTransfer.StateChanged += OnFileTransferStateChanged;
        }

        public IFileTransfer FileTransfer => fileTransfer;

        public FileTransferState State => fileTransfer.State;

        /// <summary>
        /// Returns the TransferType enum value boxed as an object.
        /// </summary>
        public static object TransferTypeAspectGetter(object item) => ((FileTransferListItem)item).fileTransfer.TransferType;

        /// <summary>
        /// Converts every value to an empty string, whatever the transfer type.
        /// </summary>
        public static string TransferTypeAspectToStringConverter(object value) => "";

        public static object TransferTypeImageGetter(object item)
        {
            switch (((FileTransferListItem)item).fileTransfer.TransferType)
            {
                case TransferType.Incoming:
                    return "download";

                case TransferType.Outgoing:
                    return "upload";
            }
            // Any type other than Incoming or Outgoing gets an empty image key.
            return "";
        }

        public DateTime Started => fileTransfer.Started;

        /// <summary>
        /// Example: an Outgoing Document named scan.pdf for device X gives Sending document
        /// "scan.pdf" to X. Incoming Patient puts FileName before "patient data", and Print ignores
        /// FileName. Any other combination falls back to an Unknown transfer text.
        /// </summary>
        public string Description
        {
            get
            {
                switch (fileTransfer.TransferType)
                {
                    case TransferType.Incoming:
                        switch (fileTransfer.FileType)
                        {
                            case FileType.Patient:
                                return "Receiving " + fileTransfer.FileName + " patient data from " + fileTransfer.DeviceName;
                            case FileType.Document:
                                return "Receiving document \"" + fileTransfer.FileName + "\" from " + fileTransfer.DeviceName;
                        }
                        return "Unknown transfer from " + fileTransfer.DeviceName;

                    case TransferType.Outgoing:
                        switch (fileTransfer.FileType)
                        {
                            case FileType.Print:
                                return "Printing to " + fileTransfer.DeviceName;
                            case FileType.Patient:
                                return "Sending patient data to " + fileTransfer.DeviceName;
                            case FileType.Document:
                                return "Sending document \"" + fileTransfer.FileName + "\" to " + fileTransfer.DeviceName;
                        }
                        return "Unknown transfer to " + fileTransfer.DeviceName;
                }

                return "Unknown transfer with " + fileTransfer.DeviceName;
            }
        }

        /// <summary>
        /// Cached copy of the last reported progress, starting at 0; it is not read back from the
        /// transfer.
        /// </summary>
        private int progress;
        public int Progress
        {
            get => progress;
            set
            {
                // Equal values skip notification, so two reports of 42 in a row raise one event.
                if (progress == value)
                {
                    return;
                }
                progress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The cancel label is shown only while the transfer is still Running.
        /// </summary>
        public string Cancel => State == FileTransferState.Running ? "Cancel" : "";

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Goes through the setter so that the duplicate check and the notification both apply.
        /// </summary>
        private void OnFileTransferProgressChanged(object sender, int newProgress) => Progress = newProgress;

        /// <summary>
        /// Cancel depends on State, so both are raised; Progress is raised even though its cached
        /// value is unchanged.
        /// </summary>
        private void OnFileTransferStateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(Progress));
            OnPropertyChanged(nameof(Cancel));
        }
    }
}

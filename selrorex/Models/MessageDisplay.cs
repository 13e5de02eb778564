using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace selrorex.Models
{
    /// <summary>
    /// Message as the lists show it; mapped both ways from Message.
    /// </summary>
    public partial class MessageDisplay : ObservableObject
    {
        public string MessageID { get; set; }
        public string Recipient { get; set; }
        public string Sender { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(MailIcon))]
        private string _status;

        public string CommissionObjectID { get; set; }
        public bool ToDownload { get; set; }
        public bool AresCommand { get; set; }
        public DateTime CREDATE { get; set; }
        public string CREUSER { get; set; }
        public DateTime UPDDATE { get; set; }
        public string UPDUSER { get; set; }

        /// <summary>
        /// Closed envelope until the message is read.
        /// </summary>
        public string MailIcon => Status == nameof(MessageStatus.Read) || Status == nameof(MessageStatus.Done) ? "\U000F01EF" : "\U000F01EE";
    }
}

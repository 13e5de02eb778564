/*
 * Holds one commissioned element for display and editing: ordered quantity, mounted quantity and a
 * reason picked from a list. Fields marked ObservableProperty get generated change-notifying
 * properties, while QtyMounted is written by hand so it can clamp negatives and refresh
 * ReasonVisible. SetSelectedReason loads the commission's reasons from the local database on first
 * use and maps the stored ReasonID onto a list item. Picking an item writes its ID back into
 * ReasonID.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace selrorex.Models
{
    public partial class ObjectElementDisplay : ViewModels.BaseViewModelGen
    {
        /// <summary>
        /// ID model
        /// 
        /// </summary>
        public int ID { get; set; }
        public int CommissionObjectElementID { get; set; }
        public string CommissionId { get; set; }
        public string CommissionObjectID { get; set; }

        /// <summary>
        /// Nazwa elementu
        /// </summary>
        [ObservableProperty]
        private string _elementName;

        /// <summary>
        /// Zakomisjonowana ilość
        /// </summary>
        [ObservableProperty]
        private int _qty;

        /// <summary>
        /// Zamontowana ilość
        /// 
        /// </summary>
        private int qtyMounted;
        /// <summary>
        /// Zamontowana ilość
        /// </summary>
        public int QtyMounted
        {
            get => qtyMounted;
            set
            {
                // Negative input is stored and then reset, so -2 becomes 0; there is no upper
                // bound against Qty.
                qtyMounted = value;
                if (qtyMounted < 0)
                {
                    qtyMounted = 0;
                }
                // ReasonVisible is computed from QtyMounted, so bindings to it are also told to
                // re-read.
                OnPropertyChanged(nameof(QtyMounted));
                OnPropertyChanged(nameof(ReasonVisible));
            }
        }
        /// <summary>
        /// Nowy
        /// </summary>
        [ObservableProperty]
        private bool _newElement;

        /// <summary>
        /// Montaż elementu
        /// </summary>
        public bool IsMounted{ get; set; }

        /// <summary>
        /// Reason value option property
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<CommissionReason> _reasonItems;
        [ObservableProperty]
        private CommissionReason _reasonSelected;
        [ObservableProperty]
        private string _reasonID;


        public int ElementID { get; set; }
        public DateTime MountedDate { get; set; }



        public async Task SetSelectedReason()
        {
            if (!string.IsNullOrEmpty(ReasonID))
            {
                if (ReasonItems == null)
                {
                    // Runs only while ReasonItems is null, so later calls reuse the same list;
                    // CommissionId is passed to the lookup, so set it before calling.
                    var reasons = await Settings.CommisionDB.GetReasons(this.CommissionId);
                    ReasonItems = new ObservableCollection<CommissionReason>(reasons);
                }

                // Yields null when no item carries a matching ReasonID, and that null leaves
                // ReasonID as it was.
                ReasonSelected = ReasonItems.Where(r => r.ReasonID == ReasonID).FirstOrDefault();
            }
            else
            {
                // Clearing the selection does not clear ReasonID, because the change hook ignores
                // null.
                ReasonSelected = null;
            }
        }

        /// <summary>
        /// Called by the generated ReasonSelected setter after the value changes; copies the chosen
        /// item's ID so ReasonID follows the selection.
        /// </summary>
        partial void OnReasonSelectedChanged(CommissionReason value)
        {
            if (value != null)
            {
                ReasonID = value.ReasonID;
            }
        }

        public bool ReasonVisible
        {
            get
            {
                // Example: Qty 5 with QtyMounted 3 gives true; Qty 5 with QtyMounted 5 on an
                // element that is not new gives false.
                if (NewElement || Qty > QtyMounted)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
        }


    }
}

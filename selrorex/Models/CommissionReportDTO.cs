/*
 * Holds a list of CommissionObjectItemDTO entries under a single Items property.
 */
using System.Collections.Generic;

namespace selrorex.Models
{
    public class CommissionReportDTO
    {
        public List<CommissionObjectItemDTO> Items { get; set; }
    }
}

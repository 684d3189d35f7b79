using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// What the work is billed: one line for the work order's own time and charge.
    /// </summary>
    [Serializable]
    public class Invoice
    {
        public Invoice()
        {
            LineItems = new List<InvoiceLineItem> { new InvoiceLineItem() };
        }

        public List<InvoiceLineItem> LineItems { get; set; }
    }
}

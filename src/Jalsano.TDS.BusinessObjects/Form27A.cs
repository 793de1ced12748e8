using System;
using Jalsano.Framework;

namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The Form 27A details of a correction statement.
    /// </summary>
    public class Form27A
    {
        public int BranchID { get; set; }
        public FormType FormID { get; set; }
        public Quarter Quarter { get; set; }
        public string MediaUsed { get; set; }
        public int NumberOfMedia { get; set; }
        public string PlaceFiled { get; set; }
        public DateTime DateFiled { get; set; }

        /// <summary>
        /// Media used, number of media, place and date (dd/MM/yyyy), separated by '|'.
        /// </summary>
        public string FormattedValue
        {
            get { return MediaUsed + "|" + NumberOfMedia + "|" + PlaceFiled + "|" + DateFiled.ToString("dd/MM/yyyy"); }
        }
    }
}

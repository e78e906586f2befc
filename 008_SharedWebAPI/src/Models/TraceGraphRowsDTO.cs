using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// The web trace grid's rows with the list's details and latency thresholds; a large answer
    /// is sent in pages (TotalPages, PageNumber).
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TraceGraphRowsDTO
    {
        public TraceGraphRowDTO[] Rows { get; set; }
        public ListDetailsDTO Details { get; set; }
        public string UniqueID { get; set; }
        public double WarningSpeed { get; set; }
        public double BadSpeed { get; set; }
        public double GraphScale { get; set; }
        public int TotalPages { get; set; } = 1;
        public int PageNumber { get; set; } = 1;
        public DateTime Timestamp { get; set; }

        public TraceGraphRowsDTO()
        {
            Rows = new TraceGraphRowDTO[0];
        }

        public TraceGraphRowsDTO(IEnumerable<TraceGraphRowDTO> rows, IRowUpdate listUpdate, DateTime timestamp)
        {
            Rows = rows?.ToArray() ?? new TraceGraphRowDTO[0];
            Details = listUpdate?.Details;
            UniqueID = listUpdate?.UniqueID;
            Timestamp = timestamp;
        }
    }
}

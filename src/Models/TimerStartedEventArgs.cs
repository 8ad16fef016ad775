/*
 * Carries the start time and string number when a timer starts.
 */
using System;
namespace CalroMex.Models
{
    public class TimerStartedEventArgs : EventArgs
    {
        public DateTime StartTime {get;set;}
        public int StringNumber { get; set; }
    }
}

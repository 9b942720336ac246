/*
 * Message shape deserialized from SignalR JSON by clsChatSignalR.
 */
namespace FacebookLivePrinter.Models
{
    public class clsTraVeTuCmd
    {
        public int Kieu { get; set; }
        public string GiaTri { get; set; }
    }
}

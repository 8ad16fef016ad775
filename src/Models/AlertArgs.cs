/*
 * Plain data holder for an alert's title, message text and cancel-button caption.
 */
namespace CalroMex.Models
{
    public class AlertArgs
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string Cancel { get; set; }
    }
}

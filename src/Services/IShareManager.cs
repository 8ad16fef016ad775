using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalroMex.Services
{
    public interface IShareManager
    {
        Task ShareUrlAsync(string title, string url);
        Task ShareScreenAsync(string title, string message, ImageSource image);
    }
}

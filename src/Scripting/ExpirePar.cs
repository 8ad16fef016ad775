using System.Threading;
using System.Threading.Tasks;

namespace CalroMex.Scripting
{
    public class ExpirePar : ScriptBlock
    {
        public string ParType { get; set; }

        public override async Task Execute(System.Guid? deviceId, CancellationToken cancellationToken)
        {
            // string.Equals is ordinal and case-sensitive, so "Shot" or "TIME" match neither
            // branch and nothing happens.
            if (ParType.Equals("shot"))
            {
                // Runs on the thread pool; the token only stops it from starting.
                await Task.Run(() =>
            {
                App.ViewModelLocator.ShotTimer.ShowShotParReached();
                // The colour is set by name as a string.
                App.ViewModelLocator.ShotTimer.BillboardTotal.TimeColor = "Red";
            }, cancellationToken);
            }
            else if (ParType.Equals("time"))
            {
                await Task.Run(() =>
                            {
                                App.ViewModelLocator.ShotTimer.ShowParTimeExpired();
                                App.ViewModelLocator.ShotTimer.BillboardTotal.TimeColor = "Red";
                            }, cancellationToken);
            }
        }
    }
}

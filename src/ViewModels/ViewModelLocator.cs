using System;
using CalroMex.Models;
using CalroMex.Services;

namespace CalroMex.ViewModels
{
    public class ViewModelLocator
    {
        private readonly object _Lock = new object();

        private ShotTimerViewModel _ShotTimer;
        private GeneralSettingsViewModel _GeneralSettings;
        private TimerSettingsViewModel _TimerSettings;
        private AdvancedSettingsViewModel _AdvancedSettings;
        private ConnectionSettingsViewModel _ConnectionSettings;
        private CallTargetsViewModel _CallTargets;
        private ShotDetector _ShotDetector;
        private AccountPageViewModel _Account;
        private SettingsViewModel _Settings;
        private ScoreSettingsViewModel _ScoreSettings;
        private ManualControlViewModel _ManualControl;
        private IDialogService _DialogService;

        private T Get<T>(ref T field, Func<T> create) where T : class
        {
            lock (_Lock)
            {
                if (field == null)
                {
                    var value = create();
                    field = field ?? value;
                }
                return field;
            }
        }

        public ShotTimerViewModel ShotTimer => Get(ref _ShotTimer, () => new ShotTimerViewModel(ShotDetector, TimerSettings, ScoreSettings, GeneralSettings, CallTargets, Account));
        public GeneralSettingsViewModel GeneralSettings => Get(ref _GeneralSettings, () => new GeneralSettingsViewModel());
        public TimerSettingsViewModel TimerSettings => Get(ref _TimerSettings, () => new TimerSettingsViewModel());
        public AdvancedSettingsViewModel AdvancedSettings => Get(ref _AdvancedSettings, () => new AdvancedSettingsViewModel());
        public ConnectionSettingsViewModel ConnectionSettings => Get(ref _ConnectionSettings, () => new ConnectionSettingsViewModel(DialogService));
        public CallTargetsViewModel CallTargets => Get(ref _CallTargets, () => new CallTargetsViewModel());
        public ShotDetector ShotDetector => Get(ref _ShotDetector, () => new ShotDetector());
        public AccountPageViewModel Account => Get(ref _Account, () => new AccountPageViewModel());
        public SettingsViewModel Settings => Get(ref _Settings, () => new SettingsViewModel(GeneralSettings, ScoreSettings, TimerSettings, AdvancedSettings, ConnectionSettings, Account));
        public ScoreSettingsViewModel ScoreSettings => Get(ref _ScoreSettings, () => new ScoreSettingsViewModel());
        public ManualControlViewModel ManualControl => Get(ref _ManualControl, () => new ManualControlViewModel());
        public IDialogService DialogService => Get(ref _DialogService, () => new DialogService());
    }
}

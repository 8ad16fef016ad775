/*
 * Groups six settings section view models, supplied once through the constructor and stored behind
 * private setters that raise change notifications only when the reference actually changes.
 * ParTime presents the timer section's low and high par values as one number. The constructor
 * subscribes to the timer section's change events so that edits to either par bound are
 * re-announced as ParTime changes.
 */
namespace CalroMex.ViewModels
{
	/// <summary>
	/// This class gathers the settings sections shown to the user.
	/// </summary>
	public class SettingsViewModel : ViewModelBase
	{
		private GeneralSettingsViewModel _GeneralSettings;
		private ScoreSettingsViewModel _ScoreSettings;
		private TimerSettingsViewModel _TimerSettings;
		private AdvancedSettingsViewModel _AdvancedSettings;
		private ConnectionSettingsViewModel _ConnectionSettings;
		private AccountPageViewModel _Account;

		public GeneralSettingsViewModel GeneralSettings
		{
			get { return this._GeneralSettings; }
			private set
			{
				// Equals skips redundant notifications; during construction the field starts null,
				// so a non-null section still raises.
				if (Equals(this._GeneralSettings, value))
				{
					return;
				}

				this._GeneralSettings = value;
				this.OnPropertyChanged(nameof(this.GeneralSettings));
			}
		}

		public ScoreSettingsViewModel ScoreSettings
		{
			get { return this._ScoreSettings; }
			private set
			{
				if (Equals(this._ScoreSettings, value))
				{
					return;
				}

				this._ScoreSettings = value;
				this.OnPropertyChanged(nameof(this.ScoreSettings));
			}
		}

		public TimerSettingsViewModel TimerSettings
		{
			get { return this._TimerSettings; }
			private set
			{
				if (Equals(this._TimerSettings, value))
				{
					return;
				}

				this._TimerSettings = value;
				// ParTime is read through TimerSettings, so replacing the timer section also
				// invalidates ParTime.
				this.OnPropertyChanged(nameof(this.ParTime));
				this.OnPropertyChanged(nameof(this.TimerSettings));
			}
		}

		public AdvancedSettingsViewModel AdvancedSettings
		{
			get { return this._AdvancedSettings; }
			private set
			{
				if (Equals(this._AdvancedSettings, value))
				{
					return;
				}

				this._AdvancedSettings = value;
				this.OnPropertyChanged(nameof(this.AdvancedSettings));
			}
		}

		public ConnectionSettingsViewModel ConnectionSettings
		{
			get { return this._ConnectionSettings; }
			private set
			{
				if (Equals(this._ConnectionSettings, value))
				{
					return;
				}

				this._ConnectionSettings = value;
				this.OnPropertyChanged(nameof(this.ConnectionSettings));
			}
		}

		public AccountPageViewModel Account
		{
			get { return this._Account; }
			private set
			{
				if (Equals(this._Account, value))
				{
					return;
				}

				this._Account = value;
				this.OnPropertyChanged(nameof(this.Account));
			}
		}


		public double ParTime
		{
			get
			{
				// Only ParLow is reported; if ParHigh differs, that difference is not visible
				// here.
				return this.TimerSettings.ParLow;
			}
			set
			{
				// Equal values and values of zero or below are ignored, so setting 0 or -1 leaves
				// both bounds unchanged.
				if (this.ParTime == value) return;
				if (value <= 0) return;

				// Both bounds get the same value, e.g. setting 2.5 makes ParHigh and ParLow both
				// 2.5.
				this.TimerSettings.ParHigh = value;
				this.TimerSettings.ParLow = value;

				this.OnPropertyChanged(nameof(this.ParTime));
			}
		}

		/// <summary>
		/// Initializes an instance of the SettingsViewModel
		/// </summary>
		public SettingsViewModel(
			GeneralSettingsViewModel general,
			ScoreSettingsViewModel score,
			TimerSettingsViewModel timer,
			AdvancedSettingsViewModel advanced,
			ConnectionSettingsViewModel connections,
			AccountPageViewModel account)
		{
			this.GeneralSettings = general;
			this.ScoreSettings = score;
			this.TimerSettings = timer;
			this.AdvancedSettings = advanced;
			this.ConnectionSettings = connections;
			this.Account = account;

			// This must follow the TimerSettings assignment; a null timer argument throws here.
			this.TimerSettings.PropertyChanged += this.TimerSettings_PropertyChanged;
		}

		private void TimerSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// nameof yields the bare names "ParLow" and "ParHigh", which are compared with the
			// event's property name.
			if (e.PropertyName == nameof(this.TimerSettings.ParLow) ||
				e.PropertyName == nameof(this.TimerSettings.ParHigh))
			{
				this.OnPropertyChanged(nameof(this.ParTime));
			}
		}
	}
}

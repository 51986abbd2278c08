/*
 * View model for a settings page where the user turns domain exclusion on or off and keeps a list
 * of domains, each of which can be switched or removed. On navigation in, it loads the flag and
 * list from the user settings service, wraps each entry in an item that carries switch and remove
 * callbacks, and subscribes to connection state changes. Every edit ends in UpdateApplyButton,
 * which shows the apply button only while connected and when the active entries differ from the
 * stored ones. Leaving the page saves the settings and unsubscribes. Going back with pending
 * changes first shows a reconnect dialog, whose callback saves, reconnects and only then navigates
 * back.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Unity;
using Vpn.Client.Interface.ViewModels;
using Velbelor.Client.Interface.Views.Dialogs;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.UserSettings;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Foundation.Common.Data;

namespace Velbelor.Client.Interface.ViewModels
{
	internal sealed class ExcludeDomainsViewModel : ClientViewModelBase, IDataErrorInfo
	{
		/// <summary>
		/// Anchored at both ends: lower-case letters, digits, hyphens and dots, then a final dot
		/// and a 2 to 63 letter suffix, so "mail.example.com" passes and "example" fails.
		/// </summary>
		private static readonly Regex DomainValidationRegex
			= new Regex(@"^[a-z\-\.0-9]+\.[a-z]{2,63}$");
		private static readonly Regex DomainsParserRegex
			= new Regex(@"(?<selection>[\w\-\.:\/]+\.[a-z]{2,63}\b).*$");
		/// <summary>
		/// Used by AreEqual to compare the edited list against the stored one.
		/// </summary>
		private static readonly IEqualityComparer<ExcludedDomain> ExcludedDomainComparer
			= new ExcludedDomainEqualityComparer();
		private string domain;
		/// <summary>
		/// True only between an add attempt and the next change to Domain, so validation errors
		/// appear only after the user tries to add.
		/// </summary>
		private bool isRetainedForValidation;
		private ObservableCollection<ExcludeDomainItem> domains;
		private bool excludeDomains;
		private bool isApplyButtonVisible;
		private bool isAddDomainVisible;

		[Dependency]
		internal IUserSettingsService UserSettingsService { get; set; }
		[Dependency]
		internal IConnectionStateInfo ConnectionStateInfo { get; set; }
		[Dependency]
		internal IReconnectService ReconnectService { get; set; }

		public bool ExcludeDomains
		{
			get => excludeDomains;
			set => SetProperty(ref excludeDomains, value);
		}

		public string Domain
		{
			get => domain;
			set
			{
				// Cleared before SetProperty so that the validation triggered by the change
				// notification sees false and any error disappears as the user types.
				isRetainedForValidation = false;
				SetProperty(ref domain, value);
			}
		}

		public ObservableCollection<ExcludeDomainItem> Domains
		{
			get => domains;
			set => SetProperty(ref domains, value);
		}

		public bool IsApplyButtonVisible
		{
			get => isApplyButtonVisible;
			set => SetProperty(ref isApplyButtonVisible, value);
		}

		public bool IsAddDomainVisible
		{
			get => isAddDomainVisible;
			set => SetProperty(ref isAddDomainVisible, value);
		}

		public ICommand ExcludeDomainsCommand
		{
			// Each read builds a new command instance.
			get => new DelegateCommand(OnExcludeDomainsCommand);
		}

		public ICommand AddDomainCommand
		{
			get => new DelegateCommand<UIEventDescription>(OnAddDomainCommand);
		}

		public ICommand BeginAddDomainCommand
		{
			get => new DelegateCommand<UIEventDescription>(OnBeginAddDomainCommand);
		}

		public ICommand CancelAddDomainCommand
		{
			get => new DelegateCommand<UIEventDescription>(OnCancelAddDomainCommand);
		}

		/// <summary>
		/// Errors are reported only per property, through the indexer.
		/// </summary>
		public string Error => null;

		/// <summary>
		/// Only Domain is validated, and only after an add attempt: first whether a domain can be
		/// parsed and is well formed, then whether the list already holds it, ignoring case.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				string error = null;
				if (columnName == nameof(Domain) && isRetainedForValidation)
				{
					string domainValue;
					if (!TryGetDomain(Domain, out domainValue) || !IsValidDomain(domainValue))
					{
						error = LocalizedResources.ExcludeDomains_InvalidDomainMessage;
					}
					else if (Domains.FirstOrDefault(x => string.Equals(x.Domain, domainValue, StringComparison.OrdinalIgnoreCase)) != null)
					{
						error = LocalizedResources.ExcludeDomains_DomainAlreadyExists;
					}
				}

				return error;
			}
		}

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			UIHelper.ThrowIfNull(navigationContext, nameof(navigationContext));
			base.OnNavigatedTo(navigationContext);

			this.Notes = (string)navigationContext.Parameters[Vpn.Client.Interface.Common.BrowserNavigationConstants.NavigationNotes];

			TrackUIViewEvent(Constants.ExcludedDomainsAction, Notes);

			ExcludeDomains = this.UserSettingsService.ExcludeDomains.Value;
			// Setting Domain also resets the validation flag, so a reopened page starts without
			// errors.
			Domain = string.Empty;
			Domains = new ObservableCollection<ExcludeDomainItem>(this.UserSettingsService.ExcludedDomainsList.Value.Select(GetExcludeDomainItem));

			// Paired with the unsubscription in OnNavigatedFrom so a page that is left no longer
			// reacts to state changes.
			ConnectionStateInfo.StateChanged += OnConnectionStateChanged;
			UpdateApplyButton();
		}

		public override void OnNavigatedFrom(NavigationContext navigationContext)
		{
			UIHelper.ThrowIfNull(navigationContext, nameof(navigationContext));
			base.OnNavigatedFrom(navigationContext);
			SaveSettings();
			this.ConnectionStateInfo.StateChanged -= OnConnectionStateChanged;
		}

		protected override void GoBack(UIEventDescription description)
		{
			// A visible apply button means there are unapplied changes while connected.
			if (IsApplyButtonVisible)
			{
				var parameters = new NavigationParameters();
				parameters.Add(Vpn.Client.Interface.Common.BrowserNavigationConstants.NavigationNotes, description.Action);
				// The dialog receives this callback, which applies the changes and then performs
				// the deferred navigation.
				parameters.Add(Vpn.Client.Interface.ViewModels.Common.ControlParameter.Callback, new Func<UIEventDescription, Task>(async applyDescription =>
				{
					await OnApplyCommand(applyDescription);
					base.GoBack(description);
				}));
				this.DialogService.Show<ReconnectDialog>(parameters, false);
				// Returning here leaves the navigation to the callback.
				return;
			}

			base.GoBack(description);
		}

		private void OnBeginAddDomainCommand(UIEventDescription description)
		{
			// Null clears the input and the validation flag before the add field is shown.
			Domain = null;
			IsAddDomainVisible = true;
		}

		private void OnCancelAddDomainCommand(UIEventDescription description)
		{
			Domain = null;
			IsAddDomainVisible = false;
		}

		private void OnExcludeDomainSwitch(ExcludeDomainItem item)
		{
			Switch(nameof(ExcludeDomainItem.IsEnabled), item.IsEnabled);
			UpdateApplyButton();
		}

		private void OnRemoveDomain(ExcludeDomainItem item)
		{
			Domains.Remove(item);
			UpdateApplyButton();
		}

		private void OnConnectionStateChanged(object sender, EventArgs e)
		{
			UpdateApplyButton();
		}

		private void OnExcludeDomainsCommand()
		{
			Switch(nameof(ExcludeDomains), ExcludeDomains);
			UpdateApplyButton();
		}

		/// <summary>
		/// Sets the flag and raises the change so the view re-queries the indexer; the same indexer
		/// result then decides whether the domain is added. New entries start enabled, and clearing
		/// Domain resets the flag.
		/// </summary>
		private void OnAddDomainCommand(UIEventDescription description)
		{
			isRetainedForValidation = true;
			RaisePropertyChanged(nameof(Domain));

			string domainValue;
			if (this[nameof(Domain)] == null && TryGetDomain(Domain, out domainValue))
			{
				AnalyticsService.ScreenView(AnalyticsConstants.ScreenExcludedDomainsPrefix + Domain + AnalyticsConstants.AddExcludedDomainSuffix);
				TrackUIClickEvent(description);
				Domains.Add(new ExcludeDomainItem(new ExcludedDomain { Domain = domainValue, Excluded = true }, OnExcludeDomainSwitch, OnRemoveDomain));
				Domain = string.Empty;
				IsAddDomainVisible = false;
				UpdateApplyButton();
			}
		}

		private void SaveSettings()
		{
			this.UserSettingsService.ExcludeDomains.Value = ExcludeDomains;
			this.UserSettingsService.ExcludedDomainsList.Value = Domains.Select(x => x.ToDomain()).ToArray();
			// After the save the two lists normally match, so the button hides.
			UpdateApplyButton();
		}

		/// <summary>
		/// Reports a switch change both as an analytics screen view and as a tracked click event
		/// carrying the page notes.
		/// </summary>
		private void Switch(string action, bool enabled)
		{
			string analyticsScreen = enabled
				? AnalyticsConstants.ScreenExcludedDomainsEnabled
				: AnalyticsConstants.ScreenExcludedDomains;
			string analyticsScreenAction = string.Format(CultureInfo.InvariantCulture,
				AnalyticsConstants.UICaption,
				action,
				analyticsScreen);

			AnalyticsService.ScreenView(analyticsScreenAction);

			var clickEvent = DataContract.Create<IUISwitchClickEvent>();
			clickEvent.Action = action;
			clickEvent.Notes = this.Notes;
			clickEvent.Placement = Constants.ExcludedDomainsAction;
			clickEvent.Enabled = enabled;
			this.EventTracker.Track(clickEvent);
		}

		private async Task OnApplyCommand(UIEventDescription description)
		{
			this.AnalyticsService.ScreenView(AnalyticsConstants.ScreenProtocolChangeApply);
			TrackUIClickEvent(description);
			SaveSettings();
			await ReconnectService.ReconnectAsync();
		}

		/// <summary>
		/// Compares only the active entries on each side, sorted by Domain so item order does not
		/// matter. With the master flag off a side is empty: a stored flag of true with "a.com"
		/// enabled against an edited flag of false gives [] versus [a.com], so the lists differ.
		/// </summary>
		private bool AreEqual()
		{
			ExcludedDomain[] fromDomainsArray = this.Domains.Where(x => x.IsEnabled && ExcludeDomains)
				.Select(x => x.ToDomain())
				.OrderBy(x => x.Domain)
				.ToArray();
			var fromUserSettings = this.UserSettingsService.ExcludedDomainsList.Value.Where(x => x.Excluded && this.UserSettingsService.ExcludeDomains.Value)
				.OrderBy(x => x.Domain);
			return fromDomainsArray.SequenceEqual(fromUserSettings, ExcludedDomainComparer);
		}

		private void UpdateApplyButton()
		{
			// Hidden while disconnected, because applying works by reconnecting.
			this.IsApplyButtonVisible = ConnectionStateInfo.State == ConnectionState.Connected && !AreEqual();
		}

		private ExcludeDomainItem GetExcludeDomainItem(ExcludedDomain x)
		{
			return new ExcludeDomainItem(x, OnExcludeDomainSwitch, OnRemoveDomain);
		}

		private static bool IsValidDomain(string candidate)
		{
			if (string.IsNullOrWhiteSpace(candidate))
			{
				return false;
			}

			candidate = candidate.ToLowerInvariant();
			var match = DomainValidationRegex.Match(candidate);
			return match.Success && match.Length == candidate.Length;
		}

		/// <summary>
		/// The match must span the whole input, which the trailing ".*$" allows; null, empty or
		/// unmatched input yields false with a null domain.
		/// </summary>
		private static bool TryGetDomain(string candidate, out string domain)
		{
			if (string.IsNullOrEmpty(candidate))
			{
				domain = null;
				return false;
			}

			Match possibleDomain = DomainsParserRegex.Match(candidate);
			if (!possibleDomain.Success || possibleDomain.Length != candidate.Length)
			{
				domain = null;
				return false;
			}

			domain = possibleDomain.Groups["selection"].Value;
			return true;
		}

		/// <summary>
		/// Equal when the domain matches ignoring case and the Excluded flag matches; the hash
		/// ignores case in the same way so that it stays consistent with Equals.
		/// </summary>
		private class ExcludedDomainEqualityComparer : IEqualityComparer<ExcludedDomain>
		{
			public bool Equals(ExcludedDomain x, ExcludedDomain y)
			{
				// Null entries are rejected instead of being compared.
				UIHelper.ThrowIfNull(x, nameof(x));
				UIHelper.ThrowIfNull(y, nameof(y));
				return string.Equals(x.Domain, y.Domain, StringComparison.OrdinalIgnoreCase) && x.Excluded == y.Excluded;
			}

			public int GetHashCode(ExcludedDomain obj)
			{
				if (obj == null)
				{
					return 0;
				}

				return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Domain ?? string.Empty) ^ obj.Excluded.GetHashCode();
			}
		}
	}
}

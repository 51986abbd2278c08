/*
 * Wraps an excluded-domain setting as a bindable list item: it copies the domain name and
 * exclusion flag from an ExcludedDomain, lets the view toggle or delete it through commands,
 * reports each change or deletion to the owner's callbacks, and rebuilds an ExcludedDomain on
 * request.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Vpn.Client.Services.UserSettings;

namespace Velbelor.Client.Interface.ViewModels
{
    public class ExcludeDomainItem : BindableBase
    {
        private readonly Action<ExcludeDomainItem> _onChanged;
        private readonly Action<ExcludeDomainItem> _onDelete;

        private bool _excluded;
        private string _domain;

        public ExcludeDomainItem(ExcludedDomain domain, Action<ExcludeDomainItem> onChanged, Action<ExcludeDomainItem> onDelete)
        {
            Requires.NotNull(domain, nameof(domain));

            _domain = domain.Domain;
            _excluded = domain.Excluded;

            _onChanged = onChanged;
            _onDelete = onDelete;
        }

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand bound to the same private
        /// handler.
        /// </summary>
        public ICommand DeleteCommand { get { return new DelegateCommand(Delete); } }
        public ICommand EnableCommand { get { return new DelegateCommand(Enable); } }
        public ICommand DisableCommand { get { return new DelegateCommand(Disable); } }

        public string Domain
        {
            get { return _domain; }
            set { SetProperty(ref _domain, value); }
        }

        public bool IsEnabled
        {
            get { return _excluded; }
            set
            {
                SetProperty(ref _excluded, value);
                // The callback runs on every set, even when the value is unchanged, so the owner
                // is notified of repeated Enable calls too.
                _onChanged?.Invoke(this);
            }
        }

        public ExcludedDomain ToDomain()
        {
            return new ExcludedDomain { Domain = Domain, Excluded = IsEnabled };
        }

        private void Delete()
        {
            _onDelete?.Invoke(this);
        }

        private void Enable()
        {
            IsEnabled = true;
        }

        private void Disable()
        {
            IsEnabled = false;
        }
    }
}

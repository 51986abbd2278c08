/*
 * Holds the text and commands for a warning window with two cases: traffic running low and an
 * account about to expire. A caller passes the state to SetPercentage, which raises change
 * notifications so that each bound text property reads it again. Each getter then picks the case:
 * a non-negative percentage selects the traffic texts, and a negative one with a positive day
 * count selects the expiry texts, with that count formatted in. Both commands find the open window
 * by its type instead of keeping a reference to it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GardeRo.UI.Windows;
using GardeRo.Localization;
using GardeRo.Helpers;
using GardeRo.Commands;

namespace GardeRo.ViewModel
{
    class ExpireTrafficWarningViewModel : ViewModelBase
    {
        static ExpireTrafficWarningViewModel _instance;
        /// <summary>
        /// Stores the three inputs and notifies the four text properties; a negative percentage
        /// asks for the expiry case. For example, (80, 0, false) gives the traffic texts and "80%",
        /// while (-1, 5, true) gives the expiry texts with 5 formatted into the header and lower
        /// text.
        /// </summary>
        public void SetPercentage(int percentage, int days, bool isPremium)
        {
            this.percentage = percentage;
            this.days = days;
            this.isPremium = isPremium;

            this.OnPropertyChanged("DescriptionText");
            this.OnPropertyChanged("TitleText");
            this.OnPropertyChanged("HeaderText");
            this.OnPropertyChanged("PercentageText");
        }

        private int days;
        private int percentage;
        private bool isPremium;
        private ICommand _closeCommand;

        public string DescriptionText
        {
            get
            {
                // When percentage is negative and days is zero or less, neither case applies, so
                // each text getter falls through to the literal "ERROR".
                if (percentage >= 0)
                {
                    return XamlLocalization.Dynamic["UI_TrafficWarning_LowerText"];
                }
                else
                {
                    if(days > 0)
                    {
                        return String.Format(XamlLocalization.Dynamic["UI_ExpireWarning_LowerText"], days);
                    }
                    else
                    {
                        return "ERROR";
                    }
                }
                
            }
        }

        public string TitleText
        {
            get
            {
                if (percentage >= 0)
                {
                    return XamlLocalization.Dynamic["UI_TrafficWarning_Title"];
                }
                else
                {
                    if (days > 0)
                    {
                        return XamlLocalization.Dynamic["UI_ExpireWarning_Title"];
                    }
                    else
                    {
                        return "ERROR";
                    }
                }
            }
        }

        public string HeaderText
        {
            get
            {
                if (percentage >= 0)
                {
                    return XamlLocalization.Dynamic["UI_TrafficWarning_UpperText"];
                }
                else
                {
                    if (days > 0)
                    {
                        return String.Format(XamlLocalization.Dynamic["UI_ExpireWarning_UpperText"], days);
                    }
                    else
                    {
                        return "ERROR";
                    }
                }
            }
        }

        public string PercentageText
        {
            get
            {
                if (percentage >= 0)
                {
                    return String.Format("{0}%", percentage);
                }
                else
                {
                    if (days > 0)
                    {
                        // The expiry case has no percentage to show, so a fixed mark takes the
                        // place of the number.
                        return ("  !");
                    }
                    else
                    {
                        return "ERROR";
                    }
                }
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new DelegateCommand(() =>
                    {
                        // Open ExpireTrafficWarning windows are found by type, and only the first
                        // one is closed; if none is open, the command does nothing.
                        var windows = Application.Current.Windows.OfType<ExpireTrafficWarning>().ToList();
                        if (windows.Count > 0)
                        {
                            windows[0].Close();
                        }
                    });
                }
                return _closeCommand;
            }
        }

        private ICommand _upgradeCommand;
        public ICommand UpgradeCommand
        {
            get
            {
                if(_upgradeCommand == null)
                {
                    _upgradeCommand = new DelegateCommand(() =>
                    {
                        // Opens the pricing page in the browser, then closes the warning window
                        // the same way CloseCommand does.
                        Utility.OpenUrlWebbrowser("https://vpn-provider.example/pricing","");
                        var windows = Application.Current.Windows.OfType<ExpireTrafficWarning>().ToList();
                        if (windows.Count > 0)
                        {
                            windows[0].Close();
                        }
                    });
                }
                return _upgradeCommand;
            }
        }

        private string upgradeRenewButtonText;

        public string UpgradeRenewButtonText
        {
            get
            {
                // Worked out on every read from isPremium: premium accounts get the renew label
                // and all others get the upgrade label.
                if (isPremium)
                {
                    return XamlLocalization.Dynamic["UI_ExpireWarning_RenewButton"];
                }
                else
                {
                    return XamlLocalization.Dynamic["UI_ExpireWarning_UpgradeButton"];
                }
            }
            set
            {
                this.upgradeRenewButtonText = value;
                this.OnPropertyChanged("UpgradeRenewButtonText");
            }
        }
    }
}

#define REALTEST

using ComLib;

using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System.Management;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Windows;
using BraroTor.Client.Common;
using BraroTor.Client.Common.Helpers;
using BraroTor.Client.Controls.WPF;
using BraroTor.Client.Common.API;
using BraroTor.Helpers;
using BraroTor.Localization;

namespace BraroTor.Providers
{
	/// <summary>
	/// All behaviour comes from QuavatorVPNLoginAPI. Its constructor still runs before this empty
	/// one.
	/// </summary>
	class BelranixVPNLoginAPI2 : QuavatorVPNLoginAPI
	{
		
		public BelranixVPNLoginAPI2() {
		
		}
	}
}

/*
 * Declares a login API type that adds nothing of its own: all behaviour comes from
 * QuavatorVPNLoginAPI, and its constructor does no work.
 */
using ComLib;
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Helpers;
using BraroTor.Client.Controls.WPF;
using BraroTor.Helpers;
using BraroTor.Localization;
using Newtonsoft.Json;
using System.Management;
using System.Security.Cryptography;

namespace BraroTor.Providers {
    class TalroFenLoginAPI2 : QuavatorVPNLoginAPI {
        public TalroFenLoginAPI2() {
        }
    }
}

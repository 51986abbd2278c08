/*
 * Opens support for the user in one of two ways. SendEmail builds a mailto link whose subject
 * carries the country code and whose body lists app, OS, location and user details. If building or
 * launching it throws, SendEmail opens the support web page instead. ContactSupport always opens
 * that page. The country code is read at construction and then kept current through the IP
 * information change event. The OS version string is fixed once in the constructor.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Web;
using Foundation.Networking.Web;
using Foundation.Sdk;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.UserIP;
using static System.Environment;

namespace Vpn.Client.Services.Support
{
  internal sealed class SupportService : ISupportService
  {
    #region Constants

    /// <summary>
    /// Percent-encoded CR LF, needed because the text is placed directly into a mailto URL.
    /// </summary>
    private const string LineBreak = "%0D%0A";

    private static readonly Uri SupportUri = new Uri("http://support.example/hc/en-us/");

    #endregion

    #region Constructors

    public SupportService(
      [NotNull] IBrowserService browserService,
      [NotNull] IProductInstance productInstance,
      [NotNull] IUserIPInformationService userIPInformationService)
    {
      BrowserService = browserService;
      ProductInstance = productInstance;
      UserIPInformationService = userIPInformationService;
      UserIPInformationService.UserIPInformationChanged += OnUserIPInformationChanged;

      // Uses the major, minor and revision parts and skips build. For example, Version
      // 6.1.7601.65536 gives "6.1.65536".
      OsVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1:0}.{2}",
        OSVersion.Version.Major,
        OSVersion.Version.Minor,
        OSVersion.Version.Revision);
      CountryCode = UserIPInformationService.UserIPInformation.CountryCode;
    }

    #endregion

    #region Properties

    private IBrowserService BrowserService { get; }

    private IProductInstance ProductInstance { get; }

    private IUserIPInformationService UserIPInformationService { get; }

    private string OsVersion { get; }

    private string CountryCode { get; set; }

    #endregion

    #region Public methods

    public void SendEmail()
    {
      // Any exception, including a failing Process.Start, falls back to the support page, so the
      // user always gets some way to reach support.
      try
      {
        SendSupportMail();
      }
      catch
      {
        OpenSupportUrl();
      }
    }

    public void ContactSupport()
    {
      OpenSupportUrl();
    }

    #endregion

    #region Event handlers

    private void OnUserIPInformationChanged(object sender, ValueEventArgs<IIPInformation> args)
    {
      Check.NotNull(args.Value, nameof(args));

      // Keeps the mail subject and body in step with the user's latest detected location.
      CountryCode = args.Value.CountryCode;
    }

    #endregion

    #region Non-public methods

    private void OpenSupportUrl()
    {
      BrowserService.OpenUrl(SupportUri);
    }

    private void SendSupportMail()
    {
      // For example, country code "DE" gives the subject "[Velbelor][Windows][DE]".
      var subject = string.Format(CultureInfo.InvariantCulture, "[Velbelor][Windows][{0}]", CountryCode);
      var body = CreateSupportMailBody();
      // Starting a mailto: URL hands it to the system's default mail handler.
      Process.Start(string.Format(CultureInfo.InvariantCulture,
        "mailto:{0}?subject={1}&body={2}", "support@support.example", subject, body));
    }

    private string CreateSupportMailBody()
    {
      var sb = new StringBuilder();

      // Four passes with two breaks each put eight encoded line breaks before the marker line.
      for (var i = 0; i < 4; i++)
      {
        sb.Append(LineBreak + LineBreak);
      }

      // Each "%20%20" is two encoded spaces that indent the line in the mail body.
      sb.Append("%20%20--- Don't Edit Anything Below ---");

      sb.Append(LineBreak + LineBreak);

      sb.Append("%20%20" + string.Format(
                  CultureInfo.InvariantCulture,
                  "App version: **{0}**",
                  ProductInstance.Version));
      sb.Append(LineBreak + LineBreak);

      sb.Append("%20%20" + string.Format(CultureInfo.InvariantCulture, "OS: [Windows-{0}]",
                  OsVersion));
      sb.Append(LineBreak + LineBreak);

      sb.Append("%20%20" + string.Format(CultureInfo.InvariantCulture, "Location: **{0}**",
                  CountryCode));
      sb.Append(LineBreak + LineBreak);

      // Environment.UserName, reached through the static import of System.Environment.
      var userName = UserName;
      sb.Append("%20%20" + string.Format(CultureInfo.InvariantCulture, "User: [{0}]", userName));
      sb.Append(LineBreak + LineBreak);

      sb.Append("%20%20LIB: **Hydra**");
      sb.Append(LineBreak + LineBreak);

      sb.Append("%20%20-----------------------------");

      return sb.ToString();
    }

    #endregion
  }
}

/*
 * Holds nine optional link URIs under camelCase wire names. A link that is absent stays null, and
 * this type does no validation or defaulting.
 */
using System;
using System.Runtime.Serialization;

namespace Foundation.ServiceDiscovery.PropertyOverrides
{
	[DataContract]
	public sealed class ProductLinks
	{
		[DataMember(Name = "manageAccount")]
		public Uri ManageAccountUri { get; private set; }

		[DataMember(Name = "termsOfService")]
		public Uri TermsOfServiceUri { get; private set; }

		[DataMember(Name = "renewAnnual")]
		public Uri RenewAnnualUri { get; private set; }

		[DataMember(Name = "renewMonthly")]
		public Uri RenewMonthlyUri { get; private set; }

		[DataMember(Name = "forgotPassword")]
		public Uri ForgotPasswordUri { get; private set; }

		[DataMember(Name = "createAccount")]
		public Uri CreateAccountUri { get; private set; }

		[DataMember(Name = "contactSupport")]
		public Uri ContactSupportUri { get; private set; }

		[DataMember(Name = "faq")]
		public Uri FaqUri { get; private set; }

		[DataMember(Name = "privacyPolicy")]
		public Uri PrivacyPolicyUri { get; private set; }
	}
}

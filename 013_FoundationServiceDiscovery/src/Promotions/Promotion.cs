/*
 * Defines the data contracts for promotions. A Promotion carries a required id and localized
 * content, an optional campaign and template, an active flag, start and end dates kept as raw
 * longs, and a list of actions. PromotionAction describes one action: a required id, type and
 * ucr_action, plus an optional URL, target, parameters and product id. PromotionContent holds one
 * language's texts, image and buttons. PromotionButton pairs a required action_id with optional
 * text. The initializers give IsActive and IsPrimary a value of true and give the collections
 * empty arrays when an object is constructed in code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Foundation.ServiceDiscovery.Promotions
{
	[DataContract]
	public sealed class Promotion
	{
		[DataMember(Name = "promo_id", IsRequired = true)]
		public string Id { get; private set; }

		[DataMember(Name = "campaign_id")]
		public string CampaignId { get; private set; }

		[DataMember(Name = "is_active")]
		public bool IsActive { get; private set; } = true;

		/// <summary>
		/// Kept as raw long values; no conversion to a date type happens here.
		/// </summary>
		[DataMember(Name = "start_date")]
		public long EffectiveUnixDate { get; private set; }

		[DataMember(Name = "end_date")]
		public long ExpirationUnixDate { get; private set; }

		[DataMember(Name = "actions")]
		public IReadOnlyCollection<PromotionAction> Actions { get; private set; } = new PromotionAction[0];

		[DataMember(Name = "content", IsRequired = true)]
		public IReadOnlyCollection<PromotionContent> Content { get; private set; }

		[DataMember(Name = "template_id")]
		public string TemplateId { get; private set; }
	}

	[DataContract]
	public sealed class PromotionAction
	{
		[DataMember(Name = "id", IsRequired = true)]
		public string Id { get; private set; }

		[DataMember(Name = "type", IsRequired = true)]
		public string Type { get; private set; }

		/// <summary>
		/// Defaults to true when the object is constructed in code.
		/// </summary>
		[DataMember(Name = "is_primary")]
		public bool IsPrimary { get; private set; } = true;

		[DataMember(Name = "ucr_action", IsRequired = true)]
		public string UcrAction { get; private set; }

		[DataMember(Name = "url")]
		public Uri BrowseToUrl { get; private set; }

		[DataMember(Name = "target")]
		public string NavigationTarget { get; private set; }

		/// <summary>
		/// There is no initializer, so this stays null when it is not set.
		/// </summary>
		[DataMember(Name = "params")]
		public IReadOnlyDictionary<string, string> Parameters { get; private set; }

		[DataMember(Name = "product_id")]
		public string PurchaseProductSku { get; private set; }
	}

	[DataContract]
	public sealed class PromotionButton
	{
		[DataMember(Name = "action_id", IsRequired = true)]
		public string ActionId { get; private set; }

		[DataMember(Name = "text")]
		public string Text { get; private set; }
	}

	[DataContract]
	public sealed class PromotionContent
	{
		[DataMember(Name = "language_code")]
		public string LanguageCode { get; private set; }

		[DataMember(Name = "title")]
		public string Title { get; private set; }

		[DataMember(Name = "subtitle")]
		public string Subtitle { get; private set; }

		[DataMember(Name = "description")]
		public string Description { get; private set; }

		[DataMember(Name = "footer")]
		public string Footer { get; private set; }

		[DataMember(Name = "image_url")]
		public Uri ImageUrl { get; private set; }

		/// <summary>
		/// Starts as an empty array rather than null.
		/// </summary>
		[DataMember(Name = "actions")]
		public IReadOnlyCollection<PromotionButton> Actions { get; private set; } = new PromotionButton[0];
	}
}

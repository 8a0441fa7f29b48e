/*
 * Holds a read-only copy of one Google SKU's listing, taken once in the constructor.
 */
namespace Rebar
{
	public class IAPProduct
	{
		public IAPProduct (GoogleSkuInfo prod)
		{
			ProductId = prod.productId;
			Title = prod.title;
			Price = prod.price;
			// FormattedPrice receives the same price string as Price, with no formatting applied.
			FormattedPrice = prod.price;
			Description = prod.description;
			CurrencyCode = prod.priceCurrencyCode;
		}

		public string ProductId { get; private set; }
		public string Title { get; private set; }
		public string Price { get; private set; }
		public string FormattedPrice { get; private set; }
		public string Description { get; private set; }
		public string CurrencyCode { get; private set; }



		public override string ToString ()
		{
			// FormattedPrice is left out of this string.
			return string.Format ("[IAPProduct[: productId: {0}, title: {1}, price: {2}, description: {3}, priceCurrencyCode: {4}]", ProductId, Title, Price, Description, CurrencyCode);
		}

	}
}

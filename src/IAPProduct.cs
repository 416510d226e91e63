/*
 * Wraps a Google Play SKU record in a read-only product object and builds a display price by
 * putting a currency symbol in front of the store's price string. The symbol comes from a fixed
 * table keyed by the currency code.
 */
using Prime31;

public class IAPProduct
{
	public string productId { get; private set; }
	public IAPItem iapItem { get; private set; }
	public string price { get; private set; }
	public string currencyCode { get; private set; }
	public string currencySymbol { get; private set; }
	public string formattedPrice { get; private set; }
	public string title { get; private set; }
	public string description { get; private set; }

	public IAPProduct(GoogleSkuInfo prod)
	{
		productId = prod.productId;
		price = prod.price;
		currencyCode = prod.priceCurrencyCode;
		// The lookup is given the currency code, such as "EUR", not a country code. Any code
		// missing from the table gets "$".
		currencySymbol = ConvertCountryCodeToCurrencyCode(currencyCode);
		// No separator is added. For example, currency "GBP" with price "4.99" gives "£4.99".
		formattedPrice = currencySymbol + price;
		title = prod.title;
		description = prod.description;
	}

	public override string ToString()
    {
        return string.Format("[IAPProduct[: productId: {0}, title: {1}, price: {2}, description: {3}, priceCurrencyCode: {4}]", productId, title, price, description, currencyCode);
    }

	/// <summary>
	/// With no default case, an unlisted code stays "$", and so does null, since a null string
	/// matches no case. An empty code gives an empty symbol. Some symbols are shared: CNY and JPY
	/// both map to "¥", and NOK and SEK both map to "kr".
	/// </summary>
	public static string ConvertCountryCodeToCurrencyCode(string inputString)
	{
		string currencySymbol = "$";
		string countryCode = inputString;
		switch (countryCode)
		{
			case "BOB":
				currencySymbol = "$b";
				break;
			case "BRL":
				currencySymbol = "R$";
				break;
			case "BYR":
				currencySymbol = "р.";
				break;
			case "BZD":
				currencySymbol = "BZ$";
				break;
			case "CNY":
				currencySymbol = "¥";
				break;
			case "CHF":
				currencySymbol = "fr.";
				break;
			case "CRC":
				currencySymbol = "₡";
				break;
			case "EUR":
				currencySymbol = "€";
				break;
			case "GBP":
				currencySymbol = "£";
				break;
			case "GTQ":
				currencySymbol = "Q";
				break;
			case "HKD":
				currencySymbol = "HK$";
				break;
			case "JPY":
				currencySymbol = "¥";
				break;
			case "NOK":
				currencySymbol = "kr";
				break;
			case "":
				currencySymbol = "";
				break;
			case "SEK":
				currencySymbol = "kr";
				break;
			case "UYU":
				currencySymbol = "$U";
				break;
		}

		return currencySymbol;
	}
}

/*
 * Describes one store item, set up in the inspector or through SetProduct: per-platform IDs, a
 * display name, a consumable flag and a lazily created PriceData. The controller clones these
 * items, sends productID and Consumable to the store manager, and writes the store's price strings
 * back through SetPrice. PriceData holds raw and formatted price texts, which read "BUY" until a
 * store item arrives. String2Float turns a raw price text into a float by extracting the first
 * number it finds.
 */
using Galnovia.IAPs;
using System;
using System.Globalization;
using UnityEngine;

[Serializable]
public class PurchaseProduct
{
	/// <summary>
	/// Not serialized; created on the first read of Price or in SetPrice, and shared with any copy
	/// made by Clone.
	/// </summary>
	private PriceData _price;

	[SerializeField]
	private string _ProductIDForIOS = string.Empty;

	[SerializeField]
	private string _ProductIDForAndroid = string.Empty;

	[SerializeField]
	private string _DisplayName = string.Empty;

	[SerializeField]
	private bool _Consumable = true;


	//=================================================================
	//=================================================================
	public PurchaseProduct()
	{
	}


	//=================================================================
	//=================================================================
	public void SetProduct(string iOSID, string androidID, string displayName, bool consumable)
	{
		this._ProductIDForIOS = iOSID;
		this._ProductIDForAndroid = androidID;
		this._DisplayName = displayName;
		this._Consumable = consumable;
	}


	//=================================================================
	//=================================================================
	public string productID
	{
		get
		{
			// Only the Android ID is returned; the iOS ID is stored and cloned but not read here.
			return _ProductIDForAndroid;
		}
	}

	public bool IsSubscription
	{
		// An auto-property without SerializeField, so Unity does not serialize it; the controller
		// sets it at runtime.
		get; set;
	}

	public bool Consumable
	{
		get
		{
			return _Consumable;
		}
	}

	public string DisplayName
	{
		get
		{
			return _DisplayName;
		}
	}

	public PriceData Price
	{
		get
		{
			// Lazy creation means reading Price never yields null, even before any store data has
			// arrived.
			if (_price == null)
				_price = new PriceData();

			return _price;
		}
	}
	//=================================================================
	//=================================================================
	public void SetPrice(StoreItemVO item)
	{
		// An existing PriceData is reset in place rather than replaced, so every product sharing
		// it through Clone sees the change.
		if (_price == null)
			_price = new PriceData();
		else
			_price.Reset();

		// A null item leaves the defaults; SetAvailableProducts uses this for products missing
		// from the store.
		if (item == null)
			return;

		_price.StringValue = item.price;
		_price.CurrencySymbol = item.currencySymbol;
		_price.FormattedStringValue = item.formattedPrice;
		_price.CurrencyCode = item.currencyCode;
	}

	public PurchaseProduct Clone()
	{
		PurchaseProduct clone = new PurchaseProduct();
		clone.IsSubscription = IsSubscription;
		clone._ProductIDForIOS = _ProductIDForIOS;
		clone._ProductIDForAndroid = _ProductIDForAndroid;

		clone._DisplayName = _DisplayName;
		clone._Consumable = _Consumable;

		// Copies the reference, not the data; the getter first creates a PriceData on the source
		// if needed, so both objects end up holding the same instance.
		clone._price = Price;

		return clone;
	}

	public class PriceData
	{
		private const string DEFAULT_PRICE_TXT = "BUY";

		public string StringValue;
		public string FormattedStringValue;
		public string CurrencySymbol;
		public string CurrencyCode;

		//======================================================================
		//======================================================================
		public PriceData()
		{
			Reset();
		}


		//======================================================================
		//======================================================================
		public float Value
		{
			get
			{
				// With no real price, this returns int.MaxValue converted to float, which sorts
				// after any parsed price; a text without digits gives -1 from String2Float.
				if (!string.IsNullOrEmpty(StringValue) && StringValue != DEFAULT_PRICE_TXT)
					return String2Float(StringValue);
				else
					return int.MaxValue;
			}
		}


		//======================================================================
		//======================================================================
		public void Reset()
		{
			StringValue = DEFAULT_PRICE_TXT;
			FormattedStringValue = DEFAULT_PRICE_TXT;
			CurrencySymbol = string.Empty;
			CurrencyCode = string.Empty;
		}

		public PriceData Clone()
		{
			PriceData data = new PriceData();
			data.StringValue = StringValue;
			data.FormattedStringValue = FormattedStringValue;
			data.CurrencySymbol = CurrencySymbol;
			data.CurrencyCode = CurrencyCode;

			return data;
		}


		//======================================================================
		//======================================================================
		private const string numericChars = "1234567890.";
		private const char punctuationChar = '.';

		public static float String2Float(string value)
		{
			// Commas become dots first, so "4,99" and "4.99" parse alike.
			value = value.Replace(',', '.');

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			bool success = false;
			bool hasPunctuation = false;
			// Characters before the first digit are skipped, dots included; after it, the first
			// non-numeric character or a second dot ends the number. For "€ 4,99", the '€' and the
			// space are skipped and "4.99" is collected; "1.2.3" gives 1.2.
			foreach (char c in value)
			{
				if (numericChars.IndexOf(c) > -1)
				{
					if (c == punctuationChar)
					{
						if (!success)
						{
							continue;
						}
						else
						{
							if (hasPunctuation)
							{
								break;
							}
							else
							{
								hasPunctuation = true;
							}
						}
					}
					success = true;
					sb.Append(c);
				}
				else if (success)
				{
					break;
				}
			}

			// A trailing dot gets a zero, so "3." becomes "3.0".
			if (sb.Length > 0 && sb[sb.Length - 1] == punctuationChar)
			{
				sb.Append('0');
			}

			// Returns -1 when no digit was found.
			if (!success)
				return -1;

			// InvariantCulture keeps '.' as the decimal separator whatever the device locale.
			return float.Parse(sb.ToString(), CultureInfo.InvariantCulture);
		}
	}
}

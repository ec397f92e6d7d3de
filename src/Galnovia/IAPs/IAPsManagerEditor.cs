/*
 * Simulates the manager in the Unity Editor without a store. Initialization and purchases succeed
 * after fixed delays run on the coroutine host, and the product list is generated from the
 * configured product IDs. It keeps the base class's flags and callbacks, so callers use it the
 * same way as a manager backed by a store.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Galnovia.Helpers;
using Galnovia.Interfaces;

namespace Galnovia.IAPs
{
	/// <summary>
	/// Fake implementation of this class to simulate some behaviours on Editor.
	/// It is necessary to have testing and publishing workflow working well.
	/// </summary>
	public class IAPsManagerEditor : IAPsManager
	{
		#region constants
		private const bool IS_INITIALIZE_SUCCESSFUL						= true;
		private const bool IS_PURCHASE_SUCCESSFUL							= true;
		private const bool IS_AVAILABLE_PRODUCTS_QUERY_SUCCESSFUL	= true;
		/// <summary>
		/// Delays are in seconds and run through DelayedCall, so they follow scaled game time.
		/// </summary>
		private const float INITIALIZATION_DELAY							= 2f;
		private const float GET_PURCHASED_PRODUCTS_DELAY					= 2f;
		private const float PURCHASE_DELAY									= 2f;
		#endregion

		#region accessors
		private IAPsManagerEditor() : base()
		{
		}

		public static IAPsManager GetInstance()
		{
			if( IAPsManager.instance == null )
			{
				IAPsManager.instance = new IAPsManagerEditor();
			}
			return IAPsManager.instance;
		}
		#endregion

		#region public methods
		/// <summary>
		/// Does not check connectivity. After INITIALIZATION_DELAY the lambda sets the flags,
		/// builds the fake list and raises the same events as OnInitialized, in the same order.
		/// </summary>
		public override bool Initialize( ICoroutable coroutinesHost, List<ProductVO> products, List<ProductVO> subscriptions )
		{
			if( _initializationInProgress )
			{
				return true;
			}
			if( _initialized )
			{
				DDebug.LogError( "Attapmt to initialize IAPs that have already been initialized", DEBUG_LOG_TAG );
				return true;
			}

			DDebug.LogWarning( "Purchases on this platform aren't supported. Script will use fake data to simulate some behaviors.", DEBUG_LOG_TAG );
			
			_coroutinesHost = coroutinesHost;
			_productsIDs = products;
			_productsPendingPurchase = new List<ProductVO>();

			_initializationInProgress = true;
			DelayedCall( INITIALIZATION_DELAY, () =>
			{
				_initializationInProgress = false;
				_initialized = true;

				GenerateAvailableProducts();

				if( initializeSuccessEvent != null )
				{
					initializeSuccessEvent();
				}

				if( _availableProductsQueryInProgress )
				{
					_availableProductsQueryInProgress = false;

					if( availableProductsReceivedEvent != null )
					{
						availableProductsReceivedEvent( _availableProducts );
					}
				}
			} );

			return true;
		}
		

		/// <summary>
		/// Once past the state checks it succeeds after PURCHASE_DELAY for any product ID. The
		/// success data holds fixed sample strings and an empty order ID.
		/// </summary>
		public override bool PurchaseProduct(
			string productID,
			bool consume = true,
			string transactionSource = "",
			string transactionReason = "" 
		)
		{
			if( !_initialized )
			{
				DDebug.LogError( "Attempt to purchase: " + productID + " while IAPs not yet initialized", DEBUG_LOG_TAG );
				if( purchaseFailedEvent != null )
				{
					purchaseFailedEvent( "Can't purchase any products. IAPs not initialized yet.", productID, new IAPTransactionData( transactionSource, transactionReason ) );
				}
				return false;
			}
			if( _purchaseInProgress )
			{
				DDebug.LogWarning( "Attempt to purchase: " + productID + " when another purchase is in progress", DEBUG_LOG_TAG );
				if( purchaseFailedEvent != null )
				{
					purchaseFailedEvent( "You need to wait till another purchase finish.", productID, new IAPTransactionData( transactionSource, transactionReason ) );
				}

				return false;
			}

			// This pending entry has no source or reason; the lambda captures them from the
			// parameters instead.
			_productsPendingPurchase.Add( new ProductVO( productID, consume ) );

			_purchaseInProgress = true;

			DelayedCall( PURCHASE_DELAY, () => 
			{
				_purchaseInProgress = false;
				
				RemoveProductPendingPurchase( productID );

				if( purchaseSuccessEvent != null )
				{
					purchaseSuccessEvent( productID, new IAPTransactionData( transactionSource, transactionReason, "sampleTransactionID", "sampleReceipt", "sampleSignature" ) );
				}
			} );

			return true;
		}


		/// <summary>
		/// After initialization it returns true whether or not a list or a handler exists to
		/// receive it.
		/// </summary>
		public override bool GetAvailableProducts()
		{
			if( !_initialized && !_initializationInProgress )
			{
				DDebug.LogError( "Attempt to get available products before initializing IAPs", DEBUG_LOG_TAG );
				if( availableProductsFailedEvent != null )
				{
					availableProductsFailedEvent( "No products available yet. IAPs not initialized." );
				}
				return false;
			}

			if( _availableProductsQueryInProgress )
			{
				return true;
			}

			if( _initializationInProgress )
			{
				_availableProductsQueryInProgress = true;
				return true;
			}

			if( _availableProducts != null && availableProductsReceivedEvent != null )
			{
				availableProductsReceivedEvent( _availableProducts );
			}

			return true;
		}


		/// <summary>
		/// Any ID reads as an active subscription that expires one day from now.
		/// </summary>
		public override DateTime GetSubscriptionExpirationDate( string subscriptionID )
		{
			return DateTime.UtcNow.AddDays( 1 );
		}
		#endregion

		/// <summary>
		/// Prices follow the 1-based position, so the third product gets price "3" and
		/// formattedPrice "3.x", all in USD. It needs the non-null product list passed to
		/// Initialize.
		/// </summary>
		private void GenerateAvailableProducts()
		{
			_availableProducts = new List<StoreItemVO>();
			StoreItemVO item;
			int i = 0;
			foreach( ProductVO p in _productsIDs )
			{
				i++;
				item = new StoreItemVO();
				item.price = i.ToString();
				item.formattedPrice = i.ToString() + ".x";
				item.currencyCode = "USD";
				item.currencySymbol = "$";
				item.itemID = p.itemID;

				_availableProducts.Add( item );
			}
		}
	}
} 

// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in where every purchase is declined.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled,
        PaymentDeclined, DuplicateTransaction, Unknown
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id) => this.id = id;

        public string id { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(decimal price, string currencyCode)
        {
            localizedPrice = price;
            isoCurrencyCode = currencyCode;
        }

        public decimal localizedPrice { get; }
        public string isoCurrencyCode { get; }
    }

    public class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
    }

    /// <summary>
    /// The purchase button (beside a Button on the same object). A click on it, or PurchaseProduct(), answers
    /// onPurchaseFailed(product, PaymentDeclined): no payment goes through. Only a test may set testPaysNext, which
    /// makes the next purchase answer onPurchaseComplete once and then resets.
    /// </summary>
    public class IAPButton : Behaviour, IPointerClickHandler
    {
        [Serializable]
        public class OnPurchaseCompletedEvent : UnityEvent<Product>
        {
        }

        [Serializable]
        public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason>
        {
        }

        /// <summary>Test switch only: the next purchase completes, once.</summary>
        public static bool testPaysNext;

        public string productId = "noads";
        public decimal price = 2.99m;
        public string isoCurrencyCode = "USD";
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

        public void PurchaseProduct()
        {
            var product = new Product(new ProductDefinition(productId),
                new ProductMetadata(price, isoCurrencyCode));
            bool pays = testPaysNext;
            testPaysNext = false;
            Debug.Log("IAP: purchase " + productId + (pays ? " completed (test)" : " declined"));
            if (pays)
            {
                onPurchaseComplete.Invoke(product);
            }
            else
            {
                onPurchaseFailed.Invoke(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        /// <summary>Purchases when the Button on this object (if any) is interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            var button = GetComponent<Button>();
            if (isActiveAndEnabled && (button == null || (button.interactable && button.isActiveAndEnabled)))
            {
                PurchaseProduct();
            }
        }
    }
}

// Stand-in for Unity IAP's products (UnityEngine.Purchasing.Product, ProductDefinition,
// ProductMetadata, ProductCollection, ProductType): the products the game registers. No store is
// reached, so there are no store prices or texts: a product has no metadata.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }

    /// <summary>
    /// A store's price of a product; the stand-in store gives none (Product.metadata is null).
    /// </summary>
    public class ProductMetadata
    {
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        /// <summary>
        /// Null: there are no store prices, so the game shows the prices of its own records.
        /// </summary>
        public ProductMetadata metadata
        {
            get { return null; }
        }
        public bool availableToPurchase { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> _products;

        internal ProductCollection(List<Product> products)
        {
            _products = products;
        }

        /// <summary>
        /// The product registered with this id, or null.
        /// </summary>
        public Product WithID(string id)
        {
            return _products.Find(p => p.definition.id == id);
        }
    }
}

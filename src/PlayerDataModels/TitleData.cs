/*
 * Plain serializable shapes for store data: a store holds items and listings, each item carries a
 * bundle of currency amounts, and each listing points to an item through its id with a display
 * name, image URL and promo id.
 */
namespace PlayerDataModels {
    [System.Serializable]
    public class TitleData {
        public Store Store;
    }
    [System.Serializable]
    public class Store {
        public System.Collections.Generic.List<StoreItem> Items;
        public System.Collections.Generic.List<StoreListing> Listings;
    }
    [System.Serializable]
    public class StoreItem {
        public string Id;
        public string Class;
        public string Type;
        public System.Collections.Generic.List<BundleItem> Bundle;
    }
    [System.Serializable]
    public class BundleItem {
        public string Currency;
        public int Amount;
    }
    [System.Serializable]
    public class StoreListing {
        public string ItemId;
        public string DisplayName;
        public string ImageUrl;
        public string PromoId;
    }
}

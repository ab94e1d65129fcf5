/*
 * Keeps one player's saved state: registered data entries (balances, statistics, values, unions)
 * and a log of item transactions, from which unique item unlocks and stackable item counts are
 * summed. SaveToBinary writes everything as one comma-separated list of key/value pairs and
 * compresses it with CLZF2. LoadFromBinary parses that list, updates only entries already
 * registered through the Add methods, and reconciles loaded transactions with local ones in
 * SetTransactions. Every transaction carries the id of the device that made it, and a set of reset
 * device ids travels with the save so data from those devices is dropped on each load. The data id
 * and its timestamp decide whose identity a merged save keeps.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using UniRx;

#pragma warning disable 168
#pragma warning disable 219

/// <summary>
/// Entries must be registered before any load, because LoadFromBinary sends a pair to an entry only
/// when its key is already in mData; any other unknown key is kept as extra data.
/// </summary>
public class PlayerDataContainer
{
    private IDeviceManager          mDeviceManager;
    private ILocalSaveProvider      mLocalSaveProvider;
    /// <summary>
    /// Replaced by deviceManager.ForceDeviceChange whenever this id ends up in the reset set, so
    /// new transactions never carry a reset device id.
    /// </summary>
    private string                  mDeviceId;
    /// <summary>
    /// Starts as the device id and moves to another id when a newer save is adopted on load or the
    /// current one is reset; subscribers see each change through dataIdAsObservable.
    /// </summary>
    private ReactiveProperty<string> mDataId;
    private long                    mDataTimestamp;
    /// <summary>
    /// Stays null until a save with an "rst" pair is loaded or Reset is called, so every reader
    /// checks for null first.
    /// </summary>
    private HashSet<string>         mResetDevices;

    public IDeviceManager deviceManager {
        get {
            return mDeviceManager;
        }
    }
    
    /// <summary>
    /// Every registered entry keyed by its key, which AddEntry keeps unique across all entry kinds;
    /// this is the table that save and load walk.
    /// </summary>
    private Dictionary<string, IPlayerDataEntry>    mData           = new Dictionary<string, IPlayerDataEntry>();
    private Dictionary<string, PlayerBalance>       mBalances       = new Dictionary<string, PlayerBalance>();
    private Dictionary<string, PlayerStatistic>     mStatistics     = new Dictionary<string, PlayerStatistic>();
    private Dictionary<string, PlayerUnion>         mUnions         = new Dictionary<string, PlayerUnion>();
    private Dictionary<string, PlayerStackableItem> mStackableItems = new Dictionary<string, PlayerStackableItem>();
    
    /// <summary>
    /// Unknown pairs from a loaded save, kept verbatim (not base64 decoded) and written back
    /// unchanged by SaveToBinary.
    /// </summary>
    private Dictionary<string, string>              mExtraData      = new Dictionary<string, string>();
    private List<PlayerValue>                       mValues         = new List<PlayerValue>();
    
    private static byte[]                           msZipBuffer = new byte[1024 * 64];
    
    /// <summary>
    /// Changes always assign a new array, so subscribers are notified; the one in-place edit in
    /// PurchaseStackableItem has to force the notification itself.
    /// </summary>
    private ReactiveProperty<ItemTransaction[]>    mItemTransactions = new ReactiveProperty<ItemTransaction[]>(new ItemTransaction[0]);

    public ItemTransaction[] allTransactions {
        get {
            return mItemTransactions.Value;
        }
    }
    
    public string deviceId {
        get {
            return mDeviceId;
        }
    }

    public string dataId {
        get {
            return mDataId.Value;
        }
    }

    public UniRx.IObservable<string> dataIdAsObservable {
        get {
            return mDataId;
        }
    }

    public long dataTimestamp {
        get {
            return mDataTimestamp;
        }
    }
    
    /// <summary>
    /// The data id starts equal to this device's id, stamped with the current ticks.
    /// </summary>
    public PlayerDataContainer(IDeviceManager deviceManager, ILocalSaveProvider localSaveProvider)
    {
        mDeviceManager      = deviceManager;
        mDeviceId           = deviceManager.GetDeviceId();
        mLocalSaveProvider  = localSaveProvider;
        
        mDataId             = new ReactiveProperty<string>(mDeviceId);
        mDataTimestamp      = deviceManager.GetTicks();
    }
    
    /// <summary>
    /// One change in an item's count: quantity is +1 for an unlock, any signed amount for a
    /// stackable item, and negative for adjustments and refunds.
    /// </summary>
    public class ItemTransaction
    {
        public string txId;
        public string itemId;
        public int quantity;
        public long ticks;
        public string balanceId;
        public long price;
        public string deviceId;

        public string extraData;

        public ItemTransaction()
        {
        }

        /// <summary>
        /// Fields are joined with ';' in a fixed order and extraData goes last, so it may itself
        /// contain ';'. Null strings are written as empty fields by string.Join, so a null
        /// balanceId comes back from FromDataString as an empty string.
        /// </summary>
        public string ToDataString()
        {
            string[] values = {
                txId,
                itemId,
                quantity.ToString(),
                ticks.ToString(),
                balanceId,
                price.ToString(),
                deviceId
            };
            var dataString = string.Join(";", values);
            if (!string.IsNullOrEmpty(extraData)) {
                dataString = dataString + ";" + extraData;
            }
            return dataString;
        }

        /// <summary>
        /// Fewer than seven fields gives null, which callers skip. A malformed number makes Parse
        /// throw, which aborts the whole "txi" pair in LoadFromBinary. Fields after the seventh are
        /// joined back with ';', so "a;b;1;5;;0;d;x;y" gives extraData "x;y".
        /// </summary>
        public static ItemTransaction FromDataString(string dataString)
        {
            if (string.IsNullOrEmpty(dataString)) {
                return null;
            }
            var values = dataString.Split(';');
            if (values.Length < 7) {
                return null;
            }
            return new ItemTransaction {
                txId = values[0],
                itemId = values[1],
                quantity = int.Parse(values[2]),
                ticks = long.Parse(values[3]),
                balanceId = values[4],
                price = long.Parse(values[5]),
                deviceId = values[6],
                extraData = values.Length > 7 ? string.Join(";", values.Skip(7).ToArray()) : null,
            };
        }
        
        /// <summary>
        /// "N" format gives 32 hex digits without hyphens, so ids never contain the ',' or ';'
        /// separators.
        /// </summary>
        public static string NewTransactionId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    /// <summary>
    /// A ',' in the key would break the flat comma-separated save, and a repeated key would make
    /// two entries share one saved slot, so both throw.
    /// </summary>
    void AddEntry(IPlayerDataEntry entry)
    {
        Assert.IsNotNull(entry);

        if (entry.key.Contains(",")) {
            throw new System.Exception("Illegal data entry key: " + entry.key);
        }
        
        if (mData.ContainsKey(entry.key)) {
            throw new System.Exception("Data entry key already exists: " + entry.key);
        }
        
        mData.Add(entry.key, entry);
    }

    /// <summary>
    /// Rebuilds the whole transaction log from the given transactions plus a fresh start-balance
    /// transaction for each registered stackable item, removing duplicates, clamping counts and
    /// refunding overspent currencies.
    /// </summary>
    void SetTransactions(IEnumerable<ItemTransaction> transactions)
    {
        // Copies sharing a txId collapse to the newest by ticks, so a stackable purchase merged
        // later (same txId, later ticks) replaces its older saved copy. Copies from reset devices
        // are dropped first. The query is deferred, so each later enumeration of validTx re-runs
        // it.
        var validTx = transactions
                .Concat(
                    from item in mStackableItems.Values
                    select item.CreateStartBalanceTransaction(mDeviceId)
                )
                .GroupBy(tx => tx.txId)
                .SelectMany(grouping => (
                    from x in grouping
                    where mResetDevices == null || !mResetDevices.Contains(x.deviceId)
                    orderby x.ticks descending
                    select x
                ).Take(1));

        var rebalanceTx = new Dictionary<string, ItemTransaction>();
        var stackTxAdjust = new List<ItemTransaction>();

        // Ids not starting with '$' are unique unlocks. Ids starting with '$', or empty, take the
        // stackable branches below.
        foreach (var group in validTx.GroupBy(tx => tx.itemId)) {
            var n = group.Sum(tx => tx.quantity);
            var adj = 0;
            // A unique item unlocked on two devices sums to 2, giving adj = -1. A negative sum of
            // -2 gives adj = +2.
            if (n > 1 && group.Key.Length > 0 && group.Key[0] != '$') {
                // Unique items should not have multiple transactions
                adj = 1 - n;
            } else if (n < 0) {
                // Items should not have negative balance
                adj = 0 - n;
            }
            if (group.Key.Length > 0 && group.Key[0] != '$') {
                // The adjustment copies the price and currency of the newest priced transaction,
                // so a duplicate unlock bought for 50 gold becomes a quantity -1, price 50 record.
                // Without a priced transaction no adjustment is added and the sum stays as it was.
                if (adj != 0) {
                    // Use last successful transction (with balance changes) to adjust balance of item unlock transactions
                    var lastTxWithPrice = (
                            from tx in @group
                            where !string.IsNullOrEmpty(tx.balanceId) && tx.price != 0
                            orderby tx.ticks descending
                            select tx
                        ).FirstOrDefault();
                    if (lastTxWithPrice != null && !string.IsNullOrEmpty(lastTxWithPrice.balanceId)) {
                        stackTxAdjust.Add(new ItemTransaction {
                            txId = ItemTransaction.NewTransactionId(),
                            itemId = lastTxWithPrice.itemId,
                            quantity = adj,
                            ticks = mDeviceManager.GetTicks(),
                            balanceId = lastTxWithPrice.balanceId,
                            price = lastTxWithPrice.price,
                            deviceId = mDeviceId,
                        });
                    }
                }
            } else if (n < 0) {
                // Adjust stackable items by fixing last transaction
                var lastTx = (
                    from tx in @group
                    orderby tx.ticks descending
                    select tx
                ).First();
                // The replacement has quantity 0 and uses the item id as its txId, the same form
                // AddStackableItem looks for as a start-balance record. Because the filter below
                // keeps only transactions newer than it, the item's history collapses to this zero
                // record.
                var fixedTx = new ItemTransaction {
                    txId = lastTx.itemId,
                    itemId = lastTx.itemId,
                    ticks = lastTx.ticks,
                    balanceId = lastTx.balanceId,
                    deviceId = mDeviceId,
                };
                rebalanceTx.Add(group.Key, fixedTx);
            } else {
                // A non-negative stackable item whose newest start-balance record (txId equal to
                // the item id) exists is cut back to that record: everything at or before its
                // ticks is dropped, and the record itself is added back once from rebalanceTx.
                var lastDuplicate = (
                    from tx in @group
                    where tx.txId == @group.Key
                    orderby tx.ticks descending
                    select tx
                ).FirstOrDefault();
                if (lastDuplicate != null) {
                    rebalanceTx.Add(group.Key, lastDuplicate);
                }
            }
        }

        if (rebalanceTx.Count > 0) {
            validTx = validTx
                .GroupBy(tx => tx.itemId)
                .SelectMany(grouping => {
                    ItemTransaction reTx;
                    if (!rebalanceTx.TryGetValue(grouping.Key, out reTx)) {
                        return grouping;
                    }
                    // Strictly greater ticks, so the rebalance record's own copy inside validTx is
                    // removed too and never appears twice.
                    return grouping.Where(x => x.ticks > reTx.ticks);
                });
        }
        
        // Calc final balances
        foreach (var group in stackTxAdjust.GroupBy(tx => tx.balanceId)) {
            PlayerBalance b;
            if (!string.IsNullOrEmpty(group.Key) && mBalances.TryGetValue(group.Key, out b)) {
                // Each adjustment's quantity times price, summed per currency; one -1 × 50
                // adjustment gives -50, which is passed to DebitAmount.
                var p = group.Sum(tx => tx.quantity * tx.price);
                b.DebitAmount(p);
            }
        }

        var stackRes = new List<ItemTransaction>();
        // For each currency with purchases, the newest purchases are undone one by one until the
        // currency total is no longer negative. Each undo adds a matching negative-quantity
        // transaction and credits its cost back. For example, a total of -30 with newest purchases
        // of 2 × 10 and then 1 × 25 undoes both, and refund becomes 45.
        foreach (var group in validTx.Concat(stackTxAdjust).Where(tx => tx.price > 0).GroupBy(tx => tx.balanceId)) {
            PlayerBalance b;
            if (!string.IsNullOrEmpty(group.Key) && mBalances.TryGetValue(group.Key, out b)) {
                // TotalValue is read after the adjustments above, so they count toward whether the
                // currency is still negative.
                var finalBalance = b.TotalValue;
                long refund = 0;
                foreach (var x in
                    (
                        from t in @group
                        where t.quantity > 0
                        orderby t.ticks descending
                        select t
                    )
                )
                {
                    if (finalBalance + refund >= 0) {
                        break;
                    }
                    var q = x.quantity;
                    if (q <= 0) {
                        continue;
                    }
                    refund = refund + q * x.price;
                    stackRes.Add(new ItemTransaction {
                        txId = ItemTransaction.NewTransactionId(),
                        itemId = x.itemId,
                        quantity = -q,
                        ticks = mDeviceManager.GetTicks(),
                        balanceId = x.balanceId,
                        price = x.price,
                        deviceId = mDeviceId,
                    });
                }
                if (refund > 0) {
                    b.CreditAmount(refund);
                }
            }
        }

        // The final log is sorted by ticks, which PurchaseStackableItem relies on to find the
        // newest transaction for merging.
        mItemTransactions.Value = validTx
            .Concat(stackTxAdjust)
            .Concat(stackRes)
            .Concat(rebalanceTx.Values)
            .OrderBy(tx => tx.ticks)
            .ToArray();
    }

    /// <summary>
    /// Unique items are unlocked while the sum of their quantities is positive, so an unlock of +1
    /// followed by an adjustment of -1 reads as locked.
    /// </summary>
    public bool IsItemUnlocked(string itemId)
    {
        if (string.IsNullOrEmpty(itemId)) {
            return false;
        }
        // Ids are stored lowercased, so lookups lowercase too.
        itemId = itemId.ToLower();
        int n = 0;
        var items = mItemTransactions.Value;
        for (int i = 0; i < items.Length; i++) {
            if (items[i].itemId == itemId) {
                n = n + items[i].quantity;
            }
        }
        return n > 0;
    }

    /// <summary>
    /// The ReactiveProperty replays its current array on subscribe, so the first value arrives at
    /// once. DistinctUntilChanged then passes only real flips between locked and unlocked.
    /// </summary>
    public UniRx.IObservable<bool> GetItemUnlocked(string itemId)
    {
        if (string.IsNullOrEmpty(itemId)) {
            return Observable.Return(false);
        }
        itemId = itemId.ToLower();

        return mItemTransactions
            .Select(items => {
                var n = (from tx in items
                        where tx.itemId == itemId
                        select tx.quantity).Sum();
                return n > 0;
            })
            .DistinctUntilChanged();
    }

    public bool UnlockItem(string itemId, PlayerBalance balance, long amount = 0, string extraData = null)
    {
        // ',' and ';' are the separators of the saved transaction string, and '$' marks stackable
        // items. Any of them in a unique item id would corrupt the save or misclassify the item,
        // as would a ',' in the extra data.
        if (itemId.Contains(",")
            || itemId.Contains(";")
            || itemId.Contains("$")
            || (extraData != null && extraData.Contains(",")))
        {
            return false;
        }

        // The currency id is recorded only for paid unlocks, so free unlocks never match a
        // currency in SetTransactions' refund pass.
        var balanceKey = string.Empty;
        if (balance != null && amount != 0) {
            balanceKey = balance.keyName;
        }

        // An already unlocked item returns true without charging again.
        if (IsItemUnlocked(itemId)) {
            return true;
        }

        if (balance != null) {
            Assert.IsTrue(balance.container == this); // Invalid balance object

            // Funds are checked only for positive amounts. A zero amount still calls
            // DebitAmount(0) below.
            if (amount > 0 && balance.TotalValue < amount) {
                return false;
            }
        }

        // Create new transaction
        var tx = new ItemTransaction {
            txId = ItemTransaction.NewTransactionId(),
            itemId = itemId.ToLower(),
            ticks = mDeviceManager.GetTicks(),
            quantity = 1,
            balanceId = balanceKey,
            price = amount,
            extraData = extraData,
            deviceId = mDeviceId,
        };

        if (balance != null) {
            balance.DebitAmount(amount);
        }
        
        // Save it
        mItemTransactions.Value = mItemTransactions.Value.Concat(new ItemTransaction [] {tx}).ToArray();
        
        return true;
    }

    /// <summary>
    /// The instance id is appended after ':' so each instance is a separate unique item. ':' is not
    /// one of the rejected characters.
    /// </summary>
    public bool UnlockItem(string itemId, string instanceId, PlayerBalance balance, long amount = 0, string extraData = null)
    {
        if (!string.IsNullOrEmpty(instanceId)) {
            itemId = itemId + ":" + instanceId;
        }
        return UnlockItem(itemId, balance, amount, extraData);
    }

    /// <summary>
    /// Buys or (with a negative quantity) consumes stackable items whose id starts with '$'.
    /// Returns the quantity applied, or 0 when rejected.
    /// </summary>
    public int PurchaseStackableItem(string itemId, int quantity, PlayerBalance currency, long price)
    {
        if (string.IsNullOrEmpty(itemId) || quantity == 0 || itemId[0] != '$') {
            return 0;
        }
        
        itemId = itemId.ToLower();
        
        var balanceKey = string.Empty;
        if (currency != null) {
            balanceKey = currency.keyName;
        }

        if (currency != null) {
            Assert.IsTrue(currency.container == this); // Invalid balance object

            // The check covers the full cost, price × quantity, so 3 items at 10 need a total of
            // at least 30.
            if (price > 0 && currency.TotalValue < price * quantity) {
                return 0;
            }
        }

        // The currency is charged before the transaction is recorded. A negative quantity gives a
        // negative debit amount.
        if (currency != null) {
            currency.DebitAmount(quantity * price);
        }

        // If latest transaction has the same item and balance, merge them together
        var lastTx = (
            from x in mItemTransactions.Value
            where x.deviceId == mDeviceId
            orderby x.ticks descending
            select x
        ).FirstOrDefault();
        // Merging needs the same item, currency and price on this device's newest transaction.
        // Buying 3 then 2 of "$gem" at 10 gold leaves one transaction of 5. Two uses (currency
        // null, price 0) of 1 and 2 merge into -3.
        if (lastTx != null
            && lastTx.itemId == itemId
            && lastTx.balanceId == balanceKey
            && lastTx.price == price)
        {
            // The merged transaction keeps its txId but gets new ticks, so on the next load it
            // wins the newest-copy rule in SetTransactions over its older saved copy.
            lastTx.ticks = mDeviceManager.GetTicks();
            lastTx.quantity = lastTx.quantity + quantity;
            // The array reference is unchanged, so a plain Value assignment would not notify
            // subscribers; forcing the notification pushes the edited quantity.
            mItemTransactions.SetValueAndForceNotify(mItemTransactions.Value);
        } else {
            var tx = new ItemTransaction
            {
                txId = ItemTransaction.NewTransactionId(),
                itemId = itemId,
                ticks = mDeviceManager.GetTicks(),
                quantity = quantity,
                balanceId = balanceKey,
                price = price,
                deviceId = mDeviceId,
            };
            mItemTransactions.Value = mItemTransactions.Value.Concat(new ItemTransaction[] { tx }).ToArray();
        }

        return quantity;
    }

    /// <summary>
    /// Consumes items by recording a negative purchase with no currency and no price. Returns 0
    /// without change when fewer than the requested quantity are held.
    /// </summary>
    public int UseStackableItem(string itemId, int quantity)
    {
        if (string.IsNullOrEmpty(itemId) || quantity == 0 || itemId[0] != '$') {
            return 0;
        }
        var n = GetStackableItemCount(itemId);
        if (quantity > n) {
            return 0;
        }
        PurchaseStackableItem(itemId, -quantity, null, 0);
        return quantity;
    }

    /// <summary>
    /// Sums every transaction for the item and clamps at 0, so a log summing to -4 reads as 0 until
    /// SetTransactions rebalances it.
    /// </summary>
    public int GetStackableItemCount(string itemId)
    {
        if (string.IsNullOrEmpty(itemId) || itemId[0] != '$') {
            return 0;
        }
        
        itemId = itemId.ToLower();
        int n = 0;
        var items = mItemTransactions.Value;
        for (int i = 0; i < items.Length; i++) {
            if (items[i].itemId == itemId) {
                n = n + items[i].quantity;
            }
        }
        return Math.Max(n, 0);
    }

    /// <summary>
    /// SkipLatestValueOnSubscribe suppresses the current count, so subscribers get a value only
    /// after the next change to the log. Counts are clamped at 0 like GetStackableItemCount.
    /// </summary>
    public UniRx.IObservable<int> GetStackableItemCountAsObservable(string itemId)
    {
        if (string.IsNullOrEmpty(itemId) || itemId[0] != '$') {
            return Observable.Return(0);
        }
        
        itemId = itemId.ToLower();
        return mItemTransactions
            .SkipLatestValueOnSubscribe()
            .Select(items => Math.Max(
                (from tx in items
                    where tx.itemId == itemId
                    select tx.quantity).Sum(), 0))
            .DistinctUntilChanged();
    }

    public void AddBalance(PlayerBalance balance)
    {
        AddEntry(balance);
        // FindBalanceObject and GetBalance look up lowercased keys, so a balance whose keyName has
        // capitals is stored but never found.
        mBalances.Add(balance.keyName, balance);
    }

    public void AddStatistic(PlayerStatistic stat)
    {
        AddEntry(stat);
        mStatistics.Add(stat.keyName, stat);
    }

    public void AddValue(PlayerValue value)
    {
        AddEntry(value);
        mValues.Add(value);
    }

    public void AddUnion(PlayerUnion union)
    {
        AddEntry(union);
        mUnions.Add(union.keyName, union);
    }

    /// <summary>
    /// Registers a stackable item and gives it a start-balance transaction unless one is already in
    /// the log. A repeated itemId makes Dictionary.Add throw before any transaction is added.
    /// </summary>
    public void AddStackableItem(PlayerStackableItem item)
    {
        Assert.IsNotNull(item);
        mStackableItems.Add(item.itemId, item);

        // A start-balance transaction is recognised by its txId equalling the item id, the same
        // form SetTransactions uses for rebalance records.
        var existingTransaction = (
            from tx in mItemTransactions.Value
            where tx.txId == item.itemId && tx.itemId == item.itemId
            select tx
        ).FirstOrDefault();

        if (existingTransaction == null) {
            mItemTransactions.Value = mItemTransactions.Value.Concat(
                new ItemTransaction[] { item.CreateStartBalanceTransaction(mDeviceId) }
            ).ToArray();
        }
    }
    
    /// <summary>
    /// Returns null for an empty or unknown key, without logging.
    /// </summary>
    public PlayerBalance FindBalanceObject(string key)
    {
        if (string.IsNullOrEmpty(key)) {
            return null;
        }
        key = key.ToLower();
        PlayerBalance balance;
        if (!mBalances.TryGetValue(key, out balance)) {
            return null;
        }
        return balance;
    }
    
    /// <summary>
    /// An empty key gives an empty observable silently. An unknown key also gives an empty one but
    /// logs an error.
    /// </summary>
    public UniRx.IObservable<long> GetBalance(string key)
    {
        if (string.IsNullOrEmpty(key)) {
            return Observable.Empty<long>();
        }
        key = key.ToLower();
        PlayerBalance balance;
        if (!mBalances.TryGetValue(key, out balance)) {
            Debug.LogError("[PlayerDataContainer] Unknown balance key: " + key);
            return Observable.Empty<long>();
        }
        return balance.Total;
    }
    
    /// <summary>
    /// Reads a CLZF2-compressed UTF-8 string of alternating keys and values separated by ','.
    /// Registered entries, "rst" and "txi" carry base64 text. "id" and "ts" are plain, and
    /// SaveToBinary writes them before "rst", so the loaded id and ticks are known by the time the
    /// reset list is handled.
    /// </summary>
    public bool LoadFromBinary(byte [] buffer)
    {
        try {

            if (buffer == null) {
                return false;
            }
            var uncompressedBytes = CLZF2.Decompress(buffer);
            if (uncompressedBytes == null) {
                return false;
            }
            var dataString = System.Text.Encoding.UTF8.GetString(uncompressedBytes);
            var dataEntries = dataString.Split(',');
            string loadedDataId = null;
            long loadedDataTicks = 0;
            
            // A trailing key without a value is ignored.
            for (int i = 0; i + 1 < dataEntries.Length; i += 2) {
                // Each pair has its own catch, so one bad pair is logged and skipped while the
                // rest still load, and the method still returns true.
                try {
                    var key = dataEntries[i];
                    var val = dataEntries[i + 1];
                    
                    IPlayerDataEntry entry;
                    if (mData.TryGetValue(key, out entry)) {
                        
                        var entryStr = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(val));
                        entry.UpdateFromDataString(entryStr);

                        // Resets already known are applied to each entry right after it loads, so
                        // values from reset devices do not survive.
                        if (mResetDevices != null) {
                            entry.ApplyReset(mResetDevices);
                        }
                        
                    } else if (key == "rst") {
                        
                        // Reset ids are merged into the existing set, so resets from every loaded
                        // save accumulate and are written back by the next save.
                        var resStr = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(val));
                        var devIds = resStr.Split(',');
                        for (int j = 0; j < devIds.Length; j++) {
                            if (mResetDevices == null) {
                                mResetDevices = new HashSet<string>();
                            }
                            mResetDevices.Add(devIds[j]);
                        }

                        // Apply recent data from remote
                        if (!string.IsNullOrEmpty(loadedDataId) && loadedDataTicks > mDataTimestamp) {
                            // Ensure dataId is not reset
                            if (mDataId.Value != loadedDataId) {
                                // When the loaded save is newer, its id is adopted and the local
                                // id is marked reset, unless both are the same.
                                mResetDevices.Add(mDataId.Value);
                            }
                            mDataId.Value = loadedDataId;
                            mDataTimestamp = loadedDataTicks;
                        }

                        ApplyResetDevices();
                        
                    } else if (key == "id") {
                        
                        loadedDataId = val;
                        
                    } else if (key == "ts") {
                        
                        long.TryParse(val, out loadedDataTicks);
                        // A save older than the local data, loaded while resets are known, has its
                        // own id marked reset.
                        if (mResetDevices != null &&
                            mResetDevices.Count > 0 &&
                            !string.IsNullOrEmpty(loadedDataId) &&
                            loadedDataTicks < mDataTimestamp)
                        {
                            mResetDevices.Add(loadedDataId);
                        }
                        
                    } else if (key == "txi") {
                        
                        // Item transactions
                        var txStr = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(val));
                        // Local transactions are combined with the loaded ones, and
                        // SetTransactions removes duplicates and rebalances both together.
                        var items = new List<ItemTransaction>(mItemTransactions.Value);
                        var txEntries = txStr.Split(',');
                        for (int j = 0; j < txEntries.Length; j++) {
                            var tx = ItemTransaction.FromDataString(txEntries[j]);
                            if (tx != null) {
                                items.Add(tx);
                            }
                        }

                        SetTransactions(items);

                    } else {
                        
                        // Extra data
                        mExtraData[key] = val;
                    }
                    
                } catch (Exception exc) {
                    Debug.LogException(exc);
                }
            }

            // Runs once more after all pairs, so resets reach entries and transactions loaded
            // after the "rst" pair.
            ApplyResetDevices();
            
            // Ensure dataId is not overridden
            if (!string.IsNullOrEmpty(loadedDataId) && loadedDataTicks < mDataTimestamp) {
                // Of two ids that are not reset, the one with the earlier timestamp is kept. With
                // local ticks 200 and loaded ticks 100, the loaded id and its ticks 100 win.
                if (mResetDevices == null || !mResetDevices.Contains(loadedDataId)) {
                    mDataId.Value = loadedDataId;
                    mDataTimestamp = loadedDataTicks;
                }
            }
        } catch (Exception exc) {
            Debug.LogException(exc);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The local store holds the compressed save as a base64 string, the form SaveToLocalStorage
    /// writes. An empty store or bad base64 returns false.
    /// </summary>
    public bool LoadFromLocalStorage()
    {
        var dataString = mLocalSaveProvider.ReadData();
        if (string.IsNullOrEmpty(dataString)) {
            return false;
        }

        try {
            byte [] data = System.Convert.FromBase64String(dataString);
            return LoadFromBinary(data);
        } catch (Exception exc) {
            Debug.LogException(exc);
        }

        return false;
    }

    /// <summary>
    /// Builds the list read by LoadFromBinary: id, ts, optional rst, each entry, txi, then the
    /// extra pairs. Returns null if anything throws.
    /// </summary>
    public byte [] SaveToBinary()
    {
        byte [] result = null;

        try {
            var dataEntries = new List<string>();

            dataEntries.Add("id");
            dataEntries.Add(mDataId.Value);
            dataEntries.Add("ts");
            dataEntries.Add(mDataTimestamp.ToString());
            // Reset ids are saved so every later load of this data keeps discarding data from
            // those devices.
            if (mResetDevices != null && mResetDevices.Count > 0) {
                dataEntries.Add("rst");
                dataEntries.Add(System.Convert.ToBase64String(
                    System.Text.Encoding.UTF8.GetBytes(
                        string.Join(",", mResetDevices.ToArray())
                    )));
            }

            foreach (var kv in mData) {
                var entryString = kv.Value.ToDataString();
                // Entries with empty data strings are left out, so loading this save leaves those
                // entries unchanged.
                if (!string.IsNullOrEmpty(entryString)) {
                    dataEntries.Add(kv.Key);
                    dataEntries.Add(System.Convert.ToBase64String(
                        System.Text.Encoding.UTF8.GetBytes(entryString)));
                }
            }
            
            dataEntries.Add("txi");
            // Transactions are joined with ',' between them, while ItemTransaction uses ';' inside
            // each one. That is why UnlockItem rejects ',' in ids and extra data.
            var txStr = string.Join(",", mItemTransactions.Value.Select(tx => tx.ToDataString()).ToArray());
            dataEntries.Add(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txStr)));


            // Extra pairs are written back unencoded, as they were read.
            foreach (var kv in mExtraData) {
                dataEntries.Add(kv.Key);
                dataEntries.Add(kv.Value);
            }
            
            var dataString = string.Join(",", dataEntries.ToArray());
            if (!string.IsNullOrEmpty(dataString)) {
                var dataBytes = System.Text.Encoding.UTF8.GetBytes(dataString);
                var zippedBytes = CLZF2.Compress(dataBytes);
                if (zippedBytes != null) {
                    result = zippedBytes;
                } else {
                    result = dataBytes;
                }
            }

        } catch (Exception exc) {
            Debug.LogException(exc);
        }

        return result;
    }
    
    /// <summary>
    /// Always writes to the provider. When SaveToBinary gives no bytes, an empty string is written,
    /// which LoadFromLocalStorage treats as no data, and the returned save holds no data.
    /// </summary>
    public CloudSave SaveToLocalStorage()
    {
        var save = new CloudSave();
        
        try {
            var dataBytes = SaveToBinary();
            var dataString = System.String.Empty;
            if (dataBytes != null && dataBytes.Length > 0) {
                dataString = System.Convert.ToBase64String(dataBytes);
                save.SetData(dataBytes, dataString);
            }

            mLocalSaveProvider.WriteData(dataString);

        } catch (Exception exc) {
            Debug.LogException(exc);
        }
        
        return save;
    }

    /// <summary>
    /// The load result is ignored, so the save that follows writes the current state even if
    /// nothing could be loaded.
    /// </summary>
    public CloudSave SyncWithLocalStorage()
    {
        LoadFromLocalStorage();
        return SaveToLocalStorage();
    }
    
    /// <summary>
    /// Pushes the reset set into every entry, drops transactions from reset devices, and makes sure
    /// the live device id and data id are not in the set.
    /// </summary>
    void ApplyResetDevices()
    {
        if (mResetDevices == null || mResetDevices.Count == 0) {
            return;
        }
        foreach (var kv in mData) {
            kv.Value.ApplyReset(mResetDevices);
        }
        bool resetItemTx = false;
        foreach (var tx in mItemTransactions.Value) {
            if (!string.IsNullOrEmpty(tx.deviceId) && mResetDevices.Contains(tx.deviceId)) {
                resetItemTx = true;
                break;
            }
        }
        // The log is replaced only when some transaction matches, which avoids a needless
        // notification.
        if (resetItemTx) {
            var resetItems =
                from x in mItemTransactions.Value
                where !mResetDevices.Contains(x.deviceId)
                select x;
            mItemTransactions.Value = resetItems.ToArray();
        }

        // Ensure deviceId and dataId are not reset
        if (mResetDevices.Contains(mDeviceId)) {
            // The new device id is taken before the data id check below, so a reset data id moves
            // to this new id and not the reset one.
            mDeviceId = deviceManager.ForceDeviceChange();
        }
        if (mResetDevices.Contains(mDataId.Value)) {
            // Reuse current deviceId
            mDataId.Value = mDeviceId;
            mDataTimestamp = deviceManager.GetTicks();
        }
    }
    
    /// <summary>
    /// Wipes this player's data while recording, in the reset set, every device that made a
    /// transaction. The next save carries that set, so loading older copies elsewhere discards the
    /// same data.
    /// </summary>
    public void Reset() {
        if (mResetDevices == null) {
            mResetDevices = new HashSet<string>();
        }
        foreach (var kv in mData) {
            kv.Value.ForceReset(mResetDevices);
        }
        
        foreach (var tx in mItemTransactions.Value) {
            if (!string.IsNullOrEmpty(tx.deviceId)) {
                mResetDevices.Add(tx.deviceId);
            }
        }
        // Transactions are cleared only after their device ids have been collected into the reset
        // set.
        mItemTransactions.Value = new ItemTransaction [0];
        
        // The device changes so transactions made after the reset carry an id that is not in the
        // reset set, and the data id is set to that new id.
        mDeviceId = deviceManager.ForceDeviceChange();

        // Update dataId
        mDataId.Value = mDeviceId;
        mDataTimestamp = deviceManager.GetTicks();
    }
}

/*
 * Models a user's store inventory: a name-to-count dictionary and an expiry date held inside an
 * inventory record that also keeps cash and timestamps. An HTTPGameData wrapper carries the
 * record. Both copy constructors build new containers, so the copy shares no mutable state with
 * its source.
 */
using System.Collections.Generic;

namespace Network
{
    public class MayhemStoreUserInventories
    {
        /// <summary>
        /// Maps an item key to its count; the empty dictionary means no items.
        /// </summary>
        public Dictionary< string, int > SimpleInventory = new Dictionary< string, int >();
        public string AdRemovalAwardExpiryDate = string.Empty;

        public MayhemStoreUserInventories()
        {
        }

        public MayhemStoreUserInventories( MayhemStoreUserInventories copy )
        {
            // The new dictionary copies the key/value pairs, so later adds or changes on either
            // side do not show in the other.
            SimpleInventory = new Dictionary< string, int >( copy.SimpleInventory );
            AdRemovalAwardExpiryDate = copy.AdRemovalAwardExpiryDate;
        }
    }

    public class MayhemStoreUserInventoryData
    {
        public int ScrabbleCash;
        public string UserId = string.Empty;
        public string CreationDate = string.Empty;
        public string UpdateDate = string.Empty;
        public MayhemStoreUserInventories Inventories = new MayhemStoreUserInventories();

        public MayhemStoreUserInventoryData()
        {
        }

        public MayhemStoreUserInventoryData(MayhemStoreUserInventoryData copy)
        {
            UserId = copy.UserId;
            ScrabbleCash = copy.ScrabbleCash;
            CreationDate = copy.CreationDate;
            UpdateDate = copy.UpdateDate;

            // The nested inventories are rebuilt rather than shared, keeping the dictionary
            // independent.
            Inventories = new MayhemStoreUserInventories( copy.Inventories );
        }
    }

    public class HTTPMayhemStoreUserInventoryData : HTTPGameData
    {
        public MayhemStoreUserInventoryData Data = new MayhemStoreUserInventoryData();
    }
}

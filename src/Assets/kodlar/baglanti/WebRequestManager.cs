/*
 * Wraps the game's HTTP calls to its PHP backend in one persistent singleton component, and the
 * nested [Serializable] classes are the JSON shapes that JsonUtility writes into request bodies
 * and reads back from replies. Callers reach the component through Instance and await one of its
 * async methods. Each method joins baseUrl and an endpoint name, sends either a GET with a query
 * string or a raw UTF-8 JSON POST, and maps the outcome onto its return value. Connection failures
 * and exceptions become a failed result (false, null or -1 ids) instead of being thrown, so
 * callers check success instead of catching. Requests share only baseUrl and the singleton
 * reference, so ids such as those returned by Login must be passed back in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class WebRequestManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance whose Awake runs. Until then it stays null, so reading Instance
    /// too early yields null.
    /// </summary>
    private static WebRequestManager instance;
    public static WebRequestManager Instance
    {
        get { return instance; }
    }

    // Bu sınıfın JSON serileştirilebilir olması için [System.Serializable] ekleyin
    [Serializable]
    public class LoginData
    {
        /// <summary>
        /// One payload type serves both Login and Register. JsonUtility writes every public field,
        /// so Login's body also carries the chrname and meslek keys even though it never sets them.
        /// The field names are the JSON keys, so renaming one changes what the server receives.
        /// </summary>
        public string username;
        public string chrname;
        public string password;
        public string meslek;
    }

    [Serializable]
    public class BaseResponse
    {
        /// <summary>
        /// This is the shared envelope for endpoints that reply with a status. A key absent from
        /// the JSON leaves its field at the default, so a reply without success reads as false.
        /// </summary>
        public bool success;
        public string message;
    }

    [Serializable]
    public class LoginResponse : BaseResponse
    {
        /// <summary>
        /// Copied straight into Login's tuple. Every failure path in Login returns -1 for both ids
        /// instead.
        /// </summary>
        public int userId;
        public int characterId;
    }

    /// <summary>
    /// Endpoint names are appended with plain concatenation, as in baseUrl + "login.php", so the
    /// value must end with a slash. As a private, non-serialized field it can only be changed in
    /// code.
    /// </summary>
    private string baseUrl = "http://localhost/oyun/";

    [Serializable]
    public class StatUpdateData
    {
        /// <summary>
        /// Body for UpdateStat's POST to character_stats.php, the same script GetCharacterStats
        /// calls with GET. stat_type is forwarded exactly as the caller passes it, with no check
        /// here.
        /// </summary>
        public int karakter_id;
        public string stat_type;
    }

    [Serializable]
    public class PostaMarkReadData
    {
        /// <summary>
        /// Sent by MarkPostaAsRead. It carries the mail's attached item id alongside the mail id.
        /// </summary>
        public int posta_id;
        public int esya_id;
    }

    [Serializable]
    public class InventoryItem
    {
        public int esya_id;
        public string esya_adi;
    }

    [Serializable]
    public class InventoryResponse
    {
        /// <summary>
        /// This type repeats success and message instead of deriving from BaseResponse, but
        /// JsonUtility matches keys by name, so the JSON it reads has the same shape.
        /// </summary>
        public bool success;
        public string message;
        /// <summary>
        /// JsonUtility cannot read a bare top-level JSON array, so lists arrive wrapped in an
        /// object field like this one. PostaResponse and ShopItemsResponse follow the same pattern.
        /// </summary>
        public System.Collections.Generic.List<InventoryItem> items;
    }

    [Serializable]
    public class CharacterStatsData
    {
        /// <summary>
        /// Names match the JSON keys one to one. The same type also receives
        /// EquipItemResponse.updated_stats, so a rename here affects both replies.
        /// </summary>
        public int karakter_id;
        public string karakter_adi;
        public int seviye;
        public int deneyim;
        public int dsp;
        public int can;
        public int max_can;
        public int mana;
        public int max_mana;
        public int guc;
        public int dayaniklilik;
        public int ceviklik;
        public int zeka;
    }

    [Serializable]
    public class CharacterStatsResponse : BaseResponse
    {
        public CharacterStatsData data;
    }

    [Serializable]
    public class PostaData
    {
        public int posta_id;
        public int gonderen_karakter_id;
        public int alici_karakter_id;
        public int esya_id;
        public string mesaj;
        /// <summary>
        /// The date is kept as the raw text from the server and is not parsed anywhere here.
        /// </summary>
        public string gonderilme_tarihi;
        /// <summary>
        /// The read flag is held as an int, not a bool, so callers compare it with 0.
        /// </summary>
        public int okundu;
        public string esya_adi;
    }

    [Serializable]
    public class PostaResponse : BaseResponse
    {
        public System.Collections.Generic.List<PostaData> postalar;
    }

    [Serializable]
    public class ShopItemsResponse
    {
        public bool success;
        public string message;
        /// <summary>
        /// GetRandomShopItems hands this list to its caller as it is, or null when success is
        /// false.
        /// </summary>
        public List<ShopItem> items;
    }

    [Serializable]
    public class PurchaseData
    {
        /// <summary>
        /// Built by PurchaseShopItem. This is one of the few bodies keyed by user_id rather than
        /// karakter_id.
        /// </summary>
        public int user_id;
        public int item_id;
    }

    [Serializable]
    public class PlayerData
    {
        /// <summary>
        /// Returned alone by GetPlayerData. The envelope's message is dropped there.
        /// </summary>
        public int para;
        public int karakter_id;
    }

    [Serializable]
    public class PlayerDataResponse : BaseResponse
    {
        public PlayerData data;
    }

    [Serializable]
    public class EquipItemData
    {
        public int karakter_id;
        public int esya_id;
        /// <summary>
        /// The item's type string is passed through from EquipItem's caller unchanged.
        /// </summary>
        public string esya_turu;
    }

    [Serializable]
    public class EquipItemResponse : BaseResponse
    {
        /// <summary>
        /// Lets EquipItem hand back the stats after equipping in the same reply as the status.
        /// </summary>
        public CharacterStatsData updated_stats;
    }

    [Serializable]
    public class ItemDetails
    {
        public int esya_id;
        public string esya_adi;
        public string esya_turu;
        public string nadirlik;
        public int seviye_gereksinimi;
        public string aciklama;
        public int can_bonusu;
        public int mana_bonusu;
        public int guc_bonusu;
        public int ceviklik_bonusu;
        public int dayaniklilik_bonusu;
        public int zeka_bonusu;
    }

    [Serializable]
    public class ItemDetailsResponse
    {
        public bool success;
        public string message;
        public ItemDetails item;
    }

    [Serializable]
    public class EquippedItems
    {
        /// <summary>
        /// Each slot comes back as a name string only, not as an item id.
        /// </summary>
        public string helmet_name;
        public string armor_name;
        public string weapon_name;
        public string boots_name;
    }

    [Serializable]
    public class EquippedItemsResponse : BaseResponse
    {
        public EquippedItems items;
    }

    [Serializable]
    public class UseItemData
    {
        public int karakter_id;
        public int esya_id;
    }

    [Serializable]
    public class UseItemResponse : BaseResponse
    {
        public int healAmount;
        public int manaAmount;
    }

    /// <summary>
    /// Keeps one surviving instance. A later copy, for example one loaded again with a scene that
    /// contains it, destroys its whole GameObject and returns before touching instance. The first
    /// copy is marked DontDestroyOnLoad so it persists across scene changes.
    /// </summary>
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Posts username and password as JSON and returns the server's success, message and ids. A
    /// non-Success result or any exception yields (false, a fixed error message, -1, -1).
    /// </summary>
    public async Task<(bool success, string message, int userId, int characterId)> Login(string username, string password)
    {
        var data = new LoginData { username = username, password = password };
        string jsonData = JsonUtility.ToJson(data);

        // The request starts as a form POST, but the upload handler and Content-Type are replaced
        // below, so the body actually sent is the JSON. The using block disposes the request when
        // the method returns.
        using (var request = UnityWebRequest.PostWwwForm(baseUrl + "login.php", "POST"))
        {
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            try
            {
                // Awaiting hands control back to the caller until the transfer ends. A connection
                // failure or an HTTP error status shows up in result, and then the body is not
                // parsed.
                await request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Login Error: " + request.error);
                    return (false, "Bağlantı hatası", -1, -1);
                }

                // Any exception thrown while parsing or while reading the parsed object lands in
                // the catch below and gives the same failure tuple.
                LoginResponse response = JsonUtility.FromJson<LoginResponse>(request.downloadHandler.text);
                return (response.success, response.message, response.userId, response.characterId);
            }
            catch (Exception ex)
            {
                Debug.LogError("Login Exception: " + ex.Message);
                return (false, "Bağlantı hatası", -1, -1);
            }
        }
    }

    /// <summary>
    /// Unlike Login, the whole construction of the request sits inside the try, so a throw at any
    /// step returns the generic failure message.
    /// </summary>
    public async Task<(bool success, string message)> Register(string username, string chrname, string password, string meslek)
    {
        try
        {
            var data = new LoginData
            {
                username = username,
                chrname = chrname,
                password = password,
                meslek = meslek
            };
            string jsonData = JsonUtility.ToJson(data);
            // Logs a second serialization built without the password. The console shows the
            // payload's shape, but the body actually sent is jsonData.
            Debug.Log("Gönderilen JSON: " + JsonUtility.ToJson(new LoginData { username = username, chrname = chrname, meslek = meslek }));

            using (var request = new UnityWebRequest(baseUrl + "register.php", "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                await request.SendWebRequest();
                // The raw reply is logged before result is checked, so error responses are printed
                // too.
                Debug.Log("Sunucu yanýtý: " + request.downloadHandler.text);

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Register Error: " + request.error);
                    return (false, "Baðlantý hatasý");
                }

                BaseResponse response = JsonUtility.FromJson<BaseResponse>(request.downloadHandler.text);
                return (response.success, response.message);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Register Exception: " + ex.Message);
            return (false, "Ýþlem sýrasýnda bir hata oluþtu");
        }
    }

    /// <summary>
    /// Sends a GET with user_id in the query. It returns the stats only when both the transfer and
    /// response.success succeed. Otherwise it returns (false, null), and when the server refused,
    /// its message is logged.
    /// </summary>
    public async Task<(bool success, CharacterStatsData stats)> GetCharacterStats(int userId)
    {
        try
        {
            string url = $"{baseUrl}/character_stats.php?user_id={userId}";
            
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                await request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    string jsonResponse = request.downloadHandler.text;
                    
                    // JSON'u doğrudan CharacterStatsResponse tipinde deserialize ediyoruz
                    CharacterStatsResponse response = JsonUtility.FromJson<CharacterStatsResponse>(jsonResponse);
                    
                    if (response.success)
                    {
                        return (true, response.data);
                    }
                    else
                    {
                        Debug.LogError("Stats error: " + response.message);
                        return (false, null);
                    }
                }
                else
                {
                    Debug.LogError("Request failed: " + request.error);
                    return (false, null);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in GetCharacterStats: " + ex.Message);
            return (false, null);
        }
    }

    /// <summary>
    /// Posts one stat change and passes the server's success and message straight through. The new
    /// stat values are not returned, so reading them needs a separate GetCharacterStats call.
    /// </summary>
    public async Task<(bool success, string message)> UpdateStat(int characterId, string statType)
    {
        try
        {
            var statData = new StatUpdateData
            {
                karakter_id = characterId,
                stat_type = statType
            };

            string jsonData = JsonUtility.ToJson(statData);
            
            using (UnityWebRequest request = new UnityWebRequest(baseUrl + "character_stats.php", "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                await request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Stat Güncelleme Hatas?: " + request.error);
                    return (false, "Ba?lant? hatas?");
                }

                var response = JsonUtility.FromJson<BaseResponse>(request.downloadHandler.text);
                return (response.success, response.message);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Stat Güncelleme ?stisnas?: " + e.Message);
            return (false, "Ba?lant? hatas?");
        }
    }

    // Envanter itemlerini çekme
    public async Task<(bool success, System.Collections.Generic.List<InventoryItem> items)> GetInventoryItems(int userId)
    {
        try
        {
            // Unlike GetCharacterStats, response.success is returned instead of checked, so a
            // server-side refusal still returns whatever the items field held.
            using (UnityWebRequest request = UnityWebRequest.Get($"{baseUrl}get_inventory.php?user_id={userId}"))
            {
                await request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Inventory Error: " + request.error);
                    return (false, null);
                }

                var response = JsonUtility.FromJson<InventoryResponse>(request.downloadHandler.text);
                return (response.success, response.items);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("GetInventoryItems Exception: " + ex.Message);
            return (false, null);
        }
    }

    /// <summary>
    /// Follows the same pattern as GetCharacterStats. The list is returned only when both the
    /// transfer and response.success succeed, and every other path gives (false, null).
    /// </summary>
    public async Task<(bool success, List<PostaData> postalar)> GetPostalar(int userId)
    {
        try
        {
            string url = $"{baseUrl}posta.php?user_id={userId}";

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                await request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    string jsonResponse = request.downloadHandler.text;
                    PostaResponse response = JsonUtility.FromJson<PostaResponse>(jsonResponse);

                    if (response.success)
                    {
                        return (true, response.postalar);
                    }
                    else
                    {
                        Debug.LogError("Posta error: " + response.message);
                        return (false, null);
                    }
                }
                else
                {
                    Debug.LogError("Request failed: " + request.error);
                    return (false, null);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception in GetPostalar: " + ex.Message);
            return (false, null);
        }
    }

    /// <summary>
    /// Posts the mail id and item id to posta.php, the same script GetPostalar reads with GET. The
    /// payload, the URL and the raw reply are all logged along the way.
    /// </summary>
    public async Task<(bool success, string message)> MarkPostaAsRead(int postaId, int esyaId)
    {
        try
        {
            var data = new PostaMarkReadData
            {
                posta_id = postaId,
                esya_id = esyaId
            };

            string jsonData = JsonUtility.ToJson(data);
            Debug.Log("Gönderilen JSON data: " + jsonData);

            using (UnityWebRequest request = new UnityWebRequest(baseUrl + "posta.php", "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                Debug.Log("İstek gönderiliyor: " + baseUrl + "posta.php");
                await request.SendWebRequest();

                // Logged before result is checked, so the text of a failed transfer is printed
                // too.
                Debug.Log("Sunucu yanıtı: " + request.downloadHandler.text);

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Posta İşaretleme Hatası: " + request.error);
                    return (false, "Bağlantı hatası");
                }

                var response = JsonUtility.FromJson<BaseResponse>(request.downloadHandler.text);
                return (response.success, response.message);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Posta İşaretleme İstisnası: " + e.Message);
            return (false, "İşlem sırasında bir hata oluştu");
        }
    }

    /// <summary>
    /// Reads one item by id. The server's success and item are returned as they are, without
    /// checking success first.
    /// </summary>
    public async Task<(bool success, ItemDetails item)> GetItemDetails(int itemId)
    {
        try
        {
            using (UnityWebRequest request = UnityWebRequest.Get($"{baseUrl}get_item_details.php?item_id={itemId}"))
            {
                await request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Item Details Error: " + request.error);
                    return (false, null);
                }

                var response = JsonUtility.FromJson<ItemDetailsResponse>(request.downloadHandler.text);
                return (response.success, response.item);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("GetItemDetails Exception: " + ex.Message);
            return (false, null);
        }
    }

    /// <summary>
    /// Returns the bare list or null. Null stands for every failure: a bad transfer, success being
    /// false, or an exception. count goes into the query string with no check here.
    /// </summary>
    public async Task<List<ShopItem>> GetRandomShopItems(int count)
    {
        try
        {
            string url = $"{baseUrl}get_random_shop_items.php?count={count}";
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                await request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    ShopItemsResponse response = JsonUtility.FromJson<ShopItemsResponse>(request.downloadHandler.text);
                    return response.success ? response.items : null;
                }
                else
                {
                    Debug.LogError("Shop items error: " + request.error);
                    return null;
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Shop items exception: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Nothing is logged here. The transfer's error text or the exception message is returned as
    /// message, so the caller sees raw error strings instead of a fixed phrase.
    /// </summary>
    public async Task<(bool success, string message)> PurchaseShopItem(int userId, int itemId)
    {
        try
        {
            var data = new PurchaseData { user_id = userId, item_id = itemId };
            string json = JsonUtility.ToJson(data);
            using (UnityWebRequest request = new UnityWebRequest(baseUrl + "purchase_shop_item.php", "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                await request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                    return (false, request.error);

                var response = JsonUtility.FromJson<BaseResponse>(request.downloadHandler.text);
                return (response.success, response.message);
            }
        }
        catch (System.Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Returns the PlayerData object, or null for a transport failure, success being false or an
    /// exception. The server's message is not passed on.
    /// </summary>
    public async Task<PlayerData> GetPlayerData(int userId)
    {
        try
        {
            using (UnityWebRequest request = UnityWebRequest.Get($"{baseUrl}get_player_data.php?user_id={userId}"))
            {
                await request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Player data error: " + request.error);
                    return null;
                }
                var response = JsonUtility.FromJson<PlayerDataResponse>(request.downloadHandler.text);
                return response.success ? response.data : null;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Get player data exception: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Posts the character id, item id and item type. The stats after equipping come back in the
    /// same reply, so the caller gets them without another GetCharacterStats. Failure paths give
    /// null stats.
    /// </summary>
    public async Task<(bool success, string message, CharacterStatsData updatedStats)> EquipItem(int karakterId, int esyaId, string esyaTuru)
    {
        try
        {
            var data = new EquipItemData
            {
                karakter_id = karakterId,
                esya_id = esyaId,
                esya_turu = esyaTuru
            };

            string jsonData = JsonUtility.ToJson(data);

            using (UnityWebRequest request = new UnityWebRequest(baseUrl + "equip_item.php", "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                await request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Equip Item Error: " + request.error);
                    return (false, "Bağlantı hatası", null);
                }

                var response = JsonUtility.FromJson<EquipItemResponse>(request.downloadHandler.text);
                return (response.success, response.message, response.updated_stats);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Equip Item Exception: " + ex.Message);
            return (false, "Eşya kuşanırken bir hata oluştu", null);
        }
    }

    public async Task<(bool success, EquippedItems items)> GetEquippedItems(int characterId)
    {
        try
        {
            // This endpoint is queried with character_id, while most other GETs here use user_id.
            using (UnityWebRequest request = UnityWebRequest.Get($"{baseUrl}get_equipped_items.php?character_id={characterId}"))
            {
                await request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Get Equipped Items Error: " + request.error);
                    return (false, null);
                }

                var response = JsonUtility.FromJson<EquippedItemsResponse>(request.downloadHandler.text);
                return (response.success, response.items);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("GetEquippedItems Exception: " + ex.Message);
            return (false, null);
        }
    }

    /// <summary>
    /// Posts the character id and item id, then returns the server's success and message.
    /// Connection failures and exceptions give fixed failure messages.
    /// </summary>
    public async Task<(bool success, string message)> UseConsumableItem(int characterId, int itemId)
    {
        try
        {
            var data = new UseItemData
            {
                karakter_id = characterId,
                esya_id = itemId
            };

            string jsonData = JsonUtility.ToJson(data);
            
            using (UnityWebRequest request = new UnityWebRequest(baseUrl + "use_consumable.php", "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                await request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Use Item Error: " + request.error);
                    return (false, "Bağlantı hatası");
                }

                var response = JsonUtility.FromJson<UseItemResponse>(request.downloadHandler.text);
                return (response.success, response.message);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Use Item Exception: " + ex.Message);
            return (false, "Eşya kullanılırken bir hata oluştu");
        }
    }
}

// Stand-in for the game's PHP server: the calls that WebRequestManager makes, on http://localhost/oyun/
// (port 80), matched by file name, JSON in and out, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class GameServer
{
    public class Item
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
        public int fiyat;
    }

    private class Mail
    {
        public int posta_id;
        public int? esya_id;
        public string mesaj;
        public string gonderilme_tarihi;
        public int okundu;
    }

    private class Character
    {
        public int userId, karakterId;
        public string username, password, karakterAdi, meslek;
        public int seviye = 1, deneyim = 0, dsp = 5, can = 100, maxCan = 100, mana = 50, maxMana = 50;
        public Dictionary<string, int> stats = new Dictionary<string, int> { ["guc"] = 10, ["dayaniklilik"] = 10, ["ceviklik"] = 10, ["zeka"] = 10 };
        public int para = 100;
        public List<int> bag = new List<int>();
        public Dictionary<string, int> slots = new Dictionary<string, int>();
        public List<Mail> mails = new List<Mail>();
    }

    public static readonly Item[] Catalog =
    {
        new Item { esya_id = 1, esya_adi = "Can İksiri", esya_turu = "iksir", nadirlik = "YAYGIN", seviye_gereksinimi = 1, aciklama = "Canı yeniler.", can_bonusu = 30, fiyat = 20 },
        new Item { esya_id = 2, esya_adi = "Mana İksiri", esya_turu = "iksir", nadirlik = "AZ_YAYGIN", seviye_gereksinimi = 1, aciklama = "Manayı yeniler.", mana_bonusu = 25, fiyat = 35 },
        new Item { esya_id = 3, esya_adi = "Deri Kask", esya_turu = "kask", nadirlik = "YAYGIN", seviye_gereksinimi = 1, aciklama = "Basit bir deri kask.", can_bonusu = 10, dayaniklilik_bonusu = 1, fiyat = 30 },
        new Item { esya_id = 4, esya_adi = "Kısa Kılıç", esya_turu = "silah", nadirlik = "YAYGIN", seviye_gereksinimi = 1, aciklama = "Hafif bir kılıç.", guc_bonusu = 3, fiyat = 45 },
        new Item { esya_id = 5, esya_adi = "Deri Bot", esya_turu = "bot", nadirlik = "AZ_YAYGIN", seviye_gereksinimi = 1, aciklama = "Yumuşak deri bot.", ceviklik_bonusu = 2, fiyat = 40 },
        new Item { esya_id = 6, esya_adi = "Demir Zırh", esya_turu = "zırh", nadirlik = "NADIR", seviye_gereksinimi = 2, aciklama = "Sağlam demir zırh.", can_bonusu = 30, dayaniklilik_bonusu = 3, fiyat = 150 },
        new Item { esya_id = 7, esya_adi = "Ateş Asası", esya_turu = "silah", nadirlik = "EFSANEVI", seviye_gereksinimi = 4, aciklama = "Alev saçan bir asa.", mana_bonusu = 20, zeka_bonusu = 5, fiyat = 300 },
        new Item { esya_id = 8, esya_adi = "Kadim Taç", esya_turu = "kask", nadirlik = "ESATIRI", seviye_gereksinimi = 8, aciklama = "Eski bir kralın tacı.", can_bonusu = 50, mana_bonusu = 50, zeka_bonusu = 8, fiyat = 500 }
    };

    private static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
    private static readonly string[] slotNames = { "kask", "zırh", "silah", "bot" };
    private static readonly List<Character> characters = new List<Character>();
    private static int nextMailId = 1;

    public static WebApplication Start(string url = "http://localhost:80")
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.Urls.Add(url);
        app.Run(Serve);
        app.StartAsync().Wait();
        return app;
    }

    private static async Task Serve(HttpContext context)
    {
        string path = context.Request.Path.Value ?? "";
        Dictionary<string, JsonElement> body = new Dictionary<string, JsonElement>();
        if (context.Request.Method == "POST")
        {
            body = await JsonSerializer.DeserializeAsync<Dictionary<string, JsonElement>>(context.Request.Body);
        }
        string Arg(string name)
        {
            return body.TryGetValue(name, out JsonElement value) ? (value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString()) : context.Request.Query[name].FirstOrDefault();
        }
        object answer;
        lock (characters)
        {
            answer = path.StartsWith("/oyun/") ? Answer(Path.GetFileName(path), context.Request.Method, Arg) : null;
        }
        if (answer == null)
        {
            context.Response.StatusCode = 404;
            return;
        }
        await context.Response.WriteAsJsonAsync(answer, answer.GetType(), json);
    }

    private static object Answer(string file, string method, Func<string, string> arg)
    {
        Character byUser = characters.FirstOrDefault(c => c.userId.ToString() == arg("user_id"));
        Character byCharacter = characters.FirstOrDefault(c => c.karakterId.ToString() == (arg("karakter_id") ?? arg("character_id")));
        Item item = Catalog.FirstOrDefault(i => i.esya_id.ToString() == (arg("esya_id") ?? arg("item_id")));
        switch (file, method)
        {
            case ("register.php", "POST"):
                return Register(arg("username"), arg("chrname"), arg("password"), arg("meslek"));
            case ("login.php", "POST"):
                Character user = characters.FirstOrDefault(c => c.username == arg("username") && c.password == arg("password"));
                return user == null
                    ? Refuse("Kullanıcı adı veya şifre hatalı!")
                    : new { success = true, message = "Giriş başarılı!", userId = user.userId, characterId = user.karakterId };
            case ("character_stats.php", "GET"):
                return byUser == null ? Refuse("Karakter bulunamadı!") : new { success = true, message = "", data = Stats(byUser) };
            case ("character_stats.php", "POST"):
                string stat = arg("stat_type");
                if (byCharacter == null || !byCharacter.stats.ContainsKey(stat ?? ""))
                {
                    return Refuse("Geçersiz istek!");
                }
                if (byCharacter.dsp <= 0)
                {
                    return Refuse("Yeterli DSP yok!");
                }
                byCharacter.stats[stat]++;
                byCharacter.dsp--;
                return Done("İstatistik artırıldı!");
            case ("get_inventory.php", "GET"):
                return byUser == null ? Refuse("Karakter bulunamadı!") : new { success = true, message = "", items = byUser.bag.Select(id => new { esya_id = id, esya_adi = Find(id).esya_adi }) };
            case ("get_item_details.php", "GET"):
                return item == null ? Refuse("Eşya bulunamadı!") : new { success = true, message = "", item };
            case ("use_consumable.php", "POST"):
                if (byCharacter == null || item == null || item.esya_turu != "iksir" || !byCharacter.bag.Remove(item.esya_id))
                {
                    return Refuse("Bu eşya kullanılamaz!");
                }
                var before = Stats(byCharacter);
                byCharacter.can = Math.Min(byCharacter.can + item.can_bonusu, before.max_can);
                byCharacter.mana = Math.Min(byCharacter.mana + item.mana_bonusu, before.max_mana);
                return new { success = true, message = "Eşya kullanıldı!", healAmount = byCharacter.can - before.can, manaAmount = byCharacter.mana - before.mana };
            case ("equip_item.php", "POST"):
                if (byCharacter == null || item == null || !slotNames.Contains(item.esya_turu) || !byCharacter.bag.Remove(item.esya_id))
                {
                    return Refuse("Bu eşya kuşanılamaz!");
                }
                if (byCharacter.slots.TryGetValue(item.esya_turu, out int former))
                {
                    byCharacter.bag.Add(former);
                }
                byCharacter.slots[item.esya_turu] = item.esya_id;
                return new { success = true, message = "Eşya kuşanıldı!", updated_stats = Stats(byCharacter) };
            case ("get_equipped_items.php", "GET"):
                if (byCharacter == null)
                {
                    return Refuse("Karakter bulunamadı!");
                }
                string Slot(string type) => byCharacter.slots.TryGetValue(type, out int id) ? Find(id).esya_adi : null;
                return new { success = true, message = "", items = new { helmet_name = Slot("kask"), armor_name = Slot("zırh"), weapon_name = Slot("silah"), boots_name = Slot("bot") } };
            case ("posta.php", "GET"):
                return byUser == null ? Refuse("Karakter bulunamadı!") : new
                {
                    success = true,
                    message = "",
                    postalar = byUser.mails.Select(m => new { m.posta_id, gonderen_karakter_id = 0, alici_karakter_id = byUser.karakterId, m.esya_id, m.mesaj, m.gonderilme_tarihi, m.okundu, esya_adi = m.esya_id == null ? null : Find(m.esya_id.Value).esya_adi })
                };
            case ("posta.php", "POST"):
                Character owner = characters.FirstOrDefault(c => c.mails.Any(m => m.posta_id.ToString() == arg("posta_id")));
                Mail mail = owner?.mails.First(m => m.posta_id.ToString() == arg("posta_id"));
                if (mail == null)
                {
                    return Refuse("Posta bulunamadı!");
                }
                if (mail.okundu == 0 && mail.esya_id != null)
                {
                    owner.bag.Add(mail.esya_id.Value);
                }
                mail.okundu = 1;
                return Done("Posta okundu olarak işaretlendi!");
            case ("get_random_shop_items.php", "GET"):
                int count = int.TryParse(arg("count"), out int n) ? n : 4;
                return new { success = true, message = "", items = Catalog.OrderBy(_ => Random.Shared.Next()).Take(count) };
            case ("purchase_shop_item.php", "POST"):
                if (byUser == null || item == null)
                {
                    return Refuse("Geçersiz istek!");
                }
                if (byUser.para < item.fiyat)
                {
                    return Refuse("Yetersiz para");
                }
                byUser.para -= item.fiyat;
                byUser.bag.Add(item.esya_id);
                return Done("Satın alma başarılı!");
            case ("get_player_data.php", "GET"):
                return byUser == null ? Refuse("Karakter bulunamadı!") : new { success = true, message = "", data = new { byUser.para, karakter_id = byUser.karakterId } };
            default:
                return null;
        }
    }

    private static object Register(string username, string chrname, string password, string meslek)
    {
        if (new[] { username, chrname, password, meslek }.Any(string.IsNullOrWhiteSpace))
        {
            return Refuse("Tüm alanlar doldurulmalıdır!");
        }
        if (characters.Any(c => c.username == username))
        {
            return Refuse("Bu kullanıcı adı zaten alınmış!");
        }
        var character = new Character { userId = characters.Count + 1, karakterId = characters.Count + 101, username = username, password = password, karakterAdi = chrname, meslek = meslek };
        character.bag.AddRange(new[] { 1, 3 });
        string now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        character.mails.Add(new Mail { posta_id = nextMailId++, mesaj = "Oyuna hoş geldin, " + chrname + "!", gonderilme_tarihi = now });
        character.mails.Add(new Mail { posta_id = nextMailId++, esya_id = 4, mesaj = "Sana bir hediye gönderdik.", gonderilme_tarihi = now });
        characters.Add(character);
        return Done("Kayıt başarılı!");
    }

    // The character's values with the bonuses of what it wears.
    private static StatsData Stats(Character c)
    {
        Item[] worn = c.slots.Values.Select(Find).ToArray();
        return new StatsData
        {
            karakter_id = c.karakterId,
            karakter_adi = c.karakterAdi,
            seviye = c.seviye,
            deneyim = c.deneyim,
            dsp = c.dsp,
            can = c.can,
            max_can = c.maxCan + worn.Sum(i => i.can_bonusu),
            mana = c.mana,
            max_mana = c.maxMana + worn.Sum(i => i.mana_bonusu),
            guc = c.stats["guc"] + worn.Sum(i => i.guc_bonusu),
            dayaniklilik = c.stats["dayaniklilik"] + worn.Sum(i => i.dayaniklilik_bonusu),
            ceviklik = c.stats["ceviklik"] + worn.Sum(i => i.ceviklik_bonusu),
            zeka = c.stats["zeka"] + worn.Sum(i => i.zeka_bonusu)
        };
    }

    private class StatsData
    {
        public int karakter_id;
        public string karakter_adi;
        public int seviye, deneyim, dsp, can, max_can, mana, max_mana, guc, dayaniklilik, ceviklik, zeka;
    }

    private static Item Find(int id)
    {
        return Catalog.First(i => i.esya_id == id);
    }

    private static object Refuse(string message)
    {
        return new { success = false, message };
    }

    private static object Done(string message)
    {
        return new { success = true, message };
    }
}

/*
 * Holds the config entries of the quality-of-life features and helpers that read them safely
 * before binding. It keeps two bag tables: one filled by other mods through TagBag, and one parsed
 * lazily from the Bag item names text. TaggedRows, IsTaggedBag and StateBits answer from these two
 * tables. MakeBackpackLate registers the plain backpack once through MakeBackpack, then calls
 * Inject to put the prefab, its hash lookups and any recipe that Fit can complete into ObjectDB
 * and ZNetScene. The file ends with label tables: Words for settings in five languages, read by
 * Say and passed to SettingWords, and Texts for UI strings passed to Loc.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using CysaRa.Content;

namespace CysaRa
{
    // The settings of the Quality of Life mod: two more quick slots, vanity looks, gear loadouts,
    // a gear stats panel, APIs for other mods, and bag item names.
    internal static class QolSlots
    {
        internal const string Slots = "9 - Crafting and inventory";
        internal const string World = "6 - World";

        internal static ConfigEntry<bool> TwoMore;    // "Two more quick slots"
        internal static ConfigEntry<bool> Vanity;     // "Vanity looks"
        internal static ConfigEntry<bool> Loadouts;   // "Gear loadouts"
        internal static ConfigEntry<bool> Stats;      // "Gear stats panel"
        internal static ConfigEntry<bool> SlotApi;    // "Slot API for other mods"
        internal static ConfigEntry<bool> PartyApi;   // "Party API for other mods"
        internal static ConfigEntry<string> BagNames; // "Bag item names"

        /// <summary>
        /// Each switch reads off while its entry is still null, so code that runs before the
        /// settings are bound sees every feature off instead of throwing.
        /// </summary>
        internal static bool ApiOn { get { return SlotApi != null && SlotApi.Value; } }
        internal static bool PartyApiOn { get { return PartyApi != null && PartyApi.Value; } }
        internal static bool VanityOn { get { return Vanity != null && Vanity.Value; } }
        internal static bool LoadoutsOn { get { return Loadouts != null && Loadouts.Value; } }
        internal static bool StatsOn { get { return Stats != null && Stats.Value; } }

        // The quick slot count to show: two more when "Two more quick slots" is on and the count
        // asked for is a real one (a mod that asks for none gets none), capped at 8.
        internal static int QuickCount(int wanted)
        {
            // Example: wanted 6 gives 8, and wanted 7 also gives 8 because of the cap. Wanted 0 or
            // a negative count comes back unchanged, and with the switch off or unbound wanted is
            // returned as is.
            if (TwoMore == null || !TwoMore.Value || wanted <= 0) return wanted;
            return Math.Min(8, wanted + 2);
        }

        // The plain backpack is registered once, the first time it is needed.
        private static bool _backpackMade;
        private static void MakeBackpack()
        {
            if (_backpackMade) return;
            // The flag is set before Register runs, so a Register that throws is logged once and
            // not tried again on later calls.
            _backpackMade = true;
            // If Register throws, its message is logged as a warning and the mod goes on without
            // the item.
            try { Backpack.Register(); }
            catch (Exception ex) { Plugin.Log.LogWarning("The plain backpack could not be made: " + ex.Message); }
        }

        // While bag support is on and the game's prefabs are available, makes the plain backpack
        // if it is not made yet and puts it into the running game.
        internal static void MakeBackpackLate()
        {
            // Returns early, with nothing made and nothing injected, until bag support is on and
            // both ObjectDB and the prefab manager exist; a later call tries again.
            if (!Backpack.On || ObjectDB.instance == null || PrefabManager.Instance == null) return;
            if (!_backpackMade)
            {
                // The item is not made until the prefab manager can return BeltStrength; until
                // then the call ends here and leaves _backpackMade false.
                if (PrefabManager.Instance.GetPrefab("BeltStrength") == null) return;
                MakeBackpack();
            }
            // Runs on every call once the item is made; the Contains and ContainsKey checks in
            // Inject keep repeat calls from adding the item, its recipes or its scene prefab
            // twice.
            Inject();
        }

        // Bags tagged by other mods: item prefab name with its number of bag rows.
        private static readonly Dictionary<string, int> Bags =
            new Dictionary<string, int>(StringComparer.Ordinal);
        // Bag names from the "Bag item names" box, read on first use and again after the box changes.
        private static readonly Dictionary<string, int> FromNames =
            new Dictionary<string, int>(StringComparer.Ordinal);
        // The materials of the plain backpack's recipe, in order: a missing or placeholder
        // requirement is filled from these.
        private static readonly string[] PackParts = new string[]
        {
            "LeatherScraps", "DeerHide", "TrollHide", "Bronze", "Guck", "Iron", "WolfPelt", "Silver",
            "LoxPelt", "LinenThread", "Carapace", "JuteRed", "MooseHide", "MooseSinew"
        };
        /// <summary>
        /// False until ReadNames first runs; TaggedCount and TaggedRows use it to read the box
        /// lazily.
        /// </summary>
        internal static bool _namesRead = false;

        // How many bags are known right now.
        private static int TaggedCount()
        {
            // The names box is parsed here on first use, so the count includes its entries before
            // any item is looked up. A name present in both tables is counted twice.
            if (!_namesRead && BagNames != null) ReadNames();
            return Bags.Count + FromNames.Count;
        }

        // Points a backpack recipe at the made item, a workbench and real materials. False when
        // the recipe does not fit or any of them cannot be found.
        private static bool Fit(ObjectDB db, Recipe recipe, ItemDrop made)
        {
            // The recipe must have exactly one requirement per PackParts entry, 14 in all, because
            // requirements are matched to materials by position.
            if (made == null || recipe.m_resources == null ||
                recipe.m_resources.Length != PackParts.Length) return false;
            // m_item is set before the other checks, so a recipe that fails below still points at
            // the made item, and any requirements filled before the failure stay filled.
            recipe.m_item = made;
            // Only a recipe with no station gets one: it borrows the station of the first recipe
            // in the database whose station is named piece_workbench. A station already set is
            // left alone.
            if (recipe.m_craftingStation == null)
                foreach (var other in db.m_recipes)
                    if (other != null && other.m_craftingStation != null &&
                        other.m_craftingStation.name == "piece_workbench")
                    { recipe.m_craftingStation = other.m_craftingStation; break; }
            for (var i = 0; i < PackParts.Length; i++)
            {
                // A requirement is replaced only when it is empty or its item name starts with
                // JVLmock. Any other item already there is kept, even if it differs from PackParts
                // at that index. Example: an empty requirement at index 3 is filled with Bronze.
                if (recipe.m_resources[i].m_resItem == null ||
                    recipe.m_resources[i].m_resItem.name.StartsWith("JVLmock"))
                {
                    // The lookup is by the PackParts name; a prefab without an ItemDrop component
                    // also counts as missing.
                    var go = db.GetItemPrefab(PackParts[i]);
                    recipe.m_resources[i].m_resItem = go != null ? go.GetComponent<ItemDrop>() : null;
                }
                // If the material at this index cannot be resolved, the whole fit fails and the
                // caller leaves the recipe out.
                if (recipe.m_resources[i].m_resItem == null) return false;
            }
            // True only when all 14 requirements resolved and a station was found or already set.
            return recipe.m_craftingStation != null;
        }

        // A number that changes when "Two more quick slots" is switched or the count of known bags
        // changes: 1 for two more quick slots, plus twice the number of known bags.
        internal static int StateBits()
        {
            // Example: with two more quick slots on, one mod-tagged bag and two names in the box
            // give 1 + 3 * 2 = 7; the same bags with the switch off give 6. The low bit always
            // carries the switch and the rest carries only the count, so swapping one bag name for
            // another leaves the number unchanged.
            return (TwoMore != null && TwoMore.Value ? 1 : 0) + TaggedCount() * 2;
        }

        // Makes the plain backpack live in the running game: in the item list, the item lookup
        // by hash and the net-scene prefab table, with its recipes added to the database.
        private static void Inject()
        {
            // Relies on PrefabManager.Instance being set, which MakeBackpackLate checks before
            // calling; ObjectDB and the prefab itself are checked on the next lines.
            var db = ObjectDB.instance;
            var go = PrefabManager.Instance.GetPrefab("MP_Backpack");
            if (db == null || go == null) return;
            // The stable hash of the prefab name is the key used in both the item lookup and the
            // net-scene table below.
            var hash = StringExtensionMethods.GetStableHashCode(go.name);
            if (!db.m_items.Contains(go)) db.m_items.Add(go);
            // m_itemByHash is reached through Traverse by field name. When that comes back null,
            // the lookup is skipped and only m_items gets the prefab. An existing entry under the
            // same hash is overwritten.
            var named = Traverse.Create(db).Field("m_itemByHash").GetValue<Dictionary<int, GameObject>>();
            if (named != null) named[hash] = go;
            var made = go.GetComponent<ItemDrop>();
            // Each recipe from Backpack.Made is added only when it is not yet in the database and
            // Fit completes it. A recipe that does not fit is left out now and checked again on
            // the next call.
            foreach (var recipe in Content.Backpack.Made)
                if (recipe != null && !db.m_recipes.Contains(recipe) && Fit(db, recipe, made))
                    db.m_recipes.Add(recipe);
            // The net-scene table is touched only when a scene exists; before that, the item is in
            // ObjectDB alone.
            if (ZNetScene.instance != null)
            {
                var prefabs = Traverse.Create(ZNetScene.instance).Field("m_namedPrefabs")
                    .GetValue<Dictionary<int, GameObject>>();
                // Unlike the item lookup, an existing entry under the same hash here is kept, not
                // replaced.
                if (prefabs != null && !prefabs.ContainsKey(hash)) prefabs[hash] = go;
            }
            // Called on every Inject, after the item and recipes are in place.
            Content.Backpack.Apply();
            Plugin.Log.LogInfo("The plain backpack is in the item list.");
        }

        // Other mods' entry point: tag a bag by its prefab name with its real bag rows.
        internal static void TagBag(string prefab, int rows)
        {
            // Rows are capped at 3 but, unlike the names box, never raised; a count of 0 or less,
            // or an empty name, is ignored. Example: TagBag("MyBag", 5) stores 3, and tagging the
            // same name again replaces the earlier count.
            if (!string.IsNullOrEmpty(prefab) && rows > 0) Bags[prefab] = Math.Min(3, rows);
        }

        // Reads the "Bag item names" box: "Name" or "Name:rows" separated by commas.
        private static void ReadNames()
        {
            // Marked as read first and the old entries cleared, so a second call rebuilds the
            // table from the current text instead of adding to it.
            _namesRead = true;
            FromNames.Clear();
            var text = BagNames != null ? BagNames.Value : "";
            // Example: "MyBag, BigBag:2, Huge:9, Odd:x" gives MyBag 1, BigBag 2, Huge 3 and Odd 1,
            // because a failed parse leaves rows at 0 and the clamp raises it to 1. An empty box
            // yields one empty part, which is skipped.
            foreach (var part in text.Split(','))
            {
                var pair = part.Trim();
                if (pair.Length == 0) continue;
                var rows = 1;
                var colon = pair.IndexOf(':');
                // A colon at the very start is not a separator, so ":3" stays a name of its own
                // with one row. Only the first colon splits, so "A:2:3" tries to parse "2:3",
                // fails, and gets one row.
                if (colon > 0)
                { int.TryParse(pair.Substring(colon + 1).Trim(), out rows); pair = pair.Substring(0, colon).Trim(); }
                // Names compare by exact case, and a name given twice keeps the rows of its last
                // mention.
                if (pair.Length > 0) FromNames[pair] = Math.Max(1, Math.Min(3, rows));
            }
        }

        // The bag rows the game must show for that item, 0 when the item is not a tagged bag.
        internal static int TaggedRows(ItemDrop.ItemData item)
        {
            // The item is looked up by the name of its drop prefab; a null item, or one without a
            // drop prefab, is never a bag.
            var name = item == null ? null : (item.m_dropPrefab != null ? item.m_dropPrefab.name : null);
            if (name == null) return 0;
            int rows;
            // A mod's tag wins over the names box when both list the same prefab.
            if (Bags.TryGetValue(name, out rows)) return rows;
            // The box is parsed here if nothing has read it yet, so the first lookup of an
            // untagged item pays for the parse.
            if (!_namesRead) ReadNames();
            return FromNames.TryGetValue(name, out rows) ? rows : 0;
        }

        // Whether an item is a bag this mod knows about: by a mod's tag, or by name in the setting.
        internal static bool IsTaggedBag(ItemDrop.ItemData item)
        {
            // A cheap guard: when no mod has tagged anything and the box is empty, the lookup is
            // skipped and the answer is false.
            return (Bags.Count > 0 || (BagNames != null && BagNames.Value.Length > 0))
                && TaggedRows(item) > 0;
        }

        // ---- the labels and descriptions of the settings ----------------------------------------------------
        internal static IEnumerable<string[]> AllWords
        {
            get
            {
                // Hands out the table itself, not a copy, so a caller that writes into a row
                // changes what Say and AddWords read.
                return Words;
            }
        }

        private static string Say(string key)
        {
            // A linear search on the key in column 0 that returns column 1, the English
            // description line; a key that is not in the table comes back as itself.
            foreach (var pair in Words) if (pair[0] == key) return pair[1];
            return key;
        }

        internal static void AddWords()
        {
            // Row layout is column 0 the key, column 1 the English line, then a label and line per
            // language, so language i reads columns 2 + 2i and 3 + 2i. Example: Italian, i = 3,
            // reads columns 8 and 9.
            var langs = new string[] { "ru", "es", "pt", "it" };
            foreach (var word in Words)
                for (var i = 0; i < langs.Length; i++)
                    SettingWords.Add(langs[i], word[0], word[2 + i * 2], word[3 + i * 2]);
        }

        internal static void AddTexts()
        {
            // Each row must hold at least six entries, since indexes 0 to 5 are read without a
            // length check.
            foreach (var row in Texts) Loc.AddRuntime(row[0], row[1], row[2], row[3], row[4], row[5]);
        }

        // ---- the words of the settings: key, then the English label and line, then the Russian, Spanish,
        // Portuguese and Italian pairs. The texts: key, then English, Russian, Spanish, Portuguese, Italian ----
        internal static IEnumerable<string[]> AllTexts
        {
            get
            {
                // The same Texts array, handed out by reference.
                return Texts;
            }
        }

        /// <summary>
        /// Every row must hold ten strings in the column order AddWords reads, or AddWords throws
        /// an index-out-of-range exception. Column 0 is the key that Say and SettingWords receive,
        /// and column 1 is the English description.
        /// </summary>
        private static readonly string[][] Words = new string[][]
{
        new string[] { "Two more quick slots", "Adds quick slots 7 and 8 to the equipment panel, on top of Quick"
            + " slots, up to 8 in all. Quick slots has to be 1 or more. The new slots sit on the panel's third"
            + " row and have their own keys, Quick slot 7 key and Quick slot 8 key. Needs Equipment and quick"
            + " slots on. Off, the panel is as it was.",
          "Ещё две быстрые ячейки", "Добавляет в панель снаряжения быстрые ячейки 7 и 8 сверх значения Quick"
            + " slots, всего до 8. Для этого Quick slots должно быть не меньше 1. Новые ячейки стоят в третьем"
            + " ряду панели, у каждой своя клавиша: Quick slot 7 key и Quick slot 8 key. Нужна включённая"
            + " настройка Equipment and quick slots. Выключено, панель остаётся прежней.",
          "Dos ranuras rápidas más", "Añade las ranuras rápidas 7 y 8 al panel de equipo, además de las de Quick"
            + " slots, hasta 8 en total. Quick slots debe valer 1 o más. Las ranuras nuevas están en la tercera"
            + " fila del panel y tienen cada una su propia tecla: Quick slot 7 key y Quick slot 8 key. Necesita"
            + " Equipment and quick slots activado. Desactivado, el panel queda como estaba.",
          "Mais dois espaços rápidos", "Adiciona os espaços rápidos 7 e 8 ao painel de equipamento, além dos de"
            + " Quick slots, até 8 no total. Quick slots precisa ser 1 ou mais. Os novos espaços ficam na"
            + " terceira linha do painel e cada um tem a sua tecla: Quick slot 7 key e Quick slot 8 key. Precisa"
            + " de Equipment and quick slots ligado. Desligado, o painel fica como era.",
          "Due slot rapidi in più", "Aggiunge gli slot rapidi 7 e 8 al pannello dell'equipaggiamento, oltre a"
            + " quelli di Quick slots, fino a 8 in tutto. Quick slots deve valere almeno 1. I nuovi slot stanno"
            + " sulla terza riga del pannello e hanno ciascuno il proprio tasto: Quick slot 7 key e Quick slot 8"
            + " key. Serve Equipment and quick slots attivo. Disattivato, il pannello resta com'era." },
        new string[] { "Quick slot 7 key", "Press it to use or equip what is in quick slot 7 of the equipment"
            + " panel, following the game's usual rules for that item. Needs Two more quick slots on. Empty"
            + " turns it off.",
          "Клавиша быстрой ячейки 7", "Нажмите, чтобы использовать или надеть то, что лежит в быстрой ячейке 7"
            + " панели снаряжения, по обычным правилам игры для этого предмета. Нужна включённая настройка Two"
            + " more quick slots. Пусто, и клавиша отключена.",
          "Tecla de la ranura rápida 7", "Púlsala para usar o equipar lo que hay en la ranura rápida 7 del panel"
            + " de equipo, siguiendo las reglas habituales del juego para ese objeto. Necesita Two more quick"
            + " slots activado. Vacío la desactiva.",
          "Tecla do espaço rápido 7", "Aperte para usar ou equipar o que está no espaço rápido 7 do painel de"
            + " equipamento, seguindo as regras normais do jogo para esse item. Precisa de Two more quick slots"
            + " ligado. Vazio desliga.",
          "Tasto dello slot rapido 7", "Premilo per usare o equipaggiare ciò che c'è nello slot rapido 7 del"
            + " pannello dell'equipaggiamento, secondo le solite regole del gioco per quell'oggetto. Serve Two"
            + " more quick slots attivo. Vuoto lo disattiva." },
        new string[] { "Quick slot 8 key", "Press it to use or equip what is in quick slot 8 of the equipment"
            + " panel, following the game's usual rules for that item. Needs Two more quick slots on. Empty"
            + " turns it off.",
          "Клавиша быстрой ячейки 8", "Нажмите, чтобы использовать или надеть то, что лежит в быстрой ячейке 8"
            + " панели снаряжения, по обычным правилам игры для этого предмета. Нужна включённая настройка Two"
            + " more quick slots. Пусто, и клавиша отключена.",
          "Tecla de la ranura rápida 8", "Púlsala para usar o equipar lo que hay en la ranura rápida 8 del panel"
            + " de equipo, siguiendo las reglas habituales del juego para ese objeto. Necesita Two more quick"
            + " slots activado. Vacío la desactiva.",
          "Tecla do espaço rápido 8", "Aperte para usar ou equipar o que está no espaço rápido 8 do painel de"
            + " equipamento, seguindo as regras normais do jogo para esse item. Precisa de Two more quick slots"
            + " ligado. Vazio desliga.",
          "Tasto dello slot rapido 8", "Premilo per usare o equipaggiare ciò che c'è nello slot rapido 8 del"
            + " pannello dell'equipaggiamento, secondo le solite regole del gioco per quell'oggetto. Serve Two"
            + " more quick slots attivo. Vuoto lo disattiva." },
        new string[] { "Vanity looks", "Lets you give your helmet, chest, legs and cape the look of another"
            + " piece of armour you carry. The look shows on your body and to other players, while armour,"
            + " resistances and every other stat still come from the gear you really wear. Pick the looks in"
            + " the Gear box under your inventory: each button cycles through the pieces you carry for that"
            + " slot, and the first stop is no look. A look goes away when you no longer carry the piece it"
            + " copies.",
          "Внешний вид снаряжения", "Позволяет придать шлему, нагруднику, поножам и плащу вид другой брони,"
            + " которую вы носите с собой. Этот вид видите вы и другие игроки, а броня, сопротивления и все"
            + " остальные показатели по-прежнему берутся из надетого снаряжения. Выбор делается в окошке Gear"
            + " под инвентарём: каждая кнопка перебирает вещи для этого места, которые у вас есть, а первая"
            + " остановка означает отсутствие внешнего вида. Вид пропадает, когда вещи, которую он копирует, у"
            + " вас больше нет.",
          "Aspectos de vanidad", "Te deja dar a tu casco, peto, pantalones y capa el aspecto de otra pieza de"
            + " armadura que llevas encima. El aspecto se ve en tu personaje y para los demás jugadores,"
            + " mientras que la armadura, las resistencias y el resto de estadísticas siguen viniendo del"
            + " equipo que llevas puesto de verdad. Elige los aspectos en la caja Gear bajo tu inventario:"
            + " cada botón recorre las piezas que llevas para esa ranura, y la primera parada es sin aspecto."
            + " El aspecto desaparece cuando ya no llevas la pieza que copia.",
          "Aparências de vaidade", "Permite dar ao capacete, peitoral, calças e capa a aparência de outra peça"
            + " de armadura que você carrega. A aparência aparece no seu personagem e para os outros"
            + " jogadores, enquanto armadura, resistências e todas as outras estatísticas continuam vindo do"
            + " equipamento que você realmente veste. Escolha as aparências na caixa Gear abaixo do inventário:"
            + " cada botão percorre as peças que você carrega para aquele espaço, e a primeira parada é sem"
            + " aparência. A aparência some quando você não carrega mais a peça que ela copia.",
          "Aspetti estetici", "Ti permette di dare a elmo, torace, gambali e mantello l'aspetto di un altro"
            + " pezzo di armatura che porti con te. L'aspetto si vede sul tuo personaggio e agli altri"
            + " giocatori, mentre armatura, resistenze e ogni altra statistica restano quelle"
            + " dell'equipaggiamento che indossi davvero. Scegli gli aspetti nel riquadro Gear sotto"
            + " l'inventario: ogni pulsante scorre i pezzi che porti per quello slot, e la prima tappa è"
            + " nessun aspetto. L'aspetto sparisce quando non porti più il pezzo che copia." },
        new string[] { "Gear loadouts", "Adds a row of loadout buttons under your inventory. Save asks for a"
            + " name and keeps everything you wear and hold right now. Pressing a loadout swaps to it, taking"
            + " the pieces from your bag, and tells you about any piece it could not find. Hold Shift while"
            + " pressing a loadout to delete it. Up to 6 loadouts, kept with your character.",
          "Наборы снаряжения", "Добавляет под инвентарём ряд кнопок наборов. Save спрашивает название и"
            + " запоминает всё, что на вас надето и что вы держите в руках. Нажатие на набор переодевает вас в"
            + " него, вещи берутся из сумки, и вы узнаете о каждой вещи, которую не нашли. Удерживайте Shift"
            + " при нажатии на набор, чтобы удалить его. До 6 наборов, они хранятся вместе с персонажем.",
          "Conjuntos de equipo", "Añade bajo tu inventario una fila de botones de conjuntos. Save pide un"
            + " nombre y guarda todo lo que llevas puesto y en las manos ahora mismo. Pulsar un conjunto te"
            + " cambia a él, sacando las piezas de tu bolsa, y te avisa de cualquier pieza que no encontró."
            + " Mantén Shift al pulsar un conjunto para borrarlo. Hasta 6 conjuntos, guardados con tu personaje.",
          "Conjuntos de equipamento", "Adiciona uma fileira de botões de conjuntos abaixo do inventário. Save"
            + " pede um nome e guarda tudo o que você veste e segura agora. Apertar um conjunto troca você"
            + " para ele, tirando as peças da sua bolsa, e avisa sobre qualquer peça que não achou. Segure"
            + " Shift ao apertar um conjunto para apagá-lo. Até 6 conjuntos, guardados com o seu personagem.",
          "Set di equipaggiamento", "Aggiunge sotto l'inventario una fila di pulsanti dei set. Save chiede un"
            + " nome e conserva tutto ciò che indossi e tieni in mano adesso. Premere un set ti cambia con"
            + " quello, prendendo i pezzi dalla borsa, e ti avvisa di ogni pezzo che non ha trovato. Tieni"
            + " premuto Maiusc mentre premi un set per eliminarlo. Fino a 6 set, conservati con il tuo"
            + " personaggio." },
        new string[] { "Gear stats panel", "Shows a box under your inventory with your armour, block power,"
            + " resistances, carry weight, food totals and regeneration.",
          "Панель показателей снаряжения", "Показывает под инвентарём окошко с бронёй, силой блока,"
            + " сопротивлениями, переносимым весом, суммой еды и восстановлением.",
          "Panel de estadísticas del equipo", "Muestra bajo tu inventario una caja con tu armadura, poder de"
            + " bloqueo, resistencias, peso que cargas, totales de comida y regeneración.",
          "Painel de estatísticas do equipamento", "Mostra abaixo do inventário uma caixa com sua armadura,"
            + " poder de bloqueio, resistências, peso carregado, totais de comida e regeneração.",
          "Pannello statistiche dell'equipaggiamento", "Mostra sotto l'inventario un riquadro con armatura,"
            + " potere di parata, resistenze, peso trasportato, totali del cibo e rigenerazione." },
        new string[] { "Slot API for other mods", "Lets other mods read the equipment panel slots and put"
            + " items in them through the CysaRa.SlotsApi class, the same way they can with CysaRa."
            + " Off, the class answers as if the panel was not there. Needs Equipment and quick slots on.",
          "API ячеек для других модов", "Позволяет другим модам читать ячейки панели снаряжения и класть в них"
            + " предметы через класс CysaRa.SlotsApi, так же, как с CysaRa. Выключено, класс"
            + " отвечает так, будто панели нет. Нужна включённая настройка Equipment and quick slots.",
          "API de ranuras para otros mods", "Permite que otros mods lean las ranuras del panel de equipo y pongan"
            + " objetos en ellas mediante la clase CysaRa.SlotsApi, igual que con CysaRa. Desactivado,"
            + " la clase responde como si el panel no existiera. Necesita Equipment and quick slots activado.",
          "API de espaços para outros mods", "Permite que outros mods leiam os espaços do painel de"
            + " equipamento e coloquem itens neles pela classe CysaRa.SlotsApi, do mesmo jeito que com o"
            + " CysaRa. Desligado, a classe responde como se o painel não existisse. Precisa de Equipment"
            + " and quick slots ligado.",
          "API degli slot per altre mod", "Permette ad altre mod di leggere gli slot del pannello"
            + " dell'equipaggiamento e di metterci oggetti tramite la classe CysaRa.SlotsApi, come con"
            + " CysaRa. Disattivato, la classe risponde come se il pannello non esistesse. Serve"
            + " Equipment and quick slots attivo." },
        new string[] { "Party API for other mods", "Lets other mods ask who is in your party through the"
            + " CysaRa.PartyApi class: the member list, the leader, and whether a player is in your"
            + " party. Needs Parties on. Off, the class answers as if you were not in a party.",
          "API групп для других модов", "Позволяет другим модам узнавать, кто в вашей группе, через класс"
            + " CysaRa.PartyApi: список участников, лидера и состоит ли игрок в вашей группе. Нужна"
            + " включённая настройка Parties. Выключено, класс отвечает так, будто вы не в группе.",
          "API de grupos para otros mods", "Permite que otros mods pregunten quién está en tu grupo mediante la"
            + " clase CysaRa.PartyApi: la lista de miembros, el líder y si un jugador está en tu grupo."
            + " Necesita Parties activado. Desactivado, la clase responde como si no estuvieras en un grupo.",
          "API de grupos para outros mods", "Permite que outros mods perguntem quem está no seu grupo pela"
            + " classe CysaRa.PartyApi: a lista de membros, o líder e se um jogador está no seu grupo."
            + " Precisa de Parties ligado. Desligado, a classe responde como se você não estivesse em um"
            + " grupo.",
          "API dei gruppi per altre mod", "Permette ad altre mod di chiedere chi è nel tuo gruppo tramite la"
            + " classe CysaRa.PartyApi: l'elenco dei membri, il capo e se un giocatore è nel tuo gruppo."
            + " Serve Parties attivo. Disattivato, la classe risponde come se non fossi in un gruppo." },
        new string[] { "Bag item names", "Names of items that count as a backpack, separated by commas."
            + " Write MyBag for one bag row or MyBag:2 for two (up to 3). The item has to be a utility item,"
            + " worn in the utility slot or the backpack slot. Needs Backpack on. Empty means none.",
          "Названия сумок", "Названия предметов, которые считаются рюкзаком, через запятую. Напишите MyBag для"
            + " одного ряда сумки или MyBag:2 для двух (до 3). Предмет должен быть вещью типа утилита,"
            + " надетой в ячейку утилиты или в ячейку рюкзака. Нужна включённая настройка Backpack. Пусто"
            + " означает никаких.",
          "Nombres de objetos mochila", "Nombres de objetos que cuentan como mochila, separados por comas."
            + " Escribe MyBag para una fila de bolsa o MyBag:2 para dos (hasta 3). El objeto debe ser de tipo"
            + " utilidad y llevarse en la ranura de utilidad o en la de mochila. Necesita Backpack activado."
            + " Vacío significa ninguno.",
          "Nomes de itens mochila", "Nomes de itens que contam como mochila, separados por vírgulas. Escreva"
            + " MyBag para uma linha de bolsa ou MyBag:2 para duas (até 3). O item precisa ser do tipo"
            + " utilitário e usado no espaço de utilitário ou no de mochila. Precisa de Backpack ligado."
            + " Vazio significa nenhum.",
          "Nomi degli oggetti zaino", "Nomi degli oggetti che contano come zaino, separati da virgole. Scrivi"
            + " MyBag per una riga di borsa o MyBag:2 per due (fino a 3). L'oggetto deve essere di tipo"
            + " utilità e indossato nello slot utilità o nello slot zaino. Serve Backpack attivo. Vuoto"
            + " significa nessuno." }
};

        /// <summary>
        /// Within a row, every translation carries the same {0} and {1} markers as the English
        /// text, such as the count and loadout name in qolg_missing.
        /// </summary>
        private static readonly string[][] Texts = new string[][]
{
        new string[] { "slots_quick7", "Quick 7", "Быстрый 7", "Rápida 7", "Rápido 7", "Rapido 7" },
        new string[] { "slots_quick8", "Quick 8", "Быстрый 8", "Rápida 8", "Rápido 8", "Rapido 8" },
        new string[] { "qolg_title", "Gear", "Снаряжение", "Equipo", "Equipamento", "Equipaggiamento" },
        new string[] { "qolg_save", "Save", "Сохранить", "Guardar", "Salvar", "Salva" },
        new string[] { "qolg_name_ask", "Name this loadout", "Название набора", "Nombre del conjunto", "Nome do conjunto", "Nome del set" },
        new string[] { "qolg_saved", "Loadout {0} saved", "Набор {0} сохранён", "Conjunto {0} guardado", "Conjunto {0} salvo", "Set {0} salvato" },
        new string[] { "qolg_swapped", "Wearing loadout {0}", "Надет набор {0}", "Llevas el conjunto {0}", "Vestindo o conjunto {0}", "Indossi il set {0}" },
        new string[] { "qolg_missing", "{0} piece(s) of {1} are not in your bag", "Не нашлось вещей: {0} из набора {1}", "{0} pieza(s) de {1} no están en tu bolsa", "{0} peça(s) de {1} não estão na sua bolsa", "{0} pezzo/i di {1} non sono nella borsa" },
        new string[] { "qolg_deleted", "Loadout {0} deleted", "Набор {0} удалён", "Conjunto {0} borrado", "Conjunto {0} apagado", "Set {0} eliminato" },
        new string[] { "qolg_full", "You can keep 6 loadouts, delete one first", "Можно хранить 6 наборов, сначала удалите один", "Puedes guardar 6 conjuntos, borra uno primero", "Você pode guardar 6 conjuntos, apague um primeiro", "Puoi tenere 6 set, eliminane prima uno" },
        new string[] { "qolg_nothing", "Nothing worn to save", "Нечего сохранять, ничего не надето", "No llevas nada que guardar", "Não há nada vestido para salvar", "Non indossi nulla da salvare" },
        new string[] { "qolg_helmet", "Helmet", "Шлем", "Casco", "Capacete", "Elmo" },
        new string[] { "qolg_chest", "Chest", "Грудь", "Pecho", "Peito", "Torso" },
        new string[] { "qolg_legs", "Legs", "Ноги", "Piernas", "Pernas", "Gambe" },
        new string[] { "qolg_cape", "Cape", "Плащ", "Capa", "Capa", "Mantello" },
        new string[] { "qolg_none", "none", "нет", "ninguno", "nenhum", "nessuno" },
        new string[] { "qolg_look_set", "{0} now looks like {1}", "{0} теперь выглядит как {1}", "{0} ahora parece {1}", "{0} agora parece {1}", "{0} ora sembra {1}" },
        new string[] { "qolg_look_clear", "{0} shows what you wear", "{0} показывает то, что на вас надето", "{0} muestra lo que llevas puesto", "{0} mostra o que você veste", "{0} mostra ciò che indossi" },
        new string[] { "qolg_look_none_carried", "You carry nothing else for {0}", "Для места {0} у вас нет другой вещи", "No llevas otra pieza para {0}", "Você não carrega outra peça para {0}", "Non porti altri pezzi per {0}" },
        new string[] { "qols_armor", "Armour", "Броня", "Armadura", "Armadura", "Armatura" },
        new string[] { "qols_block", "Block power", "Сила блока", "Poder de bloqueo", "Poder de bloqueio", "Potere di parata" },
        new string[] { "qols_resist", "Resistances", "Сопротивления", "Resistencias", "Resistências", "Resistenze" },
        new string[] { "qols_carry", "Carry weight", "Переносимый вес", "Peso cargado", "Peso carregado", "Peso trasportato" },
        new string[] { "qols_food", "Food", "Еда", "Comida", "Comida", "Cibo" },
        new string[] { "qols_regen", "Regeneration", "Восстановление", "Regeneración", "Regeneração", "Rigenerazione" },
        new string[] { "qols_hp_regen", "Health", "Здоровье", "Salud", "Vida", "Salute" },
        new string[] { "qols_st_regen", "Stamina", "Выносливость", "Aguante", "Vigor", "Stamina" },
        new string[] { "qols_mod_resistant", "Resistant", "Устойчивость", "Resistente", "Resistente", "Resistente" },
        new string[] { "qols_mod_veryresistant", "Very resistant", "Высокая устойчивость", "Muy resistente", "Muito resistente", "Molto resistente" },
        new string[] { "qols_mod_weak", "Weak", "Уязвимость", "Débil", "Fraco", "Debole" },
        new string[] { "qols_mod_veryweak", "Very weak", "Сильная уязвимость", "Muy débil", "Muito fraco", "Molto debole" },
        new string[] { "qols_mod_immune", "Immune", "Иммунитет", "Inmune", "Imune", "Immune" },
        new string[] { "qols_mod_ignore", "Ignored", "Игнорируется", "Ignorado", "Ignorado", "Ignorato" },
};
    }
}

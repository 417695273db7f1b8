// Stand-in for the game program: the small world it plays in. A server world (the local player
// is its admin) on near-flat Meadows ground, the prefabs the add-on needs (items, pieces, creatures,
// wild trees, a beehive, a few kit pieces, the trader, the player) in ZNetScene and ObjectDB, a
// few locations, weathers for EnvMan, English words, and the HUD, map, console and camera objects
// of a running game.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class WorldSetup
{
    private static GameObject s_holder;
    private static Sprite s_icon;
    private static readonly Dictionary<string, GameObject> Made = new Dictionary<string, GameObject>();

    internal static void Make(string root, string worldName)
    {
        Utils.SetSaveDataPath(root);
        Localization.Initialize();
        foreach (string[] word in Words) Localization.instance.AddWord(word[0], word[1]);
        World world = new World(worldName, worldName);
        WorldGenerator.Initialize(world);
        ZNet.SetServer(true, false, false, worldName, "", world);
        // Dev commands are on as soon as the world is made, so cheat commands such as location
        // work at once; in the game Terminal.m_cheat stays false until the devcommands command
        // turns it on.
        Terminal.m_cheat = true;

        // Prefabs wait under an inactive holder, so they never wake up as scene objects.
        s_holder = new GameObject("_GamePrefabs");
        s_holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(s_holder);
        s_icon = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
        MakePrefabs();
        FoodDungeonAndUse();

        Add<ZNet>("_ZNet", null);
        Add<ZNetScene>("_ZNetScene", s =>
        {
            foreach (GameObject prefab in Made.Values)
                if (prefab.GetComponent<ZNetView>() != null) s.m_prefabs.Add(prefab);
        });
        Add<ObjectDB>("_ObjectDB", db =>
        {
            foreach (GameObject prefab in Made.Values)
                if (prefab.GetComponent<ItemDrop>() != null) db.m_items.Add(prefab);
            // This bronze sword is made of wood and stone at the workbench, while the game's
            // bronze sword costs bronze and is made at the forge.
            db.m_recipes.Add(Recipe("Recipe_SwordBronze", "SwordBronze", "piece_workbench", Req("Wood", 2), Req("Stone", 4)));
            db.m_recipes.Add(Recipe("Recipe_Bow", "Bow", "piece_workbench", Req("Wood", 10), Req("LeatherScraps", 8)));
            db.m_recipes.Add(Recipe("Recipe_ArrowWood", "ArrowWood", "piece_workbench", Req("Wood", 8)));
            db.m_recipes.Add(Recipe("Recipe_Hammer", "Hammer", null, Req("Wood", 3), Req("Stone", 2)));
        });
        Add<ZoneSystem>("_ZoneSystem", z =>
        {
            z.m_zonePrefab = Zone();
            z.m_locations.Add(Place("StartTemple", Heightmap.Biome.Meadows, 1, 0f, 0f, true));
            z.m_locations.Add(Place("Eikthyrnir", Heightmap.Biome.Meadows, 3, 200f, 1000f, false));
            z.m_locations.Add(Place("Vendor_BlackForest", Heightmap.Biome.BlackForest, 2, 1500f, 2500f, false));
            z.m_locations.Add(Place("Runestone_Meadows", Heightmap.Biome.Meadows, 10, 100f, 1000f, false));
            CollectorPlaces(z);
        });
        Add<EnvMan>("_EnvMan", Weathers);
        Add<Game>("_Game", g => g.m_playerPrefab = Made["Player"]);
        Add<Console>("_Console", null);
        Add<Chat>("_Chat", null);
        Add<Hud>("_Hud", null);
        Add<MessageHud>("_MessageHud", null);
        Add<InventoryGui>("_InventoryGui", null);
        Add<Minimap>("_Minimap", null);
        GameCamera camera = Add<GameCamera>("_GameCamera", c =>
        {
            c.gameObject.AddComponent<Camera>();
            c.gameObject.AddComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().enabled = false;
            c.gameObject.AddComponent<CameraEffects>();
        });
        camera.tag = "MainCamera";
    }

    // The local player, at the centre of the world, on the ground.
    internal static Player SpawnPlayer()
    {
        Vector3 at = new Vector3(0f, 0f, 5f);
        at.y = ZoneSystem.instance.GetGroundHeight(at);
        return Game.instance.SpawnPlayer(at);
    }

    private static T Add<T>(string name, Action<T> setup) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        setup?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    private static GameObject Prefab(string name, int layer = 0)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(s_holder.transform, false);
        go.layer = layer;
        Made[name] = go;
        return go;
    }

    private static ZNetView Net(GameObject go)
    {
        ZNetView view = go.AddComponent<ZNetView>();
        view.m_persistent = true;
        return view;
    }

    private static void MakePrefabs()
    {
        Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material, 50, 2f);
        Item("Stone", "$item_stone", ItemDrop.ItemData.ItemType.Material, 50, 2f);
        Item("Resin", "$item_resin", ItemDrop.ItemData.ItemType.Material, 50, 0.3f);
        Item("Coins", "$item_coins", ItemDrop.ItemData.ItemType.Material, 999, 0.01f);
        Item("RawMeat", "$item_boar_meat", ItemDrop.ItemData.ItemType.Material, 20, 0.5f);
        Item("LeatherScraps", "$item_leatherscraps", ItemDrop.ItemData.ItemType.Material, 50, 0.5f);
        Item("BoneFragments", "$item_bonefragments", ItemDrop.ItemData.ItemType.Material, 50, 0.5f);
        Item("BeechSeeds", "$item_beechseeds", ItemDrop.ItemData.ItemType.Material, 100, 0.1f);
        Item("TrophyBoar", "$item_trophy_boar", ItemDrop.ItemData.ItemType.Trophy, 20, 2f);
        Item("CookedMeat", "$item_boar_meat_cooked", ItemDrop.ItemData.ItemType.Consumable, 20, 1f).m_itemData.m_shared.m_food = 30f;
        Made["CookedMeat"].GetComponent<ItemDrop>().m_itemData.m_shared.m_foodStamina = 10f;
        Made["CookedMeat"].GetComponent<ItemDrop>().m_itemData.m_shared.m_foodBurnTime = 1200f;
        Made["CookedMeat"].GetComponent<ItemDrop>().m_itemData.m_shared.m_foodRegen = 2f;
        ItemDrop.ItemData.SharedData sword = Weapon("SwordBronze", "$item_sword_bronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Swords);
        sword.m_damages.m_slash = 35f;
        ItemDrop.ItemData.SharedData bow = Weapon("Bow", "$item_bow", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows);
        bow.m_damages.m_pierce = 22f;
        bow.m_ammoType = "$ammo_arrows";
        bow.m_animationState = ItemDrop.ItemData.AnimationState.Bow;
        ItemDrop.ItemData.SharedData arrows = Item("ArrowWood", "$item_arrow_wood", ItemDrop.ItemData.ItemType.Ammo, 100, 0.1f).m_itemData.m_shared;
        arrows.m_ammoType = "$ammo_arrows";
        arrows.m_damages.m_pierce = 22f;
        ItemDrop.ItemData.SharedData belt = Item("BeltStrength", "$item_beltstrength", ItemDrop.ItemData.ItemType.Utility, 1, 1f).m_itemData.m_shared;
        belt.m_useDurability = false;
        // Gear and metal the check suites wear, wield and store.
        Item("Iron", "$item_iron", ItemDrop.ItemData.ItemType.Material, 30, 1f);
        Item("IronOre", "$item_ironore", ItemDrop.ItemData.ItemType.Material, 30, 1f);
        Item("Torch", "$item_torch", ItemDrop.ItemData.ItemType.Torch, 1, 1f);
        Weapon("Club", "$item_club", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Clubs).m_damages.m_blunt = 12f;
        Item("HelmetLeather", "$item_helmet_leather", ItemDrop.ItemData.ItemType.Helmet, 1, 1f).m_itemData.m_shared.m_armor = 2f;
        Item("ArmorLeatherChest", "$item_chest_leather", ItemDrop.ItemData.ItemType.Chest, 1, 5f).m_itemData.m_shared.m_armor = 2f;
        Item("ArmorLeatherLegs", "$item_legs_leather", ItemDrop.ItemData.ItemType.Legs, 1, 5f).m_itemData.m_shared.m_armor = 2f;
        Item("ArmorBronzeChest", "$item_chest_bronze", ItemDrop.ItemData.ItemType.Chest, 1, 15f).m_itemData.m_shared.m_armor = 8f;

        Piece("woodwall", "$piece_woodwall", Req("Wood", 2));
        Piece("wood_floor", "$piece_woodfloor", Req("Wood", 2));
        GameObject chest = Piece("piece_chest_wood", "$piece_chestwood", Req("Wood", 10));
        Container box = chest.AddComponent<Container>();
        box.m_name = "$piece_chestwood";
        box.m_width = 5;
        box.m_height = 2;
        GameObject bench = Piece("piece_workbench", "$piece_workbench", Req("Wood", 10));
        bench.AddComponent<CraftingStation>().m_name = "$piece_workbench";
        GameObject fire = Piece("fire_pit", "$piece_firepit", Req("Stone", 5), Req("Wood", 2));
        Fireplace burning = fire.AddComponent<Fireplace>();
        burning.m_name = "$piece_firepit";
        burning.m_fuelItem = Made["Wood"].GetComponent<ItemDrop>();
        // The warmth around a fire, as the game's own campfire has.
        EffectArea warmth = fire.AddComponent<EffectArea>();
        warmth.m_type = EffectArea.Type.Heat | EffectArea.Type.Fire;
        warmth.m_radius = 3f;
        // The campfire needs the workbench here, like the wall, floor and chest; in the game a
        // campfire can be built with no workbench near.
        foreach (string name in new[] { "woodwall", "wood_floor", "piece_chest_wood", "fire_pit" })
            Made[name].GetComponent<Piece>().m_craftingStation = bench.GetComponent<CraftingStation>();
        Tool("Hammer", "$item_hammer", "_HammerPieceTable", "woodwall", "wood_floor", "piece_chest_wood", "piece_workbench", "fire_pit");
        // A beech sapling the cultivator plants: it grows into Beech1 in the Meadows.
        GameObject sapling = Piece("Beech_Sapling", "$piece_sapling_beech", Req("BeechSeeds", 1));
        sapling.GetComponent<Piece>().m_onlyInBiome = Heightmap.Biome.Meadows;
        Tool("Cultivator", "$item_cultivator", "_CultivatorPieceTable", "Beech_Sapling");
        // A beehive, and the items it and the collectors made from it gather or cost.
        Item("Honey", "$item_honey", ItemDrop.ItemData.ItemType.Consumable, 50, 0.2f);
        foreach (string name in new[] { "Tar", "Feathers", "Guck", "FineWood", "Bronze" })
            Item(name, "$item_" + name.ToLowerInvariant(), ItemDrop.ItemData.ItemType.Material, 50, 1f);
        // The other materials the game has that the plain backpack's recipe places are matched to.
        foreach (string name in new[] { "DeerHide", "TrollHide", "WolfPelt", "Silver", "LoxPelt", "LinenThread", "Carapace", "JuteRed", "MooseHide", "MooseSinew" })
            Item(name, "$item_" + name.ToLowerInvariant(), ItemDrop.ItemData.ItemType.Material, 50, 1f);
        Beehive hive = Piece("piece_beehive", "$piece_beehive", Req("FineWood", 10)).AddComponent<Beehive>();
        hive.m_name = "$piece_beehive";
        hive.m_honeyItem = Made["Honey"].GetComponent<ItemDrop>();
        hive.m_biome = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest;
        // A few pieces of the Fuling village kit, found in the world and not in the hammer.
        foreach (string name in new[] { "goblin_fence", "goblin_pole", "goblin_roof_45d", "goblin_stairs" })
            Piece(name, "$" + name);
        // A beam of a Dvergr town, on neither of the add-on's hidden piece lists.
        Piece("dvergrtown_wood_beam", "$dvergrtown_wood_beam");
        // The hammer's item stands, for a wall and for the floor (thin boards that hold one item at
        // their attach point), and the nails and core that trophy displays cost.
        foreach (string name in new[] { "BronzeNails", "IronNails", "SurtlingCore" })
            Item(name, "$item_" + name.ToLowerInvariant(), ItemDrop.ItemData.ItemType.Material, 100, 0.5f);
        foreach (string name in new[] { "itemstand", "itemstandh" })
        {
            GameObject stand = Piece(name, "$piece_" + name, Req("Wood", 1));
            stand.GetComponent<BoxCollider>().size = name == "itemstand" ? new Vector3(0.5f, 0.5f, 0.1f) : new Vector3(0.5f, 0.1f, 0.5f);
            stand.GetComponent<BoxCollider>().center = name == "itemstand" ? new Vector3(0f, 0f, 0.1f) : Vector3.zero;
            stand.GetComponent<Piece>().m_category = global::Piece.PieceCategory.Furniture;
            stand.GetComponent<Piece>().m_craftingStation = bench.GetComponent<CraftingStation>();
            ItemStand holder = stand.AddComponent<ItemStand>();
            holder.m_name = "$piece_" + name;
            holder.m_attachOther = new GameObject("attach").transform;
            holder.m_attachOther.SetParent(stand.transform, false);
            Made["Hammer"].GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.Add(stand);
        }
        Localization.instance.AddWord("piece_itemstand_cantattach", "Can't attach that");
        Localization.instance.AddWord("msg_missingstation", "A crafting station is needed nearby");
        Localization.instance.AddWord("msg_missingrequirement", "Missing requirements");
        // The trader, who sells a belt for coins.
        GameObject haldor = Prefab("Haldor", LayerMask.NameToLayer("character"));
        Net(haldor);
        haldor.AddComponent<CapsuleCollider>();
        Trader trader = haldor.AddComponent<Trader>();
        trader.m_name = "$npc_haldor";
        trader.m_items.Add(new Trader.TradeItem { m_prefab = Made["BeltStrength"].GetComponent<ItemDrop>(), m_price = 950 });

        Creature<Character>("Boar", "$enemy_boar", 10f, false, Drop("RawMeat", 1, 2, 1f), Drop("LeatherScraps", 1, 2, 1f), Drop("TrophyBoar", 1, 1, 0.15f));
        Creature<Humanoid>("Greydwarf", "$enemy_greydwarf", 40f, false, Drop("Wood", 1, 1, 0.5f), Drop("Stone", 1, 1, 0.5f), Drop("Resin", 1, 1, 0.5f));
        Creature<Humanoid>("Troll", "$enemy_troll", 600f, false, Drop("Coins", 5, 25, 1f));
        // Eikthyr drops coins here, where the game's Eikthyr drops its trophy and hard antlers.
        Creature<Character>("Eikthyr", "$enemy_eikthyr", 500f, true, Drop("Coins", 20, 40, 1f));

        GameObject tree = Tree("Beech1", "BeechSeeds");
        // The other wild trees and their seeds; the cultivator plants none of them.
        foreach (string[] wild in new[]
        {
            new[] { "Birch1", "BirchSeeds" }, new[] { "Oak1", "Acorn" }, new[] { "Pinetree_01", "PineCone" }, new[] { "FirTree", "FirCone" },
            new[] { "SnowFirTree", "FirConeFrost" }, new[] { "SwampTree1", "AncientSeed" }, new[] { "YggaShoot1", "AncientSeed" },
        })
        {
            if (!Made.ContainsKey(wild[1])) Item(wild[1], "$item_" + wild[1].ToLowerInvariant(), ItemDrop.ItemData.ItemType.Material, 100, 0.1f);
            Tree(wild[0], wild[1]);
        }
        Plant growing = Made["Beech_Sapling"].AddComponent<Plant>();
        growing.m_name = "$piece_sapling_beech";
        growing.m_grownPrefabs = new[] { tree };
        growing.m_biome = Heightmap.Biome.Meadows;

        GameObject player = Prefab("Player", LayerMask.NameToLayer("character"));
        Net(player);
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<Rigidbody>();
        player.AddComponent<VisEquipment>();
        player.AddComponent<Skills>();
        player.AddComponent<Player>().m_name = "Human";

        foreach (string name in new[] { "StartTemple", "Eikthyrnir", "Vendor_BlackForest", "Runestone_Meadows" })
            Prefab(name).AddComponent<Location>();
        Made["Runestone_Meadows"].AddComponent<RuneStone>().m_text = "$tutorial_runestone";
        CollectorSources();
    }

    // What the collectors cost and gather from: a forge in the hammer, ancient bark, tar pits, and
    // swamp trees with a guck sack hanging on them. A beehive stands about two metres tall.
    private static void CollectorSources()
    {
        Item("ElderBark", "$item_elderbark", ItemDrop.ItemData.ItemType.Material, 50, 1f);
        GameObject forge = Piece("forge", "$piece_forge", Req("Stone", 4), Req("Wood", 10));
        forge.AddComponent<CraftingStation>().m_name = "$piece_forge";
        Made["Hammer"].GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.Add(forge);
        Made["piece_beehive"].GetComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        // A tar pit: the pit itself, eight metres across.
        GameObject pit = Prefab("TarPit1", LayerMask.NameToLayer("static_solid"));
        pit.AddComponent<BoxCollider>().size = new Vector3(8f, 1f, 8f);
        Location tar = pit.AddComponent<Location>();
        tar.m_exteriorRadius = 12f;
        tar.m_noBuild = false;
        // A guck sack: it bursts into guck.
        GameObject sack = Prefab("GuckSack", LayerMask.NameToLayer("static_solid"));
        Net(sack);
        sack.AddComponent<SphereCollider>();
        sack.AddComponent<Destructible>().m_health = 20f;
        sack.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = Made["Guck"], m_stackMin = 2, m_stackMax = 3, m_weight = 1f });
        // A swamp tree with a guck sack hanging four metres up on it.
        GameObject place = Prefab("SwampTree_GuckSack");
        Location swamp = place.AddComponent<Location>();
        swamp.m_exteriorRadius = 4f;
        swamp.m_noBuild = false;
        UnityEngine.Object.Instantiate(Made["SwampTree1"], place.transform).name = "SwampTree1";
        GameObject hanging = UnityEngine.Object.Instantiate(sack, place.transform);
        hanging.name = "GuckSack";
        hanging.transform.localPosition = new Vector3(0.8f, 4f, 0f);
        foreach (string[] word in new[]
        {
            new[] { "item_tar", "Tar" }, new[] { "item_feathers", "Feathers" }, new[] { "item_guck", "Guck" },
            new[] { "item_elderbark", "Ancient bark" }, new[] { "piece_forge", "Forge" }, new[] { "piece_container_empty", "Empty" },
        })
            Localization.instance.AddWord(word[0], word[1]);
    }

    // Tar pits in the Plains and guck sack trees in the Swamp.
    private static void CollectorPlaces(ZoneSystem z)
    {
        z.m_locations.Add(Place("TarPit1", Heightmap.Biome.Plains, 5, 2500f, 4500f, false));
        z.m_locations.Add(Place("SwampTree_GuckSack", Heightmap.Biome.Swamp, 5, 1000f, 2500f, false));
    }

    // The player's animator, a warm food, a burial chamber with its dungeon, and the game's own
    // location devcommand to reach it from the console (food is eaten with the program's use).
    private static void FoodDungeonAndUse()
    {
        Made["Player"].AddComponent<ZSyncAnimation>();
        ItemDrop.ItemData.SharedData soup = Item("CarrotSoup", "$item_carrotsoup", ItemDrop.ItemData.ItemType.Consumable, 10, 1f).m_itemData.m_shared;
        soup.m_food = 15f;
        soup.m_foodStamina = 45f;
        soup.m_foodBurnTime = 1500f;
        soup.m_foodRegen = 2f;
        Localization.instance.AddWord("item_carrotsoup", "Carrot soup");
        // The game's burial chamber tries 40 rooms and stops once it has 20.
        GameObject crypt = Prefab("Crypt2");
        crypt.AddComponent<Location>().m_hasInterior = true;
        DungeonGenerator dungeon = crypt.AddComponent<DungeonGenerator>();
        dungeon.m_algorithm = DungeonGenerator.Algorithm.Dungeon;
        dungeon.m_themes = Room.Theme.ForestCrypt;
        dungeon.m_minRooms = 20;
        dungeon.m_maxRooms = 40;
        // As the game's ZoneSystem spawns a location, the location prefab's own generator is set at
        // the spot and lays the dungeon out there, so every burial chamber comes from one generator.
        new Terminal.ConsoleCommand("location", "[name] - spawns a location 10 metres ahead of the player", a =>
        {
            Player player = Player.m_localPlayer;
            GameObject prefab;
            if (player == null || a.Length < 2 || !Made.TryGetValue(a[1], out prefab) || prefab.GetComponent<Location>() == null)
            {
                a.Context.AddString("Missing location " + (a.Length < 2 ? "" : a[1]));
                return;
            }
            Vector3 at = player.transform.position + player.transform.forward * 10f;
            at.y = ZoneSystem.instance.GetGroundHeight(at);
            UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity);
            DungeonGenerator generator = prefab.GetComponent<DungeonGenerator>();
            if (generator != null)
            {
                generator.transform.position = at;
                generator.Generate(ZoneSystem.SpawnMode.Full);
            }
            a.Context.AddString("Spawned location " + a[1] + " at " + at.ToString("F0"));
        }, true);
    }

    // A wild tree: wood when felled, and sometimes its seed.
    private static GameObject Tree(string name, string seed)
    {
        // Every wild tree gets the same 40 health, and its wood comes straight from its own drop
        // table, with no trunk set; in the game a felled tree falls as a log that gives the wood,
        // and oaks and pines also give other woods.
        GameObject tree = Prefab(name, LayerMask.NameToLayer("static_solid"));
        Net(tree);
        tree.AddComponent<CapsuleCollider>();
        TreeBase wild = tree.AddComponent<TreeBase>();
        wild.m_health = 40f;
        wild.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = Made["Wood"], m_stackMin = 2, m_stackMax = 3, m_weight = 1f });
        wild.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = Made[seed], m_stackMin = 1, m_stackMax = 2, m_weight = 0.5f });
        return tree;
    }

    private static ItemDrop Item(string name, string token, ItemDrop.ItemData.ItemType type, int stack, float weight)
    {
        GameObject go = Prefab(name, LayerMask.NameToLayer("item"));
        Net(go);
        go.AddComponent<SphereCollider>();
        go.AddComponent<Rigidbody>();
        ItemDrop drop = go.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = token;
        shared.m_description = token + "_description";
        shared.m_itemType = type;
        shared.m_maxStackSize = stack;
        shared.m_weight = weight;
        shared.m_icons = new[] { s_icon };
        return drop;
    }

    private static ItemDrop.ItemData.SharedData Weapon(string name, string token, ItemDrop.ItemData.ItemType type, Skills.SkillType skill)
    {
        ItemDrop.ItemData.SharedData shared = Item(name, token, type, 1, 1f).m_itemData.m_shared;
        shared.m_skillType = skill;
        shared.m_useDurability = true;
        shared.m_maxDurability = 100f;
        return shared;
    }

    private static void Tool(string name, string token, string tableName, params string[] pieces)
    {
        ItemDrop.ItemData.SharedData shared = Item(name, token, ItemDrop.ItemData.ItemType.Tool, 1, 2f).m_itemData.m_shared;
        shared.m_useDurability = true;
        GameObject tableObject = new GameObject(tableName);
        tableObject.transform.SetParent(s_holder.transform, false);
        PieceTable table = tableObject.AddComponent<PieceTable>();
        foreach (string piece in pieces) table.m_pieces.Add(Made[piece]);
        shared.m_buildPieces = table;
    }

    private static GameObject Piece(string name, string token, params Piece.Requirement[] cost)
    {
        GameObject go = Prefab(name, LayerMask.NameToLayer("piece"));
        Net(go);
        go.AddComponent<BoxCollider>();
        Piece piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_description = token + "_description";
        piece.m_icon = s_icon;
        piece.m_resources = cost;
        go.AddComponent<WearNTear>();
        return go;
    }

    private static void Creature<T>(string name, string token, float health, bool boss, params CharacterDrop.Drop[] drops) where T : Character
    {
        GameObject go = Prefab(name, LayerMask.NameToLayer("character"));
        Net(go);
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<Rigidbody>();
        T character = go.AddComponent<T>();
        character.m_name = token;
        character.m_health = health;
        character.m_boss = boss;
        character.m_faction = boss ? Character.Faction.Boss : name == "Boar" ? Character.Faction.AnimalsVeg : Character.Faction.ForestMonsters;
        go.AddComponent<MonsterAI>();
        go.AddComponent<CharacterDrop>().m_drops.AddRange(drops);
    }

    private static Piece.Requirement Req(string item, int amount)
    {
        return new Piece.Requirement { m_resItem = Made[item].GetComponent<ItemDrop>(), m_amount = amount };
    }

    private static CharacterDrop.Drop Drop(string item, int min, int max, float chance)
    {
        return new CharacterDrop.Drop { m_prefab = Made[item], m_amountMin = min, m_amountMax = max, m_chance = chance };
    }

    private static Recipe Recipe(string name, string item, string station, params Piece.Requirement[] cost)
    {
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = name;
        recipe.m_item = Made[item].GetComponent<ItemDrop>();
        recipe.m_craftingStation = station != null ? Made[station].GetComponent<CraftingStation>() : null;
        recipe.m_resources = cost;
        return recipe;
    }

    // The zone prefab: its ground, and a spawn system with the Meadows and Black Forest creatures.
    private static GameObject Zone()
    {
        GameObject zone = Prefab("_Zone");
        zone.AddComponent<Heightmap>();
        GameObject listObject = new GameObject("_SpawnLists");
        listObject.transform.SetParent(s_holder.transform, false);
        SpawnSystemList list = listObject.AddComponent<SpawnSystemList>();
        list.m_spawners.Add(new SpawnSystem.SpawnData { m_name = "Boar", m_prefab = Made["Boar"], m_biome = Heightmap.Biome.Meadows, m_maxSpawned = 3, m_spawnInterval = 60f, m_spawnChance = 50f, m_groupSizeMin = 1, m_groupSizeMax = 2, m_maxLevel = 3 });
        list.m_spawners.Add(new SpawnSystem.SpawnData { m_name = "Greydwarf", m_prefab = Made["Greydwarf"], m_biome = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest, m_maxSpawned = 2, m_spawnInterval = 120f, m_spawnChance = 30f, m_spawnAtDay = false, m_maxLevel = 3 });
        list.m_spawners.Add(new SpawnSystem.SpawnData { m_name = "Troll", m_prefab = Made["Troll"], m_biome = Heightmap.Biome.BlackForest, m_maxSpawned = 1, m_spawnInterval = 600f, m_spawnChance = 10f, m_maxLevel = 2 });
        zone.AddComponent<SpawnSystem>().m_spawnLists.Add(list);
        return zone;
    }

    private static ZoneSystem.ZoneLocation Place(string name, Heightmap.Biome biome, int quantity, float min, float max, bool center)
    {
        return new ZoneSystem.ZoneLocation
        {
            m_prefabName = name, m_prefab = Made[name], m_location = Made[name].GetComponent<Location>(), m_biome = biome,
            m_quantity = quantity, m_minDistance = min, m_maxDistance = max, m_centerFirst = center, m_randomRotation = !center
        };
    }

    private static void Weathers(EnvMan env)
    {
        env.m_environments.Add(new EnvSetup { m_name = "Clear", m_default = true, m_windMin = 0.1f, m_windMax = 0.6f });
        env.m_environments.Add(new EnvSetup { m_name = "Rain", m_isWet = true, m_windMin = 0.5f, m_windMax = 1f });
        env.m_environments.Add(new EnvSetup { m_name = "ThunderStorm", m_isWet = true, m_alwaysDark = true, m_windMin = 0.8f, m_windMax = 1f });
        env.m_environments.Add(new EnvSetup { m_name = "Misty", m_windMin = 0.1f, m_windMax = 0.3f });
        env.m_environments.Add(new EnvSetup { m_name = "DeepForest Mist", m_windMin = 0.1f, m_windMax = 0.3f });
        env.m_environments.Add(new EnvSetup { m_name = "SwampRain", m_isWet = true, m_windMin = 0.1f, m_windMax = 0.5f });
        env.m_environments.Add(new EnvSetup { m_name = "Snow", m_isCold = true, m_isFreezingAtNight = true, m_windMin = 0.3f, m_windMax = 0.8f });
        env.m_environments.Add(new EnvSetup { m_name = "Ashrain", m_windMin = 0.2f, m_windMax = 0.6f });
        Biome(env, Heightmap.Biome.Meadows, "Clear", 5f, "Rain", 1f, "Misty", 1f, "ThunderStorm", 0.2f);
        Biome(env, Heightmap.Biome.BlackForest, "DeepForest Mist", 3f, "Rain", 1f, "ThunderStorm", 0.5f);
        Biome(env, Heightmap.Biome.Swamp, "SwampRain", 1f);
        Biome(env, Heightmap.Biome.Mountain, "Snow", 1f);
        Biome(env, Heightmap.Biome.Plains, "Clear", 3f, "Misty", 1f);
        Biome(env, Heightmap.Biome.AshLands, "Ashrain", 1f);
    }

    private static void Biome(EnvMan env, Heightmap.Biome biome, params object[] weighted)
    {
        BiomeEnvSetup setup = new BiomeEnvSetup { m_name = biome.ToString(), m_biome = biome };
        for (int i = 0; i + 1 < weighted.Length; i += 2)
            setup.m_environments.Add(new EnvEntry { m_environment = (string)weighted[i], m_weight = (float)weighted[i + 1] });
        env.m_biomes.Add(setup);
    }

    private static readonly string[][] Words =
    {
        new[] { "item_wood", "Wood" }, new[] { "item_stone", "Stone" }, new[] { "item_resin", "Resin" },
        new[] { "item_coins", "Coins" }, new[] { "item_boar_meat", "Boar meat" }, new[] { "item_leatherscraps", "Leather scraps" },
        new[] { "item_bonefragments", "Bone fragments" }, new[] { "item_beechseeds", "Beech seeds" },
        new[] { "item_trophy_boar", "Boar trophy" }, new[] { "item_boar_meat_cooked", "Cooked boar meat" },
        new[] { "item_sword_bronze", "Bronze sword" }, new[] { "item_bow", "Crude bow" }, new[] { "item_arrow_wood", "Wood arrow" },
        new[] { "item_beltstrength", "Megingjord" }, new[] { "item_hammer", "Hammer" }, new[] { "item_cultivator", "Cultivator" },
        new[] { "piece_woodwall", "Wood wall" }, new[] { "piece_woodfloor", "Wood floor" }, new[] { "piece_chestwood", "Chest" },
        new[] { "piece_workbench", "Workbench" }, new[] { "piece_firepit", "Campfire" },
        new[] { "piece_itemstand", "Item stand" }, new[] { "piece_itemstandh", "Item stand" },
        new[] { "enemy_boar", "Boar" }, new[] { "enemy_greydwarf", "Greydwarf" }, new[] { "enemy_troll", "Troll" },
        new[] { "enemy_eikthyr", "Eikthyr" }, new[] { "msg_privatezone", "This area is protected" },
        new[] { "msg_repaired", "$1 repaired" }, new[] { "msg_cantopen", "Can't open" },
        new[] { "tutorial_runestone", "Seek the altar of Eikthyr in the meadows." },
        new[] { "item_iron", "Iron" }, new[] { "item_ironore", "Scrap iron" }, new[] { "item_torch", "Torch" },
        new[] { "item_club", "Club" }, new[] { "item_helmet_leather", "Leather helmet" },
        new[] { "item_chest_leather", "Leather tunic" }, new[] { "item_legs_leather", "Leather pants" },
        new[] { "item_chest_bronze", "Bronze plate cuirass" }, new[] { "piece_sapling_beech", "Beech sapling" }
    };
}

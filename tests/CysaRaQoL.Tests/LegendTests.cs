/*
 * Tests the legendary weapons and Vordr: one test starts the game and reads its output, while the
 * rest build objects in-process and step time with EngineLoop.Frame. xUnit makes a new instance
 * for each test and disposes it afterwards. The constructor makes the inactive prefab root, an
 * ObjectDB and a MessageHud, and sends console output into _said. Dispose restores the console,
 * releases the mouse button, destroys what was made plus leftover projectiles and areas, and
 * clears the static charge, strength and local player. Helpers build a legendary item, a player
 * holding it, a foe with 1000 health, and power source prefabs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using CysaRa.Content;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace CysaRa.Tests
{
    /// Legendary weapons and Vordr: the hooks in the game program from its start, the rest
    /// in-process through the add-on's own classes on the stand-in engine, since no console
    /// command makes a legendary; the tests hand one to a player.
    public class LegendTests : IDisposable
    {
        // Dry ground, above the water the stand-in world has at 30.
        static readonly Vector3 Land = new Vector3(0f, 32f, 0f);
        /// <summary>
        /// One settings file serves the whole class, under a fresh temporary name so that separate
        /// runs do not share values; Set binds every test key into it.
        /// </summary>
        static readonly ConfigFile File = new ConfigFile(Path.Combine(Path.GetTempPath(), "cysara-legend-" + Guid.NewGuid().ToString("N") + ".cfg"), false);
        /// <summary>
        /// Everything listed here is destroyed in Dispose, so helpers that make objects add them to
        /// this list.
        /// </summary>
        readonly List<GameObject> _made = new List<GameObject>();
        /// <summary>
        /// An inactive root: prefabs under it stay inactive in the hierarchy, so their components
        /// do not wake and scene searches skip them.
        /// </summary>
        readonly GameObject _prefabs;
        readonly ObjectDB _db;
        /// <summary>
        /// Console output is caught here, and tests look in it for messages such as the lance-ready
        /// line.
        /// </summary>
        readonly StringWriter _said = new StringWriter();
        readonly TextWriter _out = System.Console.Out;

        public LegendTests()
        {
            // The log is set only when no earlier test has set it.
            if (Plugin.Log == null) Plugin.Log = new ManualLogSource("tests");
            _prefabs = Made("_prefabs");
            _prefabs.SetActive(false);
            _db = Made("_ObjectDB").AddComponent<ObjectDB>();
            Made("_MessageHud").AddComponent<MessageHud>();
            // Cleared here and again in Dispose, so a full bar from one test does not carry into
            // the next.
            LegendCharge.Ready = false;
            System.Console.SetOut(_said);
        }

        public void Dispose()
        {
            System.Console.SetOut(_out);
            // A test that held the attack key must not leave it down for the next one.
            EngineLoop.SetKey(KeyCode.Mouse0, false);
            foreach (GameObject go in _made) if (go != null) UnityEngine.Object.DestroyImmediate(go);
            // Shots and areas a power left behind go too.
            foreach (Component left in UnityEngine.Object.FindObjectsOfType<Projectile>().Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<Aoe>()))
                UnityEngine.Object.DestroyImmediate(left.gameObject);
            Player.m_localPlayer = null;
            LegendCharge.Ready = false;
            LegendPowerStrength.Strength = null;
        }

        GameObject Made(string name)
        {
            var go = new GameObject(name);
            _made.Add(go);
            return go;
        }

        /// <summary>
        /// Binding a key that is already bound in the shared file returns the earlier entry with
        /// its old value, so the value is assigned again before ConfigSync.Register wraps the
        /// entry.
        /// </summary>
        static Synced<T> Set<T>(string key, T value)
        {
            var entry = File.Bind("tests", key, value, "");
            entry.Value = value;
            return ConfigSync.Register(entry, value);
        }

        static void Frame(float seconds = 0.1f)
        {
            EngineLoop.Frame(seconds);
        }

        // A legendary item as the game holds one: its prefab in the item list, and a copy of its data.
        ItemDrop.ItemData Legendary(string prefab, ItemDrop.ItemData.ItemType type, float damage, int quality = 1)
        {
            var go = new GameObject(prefab);
            go.transform.SetParent(_prefabs.transform, false);
            var drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "$item_" + prefab.ToLowerInvariant();
            drop.m_itemData.m_shared.m_itemType = type;
            drop.m_itemData.m_shared.m_damages.m_slash = damage;
            // The prefab goes into the item list, while the test gets a clone carrying its drop
            // prefab and quality. Slash is the only damage set, and the bites below are fractions
            // of it.
            _db.m_items.Add(go);
            var item = drop.m_itemData.Clone();
            item.m_dropPrefab = go;
            item.m_quality = quality;
            return item;
        }

        Player Me(ItemDrop.ItemData holding = null)
        {
            // The player stands on dry ground and is made the local player. Any item given is
            // added and equipped, and the test fails at once if equipping fails.
            var go = Made("Player");
            go.transform.position = Land;
            var vis = go.AddComponent<VisEquipment>();
            vis.m_rightHand = new GameObject("RightHand").transform;
            vis.m_rightHand.SetParent(go.transform, false);
            var player = go.AddComponent<Player>();
            player.SetLocalPlayer();
            if (holding != null)
            {
                player.GetInventory().AddItem(holding);
                Assert.True(player.EquipItem(holding));
            }
            return player;
        }

        Character Foe(Vector3 at)
        {
            // A boar of the AnimalsVeg faction at 1000 of 1000 health, so any hit reads as 1000
            // minus the damage.
            var go = Made("Boar");
            go.transform.position = Land + at;
            var boar = go.AddComponent<Character>();
            boar.m_faction = Character.Faction.AnimalsVeg;
            boar.SetMaxHealth(1000f);
            boar.SetHealth(1000f);
            return boar;
        }

        GameObject Source<T>(string name) where T : Component
        {
            // A source prefab: inactive under the root, destroyed in Dispose, and added to
            // Jotunn's PrefabManager under the given name for a power's Setup to copy.
            var go = new GameObject(name);
            go.transform.SetParent(_prefabs.transform, false);
            go.AddComponent<T>();
            _made.Add(go);
            PrefabManager.Instance.AddPrefab(go);
            return go;
        }

        static T Power<T>(string prefab, string name) where T : class
        {
            // Finds the legend by its prefab, then its power state by name, as type T.
            return LegendLibrary.StateOf<T>(LegendLibrary.ByPrefab(prefab), name);
        }

        // ---- from the game's start ----------------------------------------------------------------

        [Fact]
        public void TheLegendsHooksAreInPlaceFromTheGamesStart()
        {
            // Only the legends' looks patch the game's chest and legs showing.
            var run = GameRun.Start(null, "pos");
            Assert.Contains("VisEquipment.SetChestEquipped", run.Output);
            Assert.Contains("VisEquipment.SetLegEquipped", run.Output);
        }

        // ---- looks, beams, bow ammo, presence ----------------------------------------------------

        [Fact]
        public void ALegendsLooksGoOnOnceTheFirstTimeOneOfItsModelsIsShown()
        {
            // Only LegendArt is patched, under its own id, and it is unpatched in finally so these
            // hooks do not reach other tests.
            var harmony = new Harmony("tests.legend.art");
            harmony.CreateClassProcessor(typeof(LegendArt)).Patch();
            try
            {
                GameObject cuirass = Made("MP_TestCuirass"), greaves = Made("MP_TestGreaves");
                int clothed = 0;
                // Registers the cuirass and the greaves as one legend's models, with a callback
                // that counts its runs.
                LegendArt.Wait(cuirass, () => { clothed++; return ""; }, new[] { greaves });
                var body = Made("Body").AddComponent<VisEquipment>();
                Frame();
                // A body with nothing shown does not run the callback.
                Assert.Equal(0, clothed);

                body.SetLegItem("MP_TestGreaves");
                Frame();
                body.SetChestItem("MP_TestCuirass");
                Frame();
                // Showing the greaves and then the cuirass runs the callback once in all, and
                // nothing is left waiting.
                Assert.Equal(1, clothed);
                Assert.Equal(0, LegendArt.Count);
            }
            finally { harmony.UnpatchAll(harmony.Id); }
        }

        [Fact]
        public void ACacheGetsABeamInItsElementsColourUntilItIsNoLongerWanted()
        {
            Color frost = LegendBeams.ColourOf(LegendLibrary.ByPrefab("MP_ZeroBow"));
            // The beam is placed by cache id, and its object is found by a fixed prefix plus that
            // id.
            Assert.True(LegendBeams.Place("cache-7", new Vector3(10f, 0f, 10f), frost));
            GameObject beam = GameObject.Find("CysaRa_LegendBeam_cache-7");
            Assert.NotNull(beam);
            LineRenderer[] lines = beam.GetComponentsInChildren<LineRenderer>();
            Assert.Equal(2, lines.Length);
            // The first line's far end is 320 units straight above the cache at (10, 0, 10).
            Assert.Equal(new Vector3(10f, 320f, 10f), lines[0].GetPosition(1));
            Light lamp = beam.GetComponentInChildren<Light>();
            Assert.Equal(frost, lamp.color);
            Assert.Equal(LegendBeams.LampNight, lamp.intensity);

            // The kept set lacks cache-7, so its beam goes; a frame has to pass first, since Unity
            // destroys objects only at the end of a frame.
            LegendBeams.Keep(new HashSet<string> { "cache-8" });
            Frame();
            Assert.Null(GameObject.Find("CysaRa_LegendBeam_cache-7"));
        }

        [Fact]
        public void ALegendaryBowShootsArrowsUntilTheBarIsFullThenItsPowerAttack()
        {
            LegendBowAmmo.Needed = Set("bow ammo", true);
            var bow = Legendary("MP_ZeroBow", ItemDrop.ItemData.ItemType.Bow, 60f).m_shared;
            bow.m_ammoType = "$ammo_arrows";
            // Keep records the bow's arrows before the power attack replaces them; Settle then
            // puts that record back.
            LegendBowAmmo.Keep(bow);
            // The power attack is put on the bow, with no ammo.
            var power = new Attack { m_attackAnimation = "power" };
            bow.m_attack = power;
            bow.m_ammoType = "";
            // With the bar not full, Settle restores the arrows and puts back an attack other than
            // the power one.
            LegendBowAmmo.Settle(bow);
            Assert.Equal("$ammo_arrows", bow.m_ammoType);
            Assert.NotSame(power, bow.m_attack);

            LegendCharge.Ready = true;
            // With the bar full, Refresh swaps back to the very same power attack object and
            // empties the ammo type, so the bow fires with no arrows.
            LegendBowAmmo.Refresh(bow);
            Assert.Equal("", bow.m_ammoType);
            Assert.Same(power, bow.m_attack);
        }

        [Fact]
        public void AHeldLegendLightsTheHandFromItsSecondTier()
        {
            var sword = Legendary("MP_Stormwing", ItemDrop.ItemData.ItemType.OneHandedWeapon, 100f);
            Player me = Me(sword);
            Transform hand = me.GetComponent<VisEquipment>().m_rightHand;
            // At quality 1 no aura is added to the hand.
            LegendPresence.Tick();
            Assert.Null(hand.Find("MP_LegendPresence"));

            sword.m_quality = 3;
            // At quality 3, after 0.6 seconds pass, Tick adds the aura.
            Frame(0.6f);
            LegendPresence.Tick();
            Transform aura = hand.Find("MP_LegendPresence");
            Assert.NotNull(aura);
            // Expected light colour: the legend's colour moved 40% of the way toward a grey of
            // 0.8.
            Color glow = Color.Lerp(LegendPresence.ColourOf(LegendLibrary.ByPrefab("MP_Stormwing")), new Color(0.8f, 0.8f, 0.8f), 0.4f);
            Assert.Equal(glow, aura.GetComponentInChildren<Light>().color);
            Assert.NotNull(aura.GetComponentInChildren<ParticleSystem>());

            me.UnequipItem(sword);
            Frame(0.6f);
            LegendPresence.Tick();
            // After unequipping, one more frame has to pass before the aura's object is gone.
            Frame();
            Assert.Null(hand.Find("MP_LegendPresence"));
        }

        // ---- the powers --------------------------------------------------------------------------

        [Fact]
        public void EachPowerBitesWithItsShareOfTheItemsMightScaledByPowerStrength()
        {
            var blade = Legendary("MP_Stormwing", ItemDrop.ItemData.ItemType.OneHandedWeapon, 120f);
            // With 120 slash, the bites are: wing beat 42 (0.35), rolling thunder 30 (0.25),
            // feathers 48 lightning and 30 pierce, eye 18 fire and 36 lightning, thunderclap 72
            // (0.6) and storm nova 60 (0.5). Each bite follows the item passed in, even for
            // Stormgrinder's powers.
            Assert.Equal(42f, Power<LegendWingBeat>("MP_Stormwing", LegendWingBeat.Name).Bite(blade));
            Assert.Equal(30f, Power<LegendRollingThunder>("MP_Stormwing", LegendRollingThunder.Name).Bite(blade));
            HitData.DamageTypes feathers = Power<LegendFeathers>("MP_Stormwing", LegendFeathers.Name).Bite(blade);
            Assert.Equal(48f, feathers.m_lightning);
            Assert.Equal(30f, feathers.m_pierce);
            HitData.DamageTypes eye = Power<LegendEyeBeam>("MP_Stormwing", LegendEyeBeam.Name).Bite(blade);
            Assert.Equal(18f, eye.m_fire);
            Assert.Equal(36f, eye.m_lightning);
            Assert.Equal(72f, Power<LegendThunderclap>("MP_Stormgrinder", LegendThunderclap.Name).Bite(blade));
            Assert.Equal(60f, Power<LegendStormNova>("MP_Stormgrinder", LegendStormNova.Name).Bite(blade));

            LegendPowerStrength.Strength = Set("power strength", 0.5f);
            // A strength of 0.5 halves the wing beat, from 42 to 21.
            Assert.Equal(21f, Power<LegendWingBeat>("MP_Stormwing", LegendWingBeat.Name).Bite(blade));
            LegendPowerStrength.Strength = Set("power strength too high", 5f);
            // A strength of 5 still gives 240, twice the blade's 120 slash.
            Assert.Equal(240f, StormwingPowers.Might(blade));
        }

        [Fact]
        public void ParryFeathersAreHarmlessCopiesAndTheEyeLoosesItsBoltsWithItsOwnBite()
        {
            // Each source carries 50 damage, so a copy that kept it would show here.
            Source<Projectile>("bow_projectile").GetComponent<Projectile>().m_damage.m_pierce = 50f;
            Source<Projectile>("staff_lightning_projectile").GetComponent<Projectile>().m_damage.m_lightning = 50f;
            Legend wing = LegendLibrary.ByPrefab("MP_Stormwing");
            var feathers = Power<LegendFeathers>("MP_Stormwing", LegendFeathers.Name);
            Assert.True(feathers.Setup(wing));
            Projectile feather = feathers.Made.GetComponent<Projectile>();
            Assert.Equal(0f, feather.m_damage.GetTotalDamage());
            // 30 / 40 + 0.3 = 1.05 seconds, compared to three decimals.
            Assert.Equal(30f / 40f + 0.3f, feather.m_ttl, 3);
            Assert.NotNull(feathers.Made.GetComponent<Light>());

            var blade = Legendary("MP_Stormwing", ItemDrop.ItemData.ItemType.OneHandedWeapon, 120f);
            Player me = Me(blade);
            var eye = Power<LegendEyeBeam>("MP_Stormwing", LegendEyeBeam.Name);
            Assert.True(eye.Setup(wing));
            eye.Open(me, blade);
            // Twelve frames of 0.1 seconds give the eye 1.2 seconds to loose its bolts.
            for (int i = 0; i < 12; i++) Frame();
            Projectile[] bolts = UnityEngine.Object.FindObjectsOfType<Projectile>().Where(p => p.name.StartsWith("MP_Stormwing_EyeBeam")).ToArray();
            Assert.Equal(eye.Bolts, bolts.Length);
            // Each bolt carries 36 lightning, the eye's bite from 120 slash, not the source's 50.
            Assert.All(bolts, b => Assert.Equal(36f, b.m_damage.m_lightning));
        }

        [Fact]
        public void ThunderclapAndStormNovaHitFoesOnlyWithTheirOwnBite()
        {
            // The burst source carries 99 blunt and the nova source lasts 2 seconds, so the
            // copies' zero damage and 7-second timeout show that Setup changed them.
            Source<Aoe>("lightningAOE").GetComponent<Aoe>().m_damage.m_blunt = 99f;
            GameObject novaSource = Source<Aoe>("aoe_nova");
            novaSource.AddComponent<TimedDestruction>().m_timeout = 2f;
            Legend grinder = LegendLibrary.ByPrefab("MP_Stormgrinder");
            var clap = Power<LegendThunderclap>("MP_Stormgrinder", LegendThunderclap.Name);
            Assert.True(clap.Setup(grinder));
            Aoe burst = clap.Made.GetComponent<Aoe>();
            Assert.Equal(0f, burst.m_damage.GetTotalDamage());
            Assert.Equal(6f, burst.m_radius);
            Assert.False(burst.m_hitOwner);

            var nova = Power<LegendStormNova>("MP_Stormgrinder", LegendStormNova.Name);
            Assert.True(nova.Setup(grinder));
            Assert.Equal(7f, nova.Made.GetComponent<TimedDestruction>().m_timeout);
            var hammer = Legendary("MP_Stormgrinder", ItemDrop.ItemData.ItemType.TwoHandedWeapon, 120f);
            Player me = Me(hammer);
            Character boar = Foe(new Vector3(3f, 0f, 0f));
            nova.Drop(me, hammer);
            Frame(0.05f);
            // The boar 3 units away loses exactly the nova's 60, half of 120 slash, and the player
            // who dropped it takes nothing.
            Assert.Equal(1000f - 60f, boar.GetHealth());
            Assert.Equal(me.GetMaxHealth(), me.GetHealth());
        }

        [Fact]
        public void TheAegisAbsorbsJustWhatItIsRaisedWith()
        {
            // The shield status the aegis is built from, named Staff_shield in the ObjectDB's
            // status effects, with a 1 by 1 sprite as its icon.
            var look = ScriptableObject.CreateInstance<SE_Shield>();
            look.name = "Staff_shield";
            look.m_icon = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            _db.m_StatusEffects.Add(look);
            var aegis = Power<LegendAegis>("MP_Stormgrinder", LegendAegis.Name);
            Assert.True(aegis.Setup(LegendLibrary.ByPrefab("MP_Stormgrinder")));
            // The aegis gets an icon of its own, named after the legend.
            Assert.Equal("MP_Stormgrinder_Aegis_icon", aegis.Made.m_icon.name);

            StatusEffect bubble = aegis.Made.Clone();
            // Raised with 240, the aegis survives 239 damage; 2 more, 241 in all, ends it.
            bubble.SetLevel(1, 240f);
            bubble.OnDamaged(new HitData(239f), null);
            Assert.False(bubble.IsDone());
            bubble.OnDamaged(new HitData(2f), null);
            Assert.True(bubble.IsDone());
        }

        [Fact]
        public void TheFrostBowCallsItsLanceOnceAfterAFullDrawHeldLongEnough()
        {
            var bow = Legendary("MP_ZeroBow", ItemDrop.ItemData.ItemType.Bow, 60f);
            bow.m_shared.m_attack.m_bowDraw = true;
            // The bow needs a draw of at least one second, and the private draw time is set to 2,
            // so the draw counts as full.
            bow.m_shared.m_attack.m_drawDurationMin = 1f;
            Player me = Me(bow);
            var lance = Power<IceLance>("MP_ZeroBow", "ice_lance");
            // The lance is given a plain object as its made prefab, so no game prefab is needed.
            lance.Made = Made("lance");
            LegendCharge.Ready = true;
            Traverse.Create(me).Field("m_attackDrawTime").SetValue(2f);

            ZeroBow.Tick();
            Frame(1f);
            ZeroBow.Tick();
            Assert.True(ZeroBow.HoldMarks(me, out float held, out float at, out float volley));
            // After one second, held reads 1, the lance mark equals the lance's own hold time, and
            // the volley mark is -1.
            Assert.Equal(1f, held, 2);
            Assert.Equal(lance.Hold, at);
            Assert.Equal(-1f, volley);
            // After one second the lance-ready message has not yet been said.
            Assert.DoesNotContain("legend_zero_lance_ready", _said.ToString());
            Frame(1f);
            ZeroBow.Tick();
            ZeroBow.Tick();
            // After the second second, two Ticks give the lance-ready message exactly once.
            Assert.Single(_said.ToString().Split('\n'), l => l.Contains("[Center] legend_zero_lance_ready"));
        }

        [Fact]
        public void TheTwinAxesWarmTheirBeamByStrikingAndAHeldAttackPoursIt()
        {
            var axes = Legendary("MP_ZeroTwinAxes", ItemDrop.ItemData.ItemType.TwoHandedWeapon, 100f);
            Player me = Me(axes);
            Character boar = Foe(new Vector3(0f, 0f, 6f));
            var beam = Power<TwinBeam>("MP_ZeroTwinAxes", "twin_beam");
            // The beam's look is given a plain object, so no game prefab is needed.
            beam.Rule.Made = Made("beam look");
            // Strikes the boar at most High times, stopping at the first strike that warms the
            // beam; Warm then holds a time still ahead.
            for (int i = 0; i < beam.High && beam.Warm <= 0f; i++) ZeroTwinAxes.Struck(me, axes, boar);
            Assert.True(beam.Warm > Time.time);

            EngineLoop.SetKey(KeyCode.Mouse0, true);
            // Holding the attack key for eight frames pours the beam, which sets Warm back to 0
            // and announces it.
            for (int i = 0; i < 8; i++) { Frame(); beam.Tick(me, axes); }
            Assert.Equal(0f, beam.Warm);
            Assert.Contains("legend_zero_twinaxes_beam", _said.ToString());
            // After 0.3 seconds more, the boar is down by at least 20 of its 1000.
            Frame(0.3f);
            // Half fire, half frost, from the axes' might times the beam's share, each bite.
            Assert.True(boar.GetHealth() <= 1000f - 20f);
        }

        [Fact]
        public void StormgrinderCallsTheStormOnAHeldAttackOnceWorthyAndLoosesItsWrathWithAFullBar()
        {
            // A ZoneSystem holds the global keys that decide whether the hammer is worthy.
            var zones = Made("_ZoneSystem").AddComponent<ZoneSystem>();
            var hammer = Legendary("MP_Stormgrinder", ItemDrop.ItemData.ItemType.TwoHandedWeapon, 100f);
            Player me = Me(hammer);
            Character boar = Foe(new Vector3(3f, 0f, 0f));
            // Each hold releases the key for one frame, then holds it for twenty frames of 0.1
            // seconds, so every call is a fresh held attack.
            Action hold = () =>
            {
                EngineLoop.SetKey(KeyCode.Mouse0, false);
                Frame();
                StormgrinderThor.Tick();
                EngineLoop.SetKey(KeyCode.Mouse0, true);
                for (int i = 0; i < 20; i++) { Frame(); StormgrinderThor.Tick(); }
            };

            hold();
            // Before defeated_eikthyr is set, the held attack does nothing to the boar.
            Assert.Equal(1000f, boar.GetHealth());
            zones.SetGlobalKey("defeated_eikthyr");
            hold();
            // With the key set, the storm takes 50, half of the hammer's 100 slash.
            Assert.Equal(1000f - 50f, boar.GetHealth());

            LegendCharge.Ready = true;
            hold();
            // With a full bar, the same hold takes a further 120, spends the bar and starts the
            // wrath.
            Assert.Equal(1000f - 50f - 120f, boar.GetHealth());
            Assert.False(LegendCharge.Ready);
            Assert.True(ThunderWrath.Raging);
        }

        // ---- aim, effects, Vordr -----------------------------------------------------------------

        [Fact]
        public void ALegendaryShotTurnsTowardTheCrosshairAndLeadsForItsDrop()
        {
            Player me = Me();
            Made("_GameCamera").AddComponent<GameCamera>();
            var target = Made("Target");
            // The box is 2 deep around z 30, so its front face is at z 29, 1.8 up.
            target.transform.position = Land + new Vector3(0f, 1.8f, 30f);
            target.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 2f);
            Frame();
            Vector3 from = Land + new Vector3(0.6f, 1.4f, 0.5f);

            Vector3 straight = LegendAim.Toward(me, from, Vector3.forward, 50f, 0f, 0f, 2f);
            Vector3 toPoint = (Land + new Vector3(0f, 1.8f, 29f) - from).normalized;
            // The shot points within 0.5 degrees of the middle of that face, so it is clearly off
            // straight ahead.
            Assert.True(Vector3.Angle(straight, toPoint) < 0.5f);
            Assert.True(Vector3.Angle(straight, Vector3.forward) > 0.5f);
            Vector3 dropping = LegendAim.Toward(me, from, Vector3.forward, 50f, 9.8f, 0f, 2f);
            // With 9.8 as the fifth argument instead of 0, the direction tips upward.
            Assert.True(dropping.y > straight.y);
        }

        [Fact]
        public void EffectBodiesGoBackToTheirPoolAndArePlayedAgain()
        {
            Assert.True(PowerVfx.Play(VfxKind.Regen, Vector3.zero));
            VfxBody first = UnityEngine.Object.FindObjectsOfType<VfxBody>().Single();
            Assert.True(PowerVfx.Play(VfxKind.Regen, Vector3.zero));
            // A second play while the first still runs makes a second body.
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<VfxBody>().Length);

            // Both have run their time; the next play takes the first back out of the pool.
            Frame(3f);
            // After three seconds both have finished; the next play reuses the first body, which
            // is then the only one alive, at the new position.
            Assert.True(PowerVfx.Play(VfxKind.Regen, Vector3.right));
            Assert.Same(first, UnityEngine.Object.FindObjectsOfType<VfxBody>().Single());
            Assert.Equal(Vector3.right, first.transform.position);
        }

        [Fact]
        public void VordrStandsUpSizedInTheSkeletonHeWearsWithHisHearthLit()
        {
            var vordr = Made("MP_Vordr");
            // Built while inactive, so VordrLife wakes only once the whole body below is in place.
            vordr.SetActive(false);
            var spine = new GameObject("spine1").transform;
            spine.SetParent(vordr.transform, false);
            var abomination = new GameObject("Abomination").AddComponent<MeshRenderer>();
            abomination.transform.SetParent(vordr.transform, false);
            var body = new GameObject("VordrBody").transform;
            body.SetParent(vordr.transform, false);
            var ownSpine = new GameObject("spine1").transform;
            ownSpine.SetParent(body, false);
            var ember = new GameObject("EmberGrowth").AddComponent<SkinnedMeshRenderer>();
            ember.transform.SetParent(body, false);
            ember.bones = new[] { ownSpine };
            ember.sharedMesh = new Mesh { vertices = new[] { new Vector3(0f, 1f, 0f), new Vector3(0f, 2f, 0f), new Vector3(0f, 5f, 0f) } };
            var glow = new Material(Shader.Find("Standard"));
            // The original material's emission, checked at the end to show it was left as it was.
            glow.SetColor("_EmissionColor", new Color(0.2f, 0.1f, 0f, 1f));
            ember.sharedMaterial = glow;
            Character character = vordr.AddComponent<Character>();
            var life = vordr.AddComponent<VordrLife>();
            vordr.SetActive(true);
            Frame();

            Assert.Equal("$vordr_name", character.m_name);
            // After one frame, the body is scaled by Vordr.BodyScale and the Abomination renderer
            // is hidden. A tagged copy of EmberGrowth under the root shows, bound to the root's
            // spine1 rather than its own. The hearth light under that spine reaches 10 times the
            // scale.
            Assert.Equal(Vector3.one * Vordr.BodyScale, vordr.transform.localScale);
            Assert.True(abomination.forceRenderingOff);
            Transform worn = vordr.transform.Find(VordrBind.Tag + "EmberGrowth");
            Assert.NotNull(worn);
            Assert.False(worn.GetComponent<Renderer>().forceRenderingOff);
            Assert.Same(spine, worn.GetComponent<SkinnedMeshRenderer>().bones[0]);
            Light hearth = spine.GetComponentInChildren<Light>();
            Assert.Equal(10f * Vordr.BodyScale, hearth.range);

            // Blaze doubles the hearth range to 20 times the scale and raises the worn copy's
            // emission red to 0.7. The original material keeps 0.2, so the copy has a material of
            // its own.
            life.Blaze();
            Assert.Equal(20f * Vordr.BodyScale, hearth.range);
            Assert.Equal(0.7f, worn.GetComponent<Renderer>().sharedMaterial.GetColor("_EmissionColor").r, 3);
            Assert.Equal(new Color(0.2f, 0.1f, 0f, 1f), glow.GetColor("_EmissionColor"));
        }
    }
}

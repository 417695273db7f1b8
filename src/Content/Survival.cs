/*
 * Tracks three survival readings for the local player, body heat, vigour and sleep, each kept
 * between 0 and 100, and turns them into status effects, skill gains and saved data. Tick is the
 * single entry point and runs once per call in a fixed order: heat first, then vigour loss, then
 * sleep and vigour recovery, then skill growth, then the effects and peril. Later steps read
 * values the earlier steps have just written. All state is static and belongs to whichever Player
 * was last passed in, so a new player reloads it from that player's custom data. Every SaveEvery
 * seconds it writes the three readings back.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// Three needs to look after: body heat, vigour and sleep. They build on
    /// what is already in the game. The Heat reads cold, biome, weather and
    /// fire, the Vigour drains with effort, load, heat and hunger, the Sleep
    /// drains with the hours awake. Status effects show where the player
    /// stands, and the three readings are saved with the player.
    /// </summary>
    [HarmonyPatch]
    internal static partial class Survival
    {
        /// <summary>The feature, and the three needs beneath it.</summary>
        internal static Synced<bool> Enabled;
        /// <summary>
        /// Each need has its own switch, and it only counts while Enabled is also on; see the
        /// Active properties below.
        /// </summary>
        internal static Synced<bool> HeatOn;
        internal static Synced<bool> VigourOn;
        internal static Synced<bool> SleepOn;
        /// <summary>
        /// Scales every drain, read through Push, which clamps it to 0..3.
        /// </summary>
        internal static Synced<float> Strength;
        internal static Synced<bool> HardinessOn;
        internal static Synced<bool> VigilOn;

        /// <summary>Hides the survival meters, on this machine only.</summary>
        internal static PlayerOption<bool> HideMeters;

        internal const string DataKey = "cysara.survival";
        internal const float TickEvery = 1f;
        private const float SaveEvery = 10f;

        /// <summary>Seconds of no food before hunger sets in.</summary>
        private const float HungerDelay = 180f;

        /// <summary>How long a warm or cool belly lasts.</summary>
        private const float BellyFor = 300f;

        /// <summary>How close a Fader or the Goblin King must be for its heat
        /// to reach you.</summary>
        private const float BossReach = 80f;

        /// <summary>How often a skill that grows from your state is lifted, so
        /// a body that stays cold for an hour lifts its hardiness many times
        /// and not once a second.</summary>
        private const float SkillEvery = 60f;

        /// <summary>
        /// Read and zeroed by Weariness on every tick, so it only ever holds the stamina spent
        /// since the previous tick.
        /// </summary>
        private static float _spentStamina;
        private static float _nextTick;
        private static float _nextSave;
        private static float _hungerSkipped;
        /// <summary>
        /// Seconds counted toward the next hardiness raise; it only advances while too hot or too
        /// cold, and partial minutes carry over between spells.
        /// </summary>
        private static float _hardyClock;
        private static float _vigilClock;
        private static bool _wasSleeping;
        private static bool _wasChilled;
        private static bool _wasWorn;
        /// <summary>
        /// False until LoadFrom runs for the current owner, and SaveTo refuses to write while it is
        /// false.
        /// </summary>
        private static bool _loaded;
        /// <summary>
        /// Makes sure the stand-down warning is logged only once.
        /// </summary>
        private static bool _toldAside;

        /// <summary>
        /// Defaults match LoadFrom's fallback: neutral heat, full vigour and full sleep.
        /// </summary>
        private static float _heat = 50f;
        private static float _vigour = 100f;
        private static float _sleep = 100f;
        private static Player _owner;

        /// <summary>The three readings, each from 0 to 100.</summary>
        internal static float Heat { get { return _heat; } }
        internal static float Vigour { get { return _vigour; } }
        internal static float Sleep { get { return _sleep; } }

        /// <summary>
        /// The heat level from WorkOutLevel, from -2 (freezing) to 2 (hottest); Heating sets it to
        /// 0 when heat is off.
        /// </summary>
        internal static int Level { get; private set; }

        /// <summary>Wet, under shelter and by a fire.</summary>
        internal static bool Steaming { get; private set; }

        internal static bool Active
        {
            // Null checks let these be read safely before the config entries have been bound.
            get { return Enabled != null && Enabled.Value; }
        }

        internal static bool HeatActive
        {
            get { return Active && HeatOn != null && HeatOn.Value; }
        }

        internal static bool VigourActive
        {
            get { return Active && VigourOn != null && VigourOn.Value; }
        }

        internal static bool SleepActive
        {
            get { return Active && SleepOn != null && SleepOn.Value; }
        }

        private static bool HasMark(Player player, Mark mark)
        {
            // A null player gives false rather than throwing.
            SEMan sem = player?.GetSEMan();
            return sem != null && sem.HaveStatusEffect(StringExtensionMethods.GetStableHashCode(NameOf(mark)));
        }

        private static string NameOf(Mark mark)
        {
            // Relies on MarkKeys being in the same order as the Mark enum.
            return "MP_Survival_" + MarkKeys[(int)mark];
        }

        private static float Push
        {
            // A missing setting means a neutral strength of 1, and the value is clamped so that a
            // config of 10 still only triples the drains.
            get { return Strength == null ? 1f : Mathf.Clamp(Strength.Value, 0f, 3f); }
        }

        private static float Hardy
        {
            // Hardiness and vigil each combine their own skill factor with the shared vitality
            // tuning; callers clamp the result to 0..1 where they need a fraction.
            get { return SkillsPack.Factor(SkillsPack.Hardiness) * SkillTuning.Of(SkillTuning.Vitality); }
        }

        private static float Watchful
        {
            get { return SkillsPack.Factor(SkillsPack.Vigil) * SkillTuning.Of(SkillTuning.Vitality); }
        }

        internal static void Tick(Player player)
        {
            float now = Time.time;
            // The first tick counts as one second, and any gap is clamped to 0..5 seconds, so a 30
            // second pause drains only five seconds' worth.
            float dt = _last < 0f ? 1f : Mathf.Clamp(now - _last, 0f, 5f);
            _last = now;

            // A new life, or a load, carries no judgement from the old one.
            if (player != _owner)
            {
                _owner = player;
                // Forces LoadFrom to run, so a new player gets its own saved readings and not the
                // previous player's.
                _loaded = false;
            }

            if (!Active)
            {
                // With the feature off, every mark is removed and the spent stamina is dropped
                // each tick, so nothing is left over when it is turned back on.
                TellAside();
                SurvivalPeril.Reset(player);
                ClearAll(player);
                _spentStamina = 0f;
                return;
            }

            if (!_loaded)
                LoadFrom(player);
            if (player.IsDead() || ((Character)player).InCutscene() || player.InIntro())
                return;

            // Lying in bed counts as sleeping even before sleep itself begins; a faint does not.
            bool sleeping = (player.IsSleeping() && !SurvivalPeril.Fainted) || player.InBed();
            // Computed once per tick, and Heating, Rest and the marks all read it.
            Steaming = InSteam(player);

            // The order matters: Weariness reads the heat that Heating just wrote, and Grow reads
            // the sleep and vigour that Rest just wrote.
            Heating(player, dt);
            Weariness(player, dt, sleeping);
            Rest(player, dt, sleeping);
            Grow(player, dt, sleeping);
            Marks(player);
            SurvivalPeril.Second(player, dt, sleeping);

            // Stored only after Rest and Grow, so on this tick they still see the previous state
            // and can detect waking up.
            _wasSleeping = sleeping;

            if (now >= _nextSave)
            {
                _nextSave = now + SaveEvery;
                SaveTo(player);
            }
        }

        /// <summary>True once hunger has set in.</summary>
        internal static bool Starving(Player player)
        {
            // Hungry also starts the no-food clock, so calling this can begin counting down toward
            // hunger.
            return player != null && Hungry(player);
        }

        /// <summary>Marks the player as having slept, so the waking is counted.</summary>
        internal static void NoteSleep()
        {
            // The next non-sleeping tick will then count as waking, which resets sleep to 100 and
            // adds the 40 vigour bonus in Rest.
            _wasSleeping = true;
        }

        internal static void Cool(float to)
        {
            // This can only lower the heat: with heat at 80, Cool(30) gives 30, while Cool(150)
            // clamps to 100 and leaves 80 as it is.
            _heat = Mathf.Min(_heat, Mathf.Clamp(to, 0f, 100f));
        }

        private static void TellAside()
        {
            // The warning is logged only when the feature has stepped aside for another mod, and
            // only the first time.
            if (_toldAside || Enabled == null || !Enabled.IsSteppedAside)
                return;
            _toldAside = true;
            Plugin.Log.LogWarning("Another survival mod is loaded here, Environmental Awareness or one like it, so CysaRa Survival needs stands down on this game and leaves body heat, vigour and sleep to that mod.");
        }

        // -- heat ---------------------------------------------------------

        private static bool InSteam(Player player)
        {
            // Steam needs all three at once: wet, sheltered and inside a heat area.
            if (player.GetSEMan() == null || !player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet))
                return false;
            return player.InShelter() && ByFire(player);
        }

        private static bool ByFire(Player player)
        {
            // A radius of 0 tests the player's exact position against the heat areas.
            return EffectArea.IsPointInsideArea(player.transform.position, EffectArea.Type.Heat, 0f) != null;
        }

        private static int Season()
        {
            // Returns -1 when seasons are not active; SurvivalMath receives that value as is.
            return Seasons.Active ? (int)Seasons.Current : -1;
        }

        /// <summary>
        /// The result runs from -2 to 2, and any heat above 0 wins over cold, so a player who is
        /// freezing but in a hot spot reads as hot.
        /// </summary>
        internal static int WorkOutLevel(Player player)
        {
            SEMan sem = player.GetSEMan();
            int cold = 0;
            if (sem != null && sem.HaveStatusEffect(SEMan.s_statusEffectFreezing)) cold = -2;
            else if (sem != null && sem.HaveStatusEffect(SEMan.s_statusEffectCold)) cold = -1;

            Heightmap.Biome biome = player.GetCurrentBiome();
            bool indoors = ((Character)player).InInterior() || player.InShelter();
            // Outdoors in the DeepNorth without a fire the player is at least Cold (-1) with frost
            // resistance and Freezing (-2) without it, even if no cold effect is present.
            if (biome == Heightmap.Biome.DeepNorth && !indoors && !ByFire(player))
                cold = Mathf.Min(cold, Resists(player, HitData.DamageType.Frost) ? -1 : -2);

            // A warm belly eases the cold by one step, for example from -2 to -1, or from -1 to 0.
            if (cold < 0 && HasMark(player, Mark.WarmBelly))
                cold += 1;

            bool day = EnvMan.IsDaylight();
            bool noon = EnvMan.instance != null && SummerHeat.Noon(EnvMan.instance.GetDayFraction());
            int hot = SurvivalMath.HotLevel(biome, day, noon, Season());
            if (hot > 0)
            {
                // Each relief takes one step off: a base of 2 with rain and shade drops to 0, and
                // then the cold result is returned instead.
                if (EnvMan.IsWet()) hot -= 1;
                if (SummerHeat.Shaded(player)) hot -= 1;
                // Being in water cancels all heat; the wet-effect relief only applies out of the
                // water, so the two never stack.
                if (((Character)player).IsSwimming() || ((Character)player).InWater()) hot = 0;
                else if (sem != null && sem.HaveStatusEffect(SEMan.s_statusEffectWet)) hot -= 1;

                if (Resists(player, HitData.DamageType.Fire) || HasMark(player, Mark.CoolBelly) || LinenCape(player)) hot -= 1;
            }

            // Near a living Fader or Goblin King the heat is at its worst.
            if (BossHeat(player, biome)) hot = 2;
            // The clamp is needed because the relief steps can push the value below zero, for
            // example 1 minus three steps gives -2.
            hot = Mathf.Clamp(hot, 0, 2);

            return hot > 0 ? hot : cold;
        }

        private static bool Resists(Player player, HitData.DamageType type)
        {
            try
            {
                HitData.DamageModifier m = player.GetDamageModifiers().GetModifier(type);
                // Only resistant, very resistant and immune count here; weak or normal modifiers
                // give false.
                return m == HitData.DamageModifier.Resistant || m == HitData.DamageModifier.VeryResistant || m == HitData.DamageModifier.Immune;
            }
            catch
            {
                // Any failure while reading the modifiers counts as no resistance, so the heat
                // tick keeps running.
                return false;
            }
        }

        private static string CapeName(Player player)
        {
            ItemDrop.ItemData cape = Cape != null ? Cape(player) : null;
            // Returns an empty string when there is no cape, so the substring checks below simply
            // fail.
            return cape != null && cape.m_dropPrefab != null ? cape.m_dropPrefab.name : "";
        }

        private static bool LinenCape(Player player)
        {
            return CapeName(player).IndexOf("Linen", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static float Insulation(Player player)
        {
            float warm = 0f;
            string cape = CapeName(player);
            // Any of these words in the cape's prefab name, in any case, counts as a warm cape.
            if (cape.IndexOf("Wolf", StringComparison.OrdinalIgnoreCase) >= 0 ||
                cape.IndexOf("Lox", StringComparison.OrdinalIgnoreCase) >= 0 ||
                cape.IndexOf("Fenris", StringComparison.OrdinalIgnoreCase) >= 0 ||
                cape.IndexOf("Feather", StringComparison.OrdinalIgnoreCase) >= 0 ||
                cape.IndexOf("Troll", StringComparison.OrdinalIgnoreCase) >= 0 ||
                cape.IndexOf("Deer", StringComparison.OrdinalIgnoreCase) >= 0)
                warm += 0.6f;
            if (Resists(player, HitData.DamageType.Frost))
                warm += 0.4f;
            // A warm cape together with frost resistance gives 0.6 + 0.4 = 1; the clamp keeps the
            // result at or below 1.
            return Mathf.Clamp01(warm);
        }

        private static bool BossHeat(Player player, Heightmap.Biome biome)
        {
            // Skips the search over every character unless the player is in one of the two biomes
            // where these bosses live.
            if (biome != Heightmap.Biome.Plains && biome != Heightmap.Biome.AshLands)
                return false;

            Vector3 p = player.transform.position;
            foreach (Character c in Character.GetAllCharacters())
            {
                if (c == null || c.IsDead() || !c.IsBoss())
                    continue;
                string name = c.gameObject.name;
                // Prefix matching lets names with a suffix, such as a "(Clone)" tag, still match.
                if (!name.StartsWith("GoblinKing", StringComparison.Ordinal) && !name.StartsWith("Fader", StringComparison.Ordinal))
                    continue;
                // BossReach is measured in a straight line from the player's position to the boss,
                // so height counts as well.
                if (Vector3.Distance(p, c.transform.position) <= BossReach)
                    return true;
            }
            return false;
        }

        // -- the tick -----------------------------------------------------

        private static void Heating(Player player, float step)
        {
            if (!HeatActive)
            {
                // With heat off the reading rests at a neutral 50, so switching it back on starts
                // from a calm state.
                _heat = 50f;
                Level = 0;
                return;
            }

            int level = WorkOutLevel(player);
            Level = level;
            bool byFire = ByFire(player);
            float target = SurvivalMath.Target(level, byFire);
            // Steam keeps the target at 55 or higher, so a wet player in a warm shelter still
            // warms up.
            if (Steaming) target = Mathf.Max(target, 55f);

            bool soaked = player.GetSEMan() != null && player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet);
            // A fire or steam lets SurvivalMath use its faster warming case, and hardiness,
            // insulation, wetness and season change the speed.
            float speed = SurvivalMath.Rate(_heat, target, byFire || Steaming, Push,
                Hardy, Insulation(player), soaked, Season());

            _heat = SurvivalMath.Step(_heat, target, speed, step);

            if (_heat <= 20f)
            {
                // Shivering burns the food in the belly faster.
                float hungry = 0.25f * Push * (1f - 0.5f * Mathf.Clamp01(Hardy));
                // Each food's timer loses an extra 0.25 * Push * (1 - 0.5 * Hardy) per second;
                // with Push 1 and full Hardy that is 0.125 a second.
                foreach (Player.Food f in player.GetFoods())
                {
                    if (f != null && f.m_time > 1f)
                        f.m_time = Mathf.Max(1f, f.m_time - hungry * step);
                }
            }
        }

        private static bool Hungry(Player player)
        {
            // Eating anything resets both the clock and the skipped time.
            if (player.GetFoods().Count > 0)
            {
                _noFoodSince = -1f;
                _hungerSkipped = 0f;
                return false;
            }
            if (_noFoodSince < 0f)
            {
                // The clock starts on the first call that finds no food, so hunger begins
                // HungerDelay (180) seconds later.
                _noFoodSince = Time.time;
                _hungerSkipped = 0f;
            }
            return Time.time - _noFoodSince + _hungerSkipped >= HungerDelay;
        }

        private static void Weariness(Player player, float step, bool sleeping)
        {
            // Stamina spent since the last tick.
            float spent = _spentStamina;
            // Zeroed before the active check, so stamina spent while vigour is off never carries
            // over.
            _spentStamina = 0f;

            if (!VigourActive)
            {
                _vigour = 100f;
                return;
            }

            // Asleep, nothing is lost.
            if (sleeping)
                return;

            // Full vigil skill cuts every loss by a quarter: 1 - 0.25 * 1 = 0.75.
            float watched = 1f - 0.25f * Mathf.Clamp01(Watchful);
            // Fifty stamina spent in one tick gives 50 * 0.008 = 0.4 vigour lost before scaling.
            float loss = spent * 0.008f;
            loss += SurvivalMath.WeightDrain(player.GetInventory()?.GetTotalWeight() ?? 0f, player.GetMaxCarryWeight()) * step;

            float armoured = 1f - 0.4f * Mathf.Clamp01(Hardy);
            if (HeatActive)
            {
                // Heat costs apply only while heat is on; at 90 with no hardiness that is 0.08 a
                // second, and full hardiness cuts it to 0.048.
                if (_heat <= 20f) loss += 0.03f * armoured * step;
                else if (_heat >= 88f) loss += 0.08f * armoured * step;
                else if (_heat >= 70f) loss += 0.03f * armoured * step;
            }
            if (Hungry(player)) loss += 0.06f * step;

            // Example: a loss of 0.5 with Push 1 and full vigil takes 0.375 vigour, and the result
            // is clamped to 0..100.
            _vigour = Mathf.Clamp(_vigour - loss * Push * watched, 0f, 100f);
        }

        private static void Rest(Player player, float step, bool sleeping)
        {
            // Relies on _wasSleeping still holding the previous tick's state, since Tick only
            // updates it after this call.
            bool woke = _wasSleeping && !sleeping;

            if (SleepActive)
            {
                if (sleeping)
                {
                    // Sleeping restores 5 a second, so an empty meter is full after 20 seconds in
                    // bed.
                    _sleep = Mathf.Min(100f, _sleep + 5f * step);
                }
                else
                {
                    // Sleep drains by the length of the game's day.
                    float day = EnvMan.instance != null ? EnvMan.instance.m_dayLengthSec : 1800f;
                    _sleep = Mathf.Max(0f, _sleep - SurvivalMath.SleepDrain(day, Push, Watchful) * step);
                }

                if (woke)
                {
                    // Vigil is raised when waking with sleep still below 50, that is, after only a
                    // short rest.
                    if (_sleep < 50f)
                        SkillsPack.Raise(SkillsPack.Vigil, 1f);
                    // Any waking resets sleep to full, however short the rest was.
                    _sleep = 100f;
                }
            }
            else
            {
                _sleep = 100f;
            }

            if (!VigourActive)
                return;

            float regen = 0f;
            // Sources add up: sleeping and rested give 1.55 a second, and steam doubles that to
            // 3.1.
            if (sleeping) regen += 1.5f;
            if (player.IsSitting()) regen += 0.25f;
            if (player.InShelter() && ByFire(player)) regen += 0.15f;
            if (player.GetSEMan() != null && player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectRested)) regen += 0.05f;
            // Steam is rest of a sort.
            if (Steaming) regen *= 2f;

            // Low sleep caps how far vigour can come back.
            _vigour = Mathf.Min(SurvivalMath.VigourCap(SleepActive, _sleep), _vigour + regen * step + (woke ? 40f : 0f));
        }

        private static void Grow(Player player, float step, bool sleeping)
        {
            bool cold = HeatActive && _heat <= 20f;
            bool hot = HeatActive && _heat >= 70f;

            // Hardiness is raised once a minute while too cold or too hot.
            if (cold || hot)
            {
                _hardyClock += step;
                if (_hardyClock >= SkillEvery)
                {
                    _hardyClock = 0f;
                    // At or above 88 heat a full point is raised each minute; other cold or hot
                    // minutes give half a point.
                    SkillsPack.Raise(SkillsPack.Hardiness, _heat >= 88f ? 1f : 0.5f);
                }
            }

            // Coming back from the cold by a fire raises it once more.
            if (_wasChilled && !cold && HeatActive && ByFire(player))
            {
                SkillsPack.Raise(SkillsPack.Hardiness, 0.5f);
                SkillsPack.Raise(SkillsPack.Vitality, 0.3f);
            }
            // Updated every tick, whatever the heat switch says, so the transition is judged from
            // this tick alone.
            _wasChilled = cold;

            if (SleepActive && !sleeping && _sleep < 50f)
            {
                _vigilClock += step;
                if (_vigilClock >= SkillEvery)
                {
                    // The clock resets only on a raise, so 40 seconds awake, then sleep, then 20
                    // more awake still completes one minute.
                    _vigilClock = 0f;
                    SkillsPack.Raise(SkillsPack.Vigil, 0.3f);
                }
            }

            // Recovering from being worn raises vitality.
            bool worn = VigourActive && _vigour <= 25f;
            // Raised once, on the tick vigour climbs back above 25 or on the tick vigour is
            // switched off while worn.
            if (_wasWorn && !worn)
                SkillsPack.Raise(SkillsPack.Vitality, 0.5f);
            _wasWorn = worn;
        }

        // -- the marks ----------------------------------------------------

        private static void Marks(Player player)
        {
            bool heatOn = HeatActive;
            // The heat bands are disjoint: Chilled at 20 or less, Swelter from 70 up to 88, Sear
            // at 88 or more.
            Set(player, Mark.Chilled, heatOn && _heat <= 20f);
            Set(player, Mark.Sear, heatOn && _heat >= 88f);
            Set(player, Mark.Swelter, heatOn && _heat >= 70f && _heat < 88f);

            bool weariness = VigourActive;
            // Spent and Worn never overlap: Worn covers 8 < vigour <= 25, and Spent covers vigour
            // <= 8.
            Set(player, Mark.Spent, weariness && _vigour <= 8f);
            Set(player, Mark.Worn, weariness && _vigour <= 25f && _vigour > 8f);

            // This repeats the Hungry test without its side effects, so setting the mark never
            // starts the no-food clock.
            Set(player, Mark.Hungry, weariness && _noFoodSince >= 0f && Time.time - _noFoodSince + _hungerSkipped >= HungerDelay);
            Set(player, Mark.Drowsy, SleepActive && _sleep <= 20f);

            // With heat off, the belly effects go too.
            if (!heatOn)
            {
                // Belly marks are only cleared here, and only when heat is off; otherwise their
                // own timer ends them.
                Set(player, Mark.WarmBelly, false);
                Set(player, Mark.CoolBelly, false);
            }
        }

        private static void Set(Player player, Mark mark, bool on)
        {
            SEMan sem = player.GetSEMan();
            if (sem == null)
                return;
            int hash = StringExtensionMethods.GetStableHashCode(NameOf(mark));
            bool has = sem.HaveStatusEffect(hash);
            // Adding only when the mark is missing, and removing only when present, keeps the
            // effects from being restarted on every tick.
            if (on && !has)
            {
                SE_Stats effect = Effect(mark);
                if (effect != null)
                    sem.AddStatusEffect(effect, true, 0, 0f, -1);
            }
            else if (!on && has)
            {
                sem.RemoveStatusEffect(hash, true);
            }
        }

        private static void ClearAll(Player player)
        {
            if (player == null || player.GetSEMan() == null)
                return;
            // Loops over the MarkKeys indices cast to Mark, which needs the array and the enum to
            // be in the same order and of the same length.
            for (int i = 0; i < MarkKeys.Length; i++)
            {
                int hash = StringExtensionMethods.GetStableHashCode(NameOf((Mark)i));
                if (player.GetSEMan().HaveStatusEffect(hash))
                    player.GetSEMan().RemoveStatusEffect(hash, true);
            }
        }

        /// <summary>
        /// The order must follow the Mark enum, since NameOf and ClearAll index this array by the
        /// enum's value.
        /// </summary>
        private static readonly string[] MarkKeys = {
            "chilled", "swelter", "sear", "worn", "spent", "drowsy", "hungry", "warmbelly", "coolbelly"
        };

        // The icon each mark borrows from the game's own status effects,
        // tried in order.
        private static readonly string[][] MarkIcons = {
            new[]{"Cold", "Freezing"}, new[]{"Burning", "Rested"}, new[]{"Burning", "Rested"},
            new[]{"Encumbered", "Rested"}, new[]{"Encumbered", "Rested"}, new[]{"Rested", "Encumbered"},
            new[]{"Encumbered", "Rested"}, new[]{"CampFire", "Rested"}, new[]{"Wet", "Rested"}
        };

        /// <summary>
        /// One cached effect per mark, indexed by the enum; the length 9 matches MarkKeys and the
        /// enum.
        /// </summary>
        private static readonly SE_Stats[] Made = new SE_Stats[9];
        private static readonly bool[] Registered = new bool[9];

        private static SE_Stats Effect(Mark mark)
        {
            int i = (int)mark;
            SE_Stats se = Made[i];
            if (se == null)
            {
                // The effect is built once per mark and reused, so later calls only redo the icon
                // lookup and registration checks.
                se = ScriptableObject.CreateInstance<SE_Stats>();
                se.name = NameOf(mark);
                string key = "survival_se_" + MarkKeys[i];
                se.m_name = Loc.Token(key);
                se.m_tooltip = Loc.Token(key + "_tip");
                se.m_startMessage = Loc.Token(key + "_start");
                se.m_startMessageType = MessageHud.MessageType.TopLeft;
                // Only the two belly marks get a timer; every other mark keeps ttl 0 and is
                // removed by Set.
                se.m_ttl = 0f;

                switch (mark)
                {
                    case Mark.Chilled:
                        se.m_healthRegenMultiplier = 0.85f;
                        break;
                    case Mark.Swelter:
                        se.m_staminaRegenMultiplier = 0.85f;
                        break;
                    case Mark.Sear:
                        se.m_staminaRegenMultiplier = 0.7f;
                        se.m_speedModifier = -0.05f;
                        break;
                    case Mark.Worn:
                        se.m_staminaRegenMultiplier = 0.85f;
                        // Worn, Spent and Drowsy reduce skill gain for every skill; Spent has the
                        // largest cut at -0.35.
                        se.m_raiseSkill = Skills.SkillType.All;
                        se.m_raiseSkillModifier = -0.2f;
                        break;
                    case Mark.Spent:
                        se.m_staminaRegenMultiplier = 0.7f;
                        se.m_speedModifier = -0.08f;
                        se.m_raiseSkill = Skills.SkillType.All;
                        se.m_raiseSkillModifier = -0.35f;
                        break;
                    case Mark.Drowsy:
                        se.m_staminaRegenMultiplier = 0.9f;
                        se.m_raiseSkill = Skills.SkillType.All;
                        se.m_raiseSkillModifier = -0.15f;
                        break;
                    case Mark.WarmBelly:
                    case Mark.CoolBelly:
                        se.m_ttl = BellyFor;
                        break;
                }
                Made[i] = se;
            }

            ObjectDB odb = ObjectDB.instance;
            if (odb != null && odb.m_StatusEffects != null)
            {
                // The icon lookup is retried on each call until it succeeds, because ObjectDB may
                // not be ready when the effect is first made.
                if (se.m_icon == null)
                {
                    foreach (string icon in MarkIcons[i])
                    {
                        StatusEffect found = odb.GetStatusEffect(StringExtensionMethods.GetStableHashCode(icon));
                        if (found != null && found.m_icon != null)
                        {
                            se.m_icon = found.m_icon;
                            break;
                        }
                    }
                }
                // Checked on every call, so the effect is added to any ObjectDB list that is
                // missing it.
                if (!odb.m_StatusEffects.Contains(se))
                    odb.m_StatusEffects.Add(se);
            }

            if (!Registered[i])
            {
                // Set before trying, so a registration that throws is not tried again on every
                // tick.
                Registered[i] = true;
                try
                {
                    Jotunn.Managers.ItemManager.Instance.AddStatusEffect(new Jotunn.Entities.CustomStatusEffect(se, false));
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Survival needs could not register one of its status effects with Jotunn, it still works on this game: " + e.Message);
                }
            }
            return se;
        }

        private enum Mark { Chilled, Swelter, Sear, Worn, Spent, Drowsy, Hungry, WarmBelly, CoolBelly }

        /// <summary>
        /// Reads the shoulder slot through a field reference; if this stays null, CapeName treats
        /// the player as wearing no cape.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> Cape =
            SafeAccess.FieldRef<Humanoid, ItemDrop.ItemData>("m_shoulderItem");

        // -- saving -------------------------------------------------------

        private static void LoadFrom(Player player)
        {
            // Set first, so even a failed load counts as loaded and SaveTo can write the defaults.
            _loaded = true;
            // Cleared so that loading a character never counts as waking from sleep.
            _wasSleeping = false;
            string record;
            float h, v, s;
            // A missing record or one that fails to parse falls back to neutral heat, full vigour
            // and full sleep.
            if (player != null && player.m_customData != null && player.m_customData.TryGetValue(DataKey, out record) &&
                SurvivalMath.Load(record, out h, out v, out s))
            {
                _heat = h;
                _vigour = v;
                _sleep = s;
            }
            else
            {
                _heat = 50f;
                _vigour = 100f;
                _sleep = 100f;
            }
        }

        internal static void SaveTo(Player player)
        {
            // Skips players that have not been loaded yet, so the in-memory defaults never
            // overwrite a saved record before it has been read.
            if (player == null || player.m_customData == null || !_loaded)
                return;
            player.m_customData[DataKey] = SurvivalMath.Save(_heat, _vigour, _sleep);
        }

        /// <summary>
        /// A negative value means no tick has run yet, so Tick uses a one-second step.
        /// </summary>
        private static float _last = -1f;
        /// <summary>
        /// A negative value means food is present or hunger has not yet been checked; Marks relies
        /// on this to keep the Hungry mark off.
        /// </summary>
        private static float _noFoodSince = -1f;
    }
}

/*
 * Builds trader rows that sell one plan per hidden kind. Buying a row sets that kind's plan key,
 * which HiddenPieces.Bought checks, and increases a shared purchase counter. Item makes each row
 * once and keeps it, refreshing its price and icon every time it is asked for. On requires both
 * this setting and NeedFinding, since with finding off nothing is hidden.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace CysaRa.Content
{
    // Plans for the hidden kits, sold by the trader. Buying a plan makes its
    // kind count as known, so the kit goes into the hammer.
    [HarmonyPatch]
    internal static partial class HiddenPlans
    {
        internal const string Seller = "Haldor";
        /// <summary>
        /// Player key raised by one with each plan bought.
        /// </summary>
        internal const string Counter = "MP_PlansBought";

        internal static Synced<bool> Enabled;

        /// <summary>
        /// False when either setting is missing or off.
        /// </summary>
        internal static bool On
        {
            get { return Enabled != null && Enabled.Value && HiddenPieces.NeedFinding != null && HiddenPieces.NeedFinding.Value; }
        }

        private static bool _warned;

        /// <summary>
        /// Builds the same key as HiddenPieces.PlanKey plus the kind, for example
        /// "MP_Plans_ashlands".
        /// </summary>
        internal static string KeyOf(string kind)
        {
            return HiddenPieces.PlanKey + kind;
        }

        internal sealed class Plan
        {
            public string Kind;
            /// <summary>The progression key that shows this row.</summary>
            public string Boss;
            public int Price;
            /// <summary>
            /// Prefab whose icon is preferred for the row. IconOf falls back to another enabled
            /// piece of the same kind.
            /// </summary>
            public string Look;
        }

        internal static readonly Plan[] Plans =
        {
            new Plan { Kind = HiddenPieces.Fuling, Boss = "defeated_dragon", Price = 300, Look = "goblin_roof_45d" },
            new Plan { Kind = HiddenPieces.MarbleKind, Boss = "defeated_goblinking", Price = 400, Look = "blackmarble_column_3" },
            new Plan { Kind = HiddenPieces.Dvergr, Boss = "defeated_goblinking", Price = 500, Look = "dvergrprops_lantern" },
            new Plan { Kind = HiddenPieces.Ashlands, Boss = "defeated_queen", Price = 600, Look = "Ashlands_Wall_2x2" },
        };

        /// <summary>
        /// Rows keyed by kind id, so every call for a kind returns the same TradeItem object.
        /// </summary>
        private static readonly Dictionary<string, Trader.TradeItem> Made = new(StringComparer.Ordinal);

        /// <summary>
        /// The row for one plan, made once. Its price follows the plan and its
        /// icon follows the kit.
        /// </summary>
        private static Trader.TradeItem Item(Plan plan)
        {
            if (!Made.TryGetValue(plan.Kind, out Trader.TradeItem item))
            {
                item = new Trader.TradeItem
                {
                    m_prefab = null,
                    m_stack = 1,
                    m_price = plan.Price,
                    m_requiredGlobalKey = "",
                    m_levelUpEffect = false,
                    m_buyPlayerEffects = new EffectList(),
                    m_name = Loc.Token("plans_" + plan.Kind + "_name"),
                    m_tooltip = Loc.Token("plans_" + plan.Kind + "_tip"),
                    m_buyKey = KeyOf(plan.Kind),
                    m_incrementKey = Counter,
                    m_incrementAmount = 1,
                };
                Made[plan.Kind] = item;
            }

            // Reassigned on every call, so the icon stays null while the kind has no enabled piece
            // and fills in once one appears.
            item.m_price = plan.Price;
            item.m_icon = HiddenPieces.IconOf(plan.Look, plan.Kind);
            return item;
        }
    }
}

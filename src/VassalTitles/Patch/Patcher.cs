/*
 * Harmony postfix patches that run after the game builds a hero's name or title, and prepend a
 * rank-based title looked up in the game texts. The encyclopedia page, conversation label,
 * persuasion update, title helper and party nameplate patches all use the same choice of title.
 * The faction's culture id, with "_f" added for women, is the text variation. Faction rulers and
 * their spouses, members of the ruler's clan, and leaders or members of clans above tier 2 each
 * get their own string id, with the tier capped at 5. The patches share no state and are applied
 * together when the module loads.
 */
using HarmonyLib;
using Helpers;
using SandBox.ViewModelCollection.Nameplate;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace VassalTitles.Patch
{
    class Patcher
    {
        /// <summary>
        /// Runs after the encyclopedia hero page refreshes; the four-underscore parameters are
        /// Harmony's way of reaching the page's private _nameText and _hero fields, so assigning
        /// ____nameText changes the name the page shows.
        /// </summary>
        [HarmonyPatch(typeof(EncyclopediaHeroPageVM), "Refresh")]
        internal class PatchEncyclopediaHeroPageVM
        {
            public static void Postfix(ref string ____nameText, ref Hero ____hero)
            {
                var hero = ____hero;
                
                TextObject titleText;
                
                // The culture id becomes the variation passed to GameTexts.FindText, so one string
                // id can hold a different title per culture.
                var cultureString = hero.MapFaction?.Culture.StringId;
                // Heroes whose faction uses this culture keep the name the page already built.
                if (cultureString == "neutral_culture")
                {
                    return;
                }

                // Variations for women are the culture id followed by "_f", so each culture can
                // carry separate male and female titles.
                if (hero.IsFemale)
                {
                    cultureString += "_f";
                }

                // Heroes without a clan, in a faction with no leader, or in a minor faction are
                // reset to their plain name, overwriting what Refresh produced.
                if ((hero.Clan == null) || ( hero.MapFaction.Leader == null) || (hero.MapFaction.IsMinorFaction))
                {
                    ____nameText = ____hero.Name.ToString();
                    return;
                }
     
                else if ((hero.MapFaction.Leader == hero) || ((hero.Spouse != null) && (hero.Spouse == hero.MapFaction.Leader)))
                {
                    // Reached when the hero leads the map faction or is married to its leader, so
                    // a ruler's spouse shares the ruler string.
                    titleText = GameTexts.FindText("str_hero_ruler", cultureString);
                }
                else if (hero.Clan == hero.MapFaction.Leader.Clan)
                {
                    // Other members of the ruler's own clan; this is checked only after the ruler
                    // and spouse case has failed.
                    titleText = GameTexts.FindText("str_hero_ruler_clan_member", cultureString);
                }
                else if (hero.Clan.Tier > 2)
                {
                    // Clan tier is capped at 5: tiers 3, 4 and 5 pick their own strings, and tier
                    // 6 also uses the tier 5 string; tiers 2 and below never reach here.
                    var feudalTitleTier = hero.Clan.Tier > 5 ? 5 : hero.Clan.Tier;
                    if (hero.Clan.Leader == hero)
                    {
                        titleText = GameTexts.FindText("str_hero_clan_ruler_tier_" + feudalTitleTier, cultureString);
                    }
                    else
                    {
                        titleText = GameTexts.FindText("str_hero_clan_member_" + feudalTitleTier, cultureString);
                    }
                }
                else
                {
                    // Heroes of low-tier clans get an empty title, so the name below gains only a
                    // leading space.
                    titleText = new TextObject("");
                }

                // The TextObject is turned into its string by the concatenation, so the title is
                // resolved before it is joined with the name.
                ____nameText = titleText + " " + ____hero.Name.ToString();
            }
        }
  

        /// <summary>
        /// Runs after the mission conversation view refreshes and replaces the displayed speaker
        /// label with the titled name.
        /// </summary>
        [HarmonyPatch(typeof(MissionConversationVM), "Refresh")]
        internal class PatchMissionConversationVM
        {
            /// <summary>
            /// __instance is Harmony's handle on the view model that was just refreshed.
            /// </summary>
            public static void Postfix(ref MissionConversationVM __instance)
            {
               
                if (Campaign.Current.ConversationManager.SpeakerAgent == null) return;

                // The title is taken from the one-to-one conversation partner, so both that agent
                // and its character must exist.
                if (Campaign.Current.ConversationManager.OneToOneConversationAgent == null || Campaign.Current.ConversationManager.OneToOneConversationAgent.Character == null) return;

                // The agent's character is cast to CharacterObject to reach its hero; characters
                // without a hero, the player's own hero and non-nobles keep the original label.
                var hero = ((CharacterObject)Campaign.Current.ConversationManager.OneToOneConversationAgent.Character).HeroObject;
                if (hero == null  || hero == Hero.MainHero) return;
                if (hero.IsNoble == false) return;


                TextObject titleText;

                var cultureString = hero.MapFaction.Culture.StringId;
                if (cultureString == "neutral_culture")
                {
                    return;
                }
                if (hero.IsFemale)
                {
                    cultureString += "_f";
                }

                // Unlike the encyclopedia patch, these heroes keep whatever label Refresh set
                // rather than being reset to their plain name.
                if ((hero.Clan == null) || (hero.MapFaction.Leader == null) || (hero.MapFaction.IsMinorFaction))
                {
                    return;
                }

                else if ((hero.MapFaction.Leader == hero) || ((hero.Spouse != null) && (hero.Spouse == hero.MapFaction.Leader)))
                {
                    titleText = GameTexts.FindText("str_hero_ruler", cultureString);
                }
                else if (hero.Clan == hero.MapFaction.Leader.Clan)
                {
                    titleText = GameTexts.FindText("str_hero_ruler_clan_member", cultureString);
                }
                else if (hero.Clan.Tier > 2)
                {
                    var feudalTitleTier = hero.Clan.Tier > 5 ? 5 : hero.Clan.Tier;
                    if (hero.Clan.Leader == hero)
                    {
                        titleText = GameTexts.FindText("str_hero_clan_ruler_tier_" + feudalTitleTier, cultureString);
                    }
                    else
                    {
                        titleText = GameTexts.FindText("str_hero_clan_member_" + feudalTitleTier, cultureString);
                    }
                }
                else
                {
                    titleText = new TextObject("");
                }
                
                // The label is only overwritten once a title has been chosen, using the name from
                // the hero's character object.
                TextObject result = new TextObject(titleText + " " + hero.CharacterObject.Name.ToString());
                __instance.CurrentCharacterNameLbl = result.ToString();

            }
        }


        /// <summary>
        /// Applies the same title after persuasion progress updates the conversation view.
        /// </summary>
        [HarmonyPatch(typeof(MissionConversationVM), "OnPersuasionProgress")]
        internal class PatchOnPersuasionProgress
        {
            public static void Postfix(ref MissionConversationVM __instance)
            {

                if (Campaign.Current.ConversationManager.SpeakerAgent == null) return;

                // Here the hero comes from the speaker agent rather than the one-to-one partner,
                // and the player's own hero is not excluded.
                var hero = ((CharacterObject)Campaign.Current.ConversationManager.SpeakerAgent.Character).HeroObject;
                if (hero == null) return;
                if (hero.IsNoble == false) return;


                TextObject titleText;

                var cultureString = hero.MapFaction.Culture.StringId;
                if (cultureString == "neutral_culture")
                {
                    return;
                }
                if (hero.IsFemale)
                {
                    cultureString += "_f";
                }

                if ((hero.Clan == null) || (hero.MapFaction.Leader == null) || (hero.MapFaction.IsMinorFaction))
                {
                    return;
                }

                else if ((hero.MapFaction.Leader == hero) || ((hero.Spouse != null) && (hero.Spouse == hero.MapFaction.Leader)))
                {
                    titleText = GameTexts.FindText("str_hero_ruler", cultureString);
                }
                else if (hero.Clan == hero.MapFaction.Leader.Clan)
                {
                    titleText = GameTexts.FindText("str_hero_ruler_clan_member", cultureString);
                }
                else if (hero.Clan.Tier > 2)
                {
                    var feudalTitleTier = hero.Clan.Tier > 5 ? 5 : hero.Clan.Tier;
                    if (hero.Clan.Leader == hero)
                    {
                        titleText = GameTexts.FindText("str_hero_clan_ruler_tier_" + feudalTitleTier, cultureString);
                    }
                    else
                    {
                        titleText = GameTexts.FindText("str_hero_clan_member_" + feudalTitleTier, cultureString);
                    }
                }
                else
                {
                    titleText = new TextObject("");
                }

                TextObject result = new TextObject(titleText + " " + hero.CharacterObject.Name.ToString());
                __instance.CurrentCharacterNameLbl = result.ToString();

            }
        }
          
        /// <summary>
        /// Replaces the result of HeroHelper.GetTitleInIndefiniteCase for nobles with a
        /// faction-level title from str_faction_* ids instead of the str_hero_* ids the view-model
        /// patches use.
        /// </summary>
        [HarmonyPatch(typeof(HeroHelper), "GetTitleInIndefiniteCase")]
        internal class PatchHeroHelper
        {
            /// <summary>
            /// __result is Harmony's reference to the original return value; leaving early keeps
            /// the game's own title.
            /// </summary>
            public static void Postfix(Hero hero, ref TextObject __result)
            {
                if (hero.IsNoble == false) return;

                var cultureString = hero.MapFaction.Culture.StringId;
                if (cultureString == "neutral_culture")
                {
                    return;
                }
                if (hero.IsFemale)
                {
                    cultureString += "_f";
                }

                // Without a clan or faction leader, the hero is called the faction ruler if they
                // lead it, else a faction official; there is no minor-faction check, so
                // minor-faction heroes go through the same chain below.
                if ((hero.Clan == null) || (hero.MapFaction.Leader == null))
                {
                    __result = hero.MapFaction.Leader == hero ? GameTexts.FindText("str_faction_ruler", cultureString) : GameTexts.FindText("str_faction_official", cultureString);
                    return;
                }
                
                // Each branch returns as soon as it sets __result, so the order ruler, ruler's
                // clan, then clan tier decides the title.
                if ((hero.MapFaction.Leader == hero) || ((hero.Spouse != null) && (hero.Spouse == hero.MapFaction.Leader)))
                {
                    __result = GameTexts.FindText("str_faction_ruler", cultureString);
                    return;
                }
                
                
                if (hero.Clan == hero.MapFaction.Leader.Clan)
                {
                    __result = GameTexts.FindText("str_faction_ruler_clan_member", cultureString);
                    return;
                }
                
                if (hero.Clan.Tier > 2)
                {
                    // Same cap as in the view-model patches: a tier 6 clan uses the tier 5
                    // strings.
                    var feudalTitleTier = hero.Clan.Tier > 5 ? 5 : hero.Clan.Tier;
                    if (hero.Clan.Leader == hero)
                    {
                        __result = GameTexts.FindText("str_faction_clan_ruler_tier_" + feudalTitleTier, cultureString);
                        return;
                    }
                    __result = GameTexts.FindText("str_faction_clan_member_" + feudalTitleTier, cultureString);
                    return;
                    
                }
                // Nobles in clans of tier 2 or lower get one generic string looked up with no
                // culture variation.
                __result = GameTexts.FindText("str_faction_simple_clan_member", null);
            }
        }
 
        /// <summary>
        /// Rebuilds the map nameplate of a party led by a noble hero as the titled name inside a
        /// "{TROOP}'s Party" template.
        /// </summary>
        [HarmonyPatch(typeof(PartyNameplateVM), "RefreshDynamicProperties")]
        public class PatchPartyNameplateVM
        {
            /// <summary>
            /// The four-underscore parameters reach the nameplate's private _latestNameTextObject
            /// and _fullNameBind fields.
            /// </summary>
            public static void Postfix(ref TextObject ____latestNameTextObject, ref string ____fullNameBind, ref PartyNameplateVM __instance)
            {
                // Armies and parties inside an army keep the game's own naming.
                if (__instance.IsArmy || __instance.IsInArmy) return;
                
                // Parties without a leading hero, non-nobles and the excluded cases below leave
                // the nameplate untouched.
                var hero = __instance.Party.LeaderHero;
                if (hero == null) return;
                if (hero.IsNoble == false) return;



                TextObject titleText;
                
                var cultureString = hero.MapFaction.Culture.StringId;
                if (cultureString == "neutral_culture")
                {
                    return;
                }

                if (hero.IsFemale)
                {
                    cultureString += "_f";
                }

                if ((hero.Clan == null) || ( hero.MapFaction.Leader == null) || (hero.MapFaction.IsMinorFaction))
                {
                    return;
                }
     
                else if ((hero.MapFaction.Leader == hero) || ((hero.Spouse != null) && (hero.Spouse == hero.MapFaction.Leader)))
                {
                    titleText = GameTexts.FindText("str_hero_ruler", cultureString);
                }
                else if (hero.Clan == hero.MapFaction.Leader.Clan)
                {
                    titleText = GameTexts.FindText("str_hero_ruler_clan_member", cultureString);
                }
                else if (hero.Clan.Tier > 2)
                {
                    var feudalTitleTier = hero.Clan.Tier > 5 ? 5 : hero.Clan.Tier;
                    if (hero.Clan.Leader == hero)
                    {
                        titleText = GameTexts.FindText("str_hero_clan_ruler_tier_" + feudalTitleTier, cultureString);
                    }
                    else
                    {
                        titleText = GameTexts.FindText("str_hero_clan_member_" + feudalTitleTier, cultureString);
                    }
                }
                else
                {
                    titleText = new TextObject("");
                }


                // The braced prefix is the localization id of the template, and TROOP is filled
                // with the titled name on the next lines.
                TextObject text = new TextObject("{=shL0WElC}{TROOP}'s Party");
                TextObject textObject = new TextObject(titleText.ToString() + " " + hero.CharacterObject.Name.ToString());
                text.SetTextVariable("TROOP", textObject);
                // The new text goes to the cached name object, to the party through SetCustomName,
                // and to the bound string, and is rebuilt each time the nameplate refreshes its
                // dynamic properties.
                ____latestNameTextObject = text;
                __instance.Party.SetCustomName(text);
                ____fullNameBind = text.ToString();

            }
        }
    }
}

/*
 * Declares an empty class that holds no members and does nothing.
 */
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace VassalTitles.Patch
{
    class LordConversationsCampaignBehavior
    {
    }
}

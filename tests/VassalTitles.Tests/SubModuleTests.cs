using HarmonyLib;
using Helpers;
using SandBox.ViewModelCollection.Nameplate;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace VassalTitles.Tests
{
    public class SubModuleTests
    {
        [Fact]
        public void LoadPatchesTheFiveScreenMethods()
        {
            ((MBSubModuleBase)new SubModule()).OnSubModuleLoad();

            var methods = new[]
            {
                AccessTools.Method(typeof(EncyclopediaHeroPageVM), "Refresh"),
                AccessTools.Method(typeof(MissionConversationVM), "Refresh"),
                AccessTools.Method(typeof(MissionConversationVM), "OnPersuasionProgress"),
                AccessTools.Method(typeof(HeroHelper), "GetTitleInIndefiniteCase"),
                AccessTools.Method(typeof(PartyNameplateVM), "RefreshDynamicProperties"),
            };
            Assert.All(methods, method => Assert.Contains(Harmony.GetPatchInfo(method).Postfixes, patch => patch.owner == "com.example.vassaltitles"));
        }
    }
}
